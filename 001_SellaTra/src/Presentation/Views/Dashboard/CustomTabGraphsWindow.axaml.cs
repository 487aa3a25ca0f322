using Avalonia.Controls;

namespace SellaTra.Presentation.Views.Dashboard;

public class CustomTabGraphsWindow : Window
{
    public CustomTabGraphsWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Passing false skips loading the markup, so the window has no content.
    /// </summary>
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
        }
    }
}
