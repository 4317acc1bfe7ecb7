using System.Text.RegularExpressions;
using LicenseSeat;

namespace Smails.Services;

/// <summary>
/// Decorator around the SDK's <see cref="IHttpClientAdapter"/> that trims the
/// telemetry block of outgoing POST bodies and, when the tracing environment
/// variable is set, appends every request/response to a diagnostic file.
/// Activate with:
///
/// <code>SMAILS_LICENSE_TRACE=%TEMP%\smails_license.log</code>
///
/// License keys and tokens are masked in the trace. When the variable is
/// unset nothing is written to disk.
/// </summary>
public sealed class LicenseHttpAdapter : IHttpClientAdapter, IDisposable
{
    public const string TraceEnvironmentVariable = "SMAILS_LICENSE_TRACE";

    private readonly IHttpClientAdapter _inner;
    private readonly string? _tracePath;

    public LicenseHttpAdapter(IHttpClientAdapter inner)
    {
        _inner = inner;
        var path = Environment.GetEnvironmentVariable(TraceEnvironmentVariable);
        // A blank value counts as unset, so tracing stays off and nothing is written to disk.
        _tracePath = string.IsNullOrWhiteSpace(path) ? null : path;
    }

    public async Task<HttpResponse> GetAsync(string url, CancellationToken cancellationToken = default)
    {
        var response = await _inner.GetAsync(url, cancellationToken).ConfigureAwait(false);
        Trace("GET", url, null, response);
        return response;
    }

    public async Task<HttpResponse> PostAsync(string url, string jsonBody, CancellationToken cancellationToken = default)
    {
        // Trimming happens before sending, so the server and the trace both see only the reduced
        // body, never the SDK's original telemetry.
        var trimmed = LicenseTelemetryTrim.Trim(jsonBody);
        var response = await _inner.PostAsync(url, trimmed, cancellationToken).ConfigureAwait(false);
        Trace("POST", url, trimmed, response);
        return response;
    }

    /// <summary>
    /// This also disposes the inner adapter it wraps, so the inner adapter must not be shared
    /// elsewhere.
    /// </summary>
    public void Dispose()
    {
        (_inner as IDisposable)?.Dispose();
    }

    private void Trace(string method, string url, string? body, HttpResponse response)
    {
        // Every trace failure, such as a bad path or a locked file, is swallowed so that license
        // calls never fail because of tracing.
        if (_tracePath == null) return;
        try
        {
            var stamp = DateTimeOffset.Now.ToString("yyyy-MM-dd HH:mm:ss.fff zzz");
            var line = $"[{stamp}] {method} {url}\n" +
                       (body != null ? $"  > {MaskLicenseKey(body)}\n" : "") +
                       $"  < {response.StatusCode} {MaskLicenseKey(response.Body)}\n";
            File.AppendAllText(_tracePath, line);
        }
        catch
        {
            // never let diagnostics break license validation
        }
    }

    /// <summary>
    /// Masks license key and token values while keeping the field names
    /// visible.
    /// </summary>
    private static string MaskLicenseKey(string json) =>
        LicenseKeyField.Replace(json, "\"$1\":\"***\"");

    /// <summary>
    /// This masks only quoted string values of the listed field names. Non-string values and other
    /// field names pass through unchanged.
    /// </summary>
    private static readonly Regex LicenseKeyField = new(
        @"""(license_key|licenseKey|activation_key|activationKey|key|token)""\s*:\s*""[^""]*""",
        RegexOptions.Compiled);
}
