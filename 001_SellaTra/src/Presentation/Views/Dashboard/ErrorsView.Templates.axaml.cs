/*
 * Builds the errors view's item templates in code rather than markup. A text template shows a
 * string with ellipsis trimming and a tooltip. Two row templates share BuildErrorRow and differ
 * only in which property fills the middle column. Each row binds a check box, that detail value
 * and ErrorText to the item, and sends pointer presses on the row to Filter_OnPointerPressed.
 */
namespace SellaTra.Presentation.Views.Dashboard;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using SellaTra.Presentation.Converters;

public partial class ErrorsView : UserControl
{
    private static SecondsFormatConverter CreateSecondsFormatConverter()
    {
        return new SecondsFormatConverter();
    }

    private static IDataTemplate CreateTextTemplate()
    {
        // The template matches only string items, and the pathless Binding binds to the string
        // itself, so the tooltip shows the full value when the text is trimmed.
        return new FuncDataTemplate<string>((_, _) =>
        {
            var textBlock = new TextBlock
            {
                TextTrimming = TextTrimming.CharacterEllipsis,
            };
            textBlock.Bind(TextBlock.TextProperty, new Binding());
            textBlock.Bind(ToolTip.TipProperty, new Binding());
            return textBlock;
        });
    }

    private IDataTemplate CreateDefinitionRowTemplate()
    {
        // Rows from this template show the item's DefinitionId in the 40-pixel middle column;
        // CreateErrorTimeRowTemplate shows ErrorSec there instead.
        return new FuncDataTemplate<object>((_, _) => BuildErrorRow("DefinitionId"));
    }

    private IDataTemplate CreateErrorTimeRowTemplate()
    {
        return new FuncDataTemplate<object>((_, _) => BuildErrorRow("ErrorSec"));
    }

    private Control BuildErrorRow(string detailPath)
    {
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("40,40,*"),
            Margin = new Thickness(5, 2, 5, 2),
            Background = new ImmutableSolidColorBrush(Color.FromArgb(0, 255, 255, 255)),
        };
        // The last argument is false, so the handler does not see presses that a child has already
        // marked handled.
        row.AddHandler(
            InputElement.PointerPressedEvent,
            Filter_OnPointerPressed,
            RoutingStrategies.Direct | RoutingStrategies.Bubble,
            false
        );

        var checkBox = new CheckBox();
        row.Children.Add(checkBox);
        Grid.SetColumn(checkBox, 0);
        checkBox.Bind(ToggleButton.IsCheckedProperty, new Binding("IsChecked"));
        // The check box ignores hit tests, so clicks fall through to the row handler and its state
        // changes only through the bound IsChecked.
        checkBox.IsHitTestVisible = false;
        checkBox.Padding = new Thickness(2, 0, 0, 0);
        checkBox.VerticalAlignment = VerticalAlignment.Center;
        checkBox.Resources.Add("CheckBoxMinHeight", 20d);
        // The style sizes the check box's NormalRectangle border in the checked or unchecked
        // state, and any Viewbox in its template, to 15 by 15.
        var boxSizeStyle = new Style
        {
            Selector = Selectors.Or(
                Selectors.Name(
                    Selectors.OfType(
                        Selectors.Template(
                            Selectors.Class(Selectors.OfType(null, typeof(CheckBox)), ":unchecked")
                        ),
                        typeof(Border)
                    ),
                    "NormalRectangle"
                ),
                Selectors.Name(
                    Selectors.OfType(
                        Selectors.Template(
                            Selectors.Class(Selectors.OfType(null, typeof(CheckBox)), ":checked")
                        ),
                        typeof(Border)
                    ),
                    "NormalRectangle"
                ),
                Selectors.OfType(
                    Selectors.Template(Selectors.OfType(null, typeof(CheckBox))),
                    typeof(Viewbox)
                )
            ),
        };
        boxSizeStyle.Setters.Add(new Setter(Layoutable.WidthProperty, 15d));
        boxSizeStyle.Setters.Add(new Setter(Layoutable.HeightProperty, 15d));
        // Adding the style to this check box's own Styles keeps the sizing local to it.
        checkBox.Styles.Add(boxSizeStyle);

        var detailText = new TextBlock();
        row.Children.Add(detailText);
        Grid.SetColumn(detailText, 1);
        detailText.Bind(TextBlock.TextProperty, new Binding(detailPath));
        detailText.VerticalAlignment = VerticalAlignment.Center;
        detailText.MinWidth = 30;

        var errorText = new TextBlock();
        row.Children.Add(errorText);
        Grid.SetColumn(errorText, 2);
        errorText.Bind(TextBlock.TextProperty, new Binding("ErrorText"));
        errorText.VerticalAlignment = VerticalAlignment.Center;
        errorText.TextTrimming = TextTrimming.CharacterEllipsis;
        // Wrapping with MaxLines 2 shows at most two lines and ends with an ellipsis; the tooltip
        // keeps the whole text.
        errorText.TextWrapping = TextWrapping.Wrap;
        errorText.MaxLines = 2;
        errorText.Bind(ToolTip.TipProperty, new Binding("ErrorText"));

        return row;
    }
}
