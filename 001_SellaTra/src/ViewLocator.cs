using Avalonia.Controls;
using Avalonia.Controls.Templates;
using SellaTra.Presentation.ViewModels;

namespace SellaTra;

/// <summary>
/// Shows a view model with its view: ...ViewModels[.X].FooViewModel with ...Views[.X].FooView,
/// except for the view models listed in <see cref="Exceptions"/>, whose view lives elsewhere.
/// </summary>
public class ViewLocator : IDataTemplate
{
    /// <summary>View model full name -> view full name.</summary>
    private static readonly IReadOnlyDictionary<string, string> Exceptions = new Dictionary<string, string>
    {
        ["SellaTra.Presentation.ViewModels.Shared.ErrorsViewModel"] = "SellaTra.Presentation.Views.Dashboard.ErrorsView",
    };

    public bool Match(object? data) => data?.GetType().Namespace?.StartsWith(typeof(ViewModelBase).Namespace!, StringComparison.Ordinal) == true;

    public Control? Build(object? param)
    {
        if (param is null)
            return null;

        var viewName = GetViewName(param.GetType());
        var viewType = param.GetType().Assembly.GetType(viewName);
        return viewType is not null
            ? (Control)Activator.CreateInstance(viewType)!
            : new TextBlock { Text = "View not found: " + viewName };
    }

    public static string GetViewName(Type viewModelType)
    {
        var name = viewModelType.FullName!;
        if (Exceptions.TryGetValue(name, out var viewName))
            return viewName;

        name = name.Replace(".ViewModels.", ".Views.", StringComparison.Ordinal);
        return name.EndsWith("ViewModel", StringComparison.Ordinal) ? name[..^"Model".Length] : name;
    }
}
