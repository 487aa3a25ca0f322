using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace SellaTra.Presentation.Converters;

/// <summary>
/// Shows a number with group and decimal separators of the binding's culture; the parameter is
/// the number of decimals (2 when missing). Example: 1234.56 with "1" in en-US gives "1,234.6".
/// </summary>
public class NumberFormatConverter : IValueConverter
{
    private const int DefaultDecimals = 2;

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not IConvertible convertible || value is string || value is bool)
            return value?.ToString();

        var number = convertible.ToDouble(CultureInfo.InvariantCulture);
        return number.ToString("N" + GetDecimals(parameter), culture);
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is string text && double.TryParse(text, NumberStyles.Number, culture, out var number))
            return number;

        return BindingOperations.DoNothing;
    }

    private static int GetDecimals(object? parameter)
    {
        return parameter switch
        {
            int decimals => decimals,
            string s when int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var decimals) => decimals,
            _ => DefaultDecimals
        };
    }
}
