using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace SellaTra.Presentation.Converters;

/// <summary>
/// Turns an image path into a bitmap: an "avares://" address, a path inside this assembly's
/// resources such as "/Presentation/Assets/progress.png", or a file on disk. A path that names
/// nothing gives null, so the image stays empty.
/// </summary>
public class StringToBitmapConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not string path || string.IsNullOrWhiteSpace(path))
            return null;

        if (path.StartsWith("avares://", StringComparison.OrdinalIgnoreCase) || path.StartsWith('/'))
        {
            var uri = path.StartsWith('/') ? new Uri("avares://SellaTra" + path) : new Uri(path);
            return AssetLoader.Exists(uri) ? new Bitmap(AssetLoader.Open(uri)) : null;
        }

        return File.Exists(path) ? new Bitmap(path) : null;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // One way only: a bitmap does not know the path it came from.
        return BindingOperations.DoNothing;
    }
}
