// Stand-in for the client's HTTP backend: the release configuration of a machine (ReleaseConfigurationService).
// Each seeded release condition becomes one row of the client's ReleaseDataConfiguration, its names and
// descriptions taken from the tags it names; conditions naming a tag the stand-in does not know are left out.
// The lights' states come from the live data (api/SensorData/latest-all), which follows the simulation.
using StubBackend.State;

namespace StubBackend.Endpoints;

public static class DiagnosisEndpoints
{
    public static IEndpointRouteBuilder MapDiagnosisEndpoints(this IEndpointRouteBuilder app)
    {
        app.MapGet("api/machines/{machineCode}/release-configuration", (string machineCode, string projectCode, BackendState state) =>
        {
            lock (state.Sync)
            {
                if (state.FindMachine(machineCode) is not { } machine ||
                    state.Projects.FirstOrDefault(p => p.Id == machine.ProjectId) is not { } project ||
                    !string.Equals(project.ProjectCode, projectCode, StringComparison.OrdinalIgnoreCase))
                    return Results.NotFound();

                return Results.Ok(state.ReleaseConditions
                    .Where(c => state.Tags.ContainsKey(c.IoTagId) && c.Levels.All(l => state.Tags.ContainsKey(l.TagId)))
                    .Select(c => ToConfiguration(state, c))
                    .ToList());
            }
        });
        return app;
    }

    private static Dictionary<string, object> ToConfiguration(BackendState state, ReleaseCondition condition)
    {
        var io = state.Tags[condition.IoTagId];
        var row = new Dictionary<string, object>
        {
            ["IoDigitalIO"] = condition.DigitalIo,
            ["IoFeedOPCName"] = io.Name,
            ["IoFeedOPCdescription"] = io.Description,
            ["IoNorbetixTagID"] = io.Id,
            ["IoConditionMaster"] = condition.MasterCondition,
            ["IoConditionIDMaster"] = condition.MasterConditionId,
            ["IoWithdelay"] = condition.WithDelay,
            ["IoSafetycircuit"] = condition.SafetyCircuit,
            ["IoIOLogic"] = condition.IoLogic,
            ["IoPlcAddress"] = condition.PlcAddress,
            ["IsBypassed"] = condition.IsBypassed
        };
        for (var i = 0; i < condition.Levels.Count && i < 3; i++)
        {
            var level = condition.Levels[i];
            var tag = state.Tags[level.TagId];
            var n = i + 1;
            row[$"IoCondition{n}"] = level.Condition;
            row[$"IoConditionID{n}"] = level.ConditionId;
            row[$"Level{n}FeedOPCName"] = tag.Name;
            row[$"Level{n}NorbetixTagID"] = tag.Id;
            row[$"Level{n}DatablockPLC"] = Datablock(tag);
            row[$"Level{n}Formula"] = level.Formula;
            row[$"Level{n}TagLogic"] = level.TagLogic;
            if (level.TagIdF is { } idF && state.Tags.TryGetValue(idF, out var tagF))
            {
                row[$"Level{n}FeedOPCNameF"] = tagF.Name;
                row[$"Level{n}NorbetixTagIDF"] = tagF.Id;
                row[$"Level{n}DatablockPLCF"] = Datablock(tagF);
            }
        }
        return row;
    }

    /// <summary>Where the tag sits in its PLC, e.g. "PLC1.DB500".</summary>
    private static string Datablock(Tag tag) => $"{tag.PlcSource}.DB{tag.Id}";
}
