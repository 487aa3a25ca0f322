/*
 * Avalonia window whose contents are defined in its paired XAML markup.
 */
using Avalonia.Controls;

namespace SellaTra.Presentation.Views.Dashboard
{
    public partial class ShareGraphDialog : Window
    {
        public ShareGraphDialog()
        {
            // Builds the controls declared in that markup.
            InitializeComponent();
        }
    }
}
