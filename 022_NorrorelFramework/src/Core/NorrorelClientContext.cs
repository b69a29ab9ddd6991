/*
 * Holds the client's login, token and notification connection state on top of the shared context
 * base. ToString writes the session, the current application and the process memory as a block of
 * text for diagnostics. It masks the session token, and if anything throws it returns the
 * exception's message instead. ApiUrl looks up a per-domain endpoint in the session's URL map by
 * the domain's name.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.Authentication;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.NorrorelEnums;
using System.Diagnostics;
using Environment = System.Environment;
using PropertyChanged;

namespace Norrorel.Framework.Core;

/// <summary>
/// The PropertyChanged attribute makes the class raise change notification for its settable
/// properties, so bound views see token or URL updates.
/// </summary>
[AddINotifyPropertyChangedInterface]
public class NorrorelClientContext : NorrorelContextBase, INorrorelClientContext
{
    public string LoginServerUrl { get; set; }
    public ILoginServer LoginServer { get; set; }
    public IAuthenticationClient AuthenticationClient { get; set; }
    public string AccessToken { get; set; }
    public string RefreshToken { get; set; }
    public string NotificationConnectionId { get; set; }

    public override string ToString()
    {
        try
        {
            var stringVal = "--------------Bestmix Client Context BEGIN--------------" + Environment.NewLine;
            stringVal += "Username        : " + Session?.Username + Environment.NewLine;
            // Only whether a token exists is shown: a null or empty token prints blank, and any
            // other token prints three asterisks.
            stringVal += "Token           : " + (string.IsNullOrEmpty(Session?.SessionToken) ? "" : "***") + Environment.NewLine;
            stringVal += "Tenant          : " + Session?.Tenant + Environment.NewLine;
            stringVal += "TenantGuid      : " + Session?.TenantGuid + Environment.NewLine;
            stringVal += "Server          : " + LoginServerUrl + Environment.NewLine;
            stringVal += $"Language        : {CurrentDataLanguageId}" + Environment.NewLine;
            stringVal += "Appl.           : " + NorrorelApplication.CurrentApplication.Name + Environment.NewLine;
            stringVal += "Appl.           : " + NorrorelApplication.CurrentApplication.Version + Environment.NewLine;
            stringVal += "Timezone        : " + CurrentTimeZoneId + Environment.NewLine;
            stringVal += "Plan            : " + Session?.PermissionInfo?.LicenseInfo?.SubscriptionPlanName +
                         Environment.NewLine;
            stringVal += $"Memory Used     : {GetMemoryUsage()} MB" + Environment.NewLine;
            stringVal += "--------------Bestmix Client Context END--------------" + Environment.NewLine;
            return stringVal;
        }
        catch (Exception e)
        {
            // Catching here means a diagnostic dump never throws; the caller gets the failure's
            // message and stack trace as the string.
            return $"NorrorelClientContext.ToString() threw exception '{e.Message}' @ '{e.StackTrace}'";
        }
    }

    private double GetMemoryUsage()
    {
        double memoryUsage;
        var process = Process.GetCurrentProcess();
        var performanceCounter =
            new PerformanceCounter("Process", "Working Set - Private", process.ProcessName);
        // The counter reports the private working set in bytes, and dividing twice by 1024 gives
        // megabytes, e.g. 157286400 bytes becomes 150.
        memoryUsage = performanceCounter.NextValue() / 1024 / 1024;
        memoryUsage = memoryUsage.ToDouble().Round(2);
        return memoryUsage;
    }

    /// <summary>
    /// Marks this context as the client-side variant for code that branches on where it runs.
    /// </summary>
    public override bool RunsOnClientSide => true;
    public IEnumerable<IDataLanguage> AvailableDataLanguages { get; set; }

    public string ApiUrl(NorrorelDomain domain)
    {
        // Yields null when there is no session or no URL map; otherwise it returns the map's value
        // for the domain's name.
        return Session?.ApiUrls?.GetValueForKey(domain.Name);
    }
}
