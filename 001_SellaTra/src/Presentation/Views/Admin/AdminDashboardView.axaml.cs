using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace SellaTra.Presentation.Views.Admin
{
    public partial class AdminDashboardView : UserControl
    {
        public AdminDashboardView()
        {
            // Loads the paired AXAML layout; without it the view renders empty.
            InitializeComponent();
        }
    }
}
