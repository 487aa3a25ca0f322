using Microsoft.Extensions.DependencyInjection;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.ViewModels.Cockpit;

namespace SellaTra.Application.Services;

/// <summary>
/// Keeps one custom page view model per page id for the session, so a page keeps its state (edits
/// included) between visits. A machine change drops and disposes them all: page ids belong to one
/// machine.
/// </summary>
public sealed class CockpitCustomPageVmProvider : ICockpitCustomPageVmProvider, IDisposable
{
    private readonly IServiceProvider _serviceProvider;
    private readonly IProjectMachineContext _projectMachineContext;
    private readonly Dictionary<string, CockpitCustomPageViewModel> _pages = new();

    public CockpitCustomPageVmProvider(IServiceProvider serviceProvider, IProjectMachineContext projectMachineContext)
    {
        _serviceProvider = serviceProvider;
        _projectMachineContext = projectMachineContext;
        _projectMachineContext.SelectedMachineChanged += OnSelectedMachineChanged;
    }

    /// <summary>The cached view model, or a new one that starts loading the page.</summary>
    public CockpitCustomPageViewModel Get(string pageId)
    {
        if (_pages.TryGetValue(pageId, out var vm)) return vm;
        vm = ActivatorUtilities.CreateInstance<CockpitCustomPageViewModel>(_serviceProvider);
        _pages[pageId] = vm;
        _ = vm.InitializeAsync(pageId);
        return vm;
    }

    public void Remove(string pageId)
    {
        if (_pages.Remove(pageId, out var vm)) vm.Dispose();
    }

    private void OnSelectedMachineChanged(object? sender, EventArgs e) => Clear();

    private void Clear()
    {
        foreach (var vm in _pages.Values) vm.Dispose();
        _pages.Clear();
    }

    public void Dispose()
    {
        _projectMachineContext.SelectedMachineChanged -= OnSelectedMachineChanged;
        Clear();
    }
}
