namespace SellaTra.Presentation.Models.Maintenance
{
    /// <summary>
    /// Prompt asks the user first; Discard drops unsaved input without asking.
    /// </summary>
    public enum NavigationLeaveBehavior
    {
        Prompt,
        Discard,
        /// <summary>
        /// Drops unsaved input without asking and clears the persisted session state (logout).
        /// </summary>
        PersistedStateReset
    }
}
