using Avalonia.Controls;
using SellaTra.Presentation.Converters;
using SellaTra.Presentation.Models.Admin;
using SellaTra.Presentation.ViewModels.Admin;

namespace SellaTra.Presentation.Views.Admin;

public partial class MachineConfigView : UserControl
{
    public MachineConfigView()
    {
        // Loads the markup, which defines the editor theme and tab summary template.
        InitializeComponent();
    }
}
