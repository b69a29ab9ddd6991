// Stand-in for the TFS / Azure DevOps client's HTTP client base (package not served): sends the REST calls to the configured server URL.
using System.Net.Http;
using System.Text.Json;
using Microsoft.VisualStudio.Services.Common;

namespace Microsoft.TeamFoundation
{
    public abstract class VssHttpClient : IDisposable
    {
        private const string ApiVersion = "5.0";

        internal static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        private readonly Uri _baseUrl;
        private readonly HttpClient _httpClient;

        protected VssHttpClient(Uri baseUrl, VssCredentials credentials)
        {
            _baseUrl = baseUrl;
            _httpClient = new HttpClient(credentials.CreateHandler());
        }

        /// <summary>
        /// Sends to the collection URL joined with the route; a failure status throws
        /// HttpRequestException.
        /// </summary>
        internal async Task<T> SendAsync<T>(HttpMethod method, string route, string query, HttpContent content)
        {
            var url = _baseUrl.AbsoluteUri.TrimEnd('/') + "/" + route + "?" + (string.IsNullOrEmpty(query) ? "" : query + "&") + "api-version=" + ApiVersion;
            using (var request = new HttpRequestMessage(method, url) { Content = content })
            using (var response = await _httpClient.SendAsync(request).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return json.Length == 0 ? default : JsonSerializer.Deserialize<T>(json, JsonOptions);
            }
        }

        public void Dispose()
        {
            _httpClient.Dispose();
        }
    }
}
