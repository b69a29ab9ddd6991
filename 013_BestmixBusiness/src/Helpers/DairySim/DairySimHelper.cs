/*
 * Talks to the dairy-simulation service in two steps. Authorize posts form credentials to the
 * authenticator URL and returns the access token. Execute posts a JSON body with that token as a
 * bearer header, plus company and subscription-key headers, to the connector URL and returns the
 * parsed JSON. Both calls block on async HTTP through AsyncHelpers.RunSync. Transport failures,
 * error fields and non-success codes are each mapped to a distinct translate token before
 * ThrowException raises.
 */
using System.Net.Http.Headers;
using System.Text;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.SharedFunctions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos.DairySim;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json.Linq;

namespace Bestmix.Business.Helpers.DairySim
{
    /// <summary>
    /// Sends a token login and JSON requests to the dairy-simulation service; every failure leaves
    /// as a NorrorelException with the ScriptingDairySimError code.
    /// </summary>
    public class DairySimHelper : IDairySimHelper
    {
        /// <summary>
        /// Endpoints and keys are fixed per instance; null keys are sent as empty header values.
        /// </summary>
        private readonly string _connectorUrl;
        private readonly string _authenticatorUrl;
        private readonly string _apiKey;
        private readonly string _companyKey;
        /// <summary>
        /// Shared by every instance, with connections recycled every 15 minutes.
        /// </summary>
        private static readonly HttpClient HttpClient = new(new SocketsHttpHandler { PooledConnectionLifetime = TimeSpan.FromMinutes(15) });

        public DairySimHelper(string connectorUrl, string authenticatorUrl, string apiKey, string companyKey)
        {
            _connectorUrl = connectorUrl;
            _authenticatorUrl = authenticatorUrl;
            _apiKey = apiKey;
            _companyKey = companyKey;
        }

        /// <summary>
        /// Returns null when the login JSON has no access_token field, since the null-conditional
        /// ToString gives null.
        /// </summary>
        public string Authorize(DairySimData dairySimData)
        {
            var request = GetAuthorizationRequestMessage(dairySimData);
            HttpResponseMessage response = null;
            string responseContent = null;

            try
            {
                // The response is captured inside the lambda so its status code is still available
                // to the error checks below.
                responseContent = AsyncHelpers.RunSync(async () =>
                {
                    response = await HttpClient.SendAsync(request);
                    return await response.Content.ReadAsStringAsync();
                });
            }
            catch
            {
                // A transport failure here is reported as a wrong connector configuration;
                // ThrowException never returns, so Parse never sees null content.
                ThrowException(BestmixToken.ErrMsg_WrongDairySimConnectorConfiguration);
            }

            // A login response that is not JSON makes Parse throw its own exception here, not a
            // NorrorelException.
            var jsonResponse = JObject.Parse(responseContent);
            // The error check runs only after a successful parse; for example, a 400 whose body
            // has an "error" field raises the 400-specific message with that field's text.
            ThrowIfHasError(response, jsonResponse);

            return jsonResponse["access_token"]?.ToString();
        }

        /// <summary>
        /// A transport failure is reported as a connection issue. A successful response with a
        /// non-JSON body returns null.
        /// </summary>
        public JObject Execute(string authToken, string body)
        {
            var request = GetExecuteRequestMessage(authToken, body);
            HttpResponseMessage response = null;
            string responseContent = null;

            try
            {
                responseContent = AsyncHelpers.RunSync(async () =>
                {
                    response = await HttpClient.SendAsync(request);
                    return await response.Content.ReadAsStringAsync();
                });
            }
            catch
            {
                ThrowException(BestmixToken.ErrMsg_DairySimConnectionIssues);
            }

            JObject jsonResponse = null;
            try
            {
                jsonResponse = JObject.Parse(responseContent);
            }
            catch { }

            if (jsonResponse is null)
            {
                // For example, a 502 with an HTML body raises the generic error formatted with
                // "502 Bad Gateway".
                ThrowIfHasError(response);
            }
            else
            {
                // With a JSON body an "error" or "errors" field is reported first; a non-success
                // response without one is judged by its status code.
                ThrowIfHasError(response, jsonResponse);
            }

            return jsonResponse;
        }

        /// <summary>
        /// Uses the impersonation grant with a fixed scope; missing client id, secret or user id
        /// are sent as empty strings.
        /// </summary>
        private HttpRequestMessage GetAuthorizationRequestMessage(DairySimData dairySimData)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, _authenticatorUrl);
            var requestContent = new Dictionary<string, string>
            {
                { "scope", "DairySimOpenApi" },
                { "grant_type", "impersonation" },
                { "client_id", dairySimData.ClientId ?? "" },
                { "client_secret", dairySimData.ClientSecret ?? "" },
                { "user_id", dairySimData.UserId ?? "" },
            };

            request.Content = new FormUrlEncodedContent(requestContent);
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

            return request;
        }

        private HttpRequestMessage GetExecuteRequestMessage(string authToken, string body)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, _connectorUrl);
            request.Headers.Add("x-current-company", _companyKey ?? "");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authToken ?? "");
            request.Headers.Add("Ocp-Apim-Subscription-Key", _apiKey ?? "");
            request.Content = new StringContent(body, Encoding.UTF8, "application/json");

            return request;
        }

        private static void ThrowIfHasError(HttpResponseMessage response)
        {
            if (!response.IsSuccessStatusCode)
            {
                ThrowException(BestmixToken.ErrMsg_UnexpectedDairySimRequestError, $"{(int)response.StatusCode} {response.ReasonPhrase}");
            }
        }

        /// <summary>
        /// "error" is checked before "errors", so only one of them is reported. Bodies with neither
        /// field fall through to the status-code check.
        /// </summary>
        private static void ThrowIfHasError(HttpResponseMessage response, JObject jsonResponse)
        {
            if (jsonResponse.TryGetValue("error", out var nodeValue) || jsonResponse.TryGetValue("errors", out nodeValue))
            {
                // A 400 or 500 has its own token; any other status, even a success, with an error
                // field uses the generic token.
                if (response.StatusCode is System.Net.HttpStatusCode.BadRequest)
                {
                    ThrowException(BestmixToken.ErrMsg_UnexpectedDairySim400RequestError, nodeValue.ToString());
                }

                if (response.StatusCode is System.Net.HttpStatusCode.InternalServerError)
                {
                    ThrowException(BestmixToken.ErrMsg_UnexpectedDairySim500RequestError, nodeValue.ToString());
                }

                ThrowException(BestmixToken.ErrMsg_UnexpectedDairySimRequestError, nodeValue.ToString());
            }

            ThrowIfHasError(response);
        }

        private static void ThrowException(NorrorelTranslateToken errorToken, string error = null)
        {
            // When the token's translated text is the "NO PROVIDER SET" marker, the default text
            // is used instead.
            var errorMessage = errorToken.TokenTranslatedValue == "NO PROVIDER SET" ? errorToken.TokenDefaultValue : errorToken.TokenTranslatedValue;
            // A detail string is inserted at placeholder 0 of the token text; with no detail the
            // text is used unformatted.
            if (error.IsNotNullOrEmpty()) errorMessage = string.Format(errorMessage, error);

            throw new NorrorelException(NorrorelExceptionCode.ScriptingDairySimError, errorMessage);
        }
    }
}
