using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace SellaTra.Presentation.Converters;

/// <summary>
/// The smaller of the given sizes (e.g. width and height), so a round element fits its box.
/// </summary>
public class MinDimensionMultiConverter : IMultiValueConverter
{
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        var sizes = values.OfType<double>().Where(v => !double.IsNaN(v)).ToList();
        return sizes.Count == 0 ? BindingOperations.DoNothing : sizes.Min();
    }
}
