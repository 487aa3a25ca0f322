using Avalonia;
using Avalonia.Headless;
using Avalonia.Themes.Fluent;

[assembly: AvaloniaTestApplication(typeof(SellaTra.Tests.HeadlessTestApp))]

namespace SellaTra.Tests;

/// <summary>
/// The application that [AvaloniaFact] tests run in: the Fluent theme on the headless platform, drawn with
/// Skia and the program's fonts.
/// </summary>
public class HeadlessTestApp : Avalonia.Application
{
    public override void Initialize() => Styles.Add(new FluentTheme());

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<HeadlessTestApp>().UseSkia()
            .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false })
            .WithInterFont()
            .ConfigureFonts(fontManager => fontManager.AddFontCollection(new NorbetixFontCollection()));
}
