using System.Text.Json;
using System.Text.Json.Nodes;

namespace Smails.Services;

/// <summary>
/// Trims the LicenseSeat SDK's telemetry block down to the fields listed in
/// <see cref="KeptFields"/> before it leaves the machine.
/// </summary>
public static class LicenseTelemetryTrim
{
    /// <summary>
    /// Fields kept verbatim in the trimmed block. Anything outside this list is
    /// removed at the transport layer.
    /// </summary>
    public static readonly string[] KeptFields =
    {
        "sdk_name",
        "sdk_version",
        "os_name",
        "os_version",
        "platform",
        "app_version",
        "app_build",
    };

    /// <summary>
    /// This is the JSON property name of the telemetry block. If the SDK renames it, bodies pass
    /// through untrimmed.
    /// </summary>
    public const string TelemetryKey = "telemetry";

    /// <summary>
    /// Rewrites the JSON body, replacing the telemetry block with its trimmed
    /// form (or removing it when it isn't an object). Leaves everything else
    /// untouched and returns the input unchanged when it isn't a JSON object
    /// with a telemetry block.
    /// </summary>
    public static string Trim(string jsonBody)
    {
        JsonNode? root;
        // Input that is not JSON, or JSON that is not an object, is returned byte-for-byte
        // unchanged. Only JsonException is caught here.
        try { root = JsonNode.Parse(jsonBody); }
        catch (JsonException) { return jsonBody; }
        if (root is not JsonObject obj) return jsonBody;
        if (!obj.ContainsKey(TelemetryKey)) return jsonBody;
        // A telemetry value that is not an object, such as null or an array, is removed entirely
        // rather than forwarded.
        if (obj[TelemetryKey] is not JsonObject full) { obj.Remove(TelemetryKey); return obj.ToJsonString(); }
        obj[TelemetryKey] = Trim(full);
        return obj.ToJsonString();
    }

    /// <summary>
    /// Builds a new telemetry block containing only the kept fields. Non-string
    /// and empty values are dropped.
    /// </summary>
    public static JsonObject Trim(JsonObject full)
    {
        var trimmed = new JsonObject();
        foreach (var key in KeptFields)
            if (full[key] is JsonValue v && v.TryGetValue<string>(out var s) && s.Length > 0)
                trimmed[key] = s;
        return trimmed;
    }
}
