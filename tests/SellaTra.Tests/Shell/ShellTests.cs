/*
 * Integration tests for the shell, run under Avalonia's headless test runner. Each test builds the
 * app's service container from an in-memory configuration that points at the BackendFixture
 * address, opens one scope per session and drives the shell's view models, and in two tests real
 * controls, through commands and property setters. StartShellAsync resolves MainViewModel and
 * waits until its six menu items exist. WaitUntilAsync then polls for the expected state while
 * pumping the UI dispatcher. App-wide services come from the root provider and per-session view
 * models from the scope. The user state file is deleted before and after each test, and the token
 * file afterwards.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SellaTra.Application.Services;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models;
using SellaTra.Presentation.Controls;
using SellaTra.Presentation.Models.Localization;
using SellaTra.Presentation.ViewModels;
using SellaTra.Presentation.ViewModels.Admin;
using SellaTra.Presentation.ViewModels.Cockpit;
using SellaTra.Presentation.ViewModels.Dashboard;
using SellaTra.Presentation.ViewModels.Diagnosis;
using SellaTra.Presentation.ViewModels.Shared;
using SellaTra.Presentation.ViewModels.Support;
using SellaTra.Presentation.Views.Shared;

namespace SellaTra.Tests.Shell;

/// <summary>
/// The shell as App joins it (App.ConfigureServices, one session scope), against the backend stand-in; no window,
/// so work posted to the dispatcher runs while waiting.
/// </summary>
[Collection(UserStateFileCollection.Name)]
public class ShellTests : IClassFixture<BackendFixture>, IDisposable
{
    private readonly BackendFixture _backend;
    private readonly UserStateFile _userState = new();
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own token file name, and
    /// Dispose deletes it.
    /// </summary>
    private readonly string _tokenFile = Path.Combine(Path.GetTempPath(), $"shell-signin-{Guid.NewGuid():N}.txt");

    public ShellTests(BackendFixture backend)
    {
        _backend = backend;
        // Clearing the saved state first means each test starts with nothing saved. The collection
        // attribute keeps tests that share this file from running at once.
        _userState.Delete();
    }

    private ServiceProvider BuildApp()
    {
        // The keys mirror what App.ConfigureServices reads. ApiBaseUrl points at the fixture, and
        // the token file lands in the temp folder.
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ApiBaseUrl"] = _backend.BaseAddress.ToString(),
            ["SignIn:Account"] = "operator@example.com",
            ["SignIn:TokenFile"] = _tokenFile
        }).Build();
        var services = new ServiceCollection();
        App.ConfigureServices(services, configuration, "Test");
        return services.BuildServiceProvider();
    }

    private static async Task<MainViewModel> StartShellAsync(IServiceProvider session)
    {
        var main = session.GetRequiredService<MainViewModel>();
        // The menu is filled asynchronously, so the view model is only usable once all six
        // top-level items are present.
        await WaitUntilAsync(() => main.Items.Count == 6);
        return main;
    }

    [AvaloniaFact]
    public async Task ContainerResolvesTheShellAndEveryMenuTarget()
    {
        using var app = BuildApp();
        using var session = app.CreateScope();
        var main = await StartShellAsync(session.ServiceProvider);

        // Gathers the model type of every top-level item and every child, plus the admin dashboard
        // type added explicitly. Each must resolve from the session scope to a ViewModelBase.
        var targets = main.Items.Concat(main.Items.SelectMany(i => i.Children)).Select(i => i.ModelType)
            .Append(typeof(AdminDashboardViewModel));
        foreach (var target in targets)
            Assert.IsAssignableFrom<ViewModelBase>(session.ServiceProvider.GetRequiredService(target));
        Assert.IsType<StartPageViewModel>(main.CurrentViewModel);
    }

    [AvaloniaFact]
    public async Task SigningInFromTheStatusBarEnablesTheMenu()
    {
        using var app = BuildApp();
        using var session = app.CreateScope();
        var main = await StartShellAsync(session.ServiceProvider);
        // Before sign-in every page except the start page is disabled; only the start page may be
        // entered.
        var pages = main.Items.Where(i => i.ModelType != typeof(StartPageViewModel)).ToList();
        Assert.All(pages, item => Assert.False(item.IsEnabled));

        await main.StatusBarViewModel.UserCommand.ExecuteAsync(null);

        await WaitUntilAsync(() => pages.All(item => item.IsEnabled));
        // The authentication state is read from the root provider, so sign-in must have reached
        // the app-wide instance and not just the scope.
        Assert.True(app.GetRequiredService<AuthenticationStateManager>().CanLoadData);
        Assert.Equal("Site Operator", main.StartPageViewModel.CurrentUser?.DisplayName);
    }

    [AvaloniaFact]
    public async Task ChoosingALanguageInTheSettingsReTextsTheMenu()
    {
        using var app = BuildApp();
        using var session = app.CreateScope();
        var main = await StartShellAsync(session.ServiceProvider);
        Assert.Contains(main.Items, item => item.Label == "Maintenance");

        // The menu is asserted right after the setter without waiting, so relabelling must happen
        // synchronously on a language change.
        main.SettingsViewModel.SelectedLanguage = SupportedLanguage.De;

        Assert.Contains(main.Items, item => item.Label == "Wartung");
        Assert.Equal("Checkliste", main.Items.Single(i => i.HasChildren).Children[0].Label);
    }

    [AvaloniaFact]
    public async Task SavedSettingsAreReadAndAppliedAtTheNextStart()
    {
        using (var app = BuildApp())
        using (var session = app.CreateScope())
        {
            var settings = session.ServiceProvider.GetRequiredService<SettingsPageViewModel>();
            await settings.LoadTask;
            // Nothing saved yet: the boxes show the separators in effect.
            var numberFormat = app.GetRequiredService<INumberFormatService>();
            // A dashboard disposed (as at a reload) no longer follows the separators.
            var dashboard = session.ServiceProvider.GetRequiredService<DashboardViewModel>();
            // Disposing before subscribing means any PropertyChanged raised after the save would
            // come from a disposed dashboard. The empty list at the end proves it stopped
            // following the separators.
            dashboard.Dispose();
            var raised = new List<string?>();
            dashboard.PropertyChanged += (_, e) => raised.Add(e.PropertyName);
            Assert.Equal((numberFormat.GroupSeparator, numberFormat.DecimalSeparator), (settings.SelectedGroupSeparator, settings.SelectedDecimalSeparator));
            settings.SelectedTheme = "Dark";
            settings.SelectedLanguage = SupportedLanguage.It;
            settings.SelectedDecimalSeparator = settings.DecimalSeparators.Last();
            // An invalid API path is saved along with the other choices. After the restart it
            // reads back as null, so it was not kept.
            settings.ApiPath = "not an address";
            await settings.SaveSettingsCommand.ExecuteAsync(null);
            // The new decimal separator reaches the number format service asynchronously after the
            // save.
            await WaitUntilAsync(() => numberFormat.DecimalSeparator == settings.DecimalSeparators.Last());
            Assert.Empty(raised);
        }

        // A second provider and scope stand for the next program start, reading only what the
        // first one saved.
        using (var app = BuildApp())
        using (var session = app.CreateScope())
        {
            var main = session.ServiceProvider.GetRequiredService<MainViewModel>();
            var settings = main.SettingsViewModel;
            await settings.LoadTask;
            await WaitUntilAsync(() => main.Items.Any(item => item.Label == "Manutenzione"));
            // Gives work still in flight time to finish before the count of six is checked, so a
            // menu built twice would show up.
            await Task.Delay(200);
            Assert.Equal(6, main.Items.Count);
            Assert.Equal("Dark", settings.SelectedTheme);
            Assert.Equal(SupportedLanguage.It, app.GetRequiredService<ILanguageService>().CurrentLanguage);
            Assert.Equal(settings.DecimalSeparators.Last(), settings.SelectedDecimalSeparator);
            Assert.Null(settings.ApiPath);
        }
    }

    [AvaloniaFact]
    public async Task TheMachineChosenInTheStartPageDropDownBecomesTheSelectedMachine()
    {
        using var app = BuildApp();
        using var session = app.CreateScope();
        var main = await StartShellAsync(session.ServiceProvider);
        await main.StatusBarViewModel.UserCommand.ExecuteAsync(null);
        var start = main.StartPageViewModel;
        await WaitUntilAsync(() => start.Machines.Count == 2 && start.SelectedMachine?.Code == "TBM-01" && start.RingValue != null);
        // App.axaml's resources the view names.
        var resources = Avalonia.Application.Current!.Resources;
        // The view looks up resources from App.axaml. They are copied into the running application
        // here and removed again at the end, so later tests see the application unchanged.
        var appResources = new App();
        appResources.Initialize();
        foreach (var (key, value) in appResources.Resources)
            resources[key] = value;
        var window = new Window { Content = new StartPageView { DataContext = start } };
        window.Show();
        var dropDown = window.GetVisualDescendants().OfType<ComboBox>().Single();
        // A machine change that arrives while the drop-down still commits the choice refreshes the page inside that commit.
        dropDown.SelectionChanged += (_, _) => _ = start.RefreshAsync();
        var context = app.GetRequiredService<IProjectMachineContext>();

        // Switching away and back twice checks that each change updates the context and the page,
        // and that the ring text matches the service's current data. The drop-down must keep two
        // items and show the chosen code.
        foreach (var code in new[] { "TBM-02", "TBM-01", "TBM-02" })
        {
            dropDown.SelectedItem = start.Machines.Single(m => m.Code == code);
            await WaitUntilAsync(() => context.SelectedMachineCode == code && start.SelectedMachine?.Code == code);
            var data = await app.GetRequiredService<IStartPageService>().GetStartPageDataAsync();
            await WaitUntilAsync(() => start.RingValue == $"{data.ActualRing} / {data.TotalRings}");
            Assert.Equal((2, code), (dropDown.ItemCount, (dropDown.SelectedItem as TBM)?.Code));
        }
        // The ring bar's fill follows a new value at once, though no layout pass comes with it.
        var bar = window.GetVisualDescendants().OfType<CustomProgressBar>().Single();
        start.Progress = start.MaxProgress / 4;
        // With Progress at a quarter of MaxProgress, the inner fill must be a quarter of the bar's
        // width, compared to three decimal places.
        Assert.Equal(bar.Bounds.Width / 4, ((Panel)((Border)bar.Content!).Child!).Children[0].Width, 3);
        // The chosen machine's API id must also be written to the saved user preferences.
        Assert.Equal(context.SelectedMachineApiId, (await app.GetRequiredService<IConfigurationService>().GetUserStateAsync()).UserPreferences.SelectedMachineApiId);
        window.Close();
        foreach (var (key, _) in appResources.Resources)
            resources.Remove(key);
    }

    [AvaloniaFact]
    public async Task TheStatusLineTakesItsColourFromThePageUnderIt()
    {
        // The text colours App.axaml holds per theme; the test application has none.
        var application = Avalonia.Application.Current!;
        // Distinct brush instances let Assert.Same tell which theme dictionary the status bar drew
        // from.
        var (lightText, darkText) = (new SolidColorBrush(Colors.Black), new SolidColorBrush(Colors.WhiteSmoke));
        application.Resources.ThemeDictionaries[ThemeVariant.Light] = new ResourceDictionary { ["Brush.TextPrimary"] = lightText };
        application.Resources.ThemeDictionaries[ThemeVariant.Dark] = new ResourceDictionary { ["Brush.TextPrimary"] = darkText };
        using var app = BuildApp();
        using var session = app.CreateScope();
        var main = await StartShellAsync(session.ServiceProvider);
        var status = main.StatusBarViewModel;
        // Switches the shell to the given page and returns the status bar's text brush as it
        // stands right after the switch.
        IBrush? On<TPage>() where TPage : ViewModelBase
        {
            main.CurrentViewModel = session.ServiceProvider.GetRequiredService<TPage>();
            return status.TextForeground;
        }

        application.RequestedThemeVariant = ThemeVariant.Light;
        // The diagnosis page forces white, and the support page keeps the light text brush even
        // under the dark theme. The cockpit follows the active theme.
        Assert.Same(Brushes.White, On<DiagnosisViewModel>());
        Assert.Same(lightText, On<CockpitViewModel>());
        application.RequestedThemeVariant = ThemeVariant.Dark;
        Assert.Same(lightText, On<SupportPageViewModel>());
        Assert.Same(darkText, On<CockpitViewModel>());

        // Restores the shared application's theme and dictionaries so later tests start from
        // defaults.
        application.RequestedThemeVariant = ThemeVariant.Default;
        application.Resources.ThemeDictionaries.Clear();
    }

    /// <summary>Waits until the condition holds, running the work posted to Avalonia's dispatcher meanwhile.</summary>
    private static async Task WaitUntilAsync(Func<bool> condition, int seconds = 20)
    {
        // With the default 20 seconds and a 50 ms pause per round, the condition is checked
        // roughly 400 times before the test fails with "timed out".
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < deadline, "timed out");
            // Queued jobs are run only when the caller is on the UI thread. Otherwise the loop
            // just waits for other threads to change the state.
            if (Dispatcher.UIThread.CheckAccess()) Dispatcher.UIThread.RunJobs();
            await Task.Delay(50);
        }
    }

    public void Dispose()
    {
        // Both files are removed even when the test failed, keeping the shared state file empty
        // for the next test.
        File.Delete(_tokenFile);
        _userState.Delete();
    }
}
