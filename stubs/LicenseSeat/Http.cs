// Stands in for the LicenseSeat SDK's transport and its licence server. DefaultHttpClientAdapter
// is the server here: it opens no connection and refuses every request with HTTP 403.
namespace LicenseSeat;

public sealed record HttpResponse(int StatusCode, string Body);

public interface IHttpClientAdapter
{
    Task<HttpResponse> GetAsync(string url, CancellationToken cancellationToken = default);
    Task<HttpResponse> PostAsync(string url, string jsonBody, CancellationToken cancellationToken = default);
}

public sealed class DefaultHttpClientAdapter : IHttpClientAdapter, IDisposable
{
    private static readonly HttpResponse Refused =
        new(403, "{\"error\":\"forbidden\",\"message\":\"The licence server refused the request.\"}");

    public DefaultHttpClientAdapter(LicenseSeatClientOptions options) { }

    public Task<HttpResponse> GetAsync(string url, CancellationToken cancellationToken = default) =>
        Task.FromResult(Refused);

    public Task<HttpResponse> PostAsync(string url, string jsonBody, CancellationToken cancellationToken = default) =>
        Task.FromResult(Refused);

    public void Dispose() { }
}
