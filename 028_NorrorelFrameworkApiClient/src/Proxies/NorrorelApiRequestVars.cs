/*
 * Captures at construction everything a request needs besides its body: domain, target URL and
 * environment, tokens, language, app name and version, time zone, and optional dataset and
 * settings maps. ApplyRequestHeaders then writes all of these as headers onto a RestRequest.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using RestSharp;
using System.Net.Http.Headers;

namespace Norrorel.Framework.ApiClient.Proxies;

public class NorrorelApiRequestVars
{
    public NorrorelDomain Domain { get; set; }
    public EnvironmentTarget Target { get; }
    public string? SessionToken { get; set; }
    public string? BearerToken { get; set; }
    public int LanguageId { get; set; }
    public string? ClientApplication { get; set; }
    public string ClientApplicationVersion { get; set; }
    public Dictionary<NorrorelWorkingDatasetKey, object>? WorkingDataset { get; set; }
    public Dictionary<NorrorelLocalSettingsKey, object>? LocalSettings { get; set; }
    public string? EntityPassword { get; set; }

    public string TimeZoneId { get; set; }

    public string ApiUrl => Target.ApiUrl;

    /// <summary>
    /// Scalar values are copied once, so later changes to the client context are not seen; the two
    /// dictionaries are shared references, so edits to them are.
    /// </summary>
    public NorrorelApiRequestVars(NorrorelDomain domain, INorrorelClientContext clientContext, EnvironmentTarget target)
    {
        Domain = domain;
        Target = target;
        SessionToken = clientContext.SessionToken;
        BearerToken = clientContext.AuthenticationClient?.BearerToken;
        LanguageId = clientContext.CurrentDataLanguageId;
        ClientApplication = NorrorelApplication.CurrentApplication.Name;
        ClientApplicationVersion = NorrorelApplication.CurrentApplication.Version;
        WorkingDataset = clientContext.WorkingDataset;
        LocalSettings = clientContext.LocalSettings;
        TimeZoneId = clientContext.CurrentTimeZoneId;
    }

    public void ApplyRequestHeaders(RestRequest request)
    {
        request.AddHeader("Accept-Encoding", "gzip");
        request.AddHeader("Accept-Language", Thread.CurrentThread.CurrentCulture.Name);

        // A null bearer token still yields the header, with the value 'Bearer ' alone.
        request.AddHeader("Authorization", "Bearer " + BearerToken);
        // SessionToken and EntityPassword are sent as empty headers rather than omitted when they
        // are null.
        request.AddHeader("SessionToken", SessionToken ?? "");
        request.AddHeader("Domain", Domain.Name);

        request.AddHeader("Application", ClientApplication);
        request.AddHeader("ApplicationVersion", ClientApplicationVersion);
        // Legacy targets send the code under the header Environment, others under EnvironmentCode.
        if (Target.IsLegacy)
        {
            request.AddHeader("Environment", Target.EnvironmentCode);
        }
        else
        {
            request.AddHeader("EnvironmentCode", Target.EnvironmentCode);
        }
        request.AddHeader("LanguageId", LanguageId.ToString());
        request.AddHeader("EntityPassword", EntityPassword ?? "");
        request.AddHeader("TimeZoneId", TimeZoneId);

        // traceparent is added only when a trace context value exists.
        var traceParent = TraceContextHelper.GetTraceParentHeaderValue();
        if (traceParent != null)
        {
            request.AddHeader("traceparent", traceParent);
        }

        // Each dictionary entry becomes its own header, named by the key's Name and holding the
        // value serialized to JSON; an empty or null map adds nothing.
        if (!WorkingDataset.IsNullOrEmpty())
        {
            foreach (var workingDatasetItem in WorkingDataset)
            {
                request.AddHeader(workingDatasetItem.Key.Name ?? "", workingDatasetItem.Value.ToJson() ?? "");
            }
        }

        if (!LocalSettings.IsNullOrEmpty())
        {
            foreach (var localSetting in LocalSettings)
            {
                request.AddHeader(localSetting.Key.Name ?? "", localSetting.Value.ToJson() ?? "");
            }
        }
    }
}
