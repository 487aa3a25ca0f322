using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace SellaTra.Presentation.Converters;

/// <summary>
/// Shows a number of seconds as hours, minutes and seconds, the hours not wrapping at a day:
/// 3725 gives "01:02:05", 90000 gives "25:00:00". One way only.
/// </summary>
public class SecondsFormatConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not IConvertible convertible)
            return BindingOperations.DoNothing;

        var time = TimeSpan.FromSeconds(convertible.ToDouble(CultureInfo.InvariantCulture));
        return $"{(long)time.TotalHours:00}:{time.Minutes:00}:{time.Seconds:00}";
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        BindingOperations.DoNothing;
}
