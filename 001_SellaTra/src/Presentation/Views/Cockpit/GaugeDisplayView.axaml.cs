/*
 * Code-behind for a user control that only loads its Avalonia markup when constructed and adds no
 * behavior of its own.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using SellaTra.Presentation.Controls;
using Avalonia.Media;
using Avalonia.Controls.Shapes;
using Avalonia;
using Avalonia.Layout;
using Avalonia.Media.Immutable;
using Avalonia.Data;

namespace SellaTra.Presentation.Views.Cockpit
{
    public partial class GaugeDisplayView : UserControl
    {
        public GaugeDisplayView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds this instance's visual tree from the markup that pairs with this class.
        /// </summary>
        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
