/*
 * Carries four settable login strings for a tenant and a user; the constructor takes the tenant
 * description before the tenant GUID, which is the reverse of the property order.
 */
namespace Norrorel.Framework.Authentication
{
    public class LoginContext
    {
        public string TenantGuid { get; set; }
        public string TenantDescription { get; set; }
        public string SubscriptionPlanName { get; set; }
        public string WindowsUserName { get; set; }

        public LoginContext(string tenantDescription, string tenantGuid, string subscriptionPlanName, string windowsUserName)
        {
            TenantGuid = tenantGuid;
            TenantDescription = tenantDescription;
            SubscriptionPlanName = subscriptionPlanName;
            WindowsUserName = windowsUserName;
        }
    }
}
