namespace SellaTra.Application.Services;

/// <summary>
/// Holds whether the user is signed in and the backend is reachable; data may be loaded only when both hold.
/// </summary>
public class AuthenticationStateManager
{
    private bool _isAuthenticated;
    private bool _isConnected;

    /// <summary>Raised when <see cref="IsAuthenticated"/> or <see cref="IsConnected"/> changes.</summary>
    public event Action? StateChanged;

    public bool IsAuthenticated
    {
        get => _isAuthenticated;
        set => Set(ref _isAuthenticated, value);
    }

    public bool IsConnected
    {
        get => _isConnected;
        set => Set(ref _isConnected, value);
    }

    public bool CanLoadData => IsAuthenticated && IsConnected;

    private void Set(ref bool field, bool value)
    {
        if (field == value) return;
        field = value;
        StateChanged?.Invoke();
    }
}
