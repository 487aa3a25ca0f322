/*
 * Builds the custom graph settings panel wholly in code and binds every control to paths on the
 * DataContext, mostly under SelectedGraph. The constructor calls BuildLayout, which first puts
 * three converters into Resources, then adds styles, then builds sections bottom-up into locals
 * that are composed into two columns and set as Content. Items controls call the builder methods
 * through FuncDataTemplate, once per realized item. BuildYAxisTemplate reads the nullable-double
 * converter back from Resources, so those entries must exist before any Y-axis card is built. The
 * static ReferenceLineColors array and ReferenceLineSettings.AvailableAxesStatic are shared by
 * every item that offers a colour or axis choice.
 */
using SellaTra.Application.Utilities;
using SellaTra.Presentation.Models.Dashboard;
using SellaTra.Presentation.ViewModels.Dashboard;
using System.Globalization;
using System;
using System.Collections;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;

namespace SellaTra.Presentation.Views.Dashboard;

public partial class CustomGraphSettingsPanel : UserControl
{
    /// <summary>
    /// The tree is built in code; the DataContext is a CustomTabViewModel.
    /// </summary>
    public CustomGraphSettingsPanel()
    {
        // BuildLayout is the only setup step. Every Binding it creates is relative, so nothing
        // resolves until a DataContext is assigned, and everything re-resolves when the
        // DataContext changes.
        BuildLayout();
    }

    /// <summary>
    /// The order is fixed: resources, then styles, then leaf sections, then the columns that
    /// contain them, then Content, then the name scope. Each section is held in a local so it can
    /// be placed in its parent grid later.
    /// </summary>
    private void BuildLayout()
    {
        // The same "Root" name is registered in the name scope at the end of this method. Lookups
        // through that scope therefore return this panel.
        Name = "Root";

        // These keys are read back by string. BuildYAxisTemplate fetches "NullableDoubleConverter"
        // with a null-forgiving cast. Renaming a key here without changing its readers makes that
        // cast fail when a Y-axis card is built.
        Resources["ScaleConverter"] = CreateScaleConverter();
        Resources["BoolToAndOrConverter"] = CreateBoolToAndOrConverter();
        Resources["NullableDoubleConverter"] = CreateNullableDoubleConverter();

        // The converter is fetched once into a local so the match-all toggle's Run binding can use
        // it directly. The cast succeeds because the entry was stored two lines above.
        var boolToAndOrConverter = (IValueConverter)Resources["BoolToAndOrConverter"]!;

        // Applies only to TextBoxes that carry the "input" class. It makes them single-line with
        // no vertical scroll bar and a tight 4/1 padding, so they fit the 20-pixel height set by
        // the next style.
        Styles.Add(new Style(x => x.OfType<TextBox>().Class("input"))
        {
            Setters =
            {
                new Setter(TextBox.AcceptsReturnProperty, false),
                new Setter(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(4, 1, 4, 1)),
            }
        });
        // Uses one selector for both "input" TextBoxes and "input" ComboBoxes so they share the
        // same fixed 20-pixel height. MinWidth 0 lets them shrink with narrow grid columns instead
        // of holding a template minimum.
        Styles.Add(new Style(x => Selectors.Or(x.OfType<TextBox>().Class("input"), x.OfType<ComboBox>().Class("input")))
        {
            Setters =
            {
                new Setter(Layoutable.HeightProperty, 20d),
                new Setter(Layoutable.MinHeightProperty, 20d),
                new Setter(Layoutable.MinWidthProperty, 0d),
            }
        });
        // Targets FlyoutPresenter, which hosts the content of flyouts such as Segment Options. It
        // gives them a white background, 6-pixel corners and 10-pixel padding.
        Styles.Add(new Style(x => x.OfType<FlyoutPresenter>())
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0xFFFFFFFF)),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(6)),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(10)),
            }
        });

        // Row 0 of the outer grid. The title TextBox binds to SelectedGraph.Configuration.Title
        // with TextBox's default two-way mode, so edits write straight into the configuration. The
        // save button's command is resolved on the DataContext itself, not on SelectedGraph.
        var header = new Border
        {
            [Grid.RowProperty] = 0,
            Background = new ImmutableSolidColorBrush(0xFFE3F2FD),
            Padding = new Thickness(8, 6, 8, 6),
            BorderBrush = new ImmutableSolidColorBrush(0xFF2196F3),
            BorderThickness = new Thickness(0, 0, 0, 2),
            Margin = new Thickness(0, 0, 0, 8),
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                Children =
                {
                    new TextBlock
                    {
                        // Columns are "Auto,*,Auto": the caption and the save button take their
                        // natural width, and the title box stretches over the rest.
                        [Grid.ColumnProperty] = 0,
                        Text = "Editing Graph:",
                        Classes = { "H6" },
                        Foreground = new ImmutableSolidColorBrush(0xFF1976D2),
                        VerticalAlignment = VerticalAlignment.Center,
                        Margin = new Thickness(0, 0, 8, 0),
                    },
                    new TextBox
                    {
                        [Grid.ColumnProperty] = 1,
                        [!TextBox.TextProperty] = new Binding("SelectedGraph.Configuration.Title"),
                        Classes = { "H6" },
                        Foreground = new ImmutableSolidColorBrush(0xFF424242),
                        VerticalContentAlignment = VerticalAlignment.Center,
                        Background = new ImmutableSolidColorBrush(0xFFFFFFFF),
                        BorderBrush = new ImmutableSolidColorBrush(0xFF2196F3),
                        BorderThickness = new Thickness(1),
                        Padding = new Thickness(4, 2, 4, 2),
                        [ToolTip.TipProperty] = "Edit graph name",
                    },
                    new Button
                    {
                        [Grid.ColumnProperty] = 2,
                        [!Button.CommandProperty] = new Binding("SaveSettingsCommand"),
                        Classes = { "standard", "Medium", "Icon", "Green" },
                        Margin = new Thickness(8, 0, 0, 0),
                        FontWeight = FontWeight.SemiBold,
                        [ToolTip.TipProperty] = "Save settings and reload graph",
                        Content = new TextBlock
                        {
                            Text = "💾",
                            Classes = { "textL" },
                        },
                    },
                },
            },
        };

        // Placed in row 0 of leftColumn. The four checkboxes inside the Segment Options flyout
        // each bind one Show…Segment flag of the selected graph's configuration. The last checkbox
        // binds ShowDetailInfo.
        var graphSettings = new StackPanel
        {
            [Grid.RowProperty] = 0,
            Spacing = 12,
            Children =
            {
                new TextBlock
                {
                    Text = "Graph Settings",
                    Classes = { "H2" },
                },
                new Button
                {
                    Content = "Segment Options ▾",
                    Classes = { "standard", "Medium", "Blue" },
                    Flyout = new Flyout
                    {
                        Content = new StackPanel
                        {
                            Spacing = 6,
                            Children =
                            {
                                new CheckBox
                                {
                                    Content = "Advance",
                                    [!ToggleButton.IsCheckedProperty] = new Binding("SelectedGraph.Configuration.ShowAdvanceSegment"),
                                },
                                new CheckBox
                                {
                                    Content = "Ring Building",
                                    [!ToggleButton.IsCheckedProperty] = new Binding("SelectedGraph.Configuration.ShowRingBuildingSegment"),
                                },
                                new CheckBox
                                {
                                    Content = "Maintenance",
                                    [!ToggleButton.IsCheckedProperty] = new Binding("SelectedGraph.Configuration.ShowMaintenanceSegment"),
                                },
                                new CheckBox
                                {
                                    Content = "No Data Analyzed",
                                    [!ToggleButton.IsCheckedProperty] = new Binding("SelectedGraph.Configuration.ShowNoDataAnalyzedSegment"),
                                },
                            },
                        },
                    },
                },
                new CheckBox
                {
                    [!ToggleButton.IsCheckedProperty] = new Binding("SelectedGraph.Configuration.ShowDetailInfo"),
                    Content = "Show detail info in tooltips",
                    FontSize = 12,
                },
            },
        };

        // Row 0 holds the caption spanning both columns. Row 1 holds the combo in column 0 only,
        // so it takes half the width. Row 2 holds three hints stacked in the same cell. Each hint
        // is visible only when XAxisDisplayMode equals its own value, so at most one hint shows at
        // a time.
        var xAxisDisplay = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto"),
            ColumnDefinitions = new ColumnDefinitions("*,*"),
            RowSpacing = 2,
            Children =
            {
                new TextBlock
                {
                    Text = "X-Axis Display",
                    [Grid.ColumnProperty] = 0,
                    [Grid.ColumnSpanProperty] = 2,
                    [Grid.RowProperty] = 0,
                    Classes = { "textS" },
                    Foreground = new ImmutableSolidColorBrush(0xFF616161),
                },
                new ComboBox
                {
                    [!StyledElement.ThemeProperty] = new DynamicResourceExtension("CompactComboBoxTheme"),
                    ItemsSource = (IEnumerable?)new EnumValuesExtension { EnumType = typeof(XAxisDisplayMode) }.ProvideValue(null!),
                    [!SelectingItemsControl.SelectedItemProperty] = new Binding("SelectedGraph.Configuration.XAxisDisplayMode"),
                    [Grid.ColumnProperty] = 0,
                    [Grid.RowProperty] = 1,
                    Classes = { "input" },
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                },
                CreateHint("Time: Display timestamps", "SelectedGraph.Configuration.XAxisDisplayMode", XAxisDisplayMode.Time),
                CreateHint("Ring: Display ring numbers", "SelectedGraph.Configuration.XAxisDisplayMode", XAxisDisplayMode.Ring),
                CreateHint("Chainage: Display tunnel chainage in meters", "SelectedGraph.Configuration.XAxisDisplayMode", XAxisDisplayMode.Chainage),
            },
        };

        // The text box sits in column 0 of a "*,*" grid, leaving column 1 empty. This gives it the
        // same half width as the X-axis combo above it.
        var customName = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*"),
            ColumnSpacing = 4,
            RowDefinitions = new RowDefinitions("Auto,Auto"),
            RowSpacing = 2,
            Children =
            {
                new TextBlock
                {
                    Text = "Custom Name",
                    [Grid.ColumnProperty] = 0,
                    [Grid.ColumnSpanProperty] = 2,
                    [Grid.RowProperty] = 0,
                    Classes = { "textS" },
                    Foreground = new ImmutableSolidColorBrush(0xFF616161),
                },
                new TextBox
                {
                    [!TextBox.TextProperty] = new Binding("SelectedGraph.Configuration.XAxisCustomName"),
                    [Grid.ColumnProperty] = 0,
                    [Grid.RowProperty] = 1,
                    Classes = { "input" },
                },
            },
        };

        // Follows the same layout as xAxisDisplay: caption, half-width combo, then hints sharing
        // row 2. The combo's items come from calling ProvideValue on the extension directly, with
        // no service provider. The hint for Time appears together with the interval field, which
        // uses the same equality test on AggregationMode.
        var aggregationMode = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto"),
            ColumnDefinitions = new ColumnDefinitions("*,*"),
            RowSpacing = 5,
            Children =
            {
                new TextBlock
                {
                    [Grid.ColumnProperty] = 0,
                    [Grid.RowProperty] = 0,
                    Text = "Mode",
                    Classes = { "textS" },
                },
                new ComboBox
                {
                    [!StyledElement.ThemeProperty] = new DynamicResourceExtension("CompactComboBoxTheme"),
                    ItemsSource = (IEnumerable?)new EnumValuesExtension { EnumType = typeof(GraphAggregationMode) }.ProvideValue(null!),
                    [!SelectingItemsControl.SelectedItemProperty] = new Binding("SelectedGraph.Configuration.AggregationMode"),
                    [Grid.ColumnProperty] = 0,
                    [Grid.RowProperty] = 1,
                    Classes = { "input" },
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                },
                CreateHint("Auto: Automatically determines optimal aggregation", "SelectedGraph.Configuration.AggregationMode", GraphAggregationMode.Auto),
                CreateHint("Time: Aggregate data every N seconds", "SelectedGraph.Configuration.AggregationMode", GraphAggregationMode.Time),
            },
        };

        // Binds AggregationIntervalSeconds with limits from 1 to 3600 seconds in steps of 1.
        // FormatString "0" shows whole numbers only. The fixed 20-pixel height matches the "input"
        // boxes.
        var intervalUpDown = new NumericUpDown
        {
            [!NumericUpDown.ValueProperty] = new Binding("SelectedGraph.Configuration.AggregationIntervalSeconds"),
            Height = 20,
            Padding = new Thickness(4, 0, 4, 0),
            MinHeight = 20,
            Minimum = 1m,
            Maximum = 3600m,
            Increment = 1m,
            FormatString = "0",
            HorizontalAlignment = HorizontalAlignment.Stretch,
        };
        // Restyles the template parts of this one NumericUpDown. The selector matches a
        // ButtonSpinner whose spinner buttons are on the right, and the nested styles shrink that
        // spinner to the 20-pixel row height.
        intervalUpDown.Styles.Add(new Style(x => x.OfType<ButtonSpinner>().Class(":right"))
        {
            Setters =
            {
                new Setter(Layoutable.HeightProperty, 20d),
                new Setter(Layoutable.MinHeightProperty, 20d),
            },
            Children =
            {
                new Style(x => x.Nesting().Template().OfType<RepeatButton>())
                {
                    // The repeat buttons get no left border, so they meet the text part without a
                    // double line. A 15-pixel minimum width keeps them narrow.
                    Setters =
                    {
                        new Setter(Layoutable.MinWidthProperty, 15d),
                        new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0, 1, 1, 1)),
                    },
                    Children =
                    {
                        new Style(x => x.Nesting().Descendant().OfType<PathIcon>())
                        {
                            // Scales the arrow icons to 10×5 so they fit inside the 20-pixel-tall
                            // spinner.
                            Setters =
                            {
                                new Setter(Layoutable.WidthProperty, 10d),
                                new Setter(Layoutable.HeightProperty, 5d),
                            },
                        },
                        new Style(x => x.Nesting().Name("PART_DecreaseButton").Descendant().OfType<ContentPresenter>())
                        {
                            Setters =
                            {
                                new Setter(ContentPresenter.CornerRadiusProperty, new CornerRadius(0, 3, 3, 0)),
                            },
                        },
                    },
                },
                new Style(x => x.Nesting().Descendant().OfType<TextBox>())
                {
                    Setters =
                    {
                        new Setter(Layoutable.HeightProperty, 20d),
                        new Setter(Layoutable.MinHeightProperty, 20d),
                        new Setter(Layoutable.MarginProperty, new Thickness(0)),
                        new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(3, 0, 0, 3)),
                        new Setter(TemplatedControl.BorderBrushProperty, new ImmutableSolidColorBrush(0x99000000)),
                    },
                },
            },
        });

        // Visible only while AggregationMode equals GraphAggregationMode.Time. For Auto, the whole
        // interval field is hidden, while its bound value stays as it was.
        var aggregationInterval = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*"),
            [!Visual.IsVisibleProperty] = new Binding("SelectedGraph.Configuration.AggregationMode")
            {
                Converter = ObjectConverters.Equal,
                ConverterParameter = GraphAggregationMode.Time,
            },
            Children =
            {
                new StackPanel
                {
                    // Uses column 0 of a "*,*" grid, so the interval field is half width like the
                    // combos above it.
                    Spacing = 5,
                    [Grid.ColumnProperty] = 0,
                    Children =
                    {
                        new TextBlock
                        {
                            Text = "Interval (s):",
                            Classes = { "textS" },
                        },
                        intervalUpDown,
                    },
                },
            },
        };

        // The heading row is followed by a bordered card for the X axis. That card holds the
        // display mode, custom name, aggregation mode and interval sections. Below the card, an
        // ItemsControl adds one card per entry in SelectedGraph.YAxes, built by BuildYAxisTemplate
        // each time an item is realized.
        var axisConfiguration = new StackPanel
        {
            Spacing = 12,
            Children =
            {
                new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                    Children =
                    {
                        new TextBlock
                        {
                            [Grid.ColumnProperty] = 0,
                            Text = "Axis Configuration",
                            TextWrapping = TextWrapping.Wrap,
                            Classes = { "H2" },
                        },
                        new StackPanel
                        {
                            [Grid.ColumnProperty] = 1,
                            Orientation = Orientation.Horizontal,
                            Spacing = 4,
                            IsVisible = false,
                            Children =
                            {
                                new Button
                                {
                                    Content = "+ Left",
                                    Padding = new Thickness(6, 2, 6, 2),
                                    Classes = { "textS" },
                                },
                                new Button
                                {
                                    Content = "+ Right",
                                    Padding = new Thickness(6, 2, 6, 2),
                                    Classes = { "textS" },
                                },
                            },
                        },
                    },
                },
                new Border
                {
                    Background = new ImmutableSolidColorBrush(0xFFFFFFFF),
                    CornerRadius = new CornerRadius(4),
                    Padding = new Thickness(8),
                    Margin = new Thickness(0, 0, 0, 8),
                    BorderBrush = new ImmutableSolidColorBrush(0xFFE0E0E0),
                    BorderThickness = new Thickness(1),
                    Child = new StackPanel
                    {
                        Spacing = 6,
                        Children =
                        {
                            new Grid
                            {
                                // The title row of the X-axis card. Its "*,Auto" columns let the
                                // caption stretch and keep the right-hand button at its natural
                                // width.
                                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                                Children =
                                {
                                    new TextBlock
                                    {
                                        [Grid.ColumnProperty] = 0,
                                        Text = "X-Axis",
                                        Classes = { "H6" },
                                    },
                                    new Button
                                    {
                                        [Grid.ColumnProperty] = 1,
                                        Content = "Remove",
                                        IsVisible = false,
                                        Padding = new Thickness(4, 2, 4, 2),
                                        Classes = { "textS" },
                                    },
                                },
                            },
                            xAxisDisplay,
                            customName,
                            aggregationMode,
                            aggregationInterval,
                        },
                    },
                },
                new ItemsControl
                {
                    [!ItemsControl.ItemsSourceProperty] = new Binding("SelectedGraph.YAxes"),
                    ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildYAxisTemplate()),
                },
            },
        };

        // Rows are "Auto,*,Auto": heading, then the list of SelectedGraph.ReferenceLines, then the
        // add button. Adding goes through AddReferenceLineCommand on the DataContext. Removing, in
        // each item, goes through SelectedGraph.RemoveReferenceLineCommand instead.
        var referenceLines = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*,Auto"),
            RowSpacing = 10,
            Children =
            {
                new TextBlock
                {
                    // Wraps so the heading breaks onto more lines instead of being clipped when
                    // the left column is narrow.
                    [Grid.RowProperty] = 0,
                    Text = "Reference Lines",
                    TextWrapping = TextWrapping.Wrap,
                    Classes = { "H2" },
                },
                new ItemsControl
                {
                    [Grid.RowProperty] = 1,
                    [!ItemsControl.ItemsSourceProperty] = new Binding("SelectedGraph.ReferenceLines"),
                    ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildReferenceLineTemplate()),
                },
                new Button
                {
                    [Grid.RowProperty] = 2,
                    Content = "Add Reference Line",
                    [!Button.CommandProperty] = new Binding("AddReferenceLineCommand"),
                    Classes = { "standard", "Small", "Green" },
                    HorizontalAlignment = HorizontalAlignment.Right,
                },
            },
        };

        // Placed in column 0 of the "*,8,*" grid. Row 0 is graphSettings, through its own Grid.Row
        // of 0. Row 1 takes the remaining height with a ScrollViewer, so the axis and reference
        // line sections scroll while the settings above stay fixed.
        var leftColumn = new Grid
        {
            [Grid.ColumnProperty] = 0,
            RowDefinitions = new RowDefinitions("Auto,*,Auto"),
            RowSpacing = 16,
            Children =
            {
                graphSettings,
                new ScrollViewer
                {
                    [Grid.RowProperty] = 1,
                    Content = new StackPanel
                    {
                        Children =
                        {
                            axisConfiguration,
                            referenceLines,
                        },
                    },
                },
            },
        };

        // Sits in column 1, row 0, next to the search box. Its caption is a Run whose text comes
        // from MatchAllWords through the AND/OR converter. Clicking the toggle flips MatchAllWords
        // through the IsChecked binding, and the caption follows.
        var matchAllToggle = new ToggleButton
        {
            [Grid.ColumnProperty] = 1,
            [Grid.RowProperty] = 0,
            [!ToggleButton.IsCheckedProperty] = new Binding("MatchAllWords"),
            Padding = new Thickness(8, 4, 8, 4),
            MinWidth = 50,
            Content = new TextBlock
            {
                Classes = { "textS" },
                FontWeight = FontWeight.SemiBold,
                Inlines = new InlineCollection
                {
                    new Run
                    {
                        // One-way because the text is only derived from the flag. For example,
                        // MatchAllWords true shows "AND", and false shows "OR".
                        [!Run.TextProperty] = new Binding("MatchAllWords") { Converter = boolToAndOrConverter, Mode = BindingMode.OneWay },
                    },
                },
            },
        };
        // The tooltip is set by two styles with opposite selectors on the :checked pseudo-class.
        // The tip therefore follows the toggle state without a binding or converter.
        matchAllToggle.Styles.Add(new Style(x => x.OfType<ToggleButton>().Class(":checked"))
        {
            Setters = { new Setter(ToolTip.TipProperty, "Show only items that match every word you type") },
        });
        matchAllToggle.Styles.Add(new Style(x => x.OfType<ToggleButton>().Not(y => y.Class(":checked")))
        {
            Setters = { new Setter(ToolTip.TipProperty, "Show items that match any of the words you type") },
        });

        // Sits in column 0, row 1, under the search box. It binds ShowBits both ways and uses the
        // same two-style tooltip switch as the match-all toggle.
        var showBitsToggle = new ToggleButton
        {
            [Grid.ColumnProperty] = 0,
            [Grid.RowProperty] = 1,
            [!ToggleButton.IsCheckedProperty] = new Binding("ShowBits"),
            Padding = new Thickness(8, 4, 8, 4),
            MinWidth = 50,
            Content = new TextBlock
            {
                Text = "Show Bits",
                Classes = { "textS" },
                FontWeight = FontWeight.SemiBold,
            },
        };
        showBitsToggle.Styles.Add(new Style(x => x.OfType<ToggleButton>().Class(":checked"))
        {
            Setters = { new Setter(ToolTip.TipProperty, "Show data points with type bool") },
        });
        showBitsToggle.Styles.Add(new Style(x => x.OfType<ToggleButton>().Not(y => y.Class(":checked")))
        {
            Setters = { new Setter(ToolTip.TipProperty, "Do not show data points with type bool") },
        });

        // The list shows FilteredDataPoints on a fully transparent background with no border.
        // Multiple|Toggle lets a click add or remove an item from the ListBox selection without
        // modifier keys. The visible tick, however, is each item's own IsSelected checkbox. The
        // items panel is a plain StackPanel, so every item is realized and scrolling is left to
        // the enclosing ScrollViewer.
        var dataPointsList = new ListBox
        {
            [!ItemsControl.ItemsSourceProperty] = new Binding("FilteredDataPoints"),
            Background = new ImmutableSolidColorBrush(0x00FFFFFF),
            BorderThickness = new Thickness(0),
            Margin = new Thickness(6),
            SelectionMode = SelectionMode.Multiple | SelectionMode.Toggle,
            ItemsPanel = new FuncTemplate<Panel?>(() => BuildDataPointsItemsPanel()),
            ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildDataPointTemplate()),
        };
        // Removes the item padding and background and puts 6 pixels between items, so each item's
        // own grey card is the only visible frame.
        dataPointsList.Styles.Add(new Style(x => x.OfType<ListBoxItem>())
        {
            Setters =
            {
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 0, 6)),
                new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFF)),
            },
        });
        // Keeps the selected state from painting a highlight. ListBox selection therefore gives no
        // visual cue, and only the bound checkbox shows whether a data point is ticked.
        dataPointsList.Styles.Add(new Style(x => x.OfType<ListBoxItem>().Class(":selected").Template().OfType<ContentPresenter>())
        {
            Setters = { new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFF)) },
        });
        // Does the same for pointer hover, so moving the mouse over an item does not change its
        // background.
        dataPointsList.Styles.Add(new Style(x => x.OfType<ListBoxItem>().Class(":pointerover").Template().OfType<ContentPresenter>())
        {
            Setters = { new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFF)) },
        });

        // Placed in column 2 of the "*,8,*" grid. Rows are "Auto,Auto,*": heading with a count
        // badge, then search and toggles, then the list area, which takes the remaining height.
        var rightColumn = new Grid
        {
            [Grid.ColumnProperty] = 2,
            RowDefinitions = new RowDefinitions("Auto,Auto,*"),
            RowSpacing = 12,
            Children =
            {
                new Grid
                {
                    // The badge binds FilteredDataPoints.Count, so it shows how many items the
                    // list currently holds, not how many are ticked.
                    [Grid.RowProperty] = 0,
                    ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                    Margin = new Thickness(0, 0, 0, 8),
                    Children =
                    {
                        new TextBlock
                        {
                            [Grid.ColumnProperty] = 0,
                            Text = "Data Points",
                            Classes = { "H2" },
                            FontWeight = FontWeight.Bold,
                            VerticalAlignment = VerticalAlignment.Center,
                        },
                        new Border
                        {
                            [Grid.ColumnProperty] = 1,
                            Background = new ImmutableSolidColorBrush(0xFFE3F2FD),
                            CornerRadius = new CornerRadius(12),
                            Padding = new Thickness(6, 2, 6, 2),
                            Child = new TextBlock
                            {
                                [!TextBlock.TextProperty] = new Binding("FilteredDataPoints.Count"),
                                Classes = { "label" },
                                FontWeight = FontWeight.SemiBold,
                                Foreground = new ImmutableSolidColorBrush(0xFF1976D2),
                            },
                        },
                    },
                },
                new Grid
                {
                    [Grid.RowProperty] = 1,
                    ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                    RowDefinitions = new RowDefinitions("*,Auto"),
                    Children =
                    {
                        new TextBox
                        {
                            // Writes SearchText both ways and nothing else. The list below shows
                            // whatever FilteredDataPoints holds after that text changes. The
                            // TextBox fills column 0, row 0, and the two toggles take the Auto
                            // column and the second row.
                            [Grid.ColumnProperty] = 0,
                            [Grid.RowProperty] = 0,
                            Classes = { "label" },
                            [!TextBox.TextProperty] = new Binding("SearchText"),
                            Watermark = "Search by ID, name, unit...",
                            InnerLeftContent = new PathIcon
                            {
                                Data = Geometry.Parse("M15.5 14h-.79l-.28-.27a6.5 6.5 0 0 0 1.48-5.34c-.47-2.78-2.79-5-5.59-5.34a6.505 6.505 0 0 0-7.27 7.27c.34 2.8 2.56 5.12 5.34 5.59a6.5 6.5 0 0 0 5.34-1.48l.27.28v.79l4.25 4.25c.41.41 1.08.41 1.49 0 .41-.41.41-1.08 0-1.49L15.5 14zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z"),
                                Width = 14,
                                Height = 14,
                                Margin = new Thickness(6, 0, 0, 0),
                                Foreground = new ImmutableSolidColorBrush(0xFF757575),
                            },
                        },
                        matchAllToggle,
                        showBitsToggle,
                    },
                },
                new Border
                {
                    [Grid.RowProperty] = 2,
                    Background = new ImmutableSolidColorBrush(0xFFFFFFFF),
                    CornerRadius = new CornerRadius(4),
                    BorderBrush = new ImmutableSolidColorBrush(0xFFE0E0E0),
                    BorderThickness = new Thickness(1),
                    Child = new Grid
                    {
                        Children =
                        {
                            new ScrollViewer
                            {
                                // The list and the loading panel occupy the same grid cell. One
                                // binds IsLoadingTags and the other binds its negation
                                // "!IsLoadingTags", so exactly one of them is visible for any
                                // value of that flag.
                                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                                [!Visual.IsVisibleProperty] = new Binding("!IsLoadingTags"),
                                Content = dataPointsList,
                            },
                            new StackPanel
                            {
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Center,
                                Spacing = 12,
                                [!Visual.IsVisibleProperty] = new Binding("IsLoadingTags"),
                                Children =
                                {
                                    new ProgressBar
                                    {
                                        // Indeterminate, so the bar animates without any progress
                                        // value. The view model only needs to flip IsLoadingTags.
                                        IsIndeterminate = true,
                                        Width = 150,
                                        Height = 4,
                                    },
                                    new TextBlock
                                    {
                                        Text = "Loading tags...",
                                        Foreground = new ImmutableSolidColorBrush(0xFF757575),
                                        HorizontalAlignment = HorizontalAlignment.Center,
                                    },
                                },
                            },
                        },
                    },
                },
            },
        };

        // The outer border rounds only its bottom-left corner, by 15 pixels. The grid rows are
        // "Auto,*,Auto": the header takes row 0, and the two-column body takes row 1 with a
        // 12-pixel margin. The 8-pixel middle column acts as the gap between the columns.
        Content = new Border
        {
            Background = new ImmutableSolidColorBrush(0xFFFFFFFF),
            CornerRadius = new CornerRadius(0, 0, 0, 15),
            Child = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,*,Auto"),
                Children =
                {
                    header,
                    new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions("*,8,*"),
                        [Grid.RowProperty] = 1,
                        Margin = new Thickness(12),
                        Children =
                        {
                            leftColumn,
                            rightColumn,
                        },
                    },
                },
            },
        };

        // A fresh NameScope is attached to this control, with the panel registered as "Root". Name
        // lookups that reach this scope from inside the built tree can then find the panel itself.
        var nameScope = new NameScope();
        nameScope.Register("Root", this);
        NameScope.SetNameScope(this, nameScope);
        // Complete marks the scope as fully populated once "Root" has been registered.
        nameScope.Complete();
    }

    /// <summary>
    /// Every hint is placed in row 2, spanning both columns, so all hints for one setting share a
    /// cell. For example, with ConverterParameter Ring, ObjectConverters.Equal makes the Ring hint
    /// visible only while the bound mode is Ring, and the Time and Chainage hints stay hidden.
    /// </summary>
    private static TextBlock CreateHint(string text, string modePath, object mode)
    {
        return new TextBlock
        {
            Text = text,
            [Grid.ColumnProperty] = 0,
            [Grid.ColumnSpanProperty] = 2,
            [Grid.RowProperty] = 2,
            Classes = { "textS" },
            Foreground = new ImmutableSolidColorBrush(0xFF808080),
            TextWrapping = TextWrapping.Wrap,
            [!Visual.IsVisibleProperty] = new Binding(modePath)
            {
                Converter = ObjectConverters.Equal,
                ConverterParameter = mode,
            },
        };
    }

    /// <summary>
    /// Colours offered for reference lines: their default red, then the series palette.
    /// </summary>
    private static readonly string[] ReferenceLineColors = new[] { "#FF0000" }.Concat(CustomTabViewModel.Palette).ToArray();

    /// <summary>
    /// Value times the parameter (a number or numeric text; 1 without one).
    /// </summary>
    private static IValueConverter CreateScaleConverter()
    {
        // A null parameter multiplies by 1 and leaves the value unchanged. A text parameter is
        // parsed with the invariant culture, so its decimal separator must be '.'. For example,
        // value 10 with parameter "0.5" gives 5.
        return new FuncValueConverter<double, object?, double>((value, parameter) =>
            value * (parameter == null ? 1d : System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture)));
    }

    /// <summary>
    /// True shows "AND" (every word must match), false "OR".
    /// </summary>
    private static IValueConverter CreateBoolToAndOrConverter()
    {
        // FuncValueConverter only supplies the forward direction, which is why the Run binding
        // that uses it is one-way.
        return new FuncValueConverter<bool, string>(matchAll => matchAll ? "AND" : "OR");
    }

    private static IValueConverter CreateNullableDoubleConverter() => new NullableDoubleConverter();

    /// <summary>
    /// A double? shown as text; empty text means no value. Text that is no number is refused
    /// (a binding error), so the value keeps its last state.
    /// </summary>
    private sealed class NullableDoubleConverter : IValueConverter
    {
        /// <summary>
        /// Only a boxed double becomes text. Null, meaning no limit, or any other value becomes an
        /// empty string, so the box shows its "Auto" watermark. The number is formatted with the
        /// binding's culture, so 2.5 shows as "2,5" under a culture with a decimal comma.
        /// </summary>
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            return value is double number ? number.ToString(culture) : string.Empty;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // A non-string value becomes null here and is then treated like empty text.
            var text = value as string;
            // Empty or whitespace-only text clears the limit. Returning null sets the double?
            // source to no value instead of raising an error.
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            // Parses with the same culture Convert used, so a displayed value reads back
            // unchanged. NumberStyles.Float allows a sign, a decimal point, an exponent and
            // surrounding spaces, but not thousands separators. For example, "1e3" gives 1000, and
            // "12abc" produces the data validation error.
            return double.TryParse(text, NumberStyles.Float, culture, out var number)
                ? number
                : new BindingNotification(new FormatException(NotANumber(text)), BindingErrorType.DataValidationError);
        }

        /// <summary>
        /// Builds the one message shared by ConvertBack and by the error converter in
        /// WithNumberMessage. For example, "abc" gives "'abc' is not a number.".
        /// </summary>
        public static string NotANumber(string? text) => $"'{text}' is not a number.";
    }

    /// <summary>
    /// The binding reports a refused text as its own cast error; the field shows the converter's message instead.
    /// </summary>
    private static TextBox WithNumberMessage(TextBox box)
    {
        // The error converter ignores the error object it receives and reads box.Text when the
        // error is shown. The message therefore always quotes what the user typed in this box. It
        // returns the box so the call can wrap a TextBox initializer inline.
        DataValidationErrors.SetErrorConverter(box, _ => NullableDoubleConverter.NotANumber(box.Text));
        return box;
    }

    /// <summary>
    /// The caption for the left column of a label/field grid. Vertical centring lines it up with
    /// the 20-pixel input beside it.
    /// </summary>
    private static TextBlock CreateLabel(string text, int column, int row) => new()
    {
        Text = text,
        [Grid.ColumnProperty] = column,
        [Grid.RowProperty] = row,
        Classes = { "textS" },
        Foreground = new ImmutableSolidColorBrush(0xFF616161),
        VerticalAlignment = VerticalAlignment.Center,
    };

    /// <summary>
    /// Items are hex colour strings, each drawn as a 14×14 swatch. A string that Color.TryParse
    /// rejects gets a null background, so nothing is drawn for it. The selection binds path both
    /// ways, so picking a swatch writes its hex string back.
    /// </summary>
    private static ComboBox CreateColorComboBox(IEnumerable colors, string path) => new()
    {
        [!StyledElement.ThemeProperty] = new DynamicResourceExtension("CompactComboBoxTheme"),
        ItemsSource = colors,
        [!SelectingItemsControl.SelectedItemProperty] = new Binding(path),
        Classes = { "input" },
        MinWidth = 52,
        ItemTemplate = new FuncDataTemplate<string>((hex, _) => new Border
        {
            Width = 14,
            Height = 14,
            CornerRadius = new CornerRadius(2),
            Background = Color.TryParse(hex, out var color) ? new ImmutableSolidColorBrush(color) : null,
        }),
    };

    /// <summary>
    /// One Y axis (AxisConfiguration): name and optional min/max limits; an empty name keeps the
    /// units of its tags.
    /// </summary>
    private Control BuildYAxisTemplate()
    {
        // Read from this control's Resources, which is why this builder is an instance method. It
        // runs once for each Y-axis item that gets realized.
        var nullableDoubleConverter = (IValueConverter)Resources["NullableDoubleConverter"]!;
        return new Border
        {
            Background = new ImmutableSolidColorBrush(0xFFFFFFFF),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(8),
            Margin = new Thickness(0, 0, 0, 8),
            BorderBrush = new ImmutableSolidColorBrush(0xFFE0E0E0),
            BorderThickness = new Thickness(1),
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*"),
                RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto"),
                ColumnSpacing = 6,
                RowSpacing = 4,
                Children =
                {
                    new TextBlock
                    {
                        // Row 0 shows DisplayName across both columns as the card title. Rows 1 to
                        // 3 pair a label in the Auto column with a field in the stretching column.
                        [!TextBlock.TextProperty] = new Binding("DisplayName"),
                        [Grid.ColumnSpanProperty] = 2,
                        Classes = { "H6" },
                    },
                    CreateLabel("Name", 0, 1),
                    new TextBox
                    {
                        [!TextBox.TextProperty] = new Binding("CustomName"),
                        [Grid.ColumnProperty] = 1,
                        [Grid.RowProperty] = 1,
                        Watermark = "Units of the tags",
                        Classes = { "input" },
                    },
                    CreateLabel("Min", 0, 2),
                    WithNumberMessage(new TextBox
                    {
                        [!TextBox.TextProperty] = new Binding("MinLimit") { Converter = nullableDoubleConverter },
                        [Grid.ColumnProperty] = 1,
                        [Grid.RowProperty] = 2,
                        Watermark = "Auto",
                        Classes = { "input" },
                    }),
                    CreateLabel("Max", 0, 3),
                    WithNumberMessage(new TextBox
                    {
                        [!TextBox.TextProperty] = new Binding("MaxLimit") { Converter = nullableDoubleConverter },
                        [Grid.ColumnProperty] = 1,
                        [Grid.RowProperty] = 3,
                        Watermark = "Auto",
                        Classes = { "input" },
                    }),
                },
            },
        };
    }

    /// <summary>
    /// One reference line (ReferenceLineSettings): shown or not, label, value, axis, colour, remove.
    /// </summary>
    private Control BuildReferenceLineTemplate()
    {
        // The grid has three rows: the enabled checkbox, label box and remove button; then the
        // value; then the axis and colour choosers. The remove button's DataContext is the
        // reference line itself. It therefore finds the enclosing CustomGraphSettingsPanel to
        // reach the graph's remove command and passes the line itself ("."), as the parameter.
        return new Border
        {
            Background = new ImmutableSolidColorBrush(0xFFFFFFFF),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(8),
            Margin = new Thickness(0, 0, 0, 6),
            BorderBrush = new ImmutableSolidColorBrush(0xFFE0E0E0),
            BorderThickness = new Thickness(1),
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                RowDefinitions = new RowDefinitions("Auto,Auto,Auto"),
                ColumnSpacing = 6,
                RowSpacing = 4,
                Children =
                {
                    new CheckBox
                    {
                        // Binds the line's own IsEnabled flag, not the control's enabled state.
                        // Unticking it leaves every field of the line editable.
                        [!ToggleButton.IsCheckedProperty] = new Binding("IsEnabled"),
                        [ToolTip.TipProperty] = "Show this line",
                    },
                    new TextBox
                    {
                        [!TextBox.TextProperty] = new Binding("Label"),
                        [Grid.ColumnProperty] = 1,
                        Watermark = "Label",
                        Classes = { "input" },
                    },
                    new Button
                    {
                        Content = "✕",
                        [Grid.ColumnProperty] = 2,
                        Padding = new Thickness(6, 0, 6, 0),
                        Classes = { "textS" },
                        [!Button.CommandProperty] = new Binding("DataContext.SelectedGraph.RemoveReferenceLineCommand")
                        {
                            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(CustomGraphSettingsPanel) },
                        },
                        [!Button.CommandParameterProperty] = new Binding("."),
                        [ToolTip.TipProperty] = "Remove reference line",
                    },
                    CreateLabel("Value", 0, 1),
                    new TextBox
                    {
                        [!TextBox.TextProperty] = new Binding("Value"),
                        [Grid.ColumnProperty] = 1,
                        [Grid.ColumnSpanProperty] = 2,
                        [Grid.RowProperty] = 1,
                        Classes = { "input" },
                    },
                    CreateLabel("Axis", 0, 2),
                    new StackPanel
                    {
                        [Grid.ColumnProperty] = 1,
                        [Grid.ColumnSpanProperty] = 2,
                        [Grid.RowProperty] = 2,
                        Orientation = Orientation.Horizontal,
                        Spacing = 6,
                        Children =
                        {
                            new ComboBox
                            {
                                // Offers the same static axis list that data points use. The
                                // colour combo beside it offers ReferenceLineColors, which starts
                                // with red followed by the palette.
                                [!StyledElement.ThemeProperty] = new DynamicResourceExtension("CompactComboBoxTheme"),
                                ItemsSource = ReferenceLineSettings.AvailableAxesStatic,
                                [!SelectingItemsControl.SelectedItemProperty] = new Binding("Axis"),
                                Classes = { "input" },
                                MinWidth = 70,
                            },
                            CreateColorComboBox(ReferenceLineColors, "StrokeColor"),
                        },
                    },
                },
            },
        };
    }

    /// <summary>
    /// A plain StackPanel, so every filtered item is created at once instead of being virtualized.
    /// </summary>
    private static Panel BuildDataPointsItemsPanel() => new StackPanel();

    /// <summary>
    /// One data point (SelectablePlcDataTag): ticked or not, name, description, id and unit, its
    /// axis and its colour.
    /// </summary>
    private static Control BuildDataPointTemplate()
    {
        // Static because it needs no resources. Row 0 holds the checkbox and two text lines. Row 1
        // holds the axis and colour choosers, which show only while the item is ticked.
        return new Border
        {
            Background = new ImmutableSolidColorBrush(0xFFF7F7F7),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(6, 4, 6, 4),
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*"),
                RowDefinitions = new RowDefinitions("Auto,Auto"),
                ColumnSpacing = 6,
                Children =
                {
                    new CheckBox
                    {
                        // Two-way on the item's IsSelected. The same flag drives the visibility of
                        // both choosers in row 1, so ticking a data point reveals its axis and
                        // colour settings.
                        [!ToggleButton.IsCheckedProperty] = new Binding("IsSelected"),
                        VerticalAlignment = VerticalAlignment.Center,
                    },
                    new StackPanel
                    {
                        [Grid.ColumnProperty] = 1,
                        Children =
                        {
                            new TextBlock
                            {
                                // Shows the description in bold on the first line. The second line
                                // joins three bound fields with " · " separators, in the order ID,
                                // name, unit. Both lines trim with an ellipsis instead of
                                // wrapping.
                                [!TextBlock.TextProperty] = new Binding("TagDesc"),
                                Classes = { "textS" },
                                FontWeight = FontWeight.SemiBold,
                                TextTrimming = TextTrimming.CharacterEllipsis,
                            },
                            new TextBlock
                            {
                                Classes = { "textS" },
                                Foreground = new ImmutableSolidColorBrush(0xFF757575),
                                TextTrimming = TextTrimming.CharacterEllipsis,
                                Inlines = new InlineCollection
                                {
                                    new Run { [!Run.TextProperty] = new Binding("TagID") },
                                    new Run { Text = " · " },
                                    new Run { [!Run.TextProperty] = new Binding("TagName") },
                                    new Run { Text = " · " },
                                    new Run { [!Run.TextProperty] = new Binding("TagUnit") },
                                },
                            },
                        },
                    },
                    // Axis and colour sit in a row under the name, so a ticked data point keeps its name.
                    new ComboBox
                    {
                        [Grid.RowProperty] = 1,
                        [Grid.ColumnSpanProperty] = 2,
                        [!StyledElement.ThemeProperty] = new DynamicResourceExtension("CompactComboBoxTheme"),
                        ItemsSource = ReferenceLineSettings.AvailableAxesStatic,
                        [!SelectingItemsControl.SelectedItemProperty] = new Binding("SelectedAxisId"),
                        [!Visual.IsVisibleProperty] = new Binding("IsSelected"),
                        Classes = { "input" },
                        MinWidth = 64,
                        HorizontalAlignment = HorizontalAlignment.Left,
                        VerticalAlignment = VerticalAlignment.Center,
                    },
                    new Border
                    {
                        [Grid.RowProperty] = 1,
                        [Grid.ColumnSpanProperty] = 2,
                        [!Visual.IsVisibleProperty] = new Binding("IsSelected"),
                        HorizontalAlignment = HorizontalAlignment.Right,
                        VerticalAlignment = VerticalAlignment.Center,
                        Child = CreateColorComboBox(CustomTabViewModel.Palette, "SelectedColor"),
                    },
                },
            },
        };
    }
}
