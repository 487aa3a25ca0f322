using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

namespace SellaTra.Presentation.Controls;

/// <summary>
/// Large start-page tile: an image on the left and a caption, on a coloured background with a
/// white frame. Click runs Command; the tile is greyed out while disabled.
/// </summary>
public class MainButton : Button
{
    public static readonly StyledProperty<string?> TextProperty =
        AvaloniaProperty.Register<MainButton, string?>(nameof(Text));

    public static readonly StyledProperty<IImage?> ImageSourceProperty =
        AvaloniaProperty.Register<MainButton, IImage?>(nameof(ImageSource));

    /// <summary>Width of the frame around the tile.</summary>
    public static readonly StyledProperty<double> ThicknessProperty =
        AvaloniaProperty.Register<MainButton, double>(nameof(Thickness));

    public static readonly StyledProperty<IBrush?> BackgroundColorProperty =
        AvaloniaProperty.Register<MainButton, IBrush?>(nameof(BackgroundColor));

    static MainButton()
    {
        ThicknessProperty.Changed.AddClassHandler<MainButton>((button, e) =>
            button.BorderThickness = new Thickness((double)e.NewValue!));
        BackgroundColorProperty.Changed.AddClassHandler<MainButton>((button, e) =>
            button.Background = (IBrush?)e.NewValue);
        IsEnabledProperty.Changed.AddClassHandler<MainButton>((button, _) =>
            button.Opacity = button.IsEnabled ? 1 : 0.5);
    }

    public MainButton()
    {
        HorizontalAlignment = HorizontalAlignment.Stretch;
        VerticalAlignment = VerticalAlignment.Stretch;
        HorizontalContentAlignment = HorizontalAlignment.Stretch;
        VerticalContentAlignment = VerticalAlignment.Stretch;
        BorderBrush = Brushes.White;
        CornerRadius = new CornerRadius(12);
        Foreground = Brushes.White;

        var image = new Image
        {
            Stretch = Stretch.Uniform,
            Margin = new Thickness(10),
            [!Image.SourceProperty] = this[!ImageSourceProperty]
        };
        var caption = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis,
            [!TextBlock.TextProperty] = this[!TextProperty]
        };
        Grid.SetColumn(caption, 1);
        Content = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,3*"),
            Children = { image, caption }
        };
    }

    protected override Type StyleKeyOverride => typeof(Button);

    public string? Text
    {
        get => GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public IImage? ImageSource
    {
        get => GetValue(ImageSourceProperty);
        set => SetValue(ImageSourceProperty, value);
    }

    public double Thickness
    {
        get => GetValue(ThicknessProperty);
        set => SetValue(ThicknessProperty, value);
    }

    public IBrush? BackgroundColor
    {
        get => GetValue(BackgroundColorProperty);
        set => SetValue(BackgroundColorProperty, value);
    }
}
