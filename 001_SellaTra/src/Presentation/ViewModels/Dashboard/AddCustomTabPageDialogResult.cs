/*
 * Add-tab dialog outcomes; Cancel is zero, so an unset result reads as Cancel.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SellaTra.Presentation.ViewModels;

namespace SellaTra.Presentation.ViewModels.Dashboard
{
    public enum AddCustomTabPageDialogResult
    {
        Cancel,
        CreateNew,
        UseTemplate,
    }
}
