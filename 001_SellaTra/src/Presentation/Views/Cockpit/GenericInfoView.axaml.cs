/*
 * Avalonia user control whose constructor just loads its companion XAML layout.
 */
using Avalonia.Controls;

namespace SellaTra.Presentation.Views.Cockpit;

public partial class GenericInfoView : UserControl
{
    public GenericInfoView()
    {
        InitializeComponent();
    }
}
