/*
 * Sets up the admin dashboard so that both feature lists share one template, which trims each
 * string with an ellipsis and shows it in full as a tooltip, and starts the view model's load when
 * the control appears.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using SellaTra.Presentation.ViewModels.Admin;

namespace SellaTra.Presentation.Views.Admin
{
    /// <summary>
    /// The admin dashboard. Shown: loads its lists; the feature code lists show their strings with
    /// <see cref="StringItemTemplate"/>.
    /// </summary>
    public partial class AdminDashboardView : UserControl
    {
        private static IDataTemplate StringItemTemplate { get; } = new FuncDataTemplate<string>((_, _) =>
        {
            var textBlock = new TextBlock
            {
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            // An empty Binding binds to the item itself, so both the text and the tooltip show the
            // string.
            textBlock.Bind(TextBlock.TextProperty, new Binding());
            textBlock.Bind(ToolTip.TipProperty, new Binding());
            return textBlock;
        });

        public AdminDashboardView()
        {
            InitializeComponent();
            // This must come after InitializeComponent, which creates the named lists.
            ProjectFeaturesList.ItemTemplate = StringItemTemplate;
            DeniedFeaturesList.ItemTemplate = StringItemTemplate;
        }

        protected override void OnLoaded(RoutedEventArgs e)
        {
            base.OnLoaded(e);
            // The load is not awaited, and nothing loads unless DataContext is this view model.
            if (DataContext is AdminDashboardViewModel vm) _ = vm.LoadAsync();
        }
    }
}
