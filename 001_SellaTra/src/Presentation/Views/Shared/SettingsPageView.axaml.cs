/*
 * Avalonia user control code-behind whose constructor only loads its markup-defined layout.
 */
using Avalonia.Controls;

namespace SellaTra.Presentation.Views.Shared
{
    public partial class SettingsPageView : UserControl
    {
        public SettingsPageView()
        {
            InitializeComponent();
        }
    }
}
