/*
 * Code-behind for an Avalonia user control whose layout comes from markup.
 */
using Avalonia.Controls;

namespace SellaTra.Presentation.Views.Shared
{
    public partial class StartPageView : UserControl
    {
        public StartPageView()
        {
            // Loads the markup, so named child controls exist only after this call.
            InitializeComponent();
        }
    }
}
