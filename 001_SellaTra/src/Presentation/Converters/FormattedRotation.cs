using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;
using SellaTra.Presentation.ViewModels.Cockpit;

namespace SellaTra.Presentation.Converters;

/// <summary>
/// An inclination in mm/m as a screen rotation in degrees: a rising pitch (positive) turns the
/// bar counter-clockwise, so the angle is negated (screen angles turn clockwise).
/// </summary>
public class FormattedRotation : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is double millimetresPerMetre ? -InfoPageMath.MillimetresPerMetreToDegrees(millimetresPerMetre) : BindingOperations.DoNothing;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        BindingOperations.DoNothing;
}
