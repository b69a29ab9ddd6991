/*
 * Wraps one HttpClient whose base address and bearer id token are fixed when it is built, so each
 * instance serves a single user and application. Both public queries go through Get, which adds
 * the email and the application client id as escaped query parameters, throws on a non-success
 * status and throws when the JSON body is null. Dispose releases the HttpClient.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Jaldatia.Launcher.Helpers;

namespace Jaldatia.Launcher.Bum;

/// <summary>
/// Client of the user management service (setting "Bum.Url"): the terms-of-use check and the user's tenants for one
/// application, called with the user's B2C id token.
/// </summary>
public class BumClient : IDisposable
{
    private readonly HttpClient _httpClient;
    private readonly string _applicationClientId;

    public BumClient(string applicationClientId, string idToken)
        : this(applicationClientId, idToken, ConfigSettings.Get("Bum.Url"))
    {
    }

    public BumClient(string applicationClientId, string idToken, string baseUrl)
    {
        _applicationClientId = applicationClientId;
        _httpClient = new HttpClient { BaseAddress = new Uri(baseUrl.TrimEnd('/') + "/") };
        _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", idToken);
    }

    public Task<EulaCheck> GetEulaCheck(string email) => Get<EulaCheck>("api/eula/check", email);

    public Task<UserInformation> GetUserInformation(string email) => Get<UserInformation>("api/users/information", email);

    private async Task<T> Get<T>(string path, string email)
    {
        var url = $"{path}?email={Uri.EscapeDataString(email)}&applicationClientId={Uri.EscapeDataString(_applicationClientId)}";
        using var response = await _httpClient.GetAsync(url);
        response.EnsureSuccessStatusCode();
        // ReadFromJsonAsync yields null for a body of JSON "null", which this turns into an
        // exception instead of returning null.
        return await response.Content.ReadFromJsonAsync<T>() ?? throw new InvalidOperationException($"Empty answer from {path}");
    }

    public void Dispose() => _httpClient.Dispose();
}
