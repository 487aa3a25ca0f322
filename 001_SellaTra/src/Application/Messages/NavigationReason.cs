namespace SellaTra.Application.Messages;

/// <summary>
/// Why a NavigationMessage was sent. Logout also clears the back history.
/// </summary>
public enum NavigationReason
{
    Navigate,
    Logout
}
