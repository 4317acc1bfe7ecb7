/*
 * Runs LicenseManager and LicenseHttpAdapter against a licence server that refuses every request.
 * The tests check that activation fails, the free plan's account limit, and that the optional
 * trace file records each request with the key masked and telemetry trimmed. LicenseTelemetryTrim
 * is tested alone on the body shapes it trims or leaves untouched.
 */
using System.IO;
using System.Text.Json.Nodes;
using LicenseSeat;
using Smails.Services;

namespace Smails.Tests;

public class LicenseManagerTests : TempHome
{
    /// <summary>
    /// Set before LicenseManager is constructed. TempHome.Dispose clears the variable so it doesn't
    /// carry into later tests.
    /// </summary>
    private string UseTrace()
    {
        var path = Path.Combine(Dir, "license.log");
        Environment.SetEnvironmentVariable(LicenseHttpAdapter.TraceEnvironmentVariable, path);
        return path;
    }

    [Fact]
    public async Task FreePlan_KeyIsRefused()
    {
        var trace = UseTrace();
        using var license = new LicenseManager();

        Assert.False(license.IsPro);
        // With no licence, adding to zero accounts is allowed but adding to one is not.
        Assert.True(license.CanAddAccount(0));
        Assert.False(license.CanAddAccount(1));
        // A blank key is rejected before any request is sent, so no trace file appears. A real key
        // is refused and reported as false rather than as an exception.
        Assert.False(await license.ActivateAsync("  \n"));
        Assert.False(File.Exists(trace));
        Assert.False(await license.ActivateAsync("KEY-1234"));
        Assert.False(license.IsPro);
        // Deactivating with nothing active must complete without throwing.
        await license.DeactivateAsync();
    }

    [Fact]
    public async Task Activate_TracesTheTrimmedBodyWithTheKeyMasked()
    {
        var trace = UseTrace();
        using (var license = new LicenseManager())
            await license.ActivateAsync("SECRET-KEY");

        // Each request writes three lines: method and URL, "  > " plus the body, and "  < " plus
        // the status.
        var lines = File.ReadAllLines(trace);
        Assert.Contains(" POST ", lines[0]);
        Assert.StartsWith("  < 403 ", lines[2]);
        var body = JsonNode.Parse(lines[1]["  > ".Length..])!.AsObject();
        Assert.Equal("***", (string?)body["license_key"]);
        Assert.DoesNotContain("SECRET-KEY", File.ReadAllText(trace));
        var telemetry = body[LicenseTelemetryTrim.TelemetryKey]!.AsObject();
        Assert.NotEmpty(telemetry);
        // Trimming keeps some telemetry, and every field that remains is in KeptFields.
        Assert.All(telemetry, f => Assert.Contains(f.Key, LicenseTelemetryTrim.KeptFields));
    }

    [Fact]
    public async Task Adapter_SendsTheTrimmedBodyAndWritesNoTraceWhenUnset()
    {
        var inner = new RecordingAdapter();
        using var adapter = new LicenseHttpAdapter(inner);
        // The inner adapter receives the body with locale removed and os_name kept. With no trace
        // variable set, no file is created under Dir.
        await adapter.PostAsync("https://x/a", """{"key":"k","telemetry":{"os_name":"Linux","locale":"en"}}""");

        Assert.Equal("""{"key":"k","telemetry":{"os_name":"Linux"}}""", inner.Body);
        Assert.Empty(Directory.EnumerateFiles(Dir, "*", SearchOption.AllDirectories));
    }

    /// <summary>
    /// Captures the last body posted and answers 200.
    /// </summary>
    private sealed class RecordingAdapter : IHttpClientAdapter
    {
        public string? Body;

        public Task<HttpResponse> GetAsync(string url, CancellationToken cancellationToken = default) =>
            Task.FromResult(new HttpResponse(200, "{}"));

        public Task<HttpResponse> PostAsync(string url, string jsonBody, CancellationToken cancellationToken = default)
        {
            Body = jsonBody;
            return Task.FromResult(new HttpResponse(200, "{}"));
        }
    }
}

public class LicenseTelemetryTrimTests
{
    /// <summary>
    /// A body without telemetry is unchanged. Telemetry that isn't an object is removed. Unlisted
    /// fields, non-string values and empty strings are dropped. Text that isn't JSON is returned as
    /// it is.
    /// </summary>
    [Theory]
    [InlineData("""{"key":"k"}""", """{"key":"k"}""")]
    [InlineData("""{"key":"k","telemetry":[1]}""", """{"key":"k"}""")]
    [InlineData("""{"telemetry":{"sdk_name":"s","os_name":3,"platform":"","device_name":"d"}}""", """{"telemetry":{"sdk_name":"s"}}""")]
    [InlineData("not json", "not json")]
    public void Trim(string body, string expected) =>
        Assert.Equal(expected, LicenseTelemetryTrim.Trim(body));
}
