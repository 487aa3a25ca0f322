/*
 * Maps a bound value to one of two shared immutable brushes for one-way display; converting back
 * never changes the source.
 */
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace SellaTra.Presentation.Converters;

/// <summary>
/// The state dot of a list row: green for true (active), grey for false.
/// </summary>
public class BoolToBrushConverter : IValueConverter
{
    public static readonly BoolToBrushConverter Instance = new();

    private static readonly IBrush TrueBrush = new ImmutableSolidColorBrush(Color.Parse("#FF4CAF50"));
    private static readonly IBrush FalseBrush = new ImmutableSolidColorBrush(Color.Parse("#FF9E9E9E"));

    /// <summary>
    /// Only a boxed bool true matches the pattern, so null, the string "True" or any other value
    /// gets the grey brush.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is true ? TrueBrush : FalseBrush;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => BindingOperations.DoNothing;
}
