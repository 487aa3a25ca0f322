using Avalonia.Controls;

namespace SellaTra.Presentation.Views.Admin;

public partial class MachineConfigView : UserControl
{
    public MachineConfigView()
    {
        // Register custom JSON highlighting BEFORE InitializeComponent
        Application.Utilities.JsonHighlighting.EnsureRegistered();

        // The layout loaded here can use the registered JSON highlighting.
        InitializeComponent();
    }
}
