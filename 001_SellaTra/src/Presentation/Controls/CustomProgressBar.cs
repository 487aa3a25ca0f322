/*
 * Draws a pill-shaped progress bar whose fill grows from the left edge, with two label-and-value
 * lines laid over it. The constructor builds the element tree once: a rounded track Border holds a
 * clipped Grid, in which the fill Border and a text Grid share one cell. The styled properties
 * hold the public state, and subscriptions made in the constructor copy each change onto the
 * matching child element. UpdateBar turns Value and MaxValue into the fill width, and it runs
 * after every layout pass and whenever either number changes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

namespace SellaTra.Presentation.Controls;

public class CustomProgressBar : UserControl
{
    /// <summary>
    /// Denominator of the fill fraction; with the default of 100, a Value of 25 fills a quarter of
    /// the width.
    /// </summary>
    public static readonly StyledProperty<double> MaxValueProperty =
        AvaloniaProperty.Register<CustomProgressBar, double>(nameof(MaxValue), 100);

    /// <summary>
    /// Numerator of the fill fraction; UpdateBar clamps the ratio, so a negative Value shows no
    /// fill and a Value above MaxValue shows a full bar.
    /// </summary>
    public static readonly StyledProperty<double> ValueProperty =
        AvaloniaProperty.Register<CustomProgressBar, double>(nameof(Value), 0);

    /// <summary>
    /// These three brushes do nothing on their own; the constructor's subscriptions copy them onto
    /// the track, the fill and all four text blocks.
    /// </summary>
    public static readonly StyledProperty<IBrush> BarBackgroundProperty =
        AvaloniaProperty.Register<CustomProgressBar, IBrush>(nameof(BarBackground), Brushes.Gray);

    public static readonly StyledProperty<IBrush> ValueColorProperty =
        AvaloniaProperty.Register<CustomProgressBar, IBrush>(nameof(ValueColor), Brushes.Gold);

    public static readonly StyledProperty<IBrush> TextColorProperty =
        AvaloniaProperty.Register<CustomProgressBar, IBrush>(nameof(TextColor), Brushes.White);

    public static readonly StyledProperty<string> RingLabelTextProperty =
        AvaloniaProperty.Register<CustomProgressBar, string>(nameof(RingLabelText), "");

    public static readonly StyledProperty<string> RingTextProperty =
        AvaloniaProperty.Register<CustomProgressBar, string>(nameof(RingText), "");

    public static readonly StyledProperty<string> ChainageLabelTextProperty =
        AvaloniaProperty.Register<CustomProgressBar, string>(nameof(ChainageLabelText), "");

    public static readonly StyledProperty<string> ChainageTextProperty =
        AvaloniaProperty.Register<CustomProgressBar, string>(nameof(ChainageText), "");
    
    public IBrush BarBackground
    {
        get => GetValue(BarBackgroundProperty);
        set => SetValue(BarBackgroundProperty, value);
    }

    public IBrush ValueColor
    {
        get => GetValue(ValueColorProperty);
        set => SetValue(ValueColorProperty, value);
    }

    public IBrush TextColor
    {
        get => GetValue(TextColorProperty);
        set => SetValue(TextColorProperty, value);
    }

    public double MaxValue
    {
        get => GetValue(MaxValueProperty);
        set => SetValue(MaxValueProperty, value);
    }

    public double Value
    {
        get => GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public string RingLabelText
    {
        get => GetValue(RingLabelTextProperty);
        set => SetValue(RingLabelTextProperty, value);
    }
    
    public string RingText
    {
        get => GetValue(RingTextProperty);
        set => SetValue(RingTextProperty, value);
    }
    
    public string ChainageLabelText
    {
        get => GetValue(ChainageLabelTextProperty);
        set => SetValue(ChainageLabelTextProperty, value);
    }
    
    public string ChainageText
    {
        get => GetValue(ChainageTextProperty);
        set => SetValue(ChainageTextProperty, value);
    }
    
    // Visual parts
    private Border _bar;
    /// <summary>
    /// The fill; UpdateBar sets only its Width, and its height stretches to fill the inner grid.
    /// </summary>
    private Border _valueBar;
    /// <summary>
    /// Two equal rows, ring above chainage, with an Auto label column sized to the wider label so
    /// both values start at the same x position.
    /// </summary>
    private Grid _textGrid;
    
    // Labels & Values
    private TextBlock _ringLabel;
    private TextBlock _ringValue;
    private TextBlock _chainageLabel;
    private TextBlock _chainageValue;

    public CustomProgressBar()
    {
        // Inner container with clipping
        var customBar = new Grid
        {
            ClipToBounds = true
        };
        
        // The value progress bar
        _valueBar = new Border
        {
            Background = ValueColor,
            HorizontalAlignment = HorizontalAlignment.Left,
            CornerRadius = new CornerRadius(100)
        };
        
        // Text layout grid
        _textGrid = new Grid
        {
            RowDefinitions = new RowDefinitions("*,*"),
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(20, 0)
        };

        _ringLabel = new TextBlock { Text = "Current Ring", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 10, 0) };
        _ringValue = new TextBlock { Text = "", VerticalAlignment = VerticalAlignment.Center };
        _chainageLabel = new TextBlock { Text = "Current Chainage", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 10, 0) };
        _chainageValue = new TextBlock { Text = "", VerticalAlignment = VerticalAlignment.Center };

        // Set Grid positions
        Grid.SetRow(_ringLabel, 0); Grid.SetColumn(_ringLabel, 0);
        Grid.SetRow(_ringValue, 0); Grid.SetColumn(_ringValue, 1);
        Grid.SetRow(_chainageLabel, 1); Grid.SetColumn(_chainageLabel, 0);
        Grid.SetRow(_chainageValue, 1); Grid.SetColumn(_chainageValue, 1);
        
        _textGrid.Children.Add(_ringLabel);
        _textGrid.Children.Add(_ringValue);
        _textGrid.Children.Add(_chainageLabel);
        _textGrid.Children.Add(_chainageValue);

        // Outer border
        _bar = new Border
        {
            Background = BarBackground,
            CornerRadius = new CornerRadius(100),
            Child = customBar
        };

        // The fill is added first and the text grid second, so the text is drawn on top of the
        // fill; the grid defines no rows or columns, so both sit in the same cell and overlap.
        customBar.Children.Add(_valueBar);
        customBar.Children.Add(_textGrid);
        
        Content = _bar;
        
        // Event subscriptions for live updates
        this.LayoutUpdated += (_, _) => UpdateBar();
        // A new Value or MaxValue brings no layout pass of its own, so the fill follows it here.
        this.GetObservable(ValueProperty).Subscribe(_ => UpdateBar());
        this.GetObservable(MaxValueProperty).Subscribe(_ => UpdateBar());
        
        // GetObservable yields the current value as soon as it is subscribed, so each of these
        // callbacks also runs once here and brings the children into line with the property
        // values, replacing the brushes and texts set above.
        this.GetObservable(BarBackgroundProperty).Subscribe(v => _bar.Background = v);
        this.GetObservable(ValueColorProperty).Subscribe(v => _valueBar.Background = v);
        this.GetObservable(TextColorProperty).Subscribe(v =>
        {
            _ringLabel.Foreground = _ringValue.Foreground = _chainageLabel.Foreground = _chainageValue.Foreground = v;
        });
        // Font family and size are read from the control itself and copied to all four text
        // blocks, so setting FontSize on the bar resizes both lines at once.
        this.GetObservable(FontFamilyProperty).Subscribe(v => 
        {
            _ringLabel.FontFamily = _ringValue.FontFamily = _chainageLabel.FontFamily = _chainageValue.FontFamily = v;
        });
        this.GetObservable(FontSizeProperty).Subscribe(v =>
        {
            _ringLabel.FontSize = _ringValue.FontSize = _chainageLabel.FontSize = _chainageValue.FontSize = v;
        });
        this.GetObservable(RingLabelTextProperty).Subscribe(v => _ringLabel.Text = v);
        this.GetObservable(RingTextProperty).Subscribe(v => _ringValue.Text = v);
        this.GetObservable(ChainageLabelTextProperty).Subscribe(v => _chainageLabel.Text = v);
        this.GetObservable(ChainageTextProperty).Subscribe(v => _chainageValue.Text = v);
    }
    
    /// <summary>
    /// Sets the fill width to the control's width times the clamped ratio; for example, Value 30,
    /// MaxValue 120 and a width of 400 give 0.25 and a fill 100 wide.
    /// </summary>
    private void UpdateBar()
    {
        // A MaxValue of 0 with a positive Value divides to positive infinity, which the clamp
        // turns into 1, a full bar.
        var percentage = Math.Clamp(Value / MaxValue, 0, 1);
        // Bounds is known only after layout, which is why the LayoutUpdated handler calls this
        // method; before the first pass the width is 0, and so is the fill.
        _valueBar.Width = Bounds.Width * percentage;
    }
}
