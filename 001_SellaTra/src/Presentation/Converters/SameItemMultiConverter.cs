using System.Globalization;
using Avalonia.Data.Converters;

namespace SellaTra.Presentation.Converters;

/// <summary>True when both values are the same object (e.g. a list item and the selected item).</summary>
public class SameItemMultiConverter : IMultiValueConverter
{
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture) =>
        values.Count == 2 && values[0] is not null && ReferenceEquals(values[0], values[1]);
}
