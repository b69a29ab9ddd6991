/*
 * An SSO session adds a domain-to-connection-string map and an initial catalog to the shared
 * session fields, and provides a copy constructor.
 */
namespace Norrorel.Framework.Session;

public class NorrorelSsoSession : NorrorelSessionBase
{
    /// <summary>
    /// Starts empty, so it is non-null after default construction.
    /// </summary>
    public Dictionary<string, string> DomainToConnectionString { get; set; } = new Dictionary<string, string>();


    public string InitialCatalog { get; set; }

    public NorrorelSsoSession()
    {

    }

    /// <summary>
    /// DomainToConnectionString and ApiUrls are shared by reference with the source session rather
    /// than cloned.
    /// </summary>
    public NorrorelSsoSession(NorrorelSsoSession ssoSession)
    {
        SessionToken = ssoSession.SessionToken;
        Username = ssoSession.Username;
        UserFullname = ssoSession.UserFullname;
        Tenant = ssoSession.Tenant;
        TenantGuid = ssoSession.TenantGuid;
        ApiUrls = ssoSession.ApiUrls;
        LogonTime = ssoSession.LogonTime;
        ExpirationTime = ssoSession.ExpirationTime;
        DomainToConnectionString = ssoSession.DomainToConnectionString;
        InitialCatalog = ssoSession.InitialCatalog;
        SubscriberCode = ssoSession.SubscriberCode;
        WindowsUserName = ssoSession.WindowsUserName;
    }
}
