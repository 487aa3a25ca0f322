/*
 * Avalonia window whose constructor builds its controls from the paired markup via
 * InitializeComponent.
 */
using Avalonia.Controls;

namespace SellaTra.Presentation.Views.Dashboard;

public partial class AddCustomTabPageDialog : Window
{
    public AddCustomTabPageDialog()
    {
        InitializeComponent();
    }
}
