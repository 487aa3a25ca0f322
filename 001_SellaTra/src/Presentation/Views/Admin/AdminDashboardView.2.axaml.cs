using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace SellaTra.Presentation.Views.Admin;

public partial class AdminDashboardView : UserControl
{
    private static IDataTemplate StringItemTemplate { get; } = new FuncDataTemplate<string>((_, _) =>
    {
        var textBlock = new TextBlock
        {
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        // A pathless Binding targets the DataContext, which is the string item itself.
        textBlock.Bind(TextBlock.TextProperty, new Binding());
        // The tooltip gets the full string, because ellipsis trimming only changes what is drawn.
        textBlock.Bind(ToolTip.TipProperty, new Binding());
        return textBlock;
    });

    private void InitializeComponent()
        => AvaloniaXamlLoader.Load(this);
}
