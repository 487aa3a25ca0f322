/*
 * Three choices for unsaved changes; Cancel is zero and so the default.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SellaTra.Presentation.ViewModels;

namespace SellaTra.Presentation.ViewModels.Dialogs
{
    public enum UnsavedChangesDialogResult
    {
        Cancel,
        Save,
        Discard
    }
}
