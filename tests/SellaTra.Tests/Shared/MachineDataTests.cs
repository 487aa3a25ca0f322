/*
 * Checks the services that read machine data from BackendFixture through its HttpClientFactory.
 * FeatureAvailabilityService is checked against the selected machine and its project, TagService
 * against the selected machine code, and RefreshIntervalProvider against in-memory configuration.
 * The machine context is made per test with Fake<IProjectMachineContext>.With and the members it
 * needs. Edits to _backend.State are made before the queries that should see them.
 */
using Avalonia.Headless.XUnit;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using SellaTra.Application.Services;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models;
using SellaTra.Presentation.Models.Api;
using SellaTra.Presentation.Models.Configuration;

namespace SellaTra.Tests.Shared;

public class MachineDataTests : IClassFixture<BackendFixture>
{
    /// <summary>
    /// Shared by all tests of the class, so the feature changes made to TBM-02, its project and the
    /// first user stay for later tests.
    /// </summary>
    private readonly BackendFixture _backend;

    public MachineDataTests(BackendFixture backend) => _backend = backend;

    private static IProjectMachineContext Selected(string machineCode) =>
        Fake<IProjectMachineContext>.With(new() { ["get_SelectedMachineCode"] = machineCode });

    [AvaloniaFact]
    public async Task FeaturesFollowTheMachinesDisabledAndTheProjectsActiveFeatures()
    {
        var machine = _backend.State.FindMachine("TBM-02")!;
        var project = _backend.State.Projects.Single(p => p.Id == machine.ProjectId);
        // The machine disables Cockpit while the project lists it, so Cockpit is expected off;
        // Maintenance is missing from the project list, so it is off too, with a reason naming the
        // project.
        machine.DisabledFeatures = ["Cockpit"];
        project.Features = ["Dashboard", "Cockpit", "Diagnosis", "RemoteService"];
        // The selected machine and project are built from the records just edited, so the service
        // sees the same ids the backend holds.
        var context = Fake<IProjectMachineContext>.With(new()
        {
            ["get_SelectedMachine"] = new MachineConfigDto(machine.Id, machine.MachineCode, machine.Type, project.Id, null, machine.DisplayName, true, 0, 0, 0, new TagConfiguration()),
            ["get_SelectedProject"] = new BackendProjectDto(project.Id, project.ProjectCode, project.Name)
        });
        var service = new FeatureAvailabilityService(_backend.HttpClientFactory, NullLogger<FeatureAvailabilityService>.Instance, context);

        Assert.True((await service.GetAvailabilityAsync(ApplicationFeature.Dashboard)).IsEnabled);
        Assert.False((await service.GetAvailabilityAsync(ApplicationFeature.Cockpit)).IsEnabled);
        var maintenance = await service.GetAvailabilityAsync(ApplicationFeature.Maintenance);
        Assert.False(maintenance.IsEnabled);
        Assert.Contains(project.Name, maintenance.DisabledReason);

        // A request without a token acts as the seed's first user; a denial shows at the next query.
        _backend.State.Users[0].DeniedFeatures[project.Id] = ["Diagnosis"];
        // The same service instance is queried again without being rebuilt, so the denial has to
        // be read at query time.
        Assert.False((await service.GetAvailabilityAsync(ApplicationFeature.Diagnosis)).IsEnabled);
    }

    [AvaloniaFact]
    public async Task TagListsAreThoseOfTheSelectedMachine()
    {
        // InitializeAsync runs before the queries, with TBM-01 as the selected machine.
        var tags = new TagService(_backend.HttpClientFactory, NullLogger<TagService>.Instance, Selected("TBM-01"));
        await tags.InitializeAsync();
        // The expected ids are sorted because the assertion compares the two sequences in order.
        var ioIds = _backend.State.Tags.Values.Where(t => t.Kind == "io").Select(t => t.Id).Order();

        Assert.Equal(ioIds, (await tags.GetAllIoDataTagsAsync()).Select(t => t.TagID));
        Assert.Equal(_backend.State.Tags[200].Description, (await tags.GetIoDataTagByIdAsync(200)).TagDesc);
        // The unknown id 999 yields no entry, and the result is sorted so the order the service
        // returns doesn't matter.
        Assert.Equal([300, 302], (await tags.GetAlertDataTagsByIdsAsync([302, 300, 999])).Select(t => t.TagID).Order());
        Assert.Contains(await tags.GetErrorTagsAsync(), t => t.TagID == 401 && t.TagDesc == _backend.State.Tags[401].Description);
        Assert.Contains(await tags.GetAllPlcDataTagsAsync(), t => t.TagID == 65 && t.TagUnit == "bar");
    }

    [AvaloniaFact]
    public async Task WithoutASelectedMachineThereAreNoTags()
    {
        // An empty machine code gives empty tag lists rather than an error.
        var tags = new TagService(_backend.HttpClientFactory, NullLogger<TagService>.Instance, Selected(""));

        Assert.Empty(await tags.GetAllPlcDataTagsAsync());
    }

    [AvaloniaFact]
    public async Task RefreshIntervalsComeFromTheConnectionTypesSection()
    {
        // ConnectionType picks the section to read: Vpn gives 7 seconds for the cockpit, Lan 1.5.
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["RefreshIntervals:ConnectionType"] = "Vpn",
            ["RefreshIntervals:Vpn:CockpitSeconds"] = "7",
            ["RefreshIntervals:Lan:CockpitSeconds"] = "1.5"
        }).Build();
        var intervals = new RefreshIntervalProvider(configuration);
        Assert.Equal(TimeSpan.FromSeconds(7), intervals.CockpitInterval);

        // Setting the key changes the in-memory provider, and ReloadAsync makes the provider read
        // the Lan section.
        configuration["RefreshIntervals:ConnectionType"] = "Lan";
        await intervals.ReloadAsync();

        Assert.Equal(TimeSpan.FromSeconds(1.5), intervals.CockpitInterval);
        // ModeInterval has no key in either section and comes out as five seconds.
        Assert.Equal(TimeSpan.FromSeconds(5), intervals.ModeInterval);
    }
}
