using Avalonia.Media;

namespace SellaTra.Application.Services.Interfaces
{
    /// <summary>
    /// Shows modal confirmation prompts.
    /// </summary>
    public interface IDialogService
    {
        /// <summary>
        /// True only when the user picks the ok button. Null brushes leave the default styling.
        /// </summary>
        Task<bool> ConfirmAsync(string title, string message, string ok = "OK", string cancel = "Cancel", IBrush? background = null, IBrush? buttonBackground = null, IBrush? textColor = null);

        /// <summary>
        /// Asks whether unsaved input is saved or discarded; Cancel when the user stays (or closes the dialog).
        /// </summary>
        Task<SellaTra.Presentation.ViewModels.Dialogs.UnsavedChangesDialogResult> AskUnsavedChangesAsync(string title, string message, string save, string discard, string cancel);
    }
}
