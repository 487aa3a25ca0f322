// Stand-in for the MaterialIcon control of the Material.Icons.Avalonia package (whose served version
// needs Avalonia 12). It draws the path data of the real Material.Icons package for the given Kind.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace Material.Icons.Avalonia;

/// <summary>
/// A <see cref="PathIcon"/> showing the Material Design icon named by <see cref="Kind"/>.
/// </summary>
public class MaterialIcon : PathIcon
{
    public static readonly StyledProperty<MaterialIconKind> KindProperty =
        AvaloniaProperty.Register<MaterialIcon, MaterialIconKind>(nameof(Kind));

    static MaterialIcon()
    {
        KindProperty.Changed.AddClassHandler<MaterialIcon>((icon, _) => icon.UpdateData());
    }

    public MaterialIcon()
    {
        UpdateData();
    }

    public MaterialIconKind Kind
    {
        get => GetValue(KindProperty);
        set => SetValue(KindProperty, value);
    }

    protected override Type StyleKeyOverride => typeof(PathIcon);

    private void UpdateData() => Data = StreamGeometry.Parse(MaterialIconDataProvider.GetData(Kind));
}
