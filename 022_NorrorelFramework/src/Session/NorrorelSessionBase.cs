/*
 * Declares the session fields shared by full and SSO sessions: token, tenant, user names, timing,
 * API URLs, subscriber code and connection string.
 */
using System.ComponentModel;
using Norrorel.Framework.Core;

namespace Norrorel.Framework.Session;

public abstract class NorrorelSessionBase : INotifyPropertyChanged
{
    public string SessionToken { get; set; }

    public string Tenant { get; set; }

    public string? TenantGuid { get; set; }

    public string Username { get; set; }

    public string UserFullname { get; set; }

    public string WindowsUserName { get; set; }

    public DateTime LogonTime { get; set; }

    public DateTime ExpirationTime { get; set; }

    /// <summary>
    /// Compared against NorrorelDateTime.UtcNow; an unset ExpirationTime, which is
    /// DateTime.MinValue, counts as expired.
    /// </summary>
    public bool IsExpired => NorrorelDateTime.UtcNow > ExpirationTime;

    public Dictionary<string, string> ApiUrls { get; set; }

    public string SubscriberCode { get; set; }

    public string BX3ConnectionString { get; set; }

    public event PropertyChangedEventHandler? PropertyChanged;
}
