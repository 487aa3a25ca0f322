using CommunityToolkit.Mvvm.ComponentModel;

namespace SellaTra.Presentation.ViewModels;

/// <summary>
/// Base class of every page and dialog view model.
/// </summary>
public abstract class ViewModelBase : ObservableObject, IDisposable
{
    /// <summary>
    /// Hook for work that needs the data source of a page, which is not ready while the view model is built.
    /// </summary>
    protected virtual void UpdateOnFirstPageLoadAsync()
    {
    }

    /// <summary>
    /// Releases subscriptions held by the view model.
    /// </summary>
    public virtual void Dispose()
    {
        GC.SuppressFinalize(this);
    }
}
