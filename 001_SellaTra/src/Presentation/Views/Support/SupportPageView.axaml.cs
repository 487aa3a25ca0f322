/*
 * Code-behind that builds this Avalonia user control from its XAML markup.
 */
using Avalonia.Controls;

namespace SellaTra.Presentation.Views.Support;

public partial class SupportPageView : UserControl
{
    public SupportPageView()
    {
        // Loads the markup; named child controls exist only after this call.
        InitializeComponent();
    }
}
