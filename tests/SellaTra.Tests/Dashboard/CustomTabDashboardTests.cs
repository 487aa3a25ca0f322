/*
 * Drives the dashboard's custom tab commands against the in-process backend the way a user does.
 * It adds pages new or from a shared template, shows a page through its real view, renames,
 * duplicates, deletes and shares pages, and reloads after a template is accepted elsewhere.
 * OpenAsync builds the app's services, shows an owner window and waits for the first load, and
 * AnswerDialogAsync answers the dialog a command opens over that window. ServiceFor builds a
 * separate DashboardService per account to set up or check backend data as another user.
 */
using System.Net.Http.Headers;
using System.Text;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.VisualTree;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using SellaTra.Application.Messages;
using SellaTra.Application.Services;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Application.Services.NewBE;
using SellaTra.Presentation.Models.Api;
using SellaTra.Presentation.Models.Dashboard;
using SellaTra.Presentation.ViewModels.Dashboard;
using SellaTra.Presentation.Views.Dashboard;

namespace SellaTra.Tests.Dashboard;

/// <summary>
/// The custom tab jobs of the dashboard (tab strip, dialogs) against the backend stand-in, as the site operator
/// (the stand-in's caller without a token); the shift engineer shares pages with him.
/// </summary>
[Collection(UiThread.Collection)]
public class CustomTabDashboardTests : IClassFixture<BackendFixture>, IDisposable
{
    private const string Machine = DashboardServices.Machine;
    private readonly BackendFixture _backend;
    /// <summary>
    /// Kept so that Dispose can stop the dashboard's timer; it stays null when OpenAsync never ran.
    /// </summary>
    private DashboardViewModel? _dashboard;

    public CustomTabDashboardTests(BackendFixture backend) => _backend = backend;

    /// <summary>The dashboard with real texts, once its first load has finished; its dialogs open over a shown window.</summary>
    private async Task<(DashboardViewModel Dashboard, Window Owner, IServiceProvider App)> OpenAsync()
    {
        var app = DashboardServices.Build(_backend);
        // LanguageService gets the same configuration service, machine context and HTTP factory
        // that the app registered.
        var language = new LanguageService(NullLogger<LanguageService>.Instance, app.GetRequiredService<IConfigurationService>(),
            app.GetRequiredService<IProjectMachineContext>(), app.GetRequiredService<IHttpClientFactory>());
        var owner = new Window();
        owner.Show();
        // The wrapper provider answers Window with the shown owner, so dialogs open over it.
        var dashboard = _dashboard = ActivatorUtilities.CreateInstance<DashboardViewModel>(app, language, new ServiceProviderWithWindow(app, owner));
        // The first load counts as finished when tag 4638's item has a bottom text other than "_"
        // and none of the three loading flags is set.
        await UiThread.WaitUntilAsync(() => dashboard.Items.Any(i => i.TagId == 4638 && i.BotText != "_") &&
            !dashboard.IsDataLoading && !dashboard.IsLoadingCustomTabs && !dashboard.IsAnalysisLoading);
        return (dashboard, owner, app);
    }

    /// <summary>The app's services plus the window dialogs open over (the dashboard asks for a Window first).</summary>
    private sealed class ServiceProviderWithWindow(IServiceProvider inner, Window window) : IServiceProvider
    {
        public object? GetService(Type serviceType) => serviceType == typeof(Window) ? window : inner.GetService(serviceType);
    }

    /// <summary>Starts the command, answers the dialog it opens, then waits for the command.</summary>
    private static async Task AnswerDialogAsync<TDialog>(Window owner, Task command, Action<TDialog> answer) where TDialog : Window
    {
        // The command task is already running; it is awaited only after its dialog has appeared
        // among the owner's windows and has been answered.
        await UiThread.WaitUntilAsync(() => owner.OwnedWindows.OfType<TDialog>().Any());
        answer(owner.OwnedWindows.OfType<TDialog>().Single());
        await command;
    }

    private DashboardService ServiceFor(string account)
    {
        var services = _backend.Services();
        // The second ApiClient registration adds a bearer header holding the Base64 of the account
        // name; named client configurations accumulate, so the base address set by the fixture
        // stays.
        services.AddHttpClient("ApiClient", c => c.DefaultRequestHeaders.Authorization =
            new AuthenticationHeaderValue("Bearer", Convert.ToBase64String(Encoding.UTF8.GetBytes(account))));
        var context = Fake<IProjectMachineContext>.With(new() { ["GetCurrentMachineCode"] = Machine });
        return new DashboardService(services.BuildServiceProvider().GetRequiredService<IHttpClientFactory>(),
            NullLogger<DashboardService>.Instance, context, new AppTimeProvider(), null!);
    }

    /// <summary>The shift engineer shares a new page of that title with the site operator; the template's id.</summary>
    private async Task<int> ShareWithOperatorAsync(string title)
    {
        var engineer = ServiceFor("engineer@example.com");
        // Saves a page with one graph of tag 7859 as the engineer account, then shares it with
        // user 1; the method returns the id of the shared template.
        var tab = await engineer.SaveCustomTabAsync(Machine,
            new CustomTabConfigDto { Id = Guid.NewGuid().ToString(), Title = title, Graphs = [new GraphConfiguration { Title = "G", TagIds = [7859] }] });
        return (await engineer.ShareCustomTabAsync(Machine, tab!.Id, new ShareGraphRequest { RecipientUserIds = [1] }))!.Id;
    }

    /// <summary>
    /// Reads the operator account's stored tabs straight from the backend, bypassing the dashboard.
    /// </summary>
    private async Task<List<CustomTabConfigDto>> StoredTabsAsync() => (await ServiceFor("operator@example.com").GetCustomTabsAsync(Machine))!;

    [AvaloniaFact]
    public async Task APageIsAddedNewOrFromASharedTemplate()
    {
        Avalonia.Application.Current!.Resources["DINRegular"] = FontFamily.Default; // App.axaml's font; the test application has none
        var (dashboard, owner, _) = await OpenAsync();
        var templateId = await ShareWithOperatorAsync("Shared thrust");

        // The first dialog creates a new page titled Cutter wear; the second takes the shared
        // template.
        await AnswerDialogAsync<AddCustomTabPageDialog>(owner, dashboard.ShowAddCustomTabDialogCommand.ExecuteAsync(null), dialog =>
        {
            var add = (AddCustomTabPageDialogViewModel)dialog.DataContext!;
            add.Title = "Cutter wear";
            add.CreateNewCommand.Execute(null);
        });
        await AnswerDialogAsync<AddCustomTabPageDialog>(owner, dashboard.ShowAddCustomTabDialogCommand.ExecuteAsync(null), dialog =>
        {
            var add = (AddCustomTabPageDialogViewModel)dialog.DataContext!;
            add.UseTemplateCommand.Execute(add.SharedTemplates.Single(t => t.Id == templateId));
        });

        // Headers show titles in upper case, and the newest page is selected.
        Assert.Equal(["CUTTER WEAR", "SHARED THRUST"], dashboard.CustomTabs.TakeLast(2).Select(t => t.Header));
        Assert.True(dashboard.CustomTabs[^1].IsSelected);
        var stored = await StoredTabsAsync();
        // A new page gets one graph with two axis configurations, while a page made from the
        // template keeps its graph's tag list.
        Assert.Contains(stored, t => t.Title == "Cutter wear" && t.Graphs.Single().AxisConfigurations.Count == 2);
        Assert.Contains(stored, t => t.Title == "Shared thrust" && t.Graphs.Single().TagIds.SequenceEqual([7859]));
    }

    [AvaloniaFact]
    public async Task APageIsShownByItsViewWithItsGraphsAndTheSearchToggle()
    {
        var (dashboard, window, _) = await OpenAsync();
        var app = new App();
        app.Initialize(); // App.axaml: the view locator the program's windows show their view models with
        // Copying the app's data templates lets the window find CustomTabView for the page's view
        // model.
        window.DataTemplates.AddRange(app.DataTemplates);
        (window.Width, window.Height, window.Content) = (1600, 1000, dashboard);

        await dashboard.AddCustomTabCommand.ExecuteAsync("Shown page");
        // Waits until the page, its tag list and its single graph have all finished loading.
        await UiThread.WaitUntilAsync(() => !dashboard.IsPageContentLoading &&
            dashboard.CurrentPageContent is CustomTabViewModel { IsLoadingTags: false, Graphs: [{ IsLoading: false }] });

        var page = (CustomTabViewModel)dashboard.CurrentPageContent!;
        var view = Assert.Single(window.GetVisualDescendants().OfType<CustomTabView>());
        Assert.Same(page, view.DataContext);
        Assert.Same(page.Graphs[0], Assert.Single(view.GetVisualDescendants().OfType<GraphPanel>()).DataContext);
        // The search toggle is the ToggleButton whose content is a TextBlock with a single Run.
        var search = window.GetVisualDescendants().OfType<ToggleButton>().Single(t => t.Content is TextBlock { Inlines: [Run] });
        var shown = (Run)((TextBlock)search.Content!).Inlines![0];
        // Checked means every word must match and the toggle shows AND; unchecking flips both the
        // property and the text to OR.
        Assert.Equal((true, "AND"), (page.MatchAllWords, shown.Text));
        search.IsChecked = false;
        Assert.Equal((false, "OR"), (page.MatchAllWords, shown.Text));
        window.Close();
    }

    [AvaloniaFact]
    public async Task APageIsRenamedDuplicatedAndDeletedAfterConfirmation()
    {
        var (dashboard, owner, _) = await OpenAsync();
        await dashboard.AddCustomTabCommand.ExecuteAsync("Grout");
        // Headers are upper case, so the page titled Grout is found as GROUT.
        var tab = dashboard.CustomTabs.Single(t => t.Header == "GROUT");

        await AnswerDialogAsync<CustomTabTitleDialog>(owner, dashboard.RenameCustomTabCommand.ExecuteAsync(tab), dialog =>
        {
            var title = (CustomTabTitleDialogViewModel)dialog.DataContext!;
            title.Title = "Grout pressure";
            title.ConfirmCommand.Execute(null);
        });
        // The copy takes the renamed title plus " Copy".
        await dashboard.DuplicateCustomTabCommand.ExecuteAsync(tab);
        var copy = dashboard.CustomTabs.Single(t => t.Header == "GROUT PRESSURE COPY");
        await dashboard.DeleteCustomTabCommand.ExecuteAsync(tab);

        // The backend keeps the copy and drops the original, and the original tab leaves the
        // strip.
        var stored = await StoredTabsAsync();
        Assert.DoesNotContain(stored, t => t.Id == tab.CustomTabId);
        Assert.Contains(stored, t => t.Id == copy.CustomTabId && t.Title == "Grout pressure Copy");
        Assert.DoesNotContain(tab, dashboard.CustomTabs);
    }

    [AvaloniaFact]
    public async Task APageIsSharedWithTheProjectUsersPicked()
    {
        var (dashboard, owner, _) = await OpenAsync();
        await dashboard.AddCustomTabCommand.ExecuteAsync("Torque");
        var tab = dashboard.CustomTabs.Single(t => t.Header == "TORQUE");

        await AnswerDialogAsync<ShareGraphDialog>(owner, dashboard.ShareCustomTabCommand.ExecuteAsync(tab), dialog =>
        {
            var share = (ShareGraphDialogViewModel)dialog.DataContext!;
            // SelectAll runs before the search text narrows the list; the checks below require the
            // engineer account to receive the template and the admin account not to.
            share.SelectAllCommand.Execute(null);
            share.SearchText = "engineer";
            share.ShareCommand.Execute(null);
        });

        var received = await ServiceFor("engineer@example.com").GetSharedTemplatesAsync(Machine);
        // The template arrives under the sharing account's display name.
        Assert.Contains(received!, t => t.Name == "Torque" && t.SenderDisplayName == "Site Operator");
        Assert.DoesNotContain((await ServiceFor("admin@example.com").GetSharedTemplatesAsync(Machine))!, t => t.Name == "Torque");
    }

    [AvaloniaFact]
    public async Task ATemplateAcceptedElsewhereReloadsTheTabs()
    {
        var (dashboard, _, app) = await OpenAsync();
        var templateId = await ShareWithOperatorAsync("Accepted elsewhere");

        // The acceptance happens outside the dashboard, which learns of it only from the refresh
        // message with reason SharedTemplateAccepted for this machine.
        await ServiceFor("operator@example.com").AcceptSharedTemplateAsync(Machine, templateId.ToString());
        app.GetRequiredService<INavigationMessenger>().SendRefresh(new RefreshDataMessage("SharedTemplateAccepted", Machine));

        // The accepted template appears as a tab after the dashboard reloads.
        await UiThread.WaitUntilAsync(() => dashboard.CustomTabs.Any(t => t.Header == "ACCEPTED ELSEWHERE"));
    }

    /// <summary>Stops the dashboard's mode timer.</summary>
    public void Dispose() => _dashboard?.Dispose();
}
