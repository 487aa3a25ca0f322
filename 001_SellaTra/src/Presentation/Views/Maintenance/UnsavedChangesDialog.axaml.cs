using Avalonia.Controls;
using SellaTra.Presentation.ViewModels.Dialogs;

namespace SellaTra.Presentation.Views.Maintenance;

/// <summary>
/// Asks whether unsaved input is saved, discarded, or the user stays (the ShowDialog result;
/// closing the window answers Cancel).
/// </summary>
public partial class UnsavedChangesDialog : Window
{
    public UnsavedChangesDialog()
    {
        InitializeComponent();

        SaveBtn.Click += (_, _) => Close(UnsavedChangesDialogResult.Save);
        DiscardBtn.Click += (_, _) => Close(UnsavedChangesDialogResult.Discard);
        CancelBtn.Click += (_, _) => Close(UnsavedChangesDialogResult.Cancel);
    }

    public void Configure(string title, string message, string save, string discard, string cancel)
    {
        Title = title;
        MessageText.Text = string.IsNullOrEmpty(message) ? title : $"{title}{Environment.NewLine}{Environment.NewLine}{message}";
        SaveBtn.Content = save;
        DiscardBtn.Content = discard;
        CancelBtn.Content = cancel;
    }
}
