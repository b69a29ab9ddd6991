/*
 * Extends the shared session fields with the logged-in user, data language, permissions and
 * impersonation state. PermissionSet resolves to the impersonated permissions while impersonation
 * is active and to the user's own permissions otherwise. The constructors build a session from an
 * SSO session or copy another session.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Security;
using Newtonsoft.Json;

namespace Norrorel.Framework.Session;

public class NorrorelSession : NorrorelSessionBase
{
    public NorrorelSession()
    {
        // Both PermissionInfo objects start with no PermissionSet, so a new session is not in
        // impersonation mode.
        this.PermissionInfo = new PermissionInfo();
        ImpersonatedPermissionInfo = new PermissionInfo();
    }

    /// <summary>
    /// Copies only the shared base fields from the SSO session. PermissionInfo starts empty here,
    /// so PermissionSet can be read without a null check.
    /// </summary>
    public NorrorelSession(NorrorelSsoSession ssoSession)
    {
        this.PermissionInfo = new PermissionInfo();
        SessionToken = ssoSession.SessionToken;
        Username = ssoSession.Username;
        UserFullname = ssoSession.UserFullname;
        Tenant = ssoSession.Tenant;
        TenantGuid = ssoSession.TenantGuid;
        ApiUrls = ssoSession.ApiUrls;
        LogonTime = ssoSession.LogonTime;
        ExpirationTime = ssoSession.ExpirationTime;
        SubscriberCode = ssoSession.SubscriberCode;
        BX3ConnectionString = ssoSession.BX3ConnectionString;
        WindowsUserName = ssoSession.WindowsUserName;
    }

    public NorrorelSession(NorrorelSession session)
    {
        // Reference-type members such as ApiUrls and both PermissionInfo objects are shared with
        // the source, not cloned, so a change through one session shows in the other.
        SessionToken = session.SessionToken;
        Username = session.Username;
        UserFullname = session.UserFullname;
        Tenant = session.Tenant;
        TenantGuid = session.TenantGuid;
        ApiUrls = session.ApiUrls;
        LogonTime = session.LogonTime;
        ExpirationTime = session.ExpirationTime;
        CurrentDataLanguageId = session.CurrentDataLanguageId;
        LoggedInUserId = session.LoggedInUserId;
        this.PermissionInfo = session.PermissionInfo;
        ImpersonatedPermissionInfo = session.ImpersonatedPermissionInfo;
        LoggedInAsUsername = session.LoggedInAsUsername;
        LoggedInAsUserFullname = session.LoggedInAsUserFullname;
        LoggedInAsUserId = session.LoggedInAsUserId;
        SubscriberCode = session.SubscriberCode;
        BX3ConnectionString= session.BX3ConnectionString;
        WindowsUserName = session.WindowsUserName;
    }

    public int LoggedInUserId { get; set; }

    public int CurrentDataLanguageId { get; set; }

    /// <summary>
    /// Derived from the two PermissionInfo objects, so it is left out of JSON and recomputed on
    /// every read.
    /// </summary>
    [JsonIgnore]
    public PermissionSet? PermissionSet
    {
        get
        {
            if (!IsRunningInImpersonationMode)
            {
                return PermissionInfo.PermissionSet;
            }
            // Reached only when impersonation mode holds, which guarantees that
            // ImpersonatedPermissionInfo is non-null.
            return ImpersonatedPermissionInfo!.PermissionSet;
        }
    }
    
    public PermissionInfo PermissionInfo { get; set; }

    public string? LoggedInAsUsername { get; set; }

    public int LoggedInAsUserId { get; set; }

    public string? LoggedInAsUserFullname { get; set; }



    /// <summary>
    /// An ImpersonatedPermissionInfo without a PermissionSet does not count as impersonation.
    /// </summary>
    public bool IsRunningInImpersonationMode => ImpersonatedPermissionInfo != null && ImpersonatedPermissionInfo.PermissionSet != null;

    public PermissionInfo? ImpersonatedPermissionInfo { get; set; }

    public string TenantNotificationTarget
    {
        get
        {
            // Falls back to the tenant name only when there is no TenantGuid and the current
            // application runs in internal scope; otherwise the GUID is the target.
            if (this.TenantGuid == null && NorrorelApplication.CurrentApplication.IsInternalScope)
            {
                return this.Tenant!;
            }

            return this.TenantGuid!;
        }
    }

    /// <summary>
    /// Static, so one value, true by default, is shared by every session in the process.
    /// </summary>
    public static bool RunningServerSide { get; set; } = true;
}
