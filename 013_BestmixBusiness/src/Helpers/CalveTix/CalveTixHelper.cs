/*
 * Talks to a remote HTTP service. Authorize must run first: it stores the connector base URL and
 * fetches a client-credentials bearer token, and every later request reuses both from instance
 * fields. GetLocations pages through location records and merges them into one code-to-name
 * dictionary. GetLivestockUrl posts customer, user and hashed IP data and returns a checked http
 * or https link, and GetLcia posts a caller-supplied JSON body to a method path under the release
 * prefix. All requests go through one static HttpClient, and the synchronous methods block on
 * async calls through AsyncHelpers.RunSync.
 */
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.Dtos.CalveTix;
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;
using System.Text;

namespace Bestmix.Business.Helpers.CalveTix
{
    public class CalveTixHelper : ICalveTixHelper
    {
        /// <summary>
        /// Shared by all instances so connections are pooled; the 15-minute lifetime makes the
        /// handler retire pooled connections and open new ones, so DNS changes are picked up.
        /// </summary>
        private static readonly HttpClient HttpClient = new HttpClient(new SocketsHttpHandler
        {
            PooledConnectionLifetime = TimeSpan.FromMinutes(15)
        });

        /// <summary>
        /// Bearer token set by Authorize; it is null until authorization succeeds, and stays null
        /// if the token response has no access_token field.
        /// </summary>
        private string _authToken { get; set; }

        /// <summary>
        /// Base URL set by Authorize; GetUrlFor and GetUrlForLCIA dereference it outside any try
        /// block, so a request method called before Authorize throws a NullReferenceException.
        /// </summary>
        private string _connectorUrl;

        public static readonly string AuthUrl = "oauth/token";
        public static readonly string UrlMethodPrefix = "release";
        public static readonly string GetUrl = "release/getUrl/";
        public static readonly string GetLocationsUrl = "release/getLocations/";


        public bool Authorize(CalveTixData calveTixData)
        {
            if (calveTixData == null)
            {
                throw new Exception("A valid CalveTix data object is needed!");
            }

            if (calveTixData.ConnectorUrl == null)
            {
                throw new Exception("A valid connection url is needed!");
            }

            if (calveTixData.ApiKey == null)
            {
                throw new Exception("Valid credentials are needed!");
            }

            // The base URL is stored before the token request, so it stays set even when
            // authorization fails and false is returned.
            _connectorUrl = calveTixData.ConnectorUrl;
            var apiKey = calveTixData.ApiKey;

            var request = new HttpRequestMessage(HttpMethod.Post, GetUrlFor(AuthUrl));
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", apiKey);
            request.Content = new StringContent("grant_type=client_credentials", Encoding.UTF8, "application/x-www-form-urlencoded");

            try
            {
                var responseContentResult = AsyncHelpers.RunSync(async () =>
                {
                    var response = await HttpClient.SendAsync(request);
                    response.EnsureSuccessStatusCode();
                    return await response.Content.ReadAsStringAsync();
                });
                var responseContent = JObject.Parse(responseContentResult);
                // Success is reported once the body parses as JSON, even without an access_token;
                // any network, status or parse error yields false instead of throwing.
                _authToken = responseContent["access_token"]?.ToString();
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public async Task<Dictionary<string, string>> GetLocations()
        {
            // Offset grows by the limit the server reports: limit 100 gives requests at offsets 0,
            // 100, 200 until hasMore is false or missing.
            var offset = 0;
            var tasks = new List<Task<Dictionary<string, string>>>();
            var url = GetUrlFor(GetLocationsUrl);
            while (true)
            {
                JObject responseContent;
                try
                {
                    var request = new HttpRequestMessage(HttpMethod.Get, $"{url}?offset={offset}");

                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _authToken);
                    request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    var response = await HttpClient.SendAsync(request);
                    response.EnsureSuccessStatusCode();
                    var responseContentString = await response.Content.ReadAsStringAsync();

                    // Quick check that the text names an items field near its start; a body
                    // shorter than 11 characters makes Substring throw, and the catch turns that
                    // into null.
                    if (!responseContentString.Substring(1, 10).Contains("items"))
                    {
                        return null;
                    }

                    responseContent = JObject.Parse(responseContentString);

                }
                catch (Exception ex)
                {
                    return null;
                }

                var hasMore = (bool?)responseContent.GetValue("hasMore");
                var limit = (int)responseContent.GetValue("limit");
                offset += limit;
                var items = (JArray)responseContent.GetValue("items");
                // Parsing runs outside the try, so a duplicate location_cd (compared ignoring
                // case) makes ToDictionary throw out of this method instead of returning null.
                tasks.Add(ParseJArrayToDictionary(items));

                if (!hasMore.GetValueOrDefault())
                {
                    await Task.WhenAll(tasks);
                    var locationDictionary = tasks[0].Result;
                    for (int i = 1; i < tasks.Count; i++)
                    {
                        locationDictionary.AddRange(tasks[i].Result);
                    }

                    return locationDictionary;
                }
            }
        }

        public string GetLivestockUrl(string customerId, string user, string hashedIp)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, GetUrlFor(GetUrl));
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _authToken);
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            var body = new JObject(
                                    new JProperty("p_client_customer_id", customerId),
                                    new JProperty("p_client_user_id", user),
                                    new JProperty("p_client_user_ip", hashedIp)
                                   ).ToString();
            request.Content = new StringContent(body, Encoding.UTF8, "application/json");

            try
            {
                var response = HttpClient.Send(request);
                response.EnsureSuccessStatusCode();
                Stream responseStream = response.Content.ReadAsStream();
                using (StreamReader readStream = new StreamReader(responseStream))
                {
                    var resultParse = JObject.Parse(readStream.ReadToEnd());
                    // A missing url key, or a value that is not an absolute http or https URL,
                    // gives null, as does any request or parse failure.
                    string url = (string)resultParse.GetValueForKey("url");
                    if (resultParse.ContainsKey("url") && IsValidUrl(url))
                    {
                        return url;
                    }
                    return null;
                }
            }
            catch (Exception e)
            {
                return null;
            }
        }

        public string GetLcia(string body, string method)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, GetUrlForLCIA(method));
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _authToken);
            request.Content = new StringContent(body, Encoding.UTF8, "application/json");

            // Failures here are not caught, so a non-success status or network error reaches the
            // caller.
            var responseContentResult = AsyncHelpers.RunSync(async () =>
            {
                var response = await HttpClient.SendAsync(request);
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            });

            return responseContentResult;
        }


        private string GetUrlFor(string method)
        {
            // Removes one trailing slash before joining, so base/ and base with method oauth/token
            // both give base/oauth/token.
            return (_connectorUrl.EndsWith("/") ? _connectorUrl[..^1] : _connectorUrl) + "/" + method;
        }

        private string GetUrlForLCIA(string method)
        {
            string urlWithoutEnd = _connectorUrl.EndsWith("/") ? _connectorUrl[..^1] : _connectorUrl;
            // For example base/ with method m gives base/release/m/, ending in a slash.
            return $"{urlWithoutEnd}/{UrlMethodPrefix}/{method}/";
        }

        private bool IsValidUrl(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out var uri)
                   && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        private Task<Dictionary<string, string>> ParseJArrayToDictionary(JArray jarray)
        {
            // An empty page gets a dictionary with the default case-sensitive comparer; if it is
            // the first page, the merged result keeps that comparer.
            if (!jarray.HasValues)
            {
                return Task.FromResult<Dictionary<string, string>>([]);
            }
            return Task.FromResult(jarray
                        .ToDictionary(j => (j["location_cd"]).ToString(), j => (j["location_name"]).ToString(), StringComparer.OrdinalIgnoreCase));
        }
    }
}
