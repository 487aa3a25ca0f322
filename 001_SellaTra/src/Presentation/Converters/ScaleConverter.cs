using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace SellaTra.Presentation.Converters;

/// <summary>
/// Multiplies a size by the factor given as parameter, e.g. a window width of 1600 with "0.25"
/// gives 400. The factor is read with the invariant culture, as XAML writes it.
/// </summary>
public class ScaleConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (!TryGetDouble(value, out var size) || !TryGetDouble(parameter, out var factor))
            return BindingOperations.DoNothing;

        return size * factor;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (!TryGetDouble(value, out var scaled) || !TryGetDouble(parameter, out var factor) || factor == 0)
            return BindingOperations.DoNothing;

        return scaled / factor;
    }

    private static bool TryGetDouble(object? value, out double result)
    {
        switch (value)
        {
            case double d:
                result = d;
                return true;
            case string s:
                return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
            case IConvertible convertible:
                result = convertible.ToDouble(CultureInfo.InvariantCulture);
                return true;
            default:
                result = 0;
                return false;
        }
    }
}
