using CommunityToolkit.Mvvm.ComponentModel;
using SellaTra.Application.Services.Interfaces;

namespace SellaTra.Application.Services;

/// <summary>
/// Whether a reload is running, for the shell's overlay. Reloads may nest: IsReloading stays set
/// until every BeginReload has its EndReload; Message is the latest one.
/// </summary>
public partial class ApplicationReloadState : ObservableObject, IApplicationReloadState
{
    private int _depth;

    [ObservableProperty]
    private bool _isReloading;

    [ObservableProperty]
    private string _message = string.Empty;

    public void BeginReload(string message)
    {
        _depth++;
        Message = message;
        IsReloading = true;
    }

    public void EndReload()
    {
        if (_depth == 0) return;
        if (--_depth > 0) return;
        IsReloading = false;
        Message = string.Empty;
    }
}
