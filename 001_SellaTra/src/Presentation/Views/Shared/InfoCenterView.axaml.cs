/*
 * Builds this user control from its XAML markup and adds no behaviour.
 */
using Avalonia.Controls;

namespace SellaTra.Presentation.Views.Shared;

public partial class InfoCenterView : UserControl
{
    public InfoCenterView()
    {
        InitializeComponent();
    }
}
