/*
 * Sends a location id and contract text as a multipart form POST, with an API key header, to the
 * Bestmix Connect URL read from ApplicationSettings when the client is built. PerformApiCall turns
 * the result into a DataUploaderRequestStatus. Problems are appended to the caller's log list, not
 * thrown. Subclasses supply Encoder and FileExtension: they set how the contract text is encoded,
 * and both are also sent as form fields. GetFormForRequest builds the body, and GetLog shapes the
 * log for a non-success response.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.FunctionArguments.ImportExport;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json.Linq;

namespace Bestmix.Business.Helpers.Connect;

/// <summary>
/// Holds the form values and the log list for one upload; PerformApiCall adds entries to Logs, the
/// domain type and key appear only in failure logs, and the prefix fields appear in every log it
/// writes.
/// </summary>
public class DataUploaderRequestArg
{
    public string LocationId { get; set; }
    
    public string Contract { get; set; }

    public string DomainTypeName { get; set; }

    public string DomainKey { get; set; }

    public List<ImportExportLog> Logs { get; set; }

    public string? PrefixDomainTypeName { get; set; }

    public string? PrefixDomainKey { get; set; }

    public DataUploaderRequestArg(string locationId, string contract, string domainTypeName, string domainKey, List<ImportExportLog> logs, string? prefixDomainTypeName = null, string? prefixDomainKey = null)
    {
        LocationId = locationId;
        Contract = contract;
        DomainTypeName = domainTypeName;
        DomainKey = domainKey;
        Logs = logs;
        PrefixDomainTypeName = prefixDomainTypeName;
        PrefixDomainKey = prefixDomainKey;
    }
}

public abstract class DataUploaderClient
{
    public const string ApiKeyParamName = "x-api-key";

    protected DataUploaderClient(INorrorelContext context)
    {
        var applicationSettings = new ApplicationSettings(context);
        _url = applicationSettings.BestmixConnectUrl;
        _apiKey = applicationSettings.BestmixConnectApiKey;
    }

    public abstract Encoding Encoder { get; }

    public abstract string FileExtension { get; }

    private readonly string _url;
    private readonly string _apiKey;

    /// <summary>
    /// One client is shared by every instance and subclass; the pooled connection lifetime makes
    /// connections get reopened after 15 minutes instead of living forever.
    /// </summary>
    private static readonly HttpClient HttpClient = new(new SocketsHttpHandler { PooledConnectionLifetime = TimeSpan.FromMinutes(15) });

    protected async Task<DataUploaderRequestStatus> PerformApiCall(DataUploaderRequestArg arg)
    {
        HttpResponseMessage response;
        try
        {
            var requestMessage = new HttpRequestMessage(HttpMethod.Post, _url);
            requestMessage.Headers.Add(ApiKeyParamName, _apiKey);
            requestMessage.Content = GetFormForRequest(arg.LocationId, arg.Contract);

            response = await HttpClient.SendAsync(requestMessage);
            // A 401 or 404 is turned into an exception on purpose, so it ends in the "endpoint not
            // properly configured" log and the Exception status, not in the status-code log below.
            if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.NotFound)
            {
                throw new HttpRequestException();
            }
        }
        catch (Exception)
        {
            // Any exception lands here, including one raised while building the request; this log
            // carries only the prefix fields, not the domain type or key.
            arg.Logs.Add(new ImportExportLog
            {
                TokenName = BestmixToken.ErrMsg_BestmixConnectEndpointNotProperlyConfigured.Name,
                PrefixDomainTypeName = arg.PrefixDomainTypeName,
                PrefixDomainKey = arg.PrefixDomainKey
            });
            return DataUploaderRequestStatus.Exception;
        }

        // Reached only for codes other than 401 and 404; for example, a 500 with body
        // {"message":"Bad file"} logs "Bad file (500)" and returns Failure.
        if (!response.IsSuccessStatusCode)
        {
            var responseContent = await response.Content.ReadAsStringAsync();
            // A failure response whose body is not a JSON object, or has no "message" field, gives
            // a log text of only the status code.
            string? errorMessage;
            try
            {
                errorMessage = JObject.Parse(responseContent)["message"]?.ToString();
            }
            catch (Newtonsoft.Json.JsonReaderException)
            {
                errorMessage = null;
            }

            arg.Logs.Add(GetLog(errorMessage, (int)response.StatusCode, arg));
            return DataUploaderRequestStatus.Failure;
        }

        return DataUploaderRequestStatus.Success;
    }

    /// <summary>
    /// The contract part is encoded with the subclass Encoder, while the location id uses the
    /// StringContent default; the "Encoder" field carries the Encoding object's ToString text.
    /// </summary>
    private MultipartFormDataContent GetFormForRequest(string locationId, string contract)
    {
        return new MultipartFormDataContent
        {
            { new StringContent(locationId), "locationId" },
            { new StringContent(contract, Encoder), "contract" },
            { new StringContent(Encoder.ToString()), "Encoder" },
            { new StringContent(FileExtension), "FileExtension" },
        };
    }

    /// <summary>
    /// With a null message the interpolation yields " (500)", a leading space followed by the code
    /// in brackets.
    /// </summary>
    private static ImportExportLog GetLog(string? message, int statusCode, DataUploaderRequestArg arg)
    {
        return new ImportExportLog
        {
            OverrideMessage = $"{message} ({statusCode})",
            DomainTypeName = arg.DomainTypeName,
            DomainKey = arg.DomainKey,
            PrefixDomainTypeName = arg.PrefixDomainTypeName,
            PrefixDomainKey = arg.PrefixDomainKey
        };
    }
}
