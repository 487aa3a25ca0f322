using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Layout;
using Avalonia.Media;
using SellaTra.Presentation.Models.Charts;

namespace SellaTra.Presentation.Controls;

/// <summary>
/// A titled percentage bar: the parts of Data side by side, each as wide as its share, Stroke
/// pixels high with rounded ends, and a legend of label and percentage below. Parts without a
/// share are left out of the bar but kept in the legend.
/// </summary>
public class PercentageValue : UserControl
{
    public static readonly StyledProperty<string> TitleProperty =
        AvaloniaProperty.Register<PercentageValue, string>(nameof(Title), "");

    public static readonly StyledProperty<PercentageBarData?> DataProperty =
        AvaloniaProperty.Register<PercentageValue, PercentageBarData?>(nameof(Data));

    public static readonly StyledProperty<double> StrokeProperty =
        AvaloniaProperty.Register<PercentageValue, double>(nameof(Stroke), 20);

    public string Title
    {
        get => GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public PercentageBarData? Data
    {
        get => GetValue(DataProperty);
        set => SetValue(DataProperty, value);
    }

    public double Stroke
    {
        get => GetValue(StrokeProperty);
        set => SetValue(StrokeProperty, value);
    }

    private readonly TextBlock _title;
    private readonly Border _bar;
    private readonly Grid _parts;
    private readonly WrapPanel _legend;

    public PercentageValue()
    {
        _title = new TextBlock { Classes = { "H4" }, Margin = new Thickness(0, 0, 0, 8) };
        _parts = new Grid();
        _bar = new Border
        {
            Background = new SolidColorBrush(Color.Parse("#E0E0E0")),
            ClipToBounds = true,
            Child = _parts
        };
        _legend = new WrapPanel { Margin = new Thickness(0, 8, 0, 0) };

        Content = new StackPanel { Children = { _title, _bar, _legend } };

        this.GetObservable(TitleProperty).Subscribe(v => _title.Text = v);
        this.GetObservable(StrokeProperty).Subscribe(v =>
        {
            _bar.Height = v;
            _bar.CornerRadius = new CornerRadius(v / 2);
        });
        this.GetObservable(DataProperty).Subscribe(_ => Rebuild());
    }

    private void Rebuild()
    {
        _parts.Children.Clear();
        _parts.ColumnDefinitions.Clear();
        _legend.Children.Clear();

        foreach (var item in Data?.Items ?? [])
        {
            var brush = new SolidColorBrush(Color.Parse(item.Color));
            if (item.Percentage > 0)
            {
                _parts.ColumnDefinitions.Add(new ColumnDefinition(item.Percentage, GridUnitType.Star));
                var part = new Border { Background = brush };
                ToolTip.SetTip(part, LegendText(item));
                Grid.SetColumn(part, _parts.ColumnDefinitions.Count - 1);
                _parts.Children.Add(part);
            }

            _legend.Children.Add(new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0, 0, 16, 0),
                Children =
                {
                    new Rectangle { Width = 12, Height = 12, Fill = brush, Margin = new Thickness(0, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center },
                    new TextBlock { Text = LegendText(item), VerticalAlignment = VerticalAlignment.Center }
                }
            });
        }
    }

    private static string LegendText(PercentageBarItem item) =>
        $"{item.Label} {item.Percentage.ToString("N1", CultureInfo.CurrentCulture)} %";
}
