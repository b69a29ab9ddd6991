using System;
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Norrorel.Framework.DomainObjects.Dtos
{
	/// <summary>
	/// Entitlement is a string, so its three states are compared by text.
	/// </summary>
	public class UserEntitlements
	{
    /// <summary>
    /// Os your license valid<br/>
    /// Valid: License is valid but not till end.<br/>
    /// EndOfService: License is valid till end.<br/>
    /// Expired: License is no longer valid.
    /// </summary>
    public string Entitlement { get; set; }

    /// <summary>
    /// Comma saparate list of application roles
    /// </summary>
    public string Roles { get; set; }

    /// <summary>
    /// Which subscriber can use this license
    /// </summary>
    public string SubscriberCode { get; set; }

    /// <summary>
    /// Tells you if you are only allowed to read.
    /// </summary>
    public bool Readonly { get; set; }

    /// <summary>
    /// If consultant created this this this for testing.
    /// </summary>
    public bool SupportUser { get; set; }

    /// <summary>
    /// End date for license.
    /// </summary>
    public DateTime? EndDate { get; set; }

    /// <summary>
    /// Server settings per tenant.
    /// </summary>
    public List<TenantServerSettings> TenantServerSettingsList { get; set; } = new List<TenantServerSettings>();

    /// <summary>
    /// Options starts as an empty list, so a missing value is empty rather than null.
    /// </summary>
    public List<SubscriptionPlanOption> Options { get; set; } = new List<SubscriptionPlanOption>();

  }
}
