/*
 * Posts a JSON body to a fixed prediction endpoint under the configured connector URL, sending the
 * API key as a bearer token, and returns the parsed JSON reply. Each of these becomes a
 * NorrorelException with a translated message: a transport failure, a non-success status whose
 * body is not JSON, or a JSON reply carrying error_code and message.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json.Linq;

namespace Bestmix.Business.Helpers.UpHPrediction;

public class UpHPredictionHelper : IUpHPredictionHelper
{
    private const string s_predictionEndPoint = "/serving-endpoints/uphmlpred-uphmlpred_endpoint/invocations";

    /// <summary>
    /// A single client is shared by all instances; recycling pooled connections every 15 minutes
    /// lets it pick up DNS changes without creating new clients.
    /// </summary>
    private static readonly HttpClient HttpClient = new(new SocketsHttpHandler
                                                        {
                                                            PooledConnectionLifetime = TimeSpan.FromMinutes(15)
                                                        }
                                                       );


    private readonly string _connectorUrl;
    private readonly string _apiKey;

    public UpHPredictionHelper(string connectorUrl, string apiKey)
    {
        _connectorUrl = $"{connectorUrl}{s_predictionEndPoint}";
        _apiKey = apiKey;
    }

    /// <summary>
    /// Sends body synchronously and returns the parsed JSON; connection failures, non-success
    /// statuses with unparsable bodies, and JSON bodies with error_code and message all raise a
    /// NorrorelException.
    /// </summary>
    public JObject Execute(string body)
    {
        var request = GetExecuteRequestMessage(body);
        HttpResponseMessage? response = null;
        string? responseBody = null;
        try
        {
            // RunSync blocks on the async send and read; response is captured inside the lambda so
            // its status can be checked afterwards.
            responseBody = AsyncHelpers.RunSync(
             async () =>
             {
                 response = await HttpClient.SendAsync(request);
                 return await response.Content.ReadAsStringAsync();
             });
        }
        catch
        {
            // Any exception from sending or reading, including a timeout, is replaced by the
            // connection-issues error.
            ThrowException(BestmixToken.ErrMsg_UpHPredictionConnectionIssues);
        }

        JObject? jsonResponse = null;
        try
        {
            jsonResponse = JObject.Parse(responseBody!);
        }
        catch
        {
            // ignored
        }

        // A body that is not JSON falls back to the status code check; a JSON body is checked only
        // for error_code and message, not for its status.
        if (jsonResponse is null)
        {
            ThrowIfHasError(response!);
        }
        else
        {
            ThrowIfHasError(response!, jsonResponse);
        }

        return jsonResponse!;
    }

    private HttpRequestMessage GetExecuteRequestMessage(string body) =>
     new(HttpMethod.Post, _connectorUrl)
     {
      Headers =
      {
       Authorization = new AuthenticationHeaderValue("Bearer", _apiKey ?? "")
      },
      Content = new StringContent(body, Encoding.UTF8, "application/json")
     };

    private static void ThrowIfHasError(HttpResponseMessage response)
    {
        if (!response.IsSuccessStatusCode)
        {
            // Example: a 503 with reason Service Unavailable fills the message placeholder with
            // "503 Service Unavailable".
            ThrowException(BestmixToken.ErrMsg_UnexpectedUpHPredictionRequestError, string.Join(" ", (int)response.StatusCode, response.ReasonPhrase));
        }
    }

    private static void ThrowIfHasError(HttpResponseMessage response, JObject jsonResponse)
    {
        if (jsonResponse.ContainsKey("error_code") && jsonResponse.TryGetValue("message", out var error))
        {
            ThrowException(BestmixToken.ErrMsg_UnexpectedUpHPredictionRequestError, error.ToString());
        }
    }

    private static void ThrowException(NorrorelTranslateToken errorToken, string? error = null)
    {
        // When no translation provider is set, the translated value holds the sentinel text, so
        // the token's default text is used instead.
        string msg = errorToken.TokenTranslatedValue == "NO PROVIDER SET" ? errorToken.TokenDefaultValue : errorToken.TokenTranslatedValue;
        if (error.IsNotNullOrEmpty())
        {
            // The error text fills the message's format placeholder; with no error, the message is
            // used as is.
            msg = string.Format(msg, error);
        }

        throw new NorrorelException(NorrorelExceptionCode.ScriptingUpHPredictionError, msg);
    }
}
