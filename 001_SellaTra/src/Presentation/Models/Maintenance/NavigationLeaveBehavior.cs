namespace SellaTra.Presentation.Models.Maintenance
{
    /// <summary>
    /// Prompt asks the user first; Discard drops unsaved input without asking.
    /// </summary>
    public enum NavigationLeaveBehavior
    {
        Prompt,
        Discard
    }
}
