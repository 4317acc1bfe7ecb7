// Stands in for the LicenseSeat SDK and its licence server: only the members Smails calls.
// Activation and deactivation POST JSON through the options' adapter; the server itself is
// DefaultHttpClientAdapter, which refuses every request, so no licence becomes valid.
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text.Json.Nodes;

namespace LicenseSeat;

public enum OfflineFallbackMode
{
    GrantUntilExpiry
}

public sealed class LicenseSeatClientOptions
{
    public string? ApiKey { get; set; }
    public string? ProductSlug { get; set; }
    public OfflineFallbackMode OfflineFallbackMode { get; set; }
    public int MaxOfflineDays { get; set; }
    public ILicenseStore? LicenseStore { get; set; }
    public bool TelemetryEnabled { get; set; }
    public string? AppVersion { get; set; }
    public string? AppBuild { get; set; }
    public IHttpClientAdapter? HttpClientAdapter { get; set; }
}

public sealed record LicenseStatus(bool IsValid);

public sealed class LicenseSeatClient : IDisposable
{
    // The stand-in's own server base; requests never leave the adapter.
    public const string BaseUrl = "https://licenseseat.invalid/api/v1";

    private readonly LicenseSeatClientOptions _options;
    private readonly IHttpClientAdapter _http;
    // Set only by an activation the server accepted; kept in memory alone.
    private string? _activeKey;

    public LicenseSeatClient(LicenseSeatClientOptions options)
    {
        _options = options;
        _http = options.HttpClientAdapter ?? new DefaultHttpClientAdapter(options);
    }

    public LicenseStatus GetStatus() => new(_activeKey is not null);

    public async Task ActivateAsync(string licenseKey)
    {
        await PostAsync("/activations/activate", licenseKey);
        _activeKey = licenseKey;
    }

    public async Task DeactivateAsync()
    {
        await PostAsync("/activations/deactivate", _activeKey);
        _activeKey = null;
    }

    public void Dispose() { }

    private async Task PostAsync(string path, string? licenseKey)
    {
        var body = new JsonObject
        {
            ["license_key"] = licenseKey,
            ["product_slug"] = _options.ProductSlug,
        };
        if (_options.TelemetryEnabled) body["telemetry"] = Telemetry();
        var response = await _http.PostAsync(BaseUrl + path, body.ToJsonString());
        if (response.StatusCode is < 200 or > 299)
            throw new InvalidOperationException($"Licence server answered {response.StatusCode}: {response.Body}");
    }

    private JsonObject Telemetry() => new()
    {
        ["sdk_name"] = "licenseseat-dotnet",
        ["sdk_version"] = typeof(LicenseSeatClient).Assembly.GetName().Version?.ToString(),
        ["os_name"] = RuntimeInformation.OSDescription,
        ["os_version"] = Environment.OSVersion.Version.ToString(),
        ["platform"] = RuntimeInformation.RuntimeIdentifier,
        ["app_version"] = _options.AppVersion,
        ["app_build"] = _options.AppBuild,
        ["device_name"] = Environment.MachineName,
        ["locale"] = CultureInfo.CurrentCulture.Name,
    };
}
