/*
 * Avalonia window whose code only loads its markup-defined layout.
 */
using Avalonia.Controls;

namespace SellaTra.Presentation.Views.Dashboard;

public partial class CustomTabTitleDialog : Window
{
    public CustomTabTitleDialog()
    {
        // Without this call, the window's declared controls are never created.
        InitializeComponent();
    }
}
