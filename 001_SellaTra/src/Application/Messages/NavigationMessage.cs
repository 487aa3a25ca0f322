namespace SellaTra.Application.Messages;

/// <summary>
/// Asks the shell to show the view model of the given type (resolved from DI).
/// </summary>
public record NavigationMessage(Type ViewModelType, NavigationReason Reason = NavigationReason.Navigate);
