/*
 * Avalonia user control whose content comes from its paired XAML markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
namespace SellaTra.Presentation.Views.Cockpit
{
  public partial class TopographyInfoView :UserControl
  {
        public TopographyInfoView()
        {
            // Loads that markup; without this call the view stays empty.
            this.InitializeComponent();
        }
    }
}
