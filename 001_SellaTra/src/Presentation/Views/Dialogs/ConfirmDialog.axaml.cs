using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;

namespace SellaTra.Presentation.Views.Dialogs;

public partial class ConfirmDialog : Window
{
    public ConfirmDialog()
    {
        InitializeComponent();

        // The value passed to Close becomes the ShowDialog result.
        OkBtn.Click +=   (_, __) => Close(true);
        CancelBtn.Click += (_, __) => Close(false);
    }

    /// <summary>
    /// Optionally configure your color if you really want to
    /// </summary>
    public void Configure(string title, string message, string ok = "OK",
        string cancel = "Cancel", IBrush? background = null, IBrush? buttonBackground = null, IBrush? textColor = null)
    {
        Title = title;
        MessageText.Text = message;
        OkBtn.Content = ok;
        CancelBtn.Content = cancel;
        // Null arguments leave the XAML defaults, such as the NorbetixDarkGray background and #F5F5F5
        // text.
        if (background != null)
        {
            Background = background;
        }

        if (textColor != null)
        {
            MessageText.Foreground = textColor;
        }

        if (buttonBackground != null)
        {
            // Only the Cancel button takes this brush; OK keeps its Red class styling.
            CancelBtn.Background = buttonBackground;
        }
    }
}
