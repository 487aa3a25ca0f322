/*
 * Builds the maintenance page the way the app registers it, on top of BackendFixture.Services().
 * LanguageFake implements ILanguageService through DispatchProxy, answering each call by member
 * name. Build adds it together with the machine context, the dialogs and the maintenance services
 * and view models. The OpenAsync and Task extensions then load the page on that provider and find
 * a Today task by its definition id. Each Build gives a separate provider with its own singletons.
 */
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using SellaTra.Application.Services;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Application.Services.NewBE;
using SellaTra.Presentation.Models.Localization;
using SellaTra.Presentation.Models.Maintenance;
using SellaTra.Presentation.ViewModels.Maintenance;

namespace SellaTra.Tests.Maintenance;

/// <summary>
/// An ILanguageService whose app texts are "#id" (or the fallback of a key lookup), with a settable
/// current language that raises LanguageChanged.
/// </summary>
public class LanguageFake : DispatchProxy
{
    /// <summary>
    /// Set by Create and by the CurrentLanguage setter; the getter returns it.
    /// </summary>
    private SupportedLanguage _language;
    private EventHandler<SupportedLanguage>? _changed;

    public static ILanguageService Create(SupportedLanguage language)
    {
        // DispatchProxy.Create returns an object deriving from LanguageFake that implements the
        // interface; casting through object reaches its field before any caller uses it.
        var proxy = Create<ILanguageService, LanguageFake>();
        ((LanguageFake)(object)proxy)._language = language;
        return proxy;
    }

    /// <summary>
    /// Every interface call arrives here by method name, with property accessors and event add and
    /// remove as get_, set_, add_ and remove_ methods.
    /// </summary>
    protected override object? Invoke(MethodInfo? method, object?[]? args)
    {
        switch (method!.Name)
        {
            case "get_CurrentLanguage": return _language;
            case "set_CurrentLanguage":
                _language = (SupportedLanguage)args![0]!;
                // The setter raises LanguageChanged synchronously with the new value, even when
                // the language is unchanged.
                _changed?.Invoke(this, _language);
                return null;
            case "add_LanguageChanged": _changed += (EventHandler<SupportedLanguage>)args![0]!; return null;
            case "remove_LanguageChanged": _changed -= (EventHandler<SupportedLanguage>)args![0]!; return null;
            // An int first argument gives "#" plus the id, so 517 becomes "#517"; otherwise the
            // second argument, the fallback, is returned, or an empty string when there is none.
            case "GetAppText": return args![0] is int id ? $"#{id}" : args.ElementAtOrDefault(1) ?? string.Empty;
            default: return method.ReturnType == typeof(string) ? string.Empty : null;
        }
    }
}

/// <summary>
/// The maintenance page joined as App registers it, against the backend stand-in, for one machine.
/// </summary>
public static class MaintenanceSetup
{
    /// <summary>
    /// The page and the session state are scoped, and the three list view models are transient, so
    /// each resolve builds new ones.
    /// </summary>
    public static ServiceProvider Build(BackendFixture backend, string machineCode, IDialogService dialogs,
        SupportedLanguage language = SupportedLanguage.En)
    {
        var services = backend.Services();
        services.AddSingleton(LanguageFake.Create(language));
        // The machine is chosen only through the SelectedMachineCode getter.
        services.AddSingleton(Fake<IProjectMachineContext>.With(new() { ["get_SelectedMachineCode"] = machineCode }));
        services.AddSingleton(dialogs);
        services.AddSingleton<IMaintenanceApiService, MaintenanceApiService>();
        services.AddSingleton<IMaintenanceTranslationService, MaintenanceTranslationService>();
        services.AddScoped<MaintenanceSessionState>();
        services.AddTransient<MaintenanceTodayViewModel>();
        services.AddTransient<MaintenanceWeeklyPreviewViewModel>();
        services.AddTransient<MaintenanceMonthlyPreviewViewModel>();
        services.AddScoped<MaintenanceChecklistViewModel>();
        return services.BuildServiceProvider();
    }

    /// <summary>The loaded page, with the responsible person picked when one is given.</summary>
    public static async Task<MaintenanceChecklistViewModel> OpenAsync(this IServiceProvider app, int? personId = 1)
    {
        // Resolved from the root provider, the scoped page is one instance per provider, so a
        // second OpenAsync on the same provider reloads the same page.
        var page = app.GetRequiredService<MaintenanceChecklistViewModel>();
        await page.LoadCommand.ExecuteAsync(null);
        // A null person, or an id not among the assignees, leaves SelectedAssignee null.
        page.SelectedAssignee = page.Assignees.FirstOrDefault(a => a.Id == personId);
        return page;
    }

    /// <summary>
    /// Single throws when Today holds no task, or more than one task, with that definition id.
    /// </summary>
    public static MaintenanceTodayTaskViewModel Task(this MaintenanceChecklistViewModel page, int definitionId) =>
        page.Today.AllTasks.Single(t => t.Definition.Id == definitionId);
}
