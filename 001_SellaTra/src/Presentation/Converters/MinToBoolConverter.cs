using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace SellaTra.Presentation.Converters;

/// <summary>
/// True when the number is at least the minimum given as parameter, e.g. a badge count of 3 with
/// "1" gives true and 0 gives false.
/// </summary>
public class MinToBoolConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not IConvertible number)
            return false;

        var minimum = parameter is string text
            ? double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture)
            : System.Convert.ToDouble(parameter ?? 0, CultureInfo.InvariantCulture);
        return number.ToDouble(CultureInfo.InvariantCulture) >= minimum;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => BindingOperations.DoNothing;
}
