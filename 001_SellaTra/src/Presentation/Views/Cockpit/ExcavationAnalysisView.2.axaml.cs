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
    public partial class ExcavationAnalysisView : UserControl
    {
        public ExcavationAnalysisView()
        {
            // Must run first in the constructor: controls declared in the XAML exist only after
            // loading.
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
