/*
 * Builds the whole dashboard screen in code: a three-row, two-column grid holding a header, a
 * sidebar or its spacer, the page content and height spacers, all wrapped in a scope that forces
 * the light theme. Helper methods each return one placed region, and smaller factories create the
 * inputs, labels, overlays and item templates inside those regions. Nearly every visible value,
 * visibility, column span and command comes from bindings against the inherited DataContext, so
 * the view model drives what is shown. Sizes that follow the window come from one binding helper
 * that reads the enclosing Window's client size through a shared scale converter. Converters must
 * exist before the regions are built, and the name scope can only be filled once the tabs scroll
 * viewer has been created.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.Immutable;
using Avalonia.Platform;
using Avalonia.Styling;
using SellaTra.Presentation.Controls;
using SellaTra.Presentation.Converters;
using Material.Icons;
using Material.Icons.Avalonia;

namespace SellaTra.Presentation.Views.Dashboard
{
    public partial class DashboardView : UserControl
    {
        /// <summary>
        /// Colors are ARGB, with the top byte as alpha: 0x00FFFFFF is fully transparent white, used
        /// as a transparent background rather than none, and the two brushes below are fully
        /// opaque.
        /// </summary>
        private static readonly IBrush TransparentWhite = new ImmutableSolidColorBrush(0x00FFFFFF);
        private static readonly IBrush Black = new ImmutableSolidColorBrush(0xFF000000);
        private static readonly IBrush AccentGray = new ImmutableSolidColorBrush(0xFF484B47);

        /// <summary>
        /// The converters are kept in fields as well as in Resources, so bindings built in code can
        /// use these same instances directly. They must be assigned before any builder runs, or the
        /// bindings built in TotalPanel and WindowSizeBinding would get a null converter.
        /// </summary>
        private IValueConverter _numberFormatConverter;
        private IValueConverter _scaleConverter;

        /// <summary>
        /// Assigned only in BuildTabsPanel and registered by name afterwards in
        /// InitializeComponent; it stays null until the header has been built.
        /// </summary>
        internal ScrollViewer TabsScrollViewer;

        /// <summary>
        /// The view is built in code (no markup); its DataContext is the DashboardViewModel.
        /// </summary>
        public DashboardView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The steps run in a required order: converters and resources first, because the builders
        /// read them; then the grid regions; the name scope last, because TabsScrollViewer only
        /// exists after BuildHeader has called BuildTabsPanel. Rows are weighted 1 to 5 for header
        /// against content, and the Auto third row gets its height from BuildHeightSpacer. Column 0
        /// takes the remaining width, and the Auto column 1 is as wide as the sidebar or the spacer
        /// that stands in for it.
        /// </summary>
        private void InitializeComponent()
        {
            Name = "DashboardRoot";

            _numberFormatConverter = new NumberFormatConverter();
            _scaleConverter = new ScaleConverter();
            Resources.Add("StringToBitmapConverter", new StringToBitmapConverter());
            Resources.Add("NumberFormatConverter", _numberFormatConverter);
            Resources.Add("ScaleConverter", _scaleConverter);

            Styles.Add(new Style(x => x.OfType<NumericUpDown>())
            {
                Setters =
                {
                    new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                    new Setter(NumericUpDown.VerticalContentAlignmentProperty, VerticalAlignment.Center),
                    new Setter(NumericUpDown.HorizontalContentAlignmentProperty, HorizontalAlignment.Center)
                }
            });

            var mainGrid = new Grid
            {
                RowDefinitions = new RowDefinitions("*,5*,Auto"),
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                Background = new ImmutableSolidColorBrush(0xFFEBEBEB)
            };
            mainGrid.Children.Add(BuildHeader());
            mainGrid.Children.Add(BuildSideSpacer());
            mainGrid.Children.Add(BuildSidePanel());
            mainGrid.Children.Add(BuildContent());
            mainGrid.Children.Add(BuildHeightSpacer(2));

            Content = new ThemeVariantScope
            {
                RequestedThemeVariant = ThemeVariant.Light,
                Child = mainGrid
            };

            var nameScope = new NameScope();
            nameScope.Register("DashboardRoot", this);
            nameScope.Register("TabsScrollViewer", TabsScrollViewer);
            NameScope.SetNameScope(this, nameScope);
            nameScope.Complete();
        }

        /// <summary>
        /// Sets the Grid.Row and Grid.Column attached values and returns the same control with its
        /// own type, so a control can be created, placed and then bound in one expression.
        /// </summary>
        private static T Place<T>(T control, int row, int column) where T : Control
        {
            Grid.SetRow(control, row);
            Grid.SetColumn(control, column);
            return control;
        }

        /// <summary>
        /// Binds to ClientSize.Width or ClientSize.Height of the nearest ancestor Window and passes
        /// that value, with the factor string as converter parameter, to the shared scale
        /// converter; the bound size therefore updates as the window is resized. The factor stays a
        /// string, for example "0.25" for the sidebar width or "0.07" for the spacer heights.
        /// </summary>
        private Binding WindowSizeBinding(string dimension, string factor)
        {
            return new Binding("ClientSize." + dimension)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) },
                Converter = _scaleConverter,
                ConverterParameter = factor
            };
        }

        /// <summary>
        /// Header row layout: the logo goes in the first Auto column, the filter panel in the
        /// second, and the tabs in the star column, which takes the rest of the width.
        /// </summary>
        private Control BuildHeader()
        {
            var headerGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*"),
                VerticalAlignment = VerticalAlignment.Stretch
            };
            headerGrid.Children.Add(BuildLogo());
            headerGrid.Children.Add(BuildFilterPanel());
            headerGrid.Children.Add(BuildTabsPanel());

            // The border sits in cell (0,0). Binding its ColumnSpan to HeaderColumnSpan lets the
            // view model stretch the header over the sidebar column too when the span is 2.
            // ClipToBounds stops overflowing header content from drawing outside the border.
            var header = Place(new Border
            {
                ClipToBounds = true,
                Background = TransparentWhite,
                Padding = new Thickness(15, 0, 15, 0),
                Child = headerGrid
            }, 0, 0);
            header.Bind(Grid.ColumnSpanProperty, new Binding("HeaderColumnSpan"));
            return header;
        }

        private Control BuildLogo()
        {
            var rotation = new RotateTransform();
            // The stream is disposed when the method returns, after the Bitmap has been
            // constructed from it.
            using var logoStream = AssetLoader.Open(new Uri("avares://SellaTra/Presentation/Assets/logo_gr.png"));
            var logo = new Image
            {
                Source = new Bitmap(logoStream),
                Width = 60,
                Height = 60,
                Margin = new Thickness(0, 15, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Center,
                RenderTransform = rotation
            };
            // High-quality interpolation makes the image resample smoothly when it is rotated and
            // fitted to 60 by 60.
            RenderOptions.SetBitmapInterpolationMode(logo, BitmapInterpolationMode.HighQuality);
            // The angle is bound through the logo's DataContext, since a RotateTransform is not part
            // of the visual tree and cannot find a DataContext by itself.
            rotation.Bind(RotateTransform.AngleProperty, new Binding("DataContext.LogoRotationAngle") { Source = logo });

            // The caption has the same 60 width as the logo and wraps, so a long version text
            // breaks into lines under the logo instead of widening the 93-wide column.
            var caption = new TextBlock
            {
                Foreground = Black,
                Width = 60,
                HorizontalAlignment = HorizontalAlignment.Center,
                TextAlignment = TextAlignment.Center,
                TextWrapping = TextWrapping.Wrap
            };
            caption.Classes.Add("textL");
            caption.Bind(TextBlock.TextProperty, new Binding("VersionText"));

            var panel = new StackPanel
            {
                Orientation = Orientation.Vertical,
                Spacing = 6,
                Width = 93,
                Children = { logo, caption }
            };
            Grid.SetColumn(panel, 0);
            return panel;
        }

        /// <summary>
        /// The filter grid has five rows and four columns, with the first column weighted 3 against
        /// 2 for each of the others. Row 0 holds the project name and the date navigation. Rows 1
        /// to 4 cover date, time or shift, rings and chainage, with From in column 1 and To in
        /// column 2. Column 3 carries the TOTAL heading in row 1 and the hours, rings and meters
        /// totals in rows 2 to 4.
        /// </summary>
        private Control BuildFilterPanel()
        {
            var filterGrid = new Grid
            {
                RowDefinitions = new RowDefinitions("*,*,*,*,*"),
                ColumnDefinitions = new ColumnDefinitions("3*,2*,2*,2*"),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch
            };
            // While IsFilterLoading is true the whole grid is disabled, so no input can change
            // while the overlay added below is shown; the '!' in the path negates the bound
            // boolean.
            filterGrid.Bind(InputElement.IsEnabledProperty, new Binding("!IsFilterLoading"));
            // This NumericUpDown style is scoped to this grid, so it affects only the rings and
            // chainage inputs. It adds to the view-wide NumericUpDown style set in
            // InitializeComponent.
            filterGrid.Styles.Add(BuildFilterInputStyle());

            // The title in cell (0,0) shows the selected project's name and shows nothing while
            // SelectedProject is null.
            var title = Place(new TextBlock { FontSize = 18, FontWeight = FontWeight.Bold }, 0, 0);
            title.Bind(TextBlock.TextProperty, new Binding("SelectedProject.Name"));
            filterGrid.Children.Add(title);

            // The fixed 26-wide middle column holds the refresh button between the FROM and TO
            // labels; both arrow buttons send their parameter to the same NavigateDateCommand.
            var navigation = Place(new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,26,*,Auto") }, 0, 1);
            // The navigation spans columns 1 and 2, so its row runs above both the From and the To
            // inputs.
            Grid.SetColumnSpan(navigation, 2);
            navigation.Children.Add(NavigationButton("◀", "previous", 0));
            navigation.Children.Add(BoldLabel("FROM", 0, 1, true));
            navigation.Children.Add(BuildRefreshButton());
            navigation.Children.Add(BoldLabel("TO", 0, 3, true));
            navigation.Children.Add(NavigationButton("▶", "next", 4));
            filterGrid.Children.Add(navigation);

            filterGrid.Children.Add(BoldLabel("DATE", 1, 0, false));
            filterGrid.Children.Add(DateInput(1, "FromDate"));
            filterGrid.Children.Add(DateInput(2, "ToDate"));
            filterGrid.Children.Add(BoldLabel("TOTAL", 1, 3, true));

            // Shift presets sit in the label column of the time row; picking one writes
            // SelectedShift, and each item is shown by its DisplayName. The 18 to 22 height range
            // matches the pickers and numeric inputs, so the rows line up.
            var presets = Place(new ComboBox
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 2, 0),
                MinHeight = 18,
                MaxHeight = 22,
                Padding = new Thickness(4, 0, 4, 0),
                DisplayMemberBinding = new Binding("DisplayName")
            }, 2, 0);
            presets.Bind(ItemsControl.ItemsSourceProperty, new Binding("Shifts"));
            presets.Bind(ComboBox.SelectedItemProperty, new Binding("SelectedShift"));
            filterGrid.Children.Add(presets);

            filterGrid.Children.Add(TimeInput(1, "FromTime"));
            filterGrid.Children.Add(TimeInput(2, "ToTime"));
            // The hours and meters totals pass through the number format converter, while the
            // rings total is bound as it is. Only the meters total leaves its two texts without
            // vertical centering.
            filterGrid.Children.Add(TotalPanel(2, "TotalHoursValue", true, "TotalHoursUnit", true));

            filterGrid.Children.Add(BoldLabel("RINGS", 3, 0, false));
            filterGrid.Children.Add(RangeInput(3, 1, "FromRings", false));
            filterGrid.Children.Add(RangeInput(3, 2, "ToRings", false));
            filterGrid.Children.Add(TotalPanel(3, "TotalRingsValue", false, "TotalRingsUnit", true));

            filterGrid.Children.Add(BoldLabel("CHAINAGE", 4, 0, false));
            filterGrid.Children.Add(RangeInput(4, 1, "FromChainage", true));
            filterGrid.Children.Add(RangeInput(4, 2, "ToChainage", true));
            filterGrid.Children.Add(TotalPanel(4, "TotalMetersValue", true, "TotalMetersUnit", false));

            var updatingText = new TextBlock
            {
                Text = "Updating filters...",
                Foreground = AccentGray,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            updatingText.Classes.Add("H6");

            // This translucent white layer has alpha 0xCC, about 80 percent opaque. It shares the
            // inner Grid cell with filterGrid, and ZIndex 10 draws it above the inputs while
            // IsFilterLoading is true.
            var updatingOverlay = new Border
            {
                Background = new ImmutableSolidColorBrush(0xCCFFFFFF),
                CornerRadius = new CornerRadius(0, 0, 8, 8),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                ZIndex = 10,
                Child = new StackPanel
                {
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Spacing = 8,
                    Children =
                    {
                        new ProgressBar { IsIndeterminate = true, Width = 80, Height = 4, Foreground = AccentGray },
                        updatingText
                    }
                }
            };
            updatingOverlay.Bind(Visual.IsVisibleProperty, new Binding("IsFilterLoading"));

            var filterBorder = new Border
            {
                Background = new ImmutableSolidColorBrush(0xFFF5F5F5),
                CornerRadius = new CornerRadius(0, 0, 25, 25),
                Padding = new Thickness(6),
                VerticalAlignment = VerticalAlignment.Stretch,
                Margin = new Thickness(16, 0, 16, 0),
                Child = new Grid { Children = { filterGrid, updatingOverlay } }
            };
            // Placed in column 1 of the header grid, an Auto column, so its width comes from the
            // filter content itself.
            Grid.SetColumn(filterBorder, 1);
            return filterBorder;
        }

        /// <summary>
        /// Builds a nested style chain rooted at NumericUpDown. The root hides the spinner buttons
        /// and sets an 18 to 22 height range. The next level reaches into the template's
        /// ButtonSpinner carrying :right, then its descendant TextBox named PART_TextBox, and last
        /// the Border reached through DataValidationErrors, DockPanel, ContentPresenter and Panel.
        /// Each level only zeroes margins or lowers the minimum height to 16, so the inner parts
        /// fit inside a 22-high input. Nesting() starts each selector from its parent style's
        /// match, so the chain only works when attached as Children in this order.
        /// </summary>
        private static Style BuildFilterInputStyle()
        {
            var innerBorderStyle = new Style(x => x.Nesting().Child().OfType<DataValidationErrors>().Child().OfType<DockPanel>().Child().OfType<ContentPresenter>().Child().OfType<Panel>().Child().OfType<Border>())
            {
                Setters = { new Setter(Layoutable.MarginProperty, new Thickness(0)) }
            };

            var textBoxStyle = new Style(x => x.Nesting().Descendant().OfType<TextBox>().Name("PART_TextBox"))
            {
                Setters =
                {
                    new Setter(Layoutable.MinHeightProperty, 16d),
                    new Setter(Layoutable.MarginProperty, new Thickness(0))
                },
                Children = { innerBorderStyle }
            };

            // Template() matches inside the NumericUpDown's own template rather than among its
            // logical children.
            var spinnerStyle = new Style(x => x.Nesting().Template().OfType<ButtonSpinner>().Class(":right"))
            {
                Setters = { new Setter(Layoutable.MinHeightProperty, 16d) },
                Children = { textBoxStyle }
            };

            return new Style(x => x.OfType<NumericUpDown>())
            {
                Setters =
                {
                    new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0xFFFFFFFF)),
                    new Setter(NumericUpDown.ShowButtonSpinnerProperty, false),
                    new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
                    new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Stretch),
                    new Setter(Layoutable.MinHeightProperty, 18d),
                    new Setter(Layoutable.MaxHeightProperty, 22d),
                    new Setter(Layoutable.MarginProperty, new Thickness(2)),
                    new Setter(TemplatedControl.PaddingProperty, new Thickness(0))
                },
                Children = { spinnerStyle }
            };
        }

        /// <summary>
        /// Places a bold, vertically centered label in the given cell. When centered is true the
        /// label is also centered horizontally; otherwise it keeps the default horizontal
        /// alignment.
        /// </summary>
        private static TextBlock BoldLabel(string text, int row, int column, bool centered)
        {
            var label = Place(new TextBlock
            {
                Text = text,
                FontWeight = FontWeight.Bold,
                VerticalAlignment = VerticalAlignment.Center
            }, row, column);
            if (centered)
            {
                label.HorizontalAlignment = HorizontalAlignment.Center;
            }
            return label;
        }

        /// <summary>
        /// Both arrow buttons bind to NavigateDateCommand and differ only in their fixed
        /// CommandParameter, "previous" or "next", so the command gets the direction from that
        /// string. The transparent background and zero border let the arrow show as plain text.
        /// </summary>
        private static Button NavigationButton(string content, string parameter, int column)
        {
            var button = new Button
            {
                CommandParameter = parameter,
                Content = content,
                Background = TransparentWhite,
                Foreground = Black,
                BorderThickness = new Thickness(0),
                VerticalContentAlignment = VerticalAlignment.Center,
                MinHeight = 18,
                Padding = new Thickness(4, 0, 4, 0)
            };
            button.Classes.Add("textL");
            Grid.SetColumn(button, column);
            button.Bind(Button.CommandProperty, new Binding("NavigateDateCommand"));
            return button;
        }

        /// <summary>
        /// The refresh button is always in column 2, the fixed 26-wide slot between the FROM and TO
        /// labels. The 18-wide icon plus 4 units of padding on each side gives exactly 26.
        /// </summary>
        private static Button BuildRefreshButton()
        {
            var button = new Button
            {
                Background = TransparentWhite,
                Foreground = Black,
                BorderThickness = new Thickness(0),
                MinHeight = 18,
                Padding = new Thickness(4, 0, 4, 0),
                Content = new MaterialIcon
                {
                    Kind = MaterialIconKind.Refresh,
                    Width = 18,
                    Height = 18,
                    Foreground = Black
                }
            };
            Grid.SetColumn(button, 2);
            ToolTip.SetTip(button, "Refresh Data");
            button.Bind(Button.CommandProperty, new Binding("RefreshDataCommand"));
            return button;
        }

        /// <summary>
        /// Date pickers always go in row 1; only the column and the bound view model property vary.
        /// </summary>
        private static CustomDatePicker DateInput(int column, string path)
        {
            var picker = Place(new CustomDatePicker
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                FontSize = 12,
                MinHeight = 18,
                MaxHeight = 22
            }, 1, column);
            picker.Bind(CustomDatePicker.SelectedDateProperty, new Binding(path));
            return picker;
        }

        /// <summary>
        /// Works like DateInput but is fixed to row 2, the time row.
        /// </summary>
        private static CustomTimePicker TimeInput(int column, string path)
        {
            var picker = Place(new CustomTimePicker
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                MinHeight = 18,
                MaxHeight = 22
            }, 2, column);
            picker.Bind(CustomTimePicker.SelectedTimeProperty, new Binding(path));
            return picker;
        }

        private static NumericUpDown RangeInput(int row, int column, string path, bool chainage)
        {
            var input = Place(new NumericUpDown(), row, column);
            input.Bind(NumericUpDown.ValueProperty, new Binding(path));
            // For chainage, NumberFormat comes from the view model and FormatString "F1" shows one
            // decimal, so 1234.56 appears as 1234.6, with separators taken from that NumberFormat.
            // Ring inputs keep the control's default formatting.
            if (chainage)
            {
                input.Bind(NumericUpDown.NumberFormatProperty, new Binding("NumberFormat"));
                input.FormatString = "F1";
            }
            return input;
        }

        /// <summary>
        /// Builds the total cell in column 3 of the given row: a value and a unit side by side.
        /// When formatted is true, the value passes through the shared number format converter with
        /// parameter "1"; the unit text always comes straight from its own path. When
        /// centerVertically is true, both texts are centered in the horizontal StackPanel instead
        /// of stretching to its height.
        /// </summary>
        private StackPanel TotalPanel(int row, string valuePath, bool formatted, string unitPath, bool centerVertically)
        {
            var valueBinding = new Binding(valuePath);
            if (formatted)
            {
                valueBinding.Converter = _numberFormatConverter;
                valueBinding.ConverterParameter = "1";
            }

            var value = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center };
            value.Bind(TextBlock.TextProperty, valueBinding);

            var unit = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center };
            unit.Bind(TextBlock.TextProperty, new Binding(unitPath));

            if (centerVertically)
            {
                value.VerticalAlignment = VerticalAlignment.Center;
                unit.VerticalAlignment = VerticalAlignment.Center;
            }

            return Place(new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 4,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Children = { value, unit }
            }, row, 3);
        }

        /// <summary>
        /// The tabs region sits in the header's star column. A toolbar row with the add button sits
        /// above a scroll viewer that holds the built-in tabs followed by the user-made tabs, 10
        /// apart. The add button shows only while CanUseCustomTabs is true, and its tooltip text
        /// comes from the view model.
        /// </summary>
        private Control BuildTabsPanel()
        {
            var addButton = new Button
            {
                Content = new MaterialIcon { Kind = MaterialIconKind.Plus, Width = 18, Height = 18 }
            };
            addButton.Classes.Add("standard");
            addButton.Classes.Add("Medium");
            addButton.Classes.Add("Green");
            addButton.Classes.Add("Icon");
            addButton.Bind(Button.CommandProperty, new Binding("ShowAddCustomTabDialogCommand"));
            addButton.Bind(Visual.IsVisibleProperty, new Binding("CanUseCustomTabs"));
            addButton.Bind(ToolTip.TipProperty, new Binding("AddCustomPageTooltipText"));

            var toolbar = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 5,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top,
                Children = { addButton }
            };
            Grid.SetRow(toolbar, 0);

            var tabs = new ItemsControl
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                ItemsPanel = CreateTabsItemsPanel(),
                ItemTemplate = CreateTabItemTemplate()
            };
            tabs.Bind(ItemsControl.ItemsSourceProperty, new Binding("Tabs"));

            var customTabs = new ItemsControl
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Top,
                ItemsPanel = CreateCustomTabsItemsPanel(),
                ItemTemplate = CreateCustomTabItemTemplate()
            };
            customTabs.Bind(ItemsControl.ItemsSourceProperty, new Binding("CustomTabs"));

            // Kept in the field so InitializeComponent can register it in the name scope after the
            // whole tree has been built.
            TabsScrollViewer = new ScrollViewer
            {
                Name = "TabsScrollViewer",
                Content = new StackPanel { Spacing = 10, Children = { tabs, customTabs } }
            };
            Grid.SetRow(TabsScrollViewer, 1);

            // Row 0 is Auto for the toolbar and row 1 takes the remaining height, so the scroll
            // viewer is bounded and can scroll when the wrapped tabs grow taller.
            var tabsGrid = new Grid
            {
                RowSpacing = 1,
                RowDefinitions = new RowDefinitions("Auto,*"),
                Children = { toolbar, TabsScrollViewer }
            };

            var tabsBorder = new Border
            {
                CornerRadius = new CornerRadius(0, 0, 25, 25),
                Padding = new Thickness(10, 1, 10, 10),
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Margin = new Thickness(8, 0, 0, 0),
                Child = tabsGrid
            };
            Grid.SetColumn(tabsBorder, 2);
            // A dynamic resource, so the background follows the "NorbetixDarkGray" resource if it
            // changes at run time.
            tabsBorder.Bind(Border.BackgroundProperty, new DynamicResourceExtension("NorbetixDarkGray"));
            return tabsBorder;
        }

        /// <summary>
        /// The spacer occupies the sidebar column, at the same window-relative width as the
        /// sidebar, but only while IsSidebarVisible is false. The two visibility bindings are exact
        /// opposites, so column 1 keeps the same width whether or not the sidebar is shown.
        /// </summary>
        private Control BuildSideSpacer()
        {
            var spacer = Place(new Border(), 0, 1);
            spacer.Bind(Layoutable.WidthProperty, WindowSizeBinding("Width", "0.25"));
            spacer.Bind(Visual.IsVisibleProperty, new Binding("!IsSidebarVisible"));
            return spacer;
        }

        /// <summary>
        /// The sidebar spans all three main rows in column 1. Row 0 of sideGrid shows either the
        /// averages list with its title or the custom SidebarContent, chosen by
        /// ShowCustomGraphSidebarContent, so exactly one of them is visible. Row 1 is a height
        /// spacer bound like the main grid's bottom row, so the sidebar's content ends level with
        /// the page content.
        /// </summary>
        private Control BuildSidePanel()
        {
            var title = new TextBlock
            {
                Text = "Average Values",
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Bottom,
                Foreground = Black,
                Margin = new Thickness(0, 0, 0, 3)
            };
            title.Classes.Add("H1");
            title.Classes.Add("Devator");
            Grid.SetRow(title, 0);

            var subtitle = new TextBlock
            {
                Text = "IN SELECTED PERIOD",
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Top,
                Foreground = Black,
                Margin = new Thickness(0, 0, 0, 20)
            };
            subtitle.Classes.Add("H4");
            Grid.SetRow(subtitle, 1);

            var averages = new ItemsControl
            {
                ItemsPanel = CreateAverageValuesItemsPanel(),
                ItemTemplate = CreateAverageValueItemTemplate()
            };
            // The list binds NonSeparatorItems, and the interval 3 is set as an attached value on
            // it for SeparatorBehavior.
            averages.Bind(ItemsControl.ItemsSourceProperty, new Binding("NonSeparatorItems"));
            SeparatorBehavior.SetSeparatorInterval(averages, 3);

            var averagesBorder = new Border
            {
                BorderBrush = new ImmutableSolidColorBrush(0xFF777777),
                BorderThickness = new Thickness(2),
                Background = TransparentWhite,
                CornerRadius = new CornerRadius(25),
                Padding = new Thickness(0, 10, 0, 10),
                Child = new ScrollViewer { Content = averages }
            };
            Grid.SetRow(averagesBorder, 2);

            // Title and subtitle take fixed 30-high rows and the bordered list takes the remaining
            // height; its ScrollViewer lets a long list scroll inside that space.
            var averagesGrid = new Grid
            {
                RowDefinitions = new RowDefinitions("30,30,*"),
                Margin = new Thickness(5, 10, 5, 10),
                Children = { title, subtitle, averagesBorder }
            };
            averagesGrid.Bind(Visual.IsVisibleProperty, new Binding("!ShowCustomGraphSidebarContent"));

            var sideContent = new ContentControl { Margin = new Thickness(0, 0, 0, 10) };
            Grid.SetRow(sideContent, 0);
            sideContent.Bind(ContentControl.ContentProperty, new Binding("SidebarContent"));
            sideContent.Bind(Visual.IsVisibleProperty, new Binding("ShowCustomGraphSidebarContent"));

            // The overlay covers row 0 only while data is loading and the averages are the visible
            // content. The And multi-binding is true only when IsDataLoading is true and
            // ShowCustomGraphSidebarContent is false, so the custom sidebar content is never
            // hidden behind it.
            var loadingOverlay = BuildLoadingOverlay("Loading...", TransparentWhite);
            loadingOverlay.CornerRadius = new CornerRadius(10);
            Grid.SetRow(loadingOverlay, 0);
            loadingOverlay.Bind(Visual.IsVisibleProperty, new MultiBinding
            {
                Converter = BoolConverters.And,
                Bindings =
                {
                    new Binding("IsDataLoading"),
                    new Binding("!ShowCustomGraphSidebarContent")
                }
            });

            var sideGrid = new Grid
            {
                RowDefinitions = new RowDefinitions("*,Auto"),
                Children = { averagesGrid, sideContent, loadingOverlay, BuildHeightSpacer(1) }
            };

            // Width, background and visibility all come from bindings. The width uses the same
            // window-relative binding as the side spacer, and the background is read from
            // SidebarBackgroundColor.
            var sidePanel = Place(new Border { Child = sideGrid }, 0, 1);
            Grid.SetRowSpan(sidePanel, 3);
            sidePanel.Bind(Border.BackgroundProperty, new Binding("SidebarBackgroundColor"));
            sidePanel.Bind(Layoutable.WidthProperty, WindowSizeBinding("Width", "0.25"));
            sidePanel.Bind(Visual.IsVisibleProperty, new Binding("IsSidebarVisible"));
            return sidePanel;
        }

        /// <summary>
        /// The page area sits in row 1, where the current page and a loading overlay share one Grid
        /// cell. While IsPageContentLoading is true the page is hidden and the overlay, about 80
        /// percent opaque at alpha 0xCC, is shown; otherwise the reverse. The ColumnSpan binding
        /// lets the page widen over the sidebar column.
        /// </summary>
        private Control BuildContent()
        {
            var page = new ContentControl();
            page.Bind(ContentControl.ContentProperty, new Binding("CurrentPageContent"));
            page.Bind(Visual.IsVisibleProperty, new Binding("!IsPageContentLoading"));

            var loadingOverlay = BuildLoadingOverlay("Loading Page...", new ImmutableSolidColorBrush(0xCCECF0F1));
            loadingOverlay.Bind(Visual.IsVisibleProperty, new Binding("IsPageContentLoading"));

            var content = Place(new Border
            {
                Background = TransparentWhite,
                Child = new Grid { Children = { page, loadingOverlay } }
            }, 1, 0);
            content.Bind(Grid.ColumnSpanProperty, new Binding("MainContentColumnSpan"));
            return content;
        }

        /// <summary>
        /// A shared loading layer that fills its cell, sits above its siblings with ZIndex 10, and
        /// centers an indeterminate progress bar over the message. Callers set the background, and
        /// callers bind visibility themselves.
        /// </summary>
        private static Border BuildLoadingOverlay(string text, IBrush background)
        {
            var message = new TextBlock
            {
                Text = text,
                Foreground = AccentGray,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            message.Classes.Add("H2");

            return new Border
            {
                Background = background,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                ZIndex = 10,
                Child = new StackPanel
                {
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Spacing = 12,
                    Children =
                    {
                        new ProgressBar { IsIndeterminate = true, Width = 120, Height = 8, Foreground = AccentGray },
                        message
                    }
                }
            };
        }

        /// <summary>
        /// An empty border whose height follows the window's client height through the scale
        /// converter with factor "0.07". Placed in an Auto row, it sets that row's height in both
        /// the main grid and the sidebar.
        /// </summary>
        private Control BuildHeightSpacer(int row)
        {
            var spacer = new Border();
            Grid.SetRow(spacer, row);
            spacer.Bind(Layoutable.HeightProperty, WindowSizeBinding("Height", "0.07"));
            return spacer;
        }

        /// <summary>
        /// Built-in tabs wrap onto new lines, 5 apart within a line and between lines. The factory
        /// runs once per host, so each ItemsControl gets its own panel.
        /// </summary>
        private static ITemplate<Panel?> CreateTabsItemsPanel()
        {
            return new FuncTemplate<Panel?>(() => new WrapPanel
            {
                Orientation = Orientation.Horizontal,
                ItemSpacing = 5,
                LineSpacing = 5
            });
        }

        /// <summary>
        /// A built-in tab: a button showing the header that selects its page; the selected tab
        /// carries the "selected" class.
        /// </summary>
        private static IDataTemplate CreateTabItemTemplate()
        {
            // The data and index arguments are ignored. Each item gets a fresh button whose
            // bindings resolve against the item, since the item is the container's DataContext.
            return new FuncDataTemplate<object>((_, _) => CreateTabButton());
        }

        /// <summary>
        /// Uses the same wrap layout as the built-in tabs, so both lists of buttons flow alike.
        /// </summary>
        private static ITemplate<Panel?> CreateCustomTabsItemsPanel()
        {
            return new FuncTemplate<Panel?>(() => new WrapPanel
            {
                Orientation = Orientation.Horizontal,
                ItemSpacing = 5,
                LineSpacing = 5
            });
        }

        /// <summary>
        /// A user-made tab: the same button, with a context menu to rename, duplicate, share or
        /// delete the page; each entry passes the tab item to its command.
        /// </summary>
        private static IDataTemplate CreateCustomTabItemTemplate()
        {
            return new FuncDataTemplate<object>((_, _) =>
            {
                var button = CreateTabButton();
                // The menu is created for each button, so each custom tab gets its own
                // ContextMenu, with texts and commands bound by path.
                button.ContextMenu = new ContextMenu
                {
                    Items =
                    {
                        CreateTabMenuItem("RenameMenuText", "RenameCommand", MaterialIconKind.Pencil),
                        CreateTabMenuItem("DuplicateMenuText", "DuplicateCommand", MaterialIconKind.ContentCopy),
                        CreateTabMenuItem("ShareMenuText", "ShareCommand", MaterialIconKind.ShareVariant),
                        CreateTabMenuItem("DeleteMenuText", "DeleteCommand", MaterialIconKind.Delete)
                    }
                };
                return button;
            });
        }

        /// <summary>
        /// A shared button for both tab lists. Header becomes its content, and SelectTabCommand is
        /// read from the tab item and receives the item itself through the "." path. The IsSelected
        /// binding toggles the "selected" class so styles can mark the current tab.
        /// </summary>
        private static Button CreateTabButton()
        {
            var button = new Button
            {
                MinHeight = 26,
                Padding = new Thickness(12, 2, 12, 2),
                VerticalContentAlignment = VerticalAlignment.Center
            };
            button.Classes.Add("standard");
            button.Classes.Add("medium");
            button.Classes.Add("gray");
            button.Bind(ContentControl.ContentProperty, new Binding("Header"));
            button.Bind(Button.CommandProperty, new Binding("SelectTabCommand"));
            button.Bind(Button.CommandParameterProperty, new Binding("."));
            button.BindClass("selected", new Binding("IsSelected"), null!);
            return button;
        }

        /// <summary>
        /// The header text and the command are both bound by path, so the menu wording comes from
        /// the bound item; the "." parameter passes that item to the command.
        /// </summary>
        private static MenuItem CreateTabMenuItem(string headerPath, string commandPath, MaterialIconKind icon)
        {
            var item = new MenuItem
            {
                Icon = new MaterialIcon { Kind = icon, Width = 16, Height = 16 }
            };
            item.Bind(HeaderedSelectingItemsControl.HeaderProperty, new Binding(headerPath));
            item.Bind(MenuItem.CommandProperty, new Binding(commandPath));
            item.Bind(MenuItem.CommandParameterProperty, new Binding("."));
            return item;
        }

        /// <summary>
        /// Average values stack vertically 8 apart inside the sidebar's ScrollViewer.
        /// </summary>
        private static ITemplate<Panel?> CreateAverageValuesItemsPanel()
        {
            return new FuncTemplate<Panel?>(() => new StackPanel
            {
                Orientation = Orientation.Vertical,
                Spacing = 8
            });
        }

        /// <summary>
        /// One average value: its icon, the name with unit, and the value text below it.
        /// </summary>
        private IDataTemplate CreateAverageValueItemTemplate()
        {
            // This template reads the converter from Resources, which is why the method is not
            // static. InitializeComponent adds StringToBitmapConverter before any item is built,
            // so the lookup finds it.
            return new FuncDataTemplate<object>((_, _) =>
            {
                var icon = new Image
                {
                    Width = 40,
                    Height = 40,
                    Margin = new Thickness(0, 0, 12, 0),
                    VerticalAlignment = VerticalAlignment.Center
                };
                icon.Bind(Image.SourceProperty, new Binding("ImageSource")
                {
                    Converter = (IValueConverter)Resources["StringToBitmapConverter"]!
                });

                var name = new TextBlock { Foreground = Black, TextWrapping = TextWrapping.Wrap };
                name.Classes.Add("textM");
                name.Bind(TextBlock.TextProperty, new Binding("TagNameDisplay"));

                var value = new TextBlock { Foreground = Black };
                value.Classes.Add("H2");
                value.Bind(TextBlock.TextProperty, new Binding("BotText"));

                var texts = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Children = { name, value } };
                Grid.SetColumn(texts, 1);

                // The icon takes the Auto column at its fixed 40 width plus a 12-unit right
                // margin. The texts take the star column, so names wrap within the remaining
                // width.
                return new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("Auto,*"),
                    Margin = new Thickness(20, 0, 20, 0),
                    Children = { icon, texts }
                };
            });
        }
    }
}
