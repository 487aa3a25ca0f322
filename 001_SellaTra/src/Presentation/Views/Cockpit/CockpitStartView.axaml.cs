using Avalonia.Controls;

namespace SellaTra.Presentation.Views.Cockpit;

/// <summary>
/// The cockpit home page: machine mode, cutter head turning with the rotation angle, ring,
/// chainage and progress, and the gauges.
/// </summary>
public partial class CockpitStartView : UserControl
{
    public CockpitStartView()
    {
        InitializeComponent();
    }
}
