/*
 * Posts JSON to a public API and reads the reply as a typed object, building the endpoint from a
 * configured base URL, an entity name and a function name. All instances share one static
 * HttpClient, and each request carries the API key header and the tenant GUID header. A failed
 * status becomes a NorrorelException.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
namespace Bestmix.Business.Helpers
{
    public class PublicApiConnectionHelper
    {
        private readonly string _errorFromPublicApi;
        private readonly string _apiKey;

        public readonly string BasePublicApiUrl;
        /// <summary>
        /// The single static client reuses connections across calls. The fifteen-minute pooled
        /// lifetime makes the handler replace pooled connections once they reach that age.
        /// </summary>
        private static readonly HttpClient HttpClient = new HttpClient(new SocketsHttpHandler()
        {
            PooledConnectionLifetime = TimeSpan.FromMinutes(15)
        });

        // https://.../api/v1/formula/getformula
        public const string Pat = "X-API-KEY";
        /// <summary>
        /// Name of the header that carries the tenant GUID.
        /// </summary>
        public const string TenantGuid = "Tenant-Guid";
        public const string Api = "api";
        public const string Version = "v1";

        public PublicApiConnectionHelper(string basePublicApiUrl, string apiKey, string errorFromPublicApi)
        {
            BasePublicApiUrl = basePublicApiUrl;
            _errorFromPublicApi = errorFromPublicApi;
            _apiKey = apiKey;
        }

        /// <summary>
        /// Returns null without sending anything when tenantGuid is null or empty, so callers must
        /// handle that null as well as the deserialized reply.
        /// </summary>
        public async Task<T> PostToPublicApi<T>(string entityName, string functionName, string tenantGuid, string objectJson)
            where T : class
        {
            if (string.IsNullOrEmpty(tenantGuid))
            {
                // In test and other cases where no public api should be
                // pinged we return immediately without a reply.
                return null;
            }

            var url = GetUrlFor(entityName, functionName);

            var request = new HttpRequestMessage(HttpMethod.Post, url);
            request.Headers.Add(Pat, _apiKey);
            request.Headers.Add(TenantGuid, tenantGuid);
            request.Content = new StringContent(objectJson, Encoding.UTF8, "application/problem+json");

            var response = await HttpClient.SendAsync(request);

            // The response body is appended to the configured error prefix so the API's own
            // message reaches the exception.
            if (!response.IsSuccessStatusCode)
            {
                var responseString = await response.Content.ReadAsStringAsync();
                throw new NorrorelException((NorrorelExceptionCode)BestmixExceptionCode.PublicApiConnectionError,
                    $"{_errorFromPublicApi}{responseString}");
            }

            var responseObject = (await response.Content.ReadAsStringAsync()).FromJson<T>();

            return responseObject;
        }


        /// <summary>
        /// Trims one trailing slash so the result has a single separator. For example, "base/" with
        /// formula and getformula gives "base/api/v1/formula/getformula".
        /// </summary>
        private string GetUrlFor(string entityName, string method)
        {
            var baseUrl = BasePublicApiUrl;

            if (baseUrl.EndsWith("/"))
                baseUrl = baseUrl[..^1];

            return $@"{baseUrl}/{Api}/{Version}/{entityName}/{method}";
        }

    }
}
