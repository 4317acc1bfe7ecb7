/*
 * Saves and loads AppSettings under a temporary home, and checks how Load clamps or discards
 * out-of-range and wrongly typed values.
 */
using System.IO;
using Smails.Models;

namespace Smails.Tests;

public class AppSettingsTests : TempHome
{
    /// <summary>
    /// Writes raw JSON directly to the settings file, which lets the tests feed values that Save
    /// would never produce.
    /// </summary>
    private static AppSettings LoadFrom(string json)
    {
        Directory.CreateDirectory(AppPaths.Root);
        File.WriteAllText(AppPaths.SettingsFile, json);
        var settings = new AppSettings();
        settings.Load();
        return settings;
    }

    [Fact]
    public void SaveThenLoad()
    {
        // A negative left edge is a valid position and must survive the round trip.
        new AppSettings { WindowLeft = -10, WindowWidth = 900, WindowMaximized = true, ZoomFactor = 1.5, DownloadFolder = @"D:\Mail" }.Save();

        var back = new AppSettings();
        back.Load();
        Assert.Equal(-10, back.WindowLeft);
        Assert.Equal(900, back.WindowWidth);
        Assert.True(back.WindowMaximized);
        Assert.Equal(1.5, back.ZoomFactor);
        Assert.Equal(@"D:\Mail", back.DownloadFolder);
    }

    /// <summary>
    /// 10 clamps down to 5 and 0.1 clamps up to 0.25. Zero is ignored, leaving the default of 1.0.
    /// </summary>
    [Theory]
    [InlineData("10", 5.0)]
    [InlineData("0.1", 0.25)]
    [InlineData("0", 1.0)]
    public void Load_ZoomIsClampedAndNonPositiveIgnored(string zoom, double expected) =>
        Assert.Equal(expected, LoadFrom($$"""{ "ZoomFactor": {{zoom}} }""").ZoomFactor);

    [Fact]
    public void Load_NonPositiveOrNonNumberSizesAreNull()
    {
        // A width of 0 is not positive and a quoted "700" is not a number, so both load as null. A
        // negative top is kept, because only sizes must be positive.
        var settings = LoadFrom("""{ "WindowWidth": 0, "WindowHeight": "700", "WindowTop": -5 }""");
        Assert.Null(settings.WindowWidth);
        Assert.Null(settings.WindowHeight);
        Assert.Equal(-5, settings.WindowTop);
    }
}
