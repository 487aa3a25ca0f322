using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Serilog;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using Avalonia.Skia;
using Microsoft.Extensions.Configuration;
using Velopack;
using SellaTra.Application.Configuration;
using SellaTra.Application.Observability;

namespace SellaTra.Desktop;

/// <summary>
/// Main entry point for the SellaTra desktop application.
/// Configures Avalonia with custom fonts and hardware-accelerated rendering.
/// </summary>
internal sealed class Program
{
    /// <summary>
    /// Main entry point for the application.
    /// Sets up crash reporting, exception handling, and launches Avalonia.
    /// </summary>
    [STAThread]
    public static void Main(string[] args)
    {
        // Configure bootstrap observability logging before anything else
        ConfigureBootstrapLogging();
        // Handlers are attached after logging is configured so that anything they log goes to the
        // configured logger rather than the default silent one.
        SetupExceptionHandlers();

        try
        {
            // Velopack must be initialized before any Avalonia initialization
            // to allow self-modification of executable
            VelopackApp.Build().Run();

            // Build and start Avalonia application
            BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
        }
        catch (Exception ex)
        {
            Log.Fatal(ex, "Unhandled exception in Main - Application crashed");
            WriteCrashReport(ex);
            // Rethrows so the process still ends with the original failure once the crash report
            // is written, and the finally block still runs.
            throw;
        }
        finally
        {
            // Ensure all log entries are flushed before exit
            NorbetixObservability.Shutdown();
            // Flushes after NorbetixObservability.Shutdown so that log events from its shutdown path
            // are still written before the Serilog sinks close.
            Log.CloseAndFlush();
        }
    }

    /// <summary>
    /// Configures bootstrap observability logging.
    /// Uses the shared NorbetixObservability contract to configure the logger,
    /// falling back to console-only logging on failure.
    /// </summary>
    private static void ConfigureBootstrapLogging()
    {
        try
        {
            // Build configuration manually to include environment variables
            var environment = Environment.GetEnvironmentVariable("AVALONIA_ENVIRONMENT") ?? "Production";
            
            // Later sources override earlier ones: environment variables beat the
            // environment-specific JSON, which beats appsettings.json. A missing file is skipped
            // because both are optional.
            var config = new ConfigurationBuilder()
                .SetBasePath(AppContext.BaseDirectory)
                .AddJsonFile("appsettings.json", optional: true, reloadOnChange: false)
                .AddJsonFile($"appsettings.{environment}.json", optional: true, reloadOnChange: false)
                .AddEnvironmentVariables()
                .Build();

            var resolvedEndpoint = ApiEndpointResolver.Resolve(config);

            // Configure Serilog as bootstrap logger with observability enrichment
            Log.Logger = new LoggerConfiguration()
                .ApplyNorbetixObservability(config, environment, resolvedEndpoint, "norbetix-frontend")
                .CreateBootstrapLogger();
        }
        catch (Exception ex)
        {
            // Fallback to console logging if observability contract fails
            Log.Logger = new LoggerConfiguration()
                .WriteTo.Console(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
                .CreateBootstrapLogger();

            // Logged through the console fallback just assigned, so the cause of the failed setup
            // still shows.
            Log.Error(ex, "Failed to configure bootstrap observability logging");
        }
    }

    /// <summary>
    /// Sets up global exception handlers for AppDomain and TaskScheduler.
    /// Captures unhandled exceptions, logs them, and writes crash reports.
    /// </summary>
    private static void SetupExceptionHandlers()
    {
        // Handle unhandled exceptions in AppDomain
        AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
        {
            // ExceptionObject may be a non-Exception object; the cast then gives null, which still
            // gets logged but gets no crash report.
            var exception = e.ExceptionObject as Exception;
            Log.Fatal(exception, "Unhandled AppDomain exception - IsTerminating: {IsTerminating}", e.IsTerminating);
            
            if (exception != null)
            {
                WriteCrashReport(exception);
            }

            // Ensure logs are flushed before process terminates
            if (e.IsTerminating)
            {
                // Flushing only when the runtime is terminating avoids closing the logger while
                // the process keeps running.
                NorbetixObservability.Shutdown();
                Log.CloseAndFlush();
            }
        };

        // Handle unobserved task exceptions
        TaskScheduler.UnobservedTaskException += (sender, e) =>
        {
            Log.Error(e.Exception, "Unobserved task exception");
            WriteCrashReport(e.Exception);
            // Marking the exception observed stops it from escalating to a process crash, so a
            // faulted task only ever yields a log entry and a report.
            e.SetObserved(); // Prevent crash, but we've logged it
        };
    }

    /// <summary>
    /// Writes a crash report to the logs directory with timestamp and exception details.
    /// </summary>
    private static void WriteCrashReport(Exception exception)
    {
        try
        {
            // The name has second resolution, so two crashes within the same second write to the
            // same path and the later report replaces the earlier.
            var crashReportPath = Path.Combine(
                AppDomain.CurrentDomain.BaseDirectory,
                "logs",
                $"crash-{DateTime.Now:yyyy-MM-dd-HHmmss}.txt"
            );

            // GetDirectoryName cannot be null here because the path always has at least the base
            // directory and "logs" above the file name.
            Directory.CreateDirectory(Path.GetDirectoryName(crashReportPath)!);

            var report = $"=== CRASH REPORT ===\nTime: {DateTime.Now:yyyy-MM-dd HH:mm:ss}\nApplication: SellaTra\nVersion: {Assembly.GetExecutingAssembly().GetName().Version}\n\n=== EXCEPTION ===\n{exception}\n\n=== ENVIRONMENT ===\nOS: {Environment.OSVersion}\nCLR: {Environment.Version}\nWorking Directory: {Environment.CurrentDirectory}\nCommand Line: {Environment.CommandLine}\n\n=== STACK TRACE ===\n{exception.StackTrace}\n";

            File.WriteAllText(crashReportPath, report);
            Log.Information("Crash report written to: {CrashReportPath}", crashReportPath);
        }
        catch (Exception ex)
        {
            // Any failure is swallowed so that reporting a crash never throws from inside the
            // exception handlers or the catch in Main.
            Log.Error(ex, "Failed to write crash report");
        }
    }

    /// <summary>
    /// Builds and configures the Avalonia application with modern settings.
    /// Includes custom fonts and hardware-accelerated Skia rendering.
    /// </summary>
    public static AppBuilder BuildAvaloniaApp()
    {
        return AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .UseSkia()
            .WithInterFont()
            .ConfigureFonts(fontManager =>
            {
                fontManager.AddFontCollection(new NorbetixFontCollection());
            })
            .With(new Win32PlatformOptions
            {
                RenderingMode = [Win32RenderingMode.Wgl, Win32RenderingMode.Software]
            })
            .With(new SkiaOptions
            {
                MaxGpuResourceSizeBytes = 262180864L // GPU cache for hardware acceleration
            });
    }
}
