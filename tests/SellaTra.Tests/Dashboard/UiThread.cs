using Avalonia.Threading;

namespace SellaTra.Tests.Dashboard;

/// <summary>
/// Runs the work view models post to Avalonia's UI dispatcher. Without a platform (no view, no window) the dispatcher
/// only queues that work; these helpers run the queue while waiting (where a platform runs the dispatcher on this
/// thread or another, its loop does). Tests using them share one collection, so two tests never run each other's jobs.
/// </summary>
public static class UiThread
{
    public const string Collection = "Avalonia dispatcher";

    /// <summary>Waits for the task, running dispatcher jobs meanwhile.</summary>
    public static async Task RunAsync(Task task)
    {
        var deadline = DateTime.UtcNow.AddSeconds(30);
        while (!task.IsCompleted)
        {
            Assert.True(DateTime.UtcNow < deadline, "timed out");
            RunJobs();
            await Task.Delay(10);
        }

        RunJobs();
        await task;
    }

    /// <summary>Runs dispatcher jobs until the condition has held on two checks in a row.</summary>
    public static async Task WaitUntilAsync(Func<bool> condition)
    {
        var deadline = DateTime.UtcNow.AddSeconds(30);
        for (var held = 0; held < 2; held = condition() ? held + 1 : 0)
        {
            Assert.True(DateTime.UtcNow < deadline, "timed out");
            RunJobs();
            await Task.Delay(50);
        }
    }

    private static void RunJobs()
    {
        if (Dispatcher.UIThread.CheckAccess()) Dispatcher.UIThread.RunJobs();
    }
}

[CollectionDefinition(UiThread.Collection, DisableParallelization = true)]
public class UiThreadCollection
{
}
