/*
 * Persists window placement, zoom and the download folder in settings.json. Load reads each value
 * separately through small typed readers, so a wrong type, a non-finite number or a non-positive
 * size drops only that value. A missing, blank, non-object or unparseable file keeps the current
 * values. Save serializes every public property back, nulls included.
 */
using System.IO;
using System.Text.Json;

namespace Smails.Models;

public class AppSettings
{
    // Overall zoom range.
    private const double MinZoom = 0.25, MaxZoom = 5.0;

    public double? WindowLeft { get; set; }
    public double? WindowTop { get; set; }
    public double? WindowWidth { get; set; }
    public double? WindowHeight { get; set; }
    public bool WindowMaximized { get; set; }
    public double ZoomFactor { get; set; } = 1.0;
    public string? DownloadFolder { get; set; }

    private static double? ReadFinite(JsonElement root, string name)
    {
        if (root.TryGetProperty(name, out var el) && el.ValueKind == JsonValueKind.Number &&
            el.TryGetDouble(out var v) && double.IsFinite(v))
            return v;
        return null;
    }

    /// <summary>
    /// Zero or negative results become null, so a width of 0 or -5 reads as absent.
    /// </summary>
    private static double? ReadPositive(JsonElement root, string name)
    {
        var v = ReadFinite(root, name);
        return v is > 0 ? v : null;
    }

    public void Load()
    {
        try
        {
            if (!File.Exists(AppPaths.SettingsFile)) return;
            var text = File.ReadAllText(AppPaths.SettingsFile);
            if (string.IsNullOrWhiteSpace(text)) return; // truncated / empty: keep defaults
            using var doc = JsonDocument.Parse(text);
            var root = doc.RootElement;
            if (root.ValueKind != JsonValueKind.Object) return;

            // Unlike the values below, these four are overwritten with null when their key is
            // missing; left and top may be negative.
            WindowLeft = ReadFinite(root, "WindowLeft");
            WindowTop = ReadFinite(root, "WindowTop");
            WindowWidth = ReadPositive(root, "WindowWidth");
            WindowHeight = ReadPositive(root, "WindowHeight");

            if (root.TryGetProperty("WindowMaximized", out var maxEl) &&
                (maxEl.ValueKind == JsonValueKind.True || maxEl.ValueKind == JsonValueKind.False))
                WindowMaximized = maxEl.GetBoolean();

            // Clamped into 0.25 to 5.0, so 10 loads as 5.0 and 0.1 as 0.25; zero or negative
            // values are skipped, keeping the current zoom.
            if (ReadPositive(root, "ZoomFactor") is { } zoom)
                ZoomFactor = Math.Clamp(zoom, MinZoom, MaxZoom);

            if (root.TryGetProperty("DownloadFolder", out var dlEl) && dlEl.ValueKind == JsonValueKind.String)
                DownloadFolder = dlEl.GetString();
        }
        catch { /* keep defaults */ }
    }

    public void Save()
    {
        Directory.CreateDirectory(AppPaths.Root);
        File.WriteAllText(AppPaths.SettingsFile,
            JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true }));
    }
}
