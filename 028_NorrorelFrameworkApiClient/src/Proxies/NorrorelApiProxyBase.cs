/*
 * Sends one HTTP call for a proxy: ExecuteRequest checks session expiry, builds fresh request
 * variables, and runs the request on a new RestClient that rejects certificates with policy
 * errors. It records a tracked dependency whose name hides the resource id. It then compares the
 * server's Version header with the app version. Finally it lets VerifyResponse decide between
 * returning the body, returning null and throwing. Posted bodies are either gzip-compressed or
 * sent as plain JSON, depending on the static CompressRequest flag.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Tracking;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Norrorel.Framework.ApiClient.Proxies;

internal abstract class NorrorelApiProxyBase
{
    /// <summary>
    /// Static, so changing it affects how every proxy in the process sends bodies.
    /// </summary>
    internal static bool CompressRequest = true;

    /// <summary>
    /// Raised on every response with a mismatching version, not only the first.
    /// </summary>
    public event Action<(string AppVersion, string SrvVersion)>? ResponseWithMismatchingVersionReceived;

    /// <summary>
    /// Holds only the latest response's result; it is null when the header is missing or matches.
    /// </summary>
    public (string AppVersion, string SrvVersion)? MismatchingVersions { get; private set; }
    protected abstract string UrlEntryPoint { get; }
    protected Func<NorrorelApiRequestVars> CreateRequestVars { get; }
    protected NorrorelApiSessionExpirationData SessionExpirationData { get; }

    protected NorrorelApiProxyBase(Func<NorrorelApiRequestVars> createRequestVars, NorrorelApiSessionExpirationData sessionExpirationData)
    {
        CreateRequestVars = createRequestVars;
        SessionExpirationData = sessionExpirationData;
    }

    /// <summary>
    /// Calls API.
    /// </summary>
    /// <param name="request">Request to execute</param>
    /// <param name="postdata">Optional object to post (serializes to JSON)</param>
    /// <param name="filter">Optional API filter which will added to query parameters</param>
    protected async Task<string?> ExecuteRequest(RestRequest request, object? postdata = null, IApiFilter? filter = null, string? entityPassword = null)
    {
        // If the user confirms the expired-session prompt, this sets ClosingApp, after which a 401
        // makes this method return null instead of throwing.
        SessionExpirationData.EnsureSessionIsNotExpired();

        // Built per call, so the entity password set next applies only to this request.
        NorrorelApiRequestVars requestVars = CreateRequestVars();
        requestVars.EntityPassword = entityPassword;

        // The one-hour timeout and the certificate check apply only to this per-call client, which
        // is disposed when the method ends.
        var options = new RestClientOptions(requestVars.ApiUrl)
        {
            Timeout = TimeSpan.FromHours(1),
            RemoteCertificateValidationCallback = RemoteCertificateValidationCallback
        };

        using var client = new RestClient(
            options: options,
            configureSerialization: s => s.UseNewtonsoftJson(),
            useClientFactory: false);



        // Masks the fourth path segment for the tracking and timing names, so requests for
        // different ids share one name. For example, 'api/v1/orders/42' gives resourceId '42' and
        // 'api/v1/orders/{id}'. Paths of three or fewer segments are kept whole.
        var resourceQueryParametersRemoved = request.Resource;
        string? resourceId = null;
        string[] resourceSingleParams = request.Resource.Split('/');

        if (resourceSingleParams.Length > 3)
        {
            resourceId = resourceSingleParams[3];
            resourceSingleParams[3] = "{id}";
            resourceQueryParametersRemoved = resourceSingleParams.Aggregate((x, y) => x + "/" + y);
        }

        // Inside a using block, so the tracked dependency is disposed even when VerifyResponse
        // throws.
        using (var trackRequest = NorrorelTracker.StartDependency(NorrorelTrackDependencyType.API, $"{request.Method} {resourceQueryParametersRemoved}"))
        {
            requestVars.ApplyRequestHeaders(request);
            ApplyQueryParameters(request, filter);
            ApplyPostbodyCompression(request, postdata);

            RestResponse response;
            using (new StopWatchTimer($"Api client executed {request.Method} {requestVars.ApiUrl}{resourceQueryParametersRemoved}", NorrorelTrackCategory.WebApi))
            {
                response = await client.ExecuteAsync(request);
            }

            // Runs before verification, so error responses also update MismatchingVersions and
            // raise the event.
            CheckClientServerVersion(response);

            // True for 200 or 204, false only for a 401 while closing; every other status throws.
            var verifyResponseResult = VerifyResponse(response);
            //NB NotFound is already handled by VerifyResponse

            var responseSize = response.RawBytes?.Length ?? 0;

            // Skipped when VerifyResponse throws, so failed calls are tracked without the id,
            // filter and size entries.
            trackRequest.Properties.Add("Resource id", resourceId);
            trackRequest.Properties.Add("Resource filter", filter?.ToString());
            trackRequest.Metrics.Add("Response size", responseSize);

            if (verifyResponseResult)
            {
                return response.Content;
            }
        }

        // Reached only for a 401 received after the app started closing.
        return null;
    }


    /// <summary>
    /// Any SslPolicyErrors flag, such as an untrusted chain or a name mismatch, rejects the
    /// connection. Before that, the subject, issuer, thumbprint, validity and chain statuses are
    /// gathered into one tracked exception.
    /// </summary>
    private bool RemoteCertificateValidationCallback(object sender, X509Certificate? certificate, X509Chain? chain, SslPolicyErrors sslPolicyErrors)
    {
        if (sslPolicyErrors != SslPolicyErrors.None)
        {
            var message = new System.Text.StringBuilder();
            message.AppendLine(sslPolicyErrors.ToString());

            // Add certificate details if available
            if (certificate != null)
            {
                message.AppendLine($"Certificate Subject: {certificate.Subject}");
                message.AppendLine($"Certificate Issuer: {certificate.Issuer}");
                if (certificate is X509Certificate2 cert2)
                {
                    message.AppendLine($"Certificate Thumbprint: {cert2.Thumbprint}");
                    message.AppendLine($"Valid From: {cert2.NotBefore}");
                    message.AppendLine($"Valid To: {cert2.NotAfter}");
                }
                else
                {
                    message.AppendLine("Certificate is not an X509Certificate2.");
                }
            }
            else
            {
                message.AppendLine("No certificate provided.");
            }

            // Add chain details if available
            if (chain != null)
            {
                foreach (var status in chain.ChainStatus)
                {
                    message.AppendLine($"Chain Status: {status.Status} - {status.StatusInformation}");
                }
            }
            else
            {
                message.AppendLine("No chain provided.");
            }

            NorrorelTracker.TrackException(new NorrorelException(NorrorelExceptionCode.Web, message.ToString()));
            // The call then ends without an HTTP status, so VerifyResponse takes its error path
            // and throws.
            return false;
        }
        return true;
    }


    private void CheckClientServerVersion(RestResponse response)
    {
        var appVersion = NorrorelApplication.CurrentApplication.Version;
        // The header name match is exact and case-sensitive; for example, app '2.3.1' and server
        // '2.3.0' store ('2.3.1', '2.3.0').
        var serverVersion = response?.Headers?.FirstOrDefault(x => x.Name == "Version")?.Value;

        if (serverVersion != null && appVersion != serverVersion)
        {
            MismatchingVersions = (appVersion, serverVersion);
            ResponseWithMismatchingVersionReceived?.Invoke(MismatchingVersions.Value);
        }
        else
        {
            MismatchingVersions = null;
        }
    }

    /// <summary>
    /// Returns true for a successful response. Otherwise attempts to deserialize
    /// <see cref="NorrorelWebError"/> from the response (or builds one with
    /// extra information) and throws it as <see cref="NorrorelException"/>.
    /// Returns false for an unauthorized response while the app is closing.
    /// </summary>
    private bool VerifyResponse(RestResponse response)
    {
        // Only 200 and 204 succeed; 201 or any other status falls through to the error path.
        if (response.StatusCode == System.Net.HttpStatusCode.OK || response.StatusCode == System.Net.HttpStatusCode.NoContent)
        {
            return true;
        }

        NorrorelWebError? norrorelWebError = null;
        // A body that is not a NorrorelWebError is ignored here and a fallback error carrying the
        // raw response is built below.
        try
        {
            // A null result and a thrown exception both lead to the fallback error.
            norrorelWebError = response.Content.FromJson<NorrorelWebError>();
        }
        catch
        {
        }

        norrorelWebError ??= new NorrorelWebError
        {
            ExceptionMessage = $"'{response.ErrorException?.Message}'; full response: '{response.ToJson()}'",
            ExtraInfo = response.Content
        };

        // Set on the deserialized and the fallback error alike.
        norrorelWebError.Url = response.ResponseUri?.AbsoluteUri;

        if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
        {
            // While closing, a 401 raises nothing and ExecuteRequest returns null.
            if (SessionExpirationData.ClosingApp)
            {
                return false;
            }

            // Any code taken from the body is replaced by SessionExpired.
            norrorelWebError.MessageToken = new TokenWithParameters(response.StatusDescription);
            norrorelWebError.Code = NorrorelExceptionCode.SessionExpired.ToString();
        }
        else
        {
            // Only connection and name-resolution failures count here; timeouts and other
            // transport errors take the else branch.
            var noConnectionException = response.ResponseStatus == ResponseStatus.Error &&
                response.ErrorException is HttpRequestException httpEx &&
                (httpEx.HttpRequestError == HttpRequestError.ConnectionError || httpEx.HttpRequestError == HttpRequestError.NameResolutionError);

            // Coded NoConnection and logged as a warning, whereas the other branch keeps the
            // existing code and logs an error.
            if (noConnectionException)
            {
                norrorelWebError.Code = NorrorelExceptionCode.NoConnection.ToString();
                var message = $"Frontend has no connection. API request failed due to network connectivity issue. HttpRequestError: {((HttpRequestException)response.ErrorException).HttpRequestError}";
                var properties = new NorrorelTrackProperties
                {
                    ["ResponseStatus"] = response.ResponseStatus.ToString(),
                    ["StatusCode"] = response.StatusCode.ToString(),
                    ["StatusDescription"] = response.StatusDescription,
                    ["Content"] = response.Content,
                    ["ErrorException"] = response.ErrorException?.ToString()
                };
                NorrorelTracker.TrackTrace(NorrorelTrackCategory.WebApi, message, NorrorelTrackSeverity.Warning, properties);
            }
            else
            {
                var message = $"Frontend API request returned unexpected response. Status: {response.StatusCode} ({response.StatusDescription})";
                var properties = new NorrorelTrackProperties
                {
                    ["ResponseStatus"] = response.ResponseStatus.ToString(),
                    ["StatusCode"] = response.StatusCode.ToString(),
                    ["StatusDescription"] = response.StatusDescription,
                    ["Content"] = response.Content,
                    ["ErrorException"] = response.ErrorException?.ToString()
                };
                NorrorelTracker.TrackTrace(NorrorelTrackCategory.WebApi, message, NorrorelTrackSeverity.Error, properties);
            }


        }

        throw new NorrorelException(norrorelWebError);
    }


    /// <summary>
    /// Each filter pair becomes one query parameter; a null filter adds none.
    /// </summary>
    private void ApplyQueryParameters(RestRequest request, IApiFilter? filter)
    {
        if (filter != null)
        {
            foreach (var filterItem in filter)
            {
                request.AddQueryParameter(filterItem.Key, filterItem.Value);
            }
        }
    }

    private void ApplyPostbodyCompression(RestRequest request, object? postdata)
    {
        if (postdata != null)
        {
            // A string counts as ready JSON and is sent unchanged. This text is used only by the
            // compressed branch.
            var content = postdata is string s ? s : postdata.ToJson();

            if (CompressRequest)
            {
                // The body is gzip bytes, yet the encoding header sent is the custom value
                // bestmixzip.
                request.AddOrUpdateHeader("Content-Encoding", "bestmixzip");
                request.AddOrUpdateParameter("application/json", CompressContent(content), ParameterType.RequestBody);
            }
            else
            {
                // Here the original postdata object goes to RestSharp's JSON body handling, not
                // the text built above.
                request.AddHeader("Content-Type", "application/json; charset=utf-8");
                request.AddJsonBody(postdata);
            }
        }
    }

    /// <summary>
    /// Gzips content and returns compressed bytes
    /// </summary>
    private byte[] CompressContent(string content)
    {
        var output = new MemoryStream();
        using (var stream = new GZipStream(output, CompressionMode.Compress))
        {
            using (var writer = new StreamWriter(stream))
            {
                writer.Write(content);
            }
        }
        // Read after both using blocks close, so the writer and the gzip stream have flushed the
        // footer; ToArray still works on a closed MemoryStream.
        return output.ToArray();
    }
}
