using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using SellaTra.Presentation.Models.Cards;

namespace SellaTra.Presentation.Controls;

/// <summary>
/// A summary card: an accent bar in the card's colour, the title with the total hours and share,
/// then one row per item with its hours, share and how often it started; the rows scroll when the
/// card is too small for them.
/// </summary>
public class SummaryCard : UserControl
{
    public static readonly StyledProperty<SummaryCardData?> DataProperty =
        AvaloniaProperty.Register<SummaryCard, SummaryCardData?>(nameof(Data));

    public SummaryCardData? Data
    {
        get => GetValue(DataProperty);
        set => SetValue(DataProperty, value);
    }

    private readonly Border _accent;
    private readonly TextBlock _title;
    private readonly TextBlock _total;
    private readonly Grid _rows;

    public SummaryCard()
    {
        _accent = new Border { Width = 6, CornerRadius = new CornerRadius(3), Margin = new Thickness(0, 0, 10, 0) };
        _title = new TextBlock { Classes = { "H5" }, Foreground = new SolidColorBrush(Color.Parse("#2C3E50")), TextTrimming = TextTrimming.CharacterEllipsis };
        _total = new TextBlock { Classes = { "H5" }, Foreground = new SolidColorBrush(Color.Parse("#7F8C8D")), HorizontalAlignment = HorizontalAlignment.Right };
        _rows = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto,Auto"), Margin = new Thickness(0, 8, 0, 0) };

        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        header.Children.Add(_title);
        header.Children.Add(_total);
        Grid.SetColumn(_total, 1);

        var body = new Grid { RowDefinitions = new RowDefinitions("Auto,*") };
        var rowsScroll = new ScrollViewer { Content = _rows };
        body.Children.Add(header);
        body.Children.Add(rowsScroll);
        Grid.SetRow(rowsScroll, 1);

        var layout = new DockPanel();
        DockPanel.SetDock(_accent, Dock.Left);
        layout.Children.Add(_accent);
        layout.Children.Add(body);

        Content = new Border
        {
            Background = new SolidColorBrush(Color.Parse("#F8F9FA")),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(10),
            Child = layout
        };

        this.GetObservable(DataProperty).Subscribe(_ => Rebuild());
    }

    private void Rebuild()
    {
        _rows.Children.Clear();
        _rows.RowDefinitions.Clear();

        var data = Data;
        _accent.Background = data == null ? null : new SolidColorBrush(Color.Parse(data.Color));
        _title.Text = data?.Title ?? "";
        _total.Text = data == null ? "" : $"{Hours(data.Hours)}   {Percent(data.Percentage)}";

        foreach (var item in data?.Items ?? [])
        {
            _rows.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            var row = _rows.RowDefinitions.Count - 1;
            AddCell(item.Name, row, 0, "#34495E", HorizontalAlignment.Left);
            AddCell(Hours(item.Hours), row, 1, "#2C3E50", HorizontalAlignment.Right);
            AddCell(Percent(item.Percentage), row, 2, "#7F8C8D", HorizontalAlignment.Right);
            AddCell($"{item.NumberOfTimesStarted}×", row, 3, "#7F8C8D", HorizontalAlignment.Right);
        }
    }

    private void AddCell(string text, int row, int column, string color, HorizontalAlignment alignment)
    {
        var cell = new TextBlock
        {
            Text = text,
            Foreground = new SolidColorBrush(Color.Parse(color)),
            HorizontalAlignment = alignment,
            TextTrimming = TextTrimming.CharacterEllipsis,
            Margin = new Thickness(column == 0 ? 0 : 12, 2, 0, 2)
        };
        Grid.SetRow(cell, row);
        Grid.SetColumn(cell, column);
        _rows.Children.Add(cell);
    }

    private static string Hours(double hours) => $"{hours.ToString("N1", CultureInfo.CurrentCulture)} h";

    private static string Percent(double percentage) => $"{percentage.ToString("N1", CultureInfo.CurrentCulture)} %";
}
