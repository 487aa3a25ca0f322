/*
 * Avalonia window whose content comes entirely from its paired markup.
 */
using Avalonia.Controls;

namespace SellaTra.Presentation.Views.Dashboard;

public partial class CustomTabGraphsWindow : Window
{
    public CustomTabGraphsWindow()
    {
        // Builds the markup-defined controls; they do not exist before this call.
        InitializeComponent();
    }
}
