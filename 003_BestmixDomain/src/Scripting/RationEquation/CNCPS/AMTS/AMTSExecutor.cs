/*
 * Runs a ration evaluation against the AMTS web service in three synchronous steps. Execute
 * fetches the connector configuration (URLs, keys, license key, email) through a shared API
 * function. Authenticate then exchanges the license key and email for an access token. Evaluate
 * posts the body built by AMTSData with that token and writes the returned values back. Each
 * failure here ends as a NorrorelException with the CNCPS request error code: a failed
 * configuration call, a transport or parse error, or an errors property in a response.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.AMTS;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json.Linq;
using Bestmix.Domain.Equations.Converters;

namespace Bestmix.Domain.Scripting.RationEquation.CNCPS.AMTS;

public class AMTSExecutor : ICNCPSExecutor
{
    /// <summary>
    /// One client is shared across all executors so connections are pooled; the 15-minute pooled
    /// lifetime makes the handler replace connections periodically, which lets DNS changes take
    /// effect.
    /// </summary>
    private static readonly HttpClient HttpClient = new (new SocketsHttpHandler
    {
        PooledConnectionLifetime = TimeSpan.FromMinutes(15)
    });
    
    private EquationModel _equationModel;
    private ISharedBusinessServices _services;
    
    public AMTSExecutor(
        EquationModel equationModel,
        ISharedBusinessServices services)
    {
        _equationModel = equationModel;
        _services = services;
    }

    public void Execute(NorrorelScriptRuntime runtime, Bestmix.Domain.DomainObjects.Formulas.Ration ration)
    {
        FunctionResponse response = null;
        CNCPSConnectorAMTSData amtsData = null;

        // The async API call is blocked on here so that Execute itself stays synchronous.
        AsyncHelpers.RunSync(async () =>
        {
            response = await _services.ExecuteFunction(
                ApiFunction.GetCNCPSConnectorAMTSData,
                new EquationModel());
        });

        if (response.Success)
        {
            amtsData = response.Result.Json.FromJson<CNCPSConnectorAMTSData>();
        }
        else
        {
            throw new NorrorelException(
                NorrorelExceptionCode.CNCPSRequestError,
                response.ReasonFailure);
        }

        // The evaluation call needs the token, so authentication must come first.
        var accessToken = Authenticate(amtsData);
        Evaluate(amtsData, runtime, ration, accessToken);
    }

    private string Authenticate(CNCPSConnectorAMTSData amtsData)
    {
        var headers = new Dictionary<string, string>()
        {
            { "x-api-key", amtsData.AuthenticationAPIKey }
        };

        var content = new JObject(
            new JProperty("license_key", amtsData.LicenseKey),
            new JProperty("email", amtsData.Email)
        ).ToString();

        var url = amtsData.AuthenticationAPIUrl;

        JObject response = null;

        // Any exception while posting or parsing is reported as a wrong connector configuration,
        // and the original exception is discarded.
        try
        {
            response = HttpPost(content, url, headers);
        }
        catch
        {
            // The translated value equals the NO PROVIDER SET marker when no translation is
            // available, and the token's default text is used instead.
            var message = BestmixToken.ErrMsg_WrongCNCPSConnectorConfiguration.TokenTranslatedValue == "NO PROVIDER SET" ? BestmixToken.ErrMsg_WrongCNCPSConnectorConfiguration.TokenDefaultValue : BestmixToken.ErrMsg_WrongCNCPSConnectorConfiguration.TokenTranslatedValue;
            throw new NorrorelException(
                NorrorelExceptionCode.CNCPSRequestError,
                message);
        }


        // The service reports failures in an errors property, whose content fills the message's
        // first placeholder.
        if (response.TryGetValue("errors", out var errorList))
        {
            var message = BestmixToken.ErrMsg_UnexpectedAMTSRequestError.TokenTranslatedValue == "NO PROVIDER SET" ? BestmixToken.ErrMsg_UnexpectedAMTSRequestError.TokenDefaultValue : BestmixToken.ErrMsg_UnexpectedAMTSRequestError.TokenTranslatedValue;
            message = string.Format(message, errorList);
            throw new NorrorelException(NorrorelExceptionCode.CNCPSRequestError, message);
        }

        return response["access_token"].ToString();
    }

    private void Evaluate(CNCPSConnectorAMTSData amtsData, NorrorelScriptRuntime runtime, Bestmix.Domain.DomainObjects.Formulas.Ration ration, string accessToken)
    {
        var analysisConverter = (IAnalysisValueScriptConverter)runtime.GetConverter(typeof(IAnalysisValueScriptConverter));
        var parameterConverter = (IParameterValueScriptConverter)runtime.GetConverter(typeof(IParameterValueScriptConverter));

        // One AMTSData instance builds the request and later applies the response, since it holds
        // the code-to-value mappings taken from the ration.
        var requestData = new AMTSData(ration, _equationModel, analysisConverter);
        var content = requestData.GenerateRequestBody(parameterConverter, runtime.AppendToOutputLog);
        
        var headers = new Dictionary<string, string>()
        {
            { "x-api-key", amtsData.EvaluationAPIKey },
            { "x-access-token", accessToken }
        };
        
        var url = amtsData.EvaluationAPIUrl;
        
        JObject response = null;

        // A failed post here is reported as a connection issue, not a configuration error.
        try
        {
            response = HttpPost(content, url, headers);
        }
        catch
        {
            var message = BestmixToken.ErrMsg_AMTSConnectionIssues.TokenTranslatedValue == "NO PROVIDER SET" ? BestmixToken.ErrMsg_AMTSConnectionIssues.TokenDefaultValue : BestmixToken.ErrMsg_AMTSConnectionIssues.TokenTranslatedValue;
            throw new NorrorelException(
                NorrorelExceptionCode.CNCPSRequestError,
                message);
        }

        if (response.TryGetValue("errors", out var errorList))
        {
            var message = BestmixToken.ErrMsg_UnexpectedAMTSRequestError.TokenTranslatedValue == "NO PROVIDER SET" ? BestmixToken.ErrMsg_UnexpectedAMTSRequestError.TokenDefaultValue : BestmixToken.ErrMsg_UnexpectedAMTSRequestError.TokenTranslatedValue;
            message = string.Format(message, errorList);
            throw new NorrorelException(NorrorelExceptionCode.CNCPSRequestError, message);
        }

        requestData.UpdateParameterValues(response, parameterConverter, runtime.IsLoggingEnabled, runtime.AppendToOutputLog);
    }
    
    /// <summary>
    /// Sends synchronously and reads the whole body. Callers detect service failures only through
    /// the parsed body's errors property, and a body that is not a JSON object makes JObject.Parse
    /// throw into the callers' catch blocks.
    /// </summary>
    private JObject HttpPost(string content, string url, Dictionary<string, string> headers)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, url)
        {
            Content = new StringContent(content, Encoding.UTF8, "application/json")
        };

        foreach (var header in headers)
        {
            request.Headers.Add(header.Key, header.Value);
        }

        using var streamResponse = new StreamReader(HttpClient.Send(request).Content.ReadAsStream());
        return JObject.Parse(streamResponse.ReadToEnd());
    }
}
