/*
 * Confirmed is zero, so a default value means Confirmed, not Cancel.
 */
namespace SellaTra.Presentation.ViewModels.Dashboard
{
    public enum CustomTabDialogResult
    {
        Confirmed,
        Cancel,
    }
}
