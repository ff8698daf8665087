// Stands in for the maker's data sync library's HTTP client of the cloud project API (DorneBex.DataSync.Client.DotNetNative): calls the backend the settings name, with the licensed token.
using System.Net.Http.Headers;
using System.Net.Http.Json;

namespace DorneBex.DataSync.Client.DotNetNative;

public sealed class CloudProjectClient(HttpClient httpClient, Uri backendUri, string licensedToken)
{
    public async Task<T?> GetAsync<T>(string path, CancellationToken cancellationToken = default)
    {
        using var response = await SendAsync(HttpMethod.Get, path, null, cancellationToken).ConfigureAwait(false);
        return await response.Content.ReadFromJsonAsync<T>(cancellationToken).ConfigureAwait(false);
    }

    public async Task SendAsync(HttpMethod method, string path, object? body, CancellationToken cancellationToken = default)
    {
        using var response = await SendAsync(method, path, body is null ? null : JsonContent.Create(body), cancellationToken).ConfigureAwait(false);
    }

    private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, HttpContent? content, CancellationToken cancellationToken)
    {
        using var request = new HttpRequestMessage(method, new Uri(backendUri, path)) { Content = content };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", licensedToken);
        var response = await httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            response.Dispose();
            throw new HttpRequestException($"{method} {path} failed: {(int)response.StatusCode} {response.ReasonPhrase}", null, response.StatusCode);
        }

        return response;
    }
}
