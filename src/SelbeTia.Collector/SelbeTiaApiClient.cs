/*
 * Wraps the collector's HTTP calls to the server. The two token exchanges and the policy read go
 * out without an Authorization header; creating, filling and finalizing a batch send the token
 * from an earlier exchange. Every POST funnels through SendAsync, and relative paths depend on the
 * HttpClient's base address ending in a slash.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using SelbeTia.Contracts;

namespace SelbeTia.Collector;

/// <summary>
/// The collector's calls to the SelbeTia server. An error status throws HttpRequestException;
/// submission calls carry the exchanged access token as a bearer token.
/// </summary>
public sealed class SelbeTiaApiClient
{
    /// <summary>
    /// The caller creates and disposes this client; this class never disposes it.
    /// </summary>
    private readonly HttpClient _httpClient;

    public SelbeTiaApiClient(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public Task<TokenResponse> ExchangeTokenAsync(TokenExchangeRequest request, CancellationToken cancellationToken) =>
        PostAsync<TokenResponse>("api/collector/token", request, null, cancellationToken);

    public Task<TokenResponse> ExchangeCommandTokenAsync(CollectorCommandTokenExchangeRequest request, CancellationToken cancellationToken) =>
        PostAsync<TokenResponse>("api/collector/command-token", request, null, cancellationToken);

    /// <summary>
    /// A JSON "null" body yields a null policy. The policy tests show the evaluator treats a null
    /// policy as allowing everything.
    /// </summary>
    public Task<CollectorPolicyDto?> GetPolicyAsync(CancellationToken cancellationToken) =>
        _httpClient.GetFromJsonAsync<CollectorPolicyDto>("api/collector/policy", cancellationToken);

    public Task<SubmissionBatchDto> CreateBatchAsync(TokenResponse token, CreateSubmissionBatchRequest request, CancellationToken cancellationToken) =>
        PostAsync<SubmissionBatchDto>("api/submissions", request, token, cancellationToken);

    /// <summary>
    /// Only the status matters here; the response body is discarded when the response is disposed.
    /// </summary>
    public async Task AppendDataPointsAsync(TokenResponse token, Guid batchId, AppendSubmissionDataPointsRequest request, CancellationToken cancellationToken)
    {
        using var response = await SendAsync($"api/submissions/{batchId}/data-points", request, token, cancellationToken);
    }

    /// <summary>
    /// Finalizing sends a POST with no body.
    /// </summary>
    public Task<SubmissionStatusDto> FinalizeAsync(TokenResponse token, Guid batchId, CancellationToken cancellationToken) =>
        PostAsync<SubmissionStatusDto>($"api/submissions/{batchId}/finalize", null, token, cancellationToken);

    private async Task<T> PostAsync<T>(string path, object? body, TokenResponse? token, CancellationToken cancellationToken)
    {
        using var response = await SendAsync(path, body, token, cancellationToken);
        // The null-forgiving operator hides that a JSON "null" body would still give null here.
        return (await response.Content.ReadFromJsonAsync<T>(cancellationToken))!;
    }

    private async Task<HttpResponseMessage> SendAsync(string path, object? body, TokenResponse? token, CancellationToken cancellationToken)
    {
        // With a null body the request goes out with no content.
        using var request = new HttpRequestMessage(HttpMethod.Post, path)
        {
            Content = body is null ? null : JsonContent.Create(body)
        };
        if (token is not null)
        {
            // The header is set per request rather than on the shared client, so the
            // unauthenticated calls carry no token.
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);
        }

        var response = await _httpClient.SendAsync(request, cancellationToken);
        // A non-success status throws before the body is read, so callers never parse an error
        // response.
        response.EnsureSuccessStatusCode();
        return response;
    }
}
