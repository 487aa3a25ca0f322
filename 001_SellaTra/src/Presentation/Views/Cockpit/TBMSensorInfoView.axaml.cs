/*
 * Code-behind for an Avalonia user control whose layout is defined in XAML.
 */
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace SellaTra.Presentation.Views.Cockpit;

public partial class TBMSensorInfoView : UserControl
{
    public TBMSensorInfoView()
    {
        // Builds the XAML content; named child controls exist only after this call.
        InitializeComponent();
    }
}
