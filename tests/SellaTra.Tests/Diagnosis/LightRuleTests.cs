/*
 * Checks LevelDataViewModel's light rules on single rows built outside any page. Row gives a new
 * row services set up to return the given snapshot and current errors, then initializes it for one
 * level of a release configuration. The tests compare LightColor by reference with the release
 * brushes. Covered are negative tag logic, physical IO rows that read only the IO states, and tags
 * missing from the snapshot falling back to the active errors.
 */
using Avalonia.Headless.XUnit;
using Microsoft.Extensions.Logging.Abstractions;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models;
using SellaTra.Presentation.Models.Cockpit;
using SellaTra.Presentation.Models.Diagnosis;
using SellaTra.Presentation.Models.IoTag;
using SellaTra.Presentation.Models.ProjectTags;
using SellaTra.Presentation.ViewModels.Diagnosis;
using static SellaTra.Tests.Diagnosis.DiagnosisPageTests;

namespace SellaTra.Tests.Diagnosis;

/// <summary>How a level row's light follows from the snapshot, the tag logic and the active errors.</summary>
public class LightRuleTests
{
    private static LevelDataViewModel Row(ProjectTags snapshot, ReleaseDataConfiguration config, int level, bool physicalIo = false, params CurrentError[] errors)
    {
        // Adds the brushes first, so the row's light lookup finds all three keys.
        AddReleaseBrushes();
        var row = new LevelDataViewModel(
            Fake<ILiveDataService>.With(new()),
            Fake<IErrorsService>.With(new() { ["GetCurrentErrorsAsync"] = Task.FromResult<IEnumerable<CurrentError>>(errors) }),
            Fake<IProjectTagsService>.With(new() { ["get_CurrentProjectTags"] = snapshot }),
            Fake<IProjectMachineContext>.With(new()),
            NullLogger<LevelDataViewModel>.Instance,
            "TBM-01");
        // For a physical IO row the level passed is 0.
        row.Initialize(config, level, physicalIo);
        return row;
    }

    /// <summary>
    /// Only sensor values are set. AllIoTagData stays empty unless a test fills it.
    /// </summary>
    private static ProjectTags Snapshot(params (int Id, bool On)[] sensors) => new()
    {
        SensorData = sensors.Select(s => new SensorData { SensorId = s.Id, ValueBoolean = s.On, Timestamp = DateTime.Now }).ToList()
    };

    [AvaloniaFact]
    public void NegativeLogicShowsAnActiveTagAsKo()
    {
        var snapshot = Snapshot((500, true));

        // "Negative" written with a capital letter still inverts the light.
        var negative = Row(snapshot, new() { IoConditionID1 = 1, Level1NorbetixTagID = 500, Level1TagLogic = "Negative" }, 1);
        var normal = Row(snapshot, new() { IoConditionID1 = 1, Level1NorbetixTagID = 500 }, 1);

        // Tag logic changes only the light: IsActive still follows the tag.
        Assert.True(negative.IsActive);
        Assert.Same(Brush("NorbetixReleaseKO"), negative.LightColor);
        Assert.Same(Brush("NorbetixReleaseOK"), normal.LightColor);
    }

    [AvaloniaFact]
    public void PhysicalIoReadsOnlyTheIoStatesAndABypassedIoStillShowsItsState()
    {
        // Sensor 201 is on, but only IO 200 gets an IO state.
        var snapshot = Snapshot((201, true));
        snapshot.AllIoTagData[200] = new IoTagData { TagValueAsInt = 1, IsActive = true };
        var config = new ReleaseDataConfiguration { IoNorbetixTagID = 200, IoFeedOPCName = "IO_HydraulicPump", IoIOLogic = "negative", IsBypassed = true };

        // IO 200 is active under negative logic, so its light is KO. The bypass changes neither
        // the state nor the light.
        var bypassed = Row(snapshot, config, 0, physicalIo: true);
        // A physical IO missing from the IO states takes neither the sensor value nor an active error.
        var missing = Row(snapshot, new() { IoNorbetixTagID = 201 }, 0, physicalIo: true, new CurrentError { TagID = 201, IsError = true });

        Assert.Same(Brush("NorbetixReleaseKO"), bypassed.LightColor);
        Assert.Equal("IO_HydraulicPump", bypassed.DatablockPLCDisplay);
        Assert.True(bypassed.GetTagDetailPopup().IsBypassed);
        // IO 201 has no IO state, so it shows not active even though sensor 201 is on and carries
        // an active error.
        Assert.Same(Brush("NorbetixReleaseNotActive"), missing.LightColor);
        Assert.False(missing.IsActive);
    }

    [AvaloniaFact]
    public void ATagMissingFromTheSnapshotFallsBackToTheActiveErrors()
    {
        var config = new ReleaseDataConfiguration { IoConditionID2 = 2, Level2NorbetixTagID = 400 };

        // Tag 400 is absent from the empty snapshot. An active error on 400 makes it active and,
        // under normal logic, OK.
        var withError = Row(Snapshot(), config, 2, errors: new CurrentError { TagID = 400, IsError = true });
        // An error on another tag does not count, so the row stays not active.
        var withoutError = Row(Snapshot(), config, 2, errors: new CurrentError { TagID = 401, IsError = true });

        Assert.True(withError.IsActive);
        Assert.Same(Brush("NorbetixReleaseOK"), withError.LightColor);
        Assert.Same(Brush("NorbetixReleaseNotActive"), withoutError.LightColor);
    }
}
