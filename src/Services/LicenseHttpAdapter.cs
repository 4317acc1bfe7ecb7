using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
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
/// Records method, URL, status, and request and response bodies with licence keys masked.
///
/// Off unless SMAILS_LICENSE_TRACE names a file, so the hot path is one null check.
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
    // Read once at construction. Changing the variable later affects only adapters created
    // afterwards.
    // A blank value counts as unset, so tracing stays off and nothing is written to disk.
    _tracePath = string.IsNullOrWhiteSpace(path) ? null : path;
  }

  public async Task<HttpResponse> GetAsync(string url, CancellationToken cancellationToken = default)
  {
    var response = await _inner.GetAsync(url, cancellationToken).ConfigureAwait(false);
    // An entry is written only once a response arrives, so a call that throws leaves no trace.
    Trace("GET", url, null, response);
    return response;
  }

  public async Task<HttpResponse> PostAsync(string url, string jsonBody, CancellationToken cancellationToken = default)
  {
    // The trimmed body is both sent and traced, so the trace shows what actually went out.
    var trimmed = LicenseTelemetryTrim.Trim(jsonBody);
    var response = await _inner.PostAsync(url, trimmed, cancellationToken).ConfigureAwait(false);
    Trace("POST", url, trimmed, response);
    return response;
  }

  /// <summary>
  /// Forwards disposal to the inner adapter when it implements IDisposable.
  /// This also disposes the inner adapter it wraps, so the inner adapter must not be shared
  /// elsewhere.
  /// </summary>
  public void Dispose() => (_inner as IDisposable)?.Dispose();

  private void Trace(string method, string url, string? body, HttpResponse response)
  {
    if (_tracePath is null) return;
    try
    {
      // Local time with its zone offset.
      var entry = $"[{DateTimeOffset.Now:yyyy-MM-dd HH:mm:ss.fff zzz}] {method} {url}\n" +
                  (body is not null ? $"  > {MaskLicenseKey(body)}\n" : "") +
                  $"  < {response.StatusCode} {MaskLicenseKey(response.Body)}\n";
      // Always appends, so the file keeps growing across runs.
      File.AppendAllText(_tracePath, entry);
    }
    catch
    {
      // Diagnostics only — never let a logging fault surface as a license failure.
    }
  }

  // The key must not be copied verbatim to a trace file. Masked in both bodies:
  // a response body can echo a request back.
  private static string MaskLicenseKey(string json)
  {
    // $1 keeps the field name while its quoted value becomes "***". Only string values match, and
    // the names are case-sensitive.
    return LicenseKeyField.Replace(json, "\"$1\":\"***\"");
  }

  // This masks only quoted string values of the listed field names. Non-string values and other
  // field names pass through unchanged.
  private static readonly Regex LicenseKeyField = new(
      "\"(license_key|licenseKey|activation_key|activationKey|key|token)\"\\s*:\\s*\"[^\"]*\"",
      RegexOptions.Compiled);

}
