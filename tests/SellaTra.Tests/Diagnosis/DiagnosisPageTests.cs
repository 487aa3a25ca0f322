/*
 * Exercises the diagnosis page's release conditions end to end. BuildAsync signs in through the
 * shared services and initializes the machine context, then registers the diagnosis services
 * around that context with a 0.2 s refresh. Each test loads the page, waits until its rows agree
 * with the latest project-tags snapshot, and leaves it. Expected derives a level row's light from
 * the snapshot and the row's tag logic. The tests check row texts and IO states, lights at the
 * first refresh and after the backend stops, the tag-detail popup in a headless window, re-texting
 * on a language change, and that leaving stops polling and disposes the rows. Every provider built
 * is disposed at the end, and the state and token files are deleted.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SellaTra.Application.Services;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models.Admin;
using SellaTra.Presentation.Models.Localization;
using SellaTra.Presentation.ViewModels.Diagnosis;
using SellaTra.Presentation.Views.Diagnosis;
using SellaTra.Tests.Shared;

namespace SellaTra.Tests.Diagnosis;

/// <summary>
/// The Diagnosis page against the backend stand-in: the signed-in engineer with the machine the shared services
/// select (TBM-01 of P100), the diagnosis services joined as the app registers them, polling every 0.2 s.
/// </summary>
[Collection(UserStateFileCollection.Name)]
public class DiagnosisPageTests : IClassFixture<BackendFixture>, IDisposable
{
    private readonly BackendFixture _backend;
    private readonly UserStateFile _stateFile = new();
    /// <summary>
    /// A unique sign-in token file per test instance, deleted in Dispose.
    /// </summary>
    private readonly string _tokenFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"signin-{Guid.NewGuid():N}.txt");
    /// <summary>
    /// Collects both providers from each BuildAsync call so that Dispose frees all of them.
    /// </summary>
    private readonly List<ServiceProvider> _providers = [];

    public DiagnosisPageTests(BackendFixture backend) => _backend = backend;

    /// <summary>The three release brushes App.axaml holds; the test application has none.</summary>
    public static void AddReleaseBrushes()
    {
        var resources = Avalonia.Application.Current!.Resources;
        // TryAdd keeps a brush already present, so repeated calls leave the same instances and the
        // reference comparisons made through Brush keep holding.
        resources.TryAdd("NorbetixReleaseOK", new SolidColorBrush(Colors.Green));
        resources.TryAdd("NorbetixReleaseKO", new SolidColorBrush(Colors.Red));
        resources.TryAdd("NorbetixReleaseNotActive", new SolidColorBrush(Colors.Gray));
    }

    public static IBrush Brush(string key) => (IBrush)Avalonia.Application.Current!.FindResource(key)!;

    private async Task<ServiceProvider> BuildAsync(BackendFixture? backend = null)
    {
        backend ??= _backend;
        AddReleaseBrushes();
        // Deleted before signing in, so each build starts without a saved user state.
        _stateFile.Delete();
        var shared = SharedServices.Build(backend, _tokenFile);
        _providers.Add(shared);
        // Sign-in must finish before InitializeAfterLoginAsync selects the machine, and both
        // before the context is handed to the diagnosis services.
        await shared.GetRequiredService<IAuthService>().SignInAsync();
        var context = shared.GetRequiredService<IProjectMachineContext>();
        await context.InitializeAfterLoginAsync();

        var services = backend.Services();
        // 0.2 s polling lets the refresh tests see several snapshots within a few hundred
        // milliseconds.
        services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["RefreshIntervals:Lan:DiagnosisSeconds"] = "0.2"
        }).Build());
        // The same context instance and configuration service as the signed-in provider, so the
        // diagnosis services see the selected machine.
        services.AddSingleton(context);
        services.AddSingleton(shared.GetRequiredService<IConfigurationService>());
        services.AddSingleton<IInfoCenterService, InfoCenterService>();
        services.AddSingleton<ILanguageService, LanguageService>();
        services.AddSingleton<ITagService, TagService>();
        services.AddSingleton<ILiveDataService, LiveDataService>();
        services.AddSingleton<IErrorsService, ErrorsService>();
        services.AddSingleton<IRefreshIntervalProvider, RefreshIntervalProvider>();
        services.AddSingleton<IProjectTagsService, ProjectTagsService>();
        services.AddSingleton<IReleaseConfigurationService, ReleaseConfigurationService>();
        // Resolved from the root provider, so each provider hands out one page instance.
        services.AddScoped<DiagnosisViewModel>();
        var app = services.BuildServiceProvider();
        _providers.Add(app);
        // The language service is initialized before any page reads its texts.
        await app.GetRequiredService<ILanguageService>().InitializeAsync();
        return app;
    }

    private static async Task WaitUntilAsync(Func<bool> condition)
    {
        var deadline = DateTime.UtcNow.AddSeconds(20);
        // The condition is checked before any delay, so a condition that already holds returns at
        // once. Unlike UiThread, this loop runs no dispatcher jobs.
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < deadline, "timed out");
            await Task.Delay(50);
        }
    }

    /// <summary>The light a level row must show for the current snapshot.</summary>
    private static IBrush Expected(IProjectTagsService tags, LevelDataViewModel row)
    {
        // Physical IO rows read the IO state. Other rows read the sensor's boolean, where null
        // counts as not active.
        var active = row.IsPhysicalIo
            ? tags.CurrentProjectTags!.AllIoTagData[row.NorbetixTagID].IsActive
            : tags.CurrentProjectTags!.FindBySensorId(row.NorbetixTagID)!.ValueBoolean == true;
        var negative = row.TagLogic == "negative";
        // Negative logic inverts the result: an active tag with "negative" logic gives KO, and an
        // inactive one gives OK.
        return Brush(active != negative ? "NorbetixReleaseOK" : "NorbetixReleaseKO");
    }

    [AvaloniaFact]
    public async Task ReleaseConditionsShowPerLevelWithLightsAndTheIoRowsWithStateAndTexts()
    {
        var app = await BuildAsync();
        var page = app.GetRequiredService<DiagnosisViewModel>();
        var tags = app.GetRequiredService<IProjectTagsService>();

        await page.LoadAsync();
        // Waits for both the first snapshot and the IO texts before asserting.
        await WaitUntilAsync(() => tags.CurrentProjectTags != null && page.IoRows.All(r => r.Description != ""));
        // Lights are compared by brush reference and retried until a refresh brings them in line.
        await WaitUntilAsync(() => page.LevelRows.All(r => r.LightColor == Expected(tags, r)));

        // Configuration 1: master, 3, 2, 1, then the physical IO; configuration 2: level 1 and IO; 3: levels 1, 2 and IO.
        Assert.Equal(["10", "10-13", "10-13-12", "10-13-12-11", ""], page.LevelRows.Take(5).Select(r => r.ConditionIDText));
        Assert.Equal(["Machine ready", "No tail seal grease fault", "Main drive released", "Advance released", ""],
            page.LevelRows.Take(5).Select(r => r.ConditionText));
        // Five rows for configuration 1, two for configuration 2 and three for configuration 3.
        Assert.Equal(10, page.LevelRows.Count);
        Assert.Equal([false, false, false, false, true], page.LevelRows.Take(5).Select(r => r.IsPhysicalIo));
        Assert.Equal("RL_Advance", page.LevelRows[3].DatablockPLCDisplay);
        // The master row shows level 3's tag with that tag's datablock.
        Assert.Equal((page.LevelRows[1].NorbetixTagID, page.LevelRows[1].DatablockPLC), (page.LevelRows[0].NorbetixTagID, page.LevelRows[0].DatablockPLC));

        // IO rows are ordered by tag ID.
        Assert.Equal([200, 201, 202], page.IoRows.Select(r => r.IoNorbetixTagID));
        var pump = page.IoRows[0];
        Assert.Equal("Hydraulic pump running", pump.Description);
        Assert.Equal("PLC1.IO_HydraulicPump", pump.TagName);
        Assert.Equal("DI 12.0", pump.IoDigitalIODisplay);
        // The snapshot is refreshed every 0.2 s, so the rows are compared with it until they agree.
        await WaitUntilAsync(() => pump.StateDescription == (tags.CurrentProjectTags!.AllIoTagData[200].IsActive ? "Active" : "Inactive"));
        // Negative IO logic turns the light round.
        var gate = page.IoRows[2];
        // Tag 202 is expected to show 0 while active and 1 while inactive.
        await WaitUntilAsync(() => gate.LightState == (tags.CurrentProjectTags!.AllIoTagData[202].IsActive ? 0 : 1));

        // Selecting the second menu item switches the page to release status, whose rows are the
        // IoRows collection itself. Only that item is marked selected.
        page.SelectedMenuItem = page.MenuItems[1];
        Assert.Equal(DiagnosisConfigPageType.ReleaseStatus, page.CurrentPage);
        Assert.Same(page.IoRows, page.CurrentRows);
        Assert.True(page.MenuItems[1].IsSelected);
        Assert.False(page.MenuItems[0].IsSelected);
        await page.LeaveAsync();
    }

    [AvaloniaFact]
    public async Task LightsFollowTheProjectTagsRefresh()
    {
        var app = await BuildAsync();
        var page = app.GetRequiredService<DiagnosisViewModel>();
        var tags = app.GetRequiredService<IProjectTagsService>();

        // The rows are built before the first snapshot; the first refresh finds their IO lights not active.
        List<IBrush>? atFirstRefresh = null;
        // ??= keeps the lights seen at the first refresh only. Later refreshes leave the list
        // unchanged.
        tags.ProjectTagsRefreshed += (_, _) => atFirstRefresh ??= page.LevelRows.Where(r => r.IsPhysicalIo).Select(r => r.LightColor).ToList();
        await page.LoadAsync();
        // Taken after LoadAsync has built the rows.
        var ioLights = page.LevelRows.Where(r => r.IsPhysicalIo).ToList();

        await WaitUntilAsync(() => tags.CurrentProjectTags != null && ioLights.All(r => r.LightColor == Expected(tags, r)));
        Assert.All(atFirstRefresh!, light => Assert.Same(Brush("NorbetixReleaseNotActive"), light));
        Assert.All(ioLights, r => Assert.Equal(tags.CurrentProjectTags!.AllIoTagData[r.NorbetixTagID].IsActive, r.IsActive));
        await page.LeaveAsync();
    }

    [AvaloniaFact]
    public async Task WithTheBackendOutOfReachTheLightsKeepTheLastSnapshotAndNoRefreshIsRaised()
    {
        // A fixture of its own, so stopping it leaves the class fixture running for the other
        // tests.
        var backend = new BackendFixture();
        await backend.InitializeAsync();
        var app = await BuildAsync(backend);
        var page = app.GetRequiredService<DiagnosisViewModel>();
        var tags = app.GetRequiredService<IProjectTagsService>();
        await page.LoadAsync();
        await WaitUntilAsync(() => tags.CurrentProjectTags != null && page.LevelRows.All(r => r.LightColor == Expected(tags, r)));

        await backend.App.StopAsync();
        await backend.DisposeAsync();
        // Lets any poll still in flight finish before the baseline snapshot and lights are taken.
        await Task.Delay(300);
        var last = tags.CurrentProjectTags;
        var lights = page.LevelRows.Select(r => r.LightColor).ToList();
        var refreshes = 0;
        tags.ProjectTagsRefreshed += (_, _) => refreshes++;
        // About three refresh intervals of 0.2 s pass with the backend gone.
        await Task.Delay(700);

        // The kept snapshot is a real one with sensor data.
        Assert.NotEmpty(last!.SensorData);
        Assert.Same(last, tags.CurrentProjectTags);
        Assert.Equal(0, refreshes);
        Assert.Equal(lights, page.LevelRows.Select(r => r.LightColor));
        await page.LeaveAsync();
    }

    [AvaloniaFact]
    public async Task ClickingALightShowsItsTagDetailsAndCloseHidesThem()
    {
        var app = await BuildAsync();
        var page = app.GetRequiredService<DiagnosisViewModel>();
        // The view is shown in a headless window so the lights exist as Ellipse controls that can
        // be clicked.
        var window = new Window { Width = 1000, Height = 700, Content = new DiagnosisView { DataContext = page } };
        window.Show();
        await WaitUntilAsync(() => page.LevelRows.Count == 10);
        // Runs the queued dispatcher work, then lays out the window, so the ellipses have
        // positions before the click.
        Dispatcher.UIThread.RunJobs();
        window.UpdateLayout();

        // Row 4 is the first physical IO row, the IO row after configuration 1's four levels.
        var row = page.LevelRows[4];
        var light = window.GetVisualDescendants().OfType<Ellipse>().First(e => e.DataContext == row);
        // The point (9, 9) inside the light is translated to window coordinates. Press and release
        // together make the click.
        window.MouseDown(light.TranslatePoint(new Point(9, 9), window)!.Value, MouseButton.Left);
        window.MouseUp(light.TranslatePoint(new Point(9, 9), window)!.Value, MouseButton.Left);

        Assert.True(row.IsPopupVisible);
        Assert.Equal("200", row.TagDetailPopup!.RefId);
        Assert.Equal("200/IO_HydraulicPump", row.TagDetailPopup.RefIdFeedOPC);
        Assert.Equal("%I12.0", row.TagDetailPopup.IoPlcAddress);
        Assert.True(row.TagDetailPopup.SafetyCircuit);

        // The popup is a logical sibling of the ellipse.
        var popup = light.GetLogicalSiblings().OfType<Popup>().Single();
        Assert.True(popup.IsOpen);
        // The close button is the only button in the popup that is not a ToggleButton. Its command
        // is run directly instead of by a click.
        var close = ((Control)popup.Child!).GetLogicalDescendants().OfType<Button>().Single(b => b is not ToggleButton);
        close.Command!.Execute(close.CommandParameter);

        Assert.False(row.IsPopupVisible);
        Assert.Null(row.TagDetailPopup);
        Assert.False(popup.IsOpen);
        window.Close();
    }

    [AvaloniaFact]
    public async Task ALanguageChangeReTextsTheIoRows()
    {
        var app = await BuildAsync();
        var page = app.GetRequiredService<DiagnosisViewModel>();
        await page.LoadAsync();
        var tags = app.GetRequiredService<IProjectTagsService>();
        // Also waits until no row is still loading, so that no loading change mixes with the
        // language change.
        await WaitUntilAsync(() => tags.CurrentProjectTags != null && page.IoRows.All(r => r.Description != "") && page.IoRows.All(r => !r.IsLoading));
        var row = page.IoRows[0];
        var changed = new List<string?>();
        row.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

        // The assertions follow the setter with no wait, so the rows must update during the setter
        // itself.
        app.GetRequiredService<ILanguageService>().CurrentLanguage = SupportedLanguage.De;

        Assert.Contains(nameof(IoViewModel.StateDescription), changed);
        // LightState above zero means the German "Aktiv".
        Assert.Equal(row.LightState > 0 ? "Aktiv" : "Inaktiv", row.StateDescription);
        await page.LeaveAsync();
    }

    [AvaloniaFact]
    public async Task LeavingStopsTheRefreshAndDisposesTheRows()
    {
        var app = await BuildAsync();
        var page = app.GetRequiredService<DiagnosisViewModel>();
        var tags = app.GetRequiredService<IProjectTagsService>();
        var refreshes = 0;
        tags.ProjectTagsRefreshed += (_, _) => refreshes++;
        await page.LoadAsync();
        // Two refreshes show that polling is running before the page is left.
        await WaitUntilAsync(() => refreshes >= 2);
        // Kept before leaving, because LeaveAsync empties the collections.
        var row = page.IoRows[0];

        await page.LeaveAsync();
        var afterLeave = refreshes;
        // More than three refresh intervals pass with no refresh counted.
        await Task.Delay(700);

        Assert.Equal(afterLeave, refreshes);
        Assert.Empty(page.LevelRows);
        Assert.Empty(page.IoRows);
        // A disposed row no longer follows the language.
        var changed = false;
        row.PropertyChanged += (_, _) => changed = true;
        app.GetRequiredService<ILanguageService>().CurrentLanguage = SupportedLanguage.It;
        Assert.False(changed);
    }

    public void Dispose()
    {
        // Disposes every provider from every BuildAsync call, shared and diagnosis alike, then
        // removes the files this test wrote.
        foreach (var provider in _providers) provider.Dispose();
        _stateFile.Delete();
        File.Delete(_tokenFile);
    }
}
