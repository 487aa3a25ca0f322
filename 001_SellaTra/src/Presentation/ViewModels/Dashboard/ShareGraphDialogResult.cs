/*
 * Cancel is zero, so an unset result counts as Cancel.
 */
namespace SellaTra.Presentation.ViewModels.Dashboard
{
    public enum ShareGraphDialogResult
    {
        Cancel,
        Shared,
    }
}
