using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Styling;

namespace SellaTra.Application.Utilities;

/// <summary>
/// Template that turns an icon key (e.g. "NaviDashboard") into the image for the current theme:
/// avares://SellaTra/Presentation/Assets/Icons/{Light|Dark}/{key}.png. The image follows theme
/// changes; a key without a file shows nothing.
/// </summary>
public class ThemeAwareImage : IDataTemplate
{
    public bool Match(object? data) => data is string;

    public Control? Build(object? param)
    {
        var key = param as string;
        var image = new Image { Width = 32, Height = 32 };
        image.ActualThemeVariantChanged += (_, _) => image.Source = Load(key, image.ActualThemeVariant);
        image.Source = Load(key, image.ActualThemeVariant);
        return image;
    }

    /// <summary>
    /// The dark variant for the dark theme, the light one otherwise.
    /// </summary>
    public static Bitmap? Load(string? key, ThemeVariant? theme)
    {
        if (string.IsNullOrWhiteSpace(key))
            return null;

        var folder = theme == ThemeVariant.Dark ? "Dark" : "Light";
        var uri = new Uri($"avares://SellaTra/Presentation/Assets/Icons/{folder}/{key}.png");
        return AssetLoader.Exists(uri) ? new Bitmap(AssetLoader.Open(uri)) : null;
    }
}
