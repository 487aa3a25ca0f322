/*
 * Draws a slim progress track, 10 units high, with two label-and-value lines above it rather than
 * laid over the fill. A root Grid splits the control's height into two equal rows: the text grid
 * sits in the upper row, and the rounded track sits in the lower row with the left-aligned fill as
 * its only child. Styled properties hold the public state, and subscriptions made in the
 * constructor copy each change onto the track, the fill or the text blocks. UpdateBar sets the
 * fill width from Value and MaxValue after every layout pass.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

namespace SellaTra.Presentation.Controls;

public class ThinCustomProgressBar : UserControl
{
    /// <summary>
    /// Denominator of the fill fraction, default 100; it is read only by UpdateBar, which runs from
    /// the LayoutUpdated handler.
    /// </summary>
    public static readonly StyledProperty<double> MaxValueProperty =
        AvaloniaProperty.Register<ThinCustomProgressBar, double>(nameof(MaxValue), 100);

    /// <summary>
    /// Clamped against MaxValue in UpdateBar: a Value of 150 with the default maximum fills the
    /// whole track, and a negative Value leaves it empty.
    /// </summary>
    public static readonly StyledProperty<double> ValueProperty =
        AvaloniaProperty.Register<ThinCustomProgressBar, double>(nameof(Value), 0);

    /// <summary>
    /// These three brushes reach the screen only through the constructor's subscriptions, which
    /// copy them onto the track, the fill and all four text blocks.
    /// </summary>
    public static readonly StyledProperty<IBrush> BarBackgroundProperty =
        AvaloniaProperty.Register<ThinCustomProgressBar, IBrush>(nameof(BarBackground), Brushes.Gray);

    public static readonly StyledProperty<IBrush> ValueColorProperty =
        AvaloniaProperty.Register<ThinCustomProgressBar, IBrush>(nameof(ValueColor), Brushes.Gold);

    public static readonly StyledProperty<IBrush> TextColorProperty =
        AvaloniaProperty.Register<ThinCustomProgressBar, IBrush>(nameof(TextColor), Brushes.White);

    public static readonly StyledProperty<string> RingLabelTextProperty =
        AvaloniaProperty.Register<ThinCustomProgressBar, string>(nameof(RingLabelText), "");

    public static readonly StyledProperty<string> RingTextProperty =
        AvaloniaProperty.Register<ThinCustomProgressBar, string>(nameof(RingText), "");

    public static readonly StyledProperty<string> ChainageLabelTextProperty =
        AvaloniaProperty.Register<ThinCustomProgressBar, string>(nameof(ChainageLabelText), "");

    public static readonly StyledProperty<string> ChainageTextProperty =
        AvaloniaProperty.Register<ThinCustomProgressBar, string>(nameof(ChainageText), "");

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
    /// The fill, placed as the track's Child; it takes the track's 10-unit height, and UpdateBar
    /// sets only its Width.
    /// </summary>
    private Border _valueBar;
    /// <summary>
    /// Ring in the top row and chainage in the bottom row, with an Auto label column so both values
    /// line up; its 5-unit bottom margin keeps the text off the track.
    /// </summary>
    private Grid _textGrid;
    
    // Labels & Values
    private TextBlock _chainageLabel;
    private TextBlock _chainageValue;
    
    private TextBlock _ringLabel;
    private TextBlock _ringValue;

    /// <summary>
    /// Builds every element before subscribing, since each subscription callback writes into the
    /// fields assigned here.
    /// </summary>
    public ThinCustomProgressBar()
    {
        // Root container with clipping
        var customBar = new Grid
        {
            RowDefinitions = new RowDefinitions("*, *"),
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
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            RowDefinitions = new RowDefinitions("*,*"),
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(5, 0, 5, 5)
        };

        _chainageLabel = new TextBlock { Text = "Current Chainage", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 10, 0) };
        _chainageValue = new TextBlock { Text = "", VerticalAlignment = VerticalAlignment.Center };
        
        _ringLabel = new TextBlock { Text = "Current Ring", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 10, 0) };
        _ringValue = new TextBlock { Text = "", VerticalAlignment = VerticalAlignment.Center };
        
        // Set Grid positions
        Grid.SetRow(_chainageLabel, 1); Grid.SetColumn(_chainageLabel, 0);
        Grid.SetRow(_chainageValue, 1); Grid.SetColumn(_chainageValue, 1);
        
        // Chainage is added before ring, but each block's row comes from Grid.SetRow, so the order
        // of Children does not move them on screen.
        _textGrid.Children.Add(_chainageLabel);
        _textGrid.Children.Add(_chainageValue);

        Grid.SetRow(_ringLabel, 0); Grid.SetColumn(_ringLabel, 0);
        Grid.SetRow(_ringValue, 0); Grid.SetColumn(_ringValue, 1);
        
        _textGrid.Children.Add(_ringLabel);
        _textGrid.Children.Add(_ringValue);

        // Bar track
        _bar = new Border
        {
            Background = BarBackground,
            Height = 10,
            CornerRadius = new CornerRadius(100),
            Child = _valueBar
        };

        // Text and track occupy separate rows of the root grid, so here the text never covers the
        // fill; both rows are star-sized and split the control's height equally.
        Grid.SetRow(_textGrid, 0);
        Grid.SetRow(_bar, 1);
        
        customBar.Children.Add(_textGrid);
        customBar.Children.Add(_bar);
        
        Content = customBar;
        
        // Event subscriptions for live updates
        this.LayoutUpdated += (_, _) => UpdateBar();
        
        // GetObservable delivers the current value at subscription, so each callback also runs
        // once now and sets the children from the defaults or from any values already applied.
        this.GetObservable(BarBackgroundProperty).Subscribe(v => _bar.Background = v);
        this.GetObservable(ValueColorProperty).Subscribe(v => _valueBar.Background = v);
        this.GetObservable(TextColorProperty).Subscribe(v =>
        {
            _chainageLabel.Foreground = _chainageValue.Foreground = _ringLabel.Foreground = _ringValue.Foreground = v;
        });
        // Font family and size are taken from the control itself and copied to all four text
        // blocks, so both lines always share one font.
        this.GetObservable(FontFamilyProperty).Subscribe(v => 
        {
            _chainageLabel.FontFamily = _chainageValue.FontFamily = _ringLabel.FontFamily = _ringValue.FontFamily = v;
        });
        this.GetObservable(FontSizeProperty).Subscribe(v =>
        {
            _chainageLabel.FontSize = _chainageValue.FontSize = _ringLabel.FontSize = _ringValue.FontSize = v;
        });
        this.GetObservable(RingLabelTextProperty).Subscribe(v => _ringLabel.Text = v);
        this.GetObservable(RingTextProperty).Subscribe(v => _ringValue.Text = v);
        this.GetObservable(ChainageLabelTextProperty).Subscribe(v => _chainageLabel.Text = v);
        this.GetObservable(ChainageTextProperty).Subscribe(v => _chainageValue.Text = v);
    }
    
    /// <summary>
    /// The track stretches across the full width of the root grid, so the control's own Bounds
    /// serves as the track width; Value 40, MaxValue 100 and a width of 250 give 0.4 and a fill 100
    /// wide.
    /// </summary>
    private void UpdateBar()
    {
        // A negative Value gives a negative ratio that the clamp raises to 0, so the width is
        // never negative, while any ratio above 1 is capped at a full track.
        var percentage = Math.Clamp(Value / MaxValue, 0, 1);
        _valueBar.Width = Bounds.Width * percentage;
    }
}
