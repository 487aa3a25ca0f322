using Microsoft.Extensions.DependencyInjection;
using SellaTra.Application.Services.Interfaces;

namespace SellaTra.Application.Services;

/// <summary>
/// Holds the session's DI scope (view models and per-session services live in it). Before the
/// first scope is installed, CurrentServices is the root provider.
/// </summary>
public class ApplicationSessionService : IApplicationSessionService
{
    private readonly IServiceProvider _rootServices;
    private IServiceScope? _currentScope;

    public ApplicationSessionService(IServiceProvider rootServices)
    {
        _rootServices = rootServices;
    }

    public IServiceProvider CurrentServices => _currentScope?.ServiceProvider ?? _rootServices;

    public IServiceScope CreateSessionScope() => _rootServices.CreateScope();

    public IServiceScope ReplaceCurrentScope(IServiceScope newScope) =>
        Interlocked.Exchange(ref _currentScope, newScope);
}
