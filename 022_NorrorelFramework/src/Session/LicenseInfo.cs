/*
 * Carries a subscription plan's name, read-only flag and options as a session's license data.
 */
using Norrorel.Framework.Core;

namespace Norrorel.Framework.Session;

public class LicenseInfo
{
    public string? SubscriptionPlanName { get; set; }
    public bool SubscriptionPlanReadonly { get; set; }
    public List<SubscriptionPlanOption>? SubscriptionPlanOptions { get; set; }

    /// <summary>
    /// With no parameterless constructor, Newtonsoft deserialization binds JSON values to these
    /// parameters by name.
    /// </summary>
    public LicenseInfo(string? subscriptionPlanName, bool subscriptionPlanReadonly, List<SubscriptionPlanOption>? subscriptionPlanOptions)
    {
        SubscriptionPlanName = subscriptionPlanName;
        SubscriptionPlanReadonly = subscriptionPlanReadonly;
        SubscriptionPlanOptions = subscriptionPlanOptions;
    }
}
