using System.IO;
using System.Net.Http;
using System.Reflection;
using LicenseSeat;

namespace Smails.Services;

/// <summary>
/// Paywall + license facade for the WPF app, backed by the LicenseSeat
/// .NET SDK. <c>IsPro</c> is the single gate the rest of the app reads;
/// <c>CanAddAccount</c> caps free users at <see cref="FreeAccountLimit"/>
/// accounts. HTTP traffic goes through <see cref="LicenseHttpAdapter"/>.
/// </summary>
public sealed class LicenseManager : IDisposable
{
    /// <summary>Total accounts a free user may have (1 = the first account only).</summary>
    public const int FreeAccountLimit = 1;

    /// <summary>Purchase link opened from the Buy button.</summary>
    public const string PurchaseUrl = "https://buy.example/smails";

    private const string ApiKey = "YOUR_LICENSESEAT_API_KEY";
    private const string ProductSlug = "smails";

    private readonly LicenseSeatClient _client;
    private readonly LicenseHttpAdapter _http;

    /// <summary>
    /// Wires the SDK with an offline-grace mode so a transient network hiccup
    /// doesn't flip a paid user back to free.
    /// </summary>
    public LicenseManager()
    {
        // With GrantUntilExpiry and MaxOfflineDays = 30, the SDK can keep the license valid for up
        // to 30 days without reaching the server.
        var options = new LicenseSeatClientOptions
        {
            ApiKey = ApiKey,
            ProductSlug = ProductSlug,
            OfflineFallbackMode = OfflineFallbackMode.GrantUntilExpiry,
            MaxOfflineDays = 30,
            // File-backed store lets an offline grant survive an app restart;
            // null when the store can't be opened.
            LicenseStore = TryOpenStore(),
            // Telemetry is trimmed to a fixed set of fields by LicenseTelemetryTrim.
            TelemetryEnabled = true,
            AppVersion = AppVersion(),
            AppBuild = AppBuild(),
        };
        // The adapter has to be built from the options and then assigned back into them before the
        // client is constructed, so that every SDK request passes through the trim and trace
        // layer.
        _http = new LicenseHttpAdapter(new DefaultHttpClientAdapter(options));
        options.HttpClientAdapter = _http;
        _client = new LicenseSeatClient(options);
    }

    /// <summary>Pro is unlocked when the stored license is valid.</summary>
    public bool IsPro => _client.GetStatus().IsValid;

    /// <summary>
    /// Whether the user may register another account. Free users are limited
    /// to <see cref="FreeAccountLimit"/>; Pro users are unlimited.
    /// </summary>
    public bool CanAddAccount(int currentAccountCount) => IsPro || currentAccountCount < FreeAccountLimit;

    /// <summary>
    /// Trims whitespace/newlines from a pasted key before activating. Returns
    /// true when activation succeeds, false otherwise.
    /// </summary>
    public async Task<bool> ActivateAsync(string key)
    {
        // A null key is treated as empty and rejected without a network call.
        var trimmed = (key ?? string.Empty).Trim();
        if (trimmed.Length == 0) return false;
        try
        {
            await _client.ActivateAsync(trimmed);
            return true;
        }
        catch
        {
            return false;
        }
    }

    public async Task DeactivateAsync()
    {
        try { await _client.DeactivateAsync(); }
        catch { /* non-fatal */ }
    }

    /// <summary>
    /// The client is disposed before the adapter it sends requests through.
    /// </summary>
    public void Dispose()
    {
        _client.Dispose();
        _http.Dispose();
    }

    private static ILicenseStore? TryOpenStore()
    {
        // If the store cannot be opened, the grant is not persisted across restarts, but
        // construction still succeeds.
        try { return FileLicenseStore.ForApplication("Smails"); }
        catch { return null; }
    }

    private static string? AppVersion() =>
        NonEmpty(Assembly.GetEntryAssembly()?
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?
            .InformationalVersion);

    private static string? AppBuild() =>
        NonEmpty(Assembly.GetEntryAssembly()?
            .GetCustomAttribute<AssemblyFileVersionAttribute>()?
            .Version);

    /// <summary>
    /// Blank version attributes become null, so the SDK never receives empty strings for the
    /// version or build.
    /// </summary>
    private static string? NonEmpty(string? s) =>
        string.IsNullOrWhiteSpace(s) ? null : s;
}
