using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.Backend.Interfaces.Dto;
using Norrorel.Framework.DomainObjects.Dtos;

namespace Norrorel.Framework.Backend.Interfaces;

/// <summary>
/// Client for the subscription, tenant and user entitlement services; every member is asynchronous
/// and returns a task.
/// </summary>
public interface ISubscriptionManagerClient
{
    /// <summary>
    /// Two lookups for the same login profile, one by subscriber Guid and one by subscriber code,
    /// both returned as a string.
    /// </summary>
    Task<string> GetSubscriberLoginProfileById(System.Guid subscriberId);
    Task<string> GetSubscriberLoginProfileByCode(string subscriberCode);
    
    // Retrieve TenantSettings associated with a specific Tenant Guid
    Task<TenantSettings> GetTenantSettings(string tenantGuid);
    
    // Retrieve TenantSettings associated with all the current subscriber's Tenant Guids
    Task<List<TenantSettings>> GetTenantSettings(List<string> tenantGuids);

    /// <summary>
    /// Same input as the list overload of GetTenantSettings, but the result is meant to keep only
    /// the valid tenants, so it may be shorter than the input.
    /// </summary>
    Task<List<TenantSettings>> GetValidTenantSettings(List<string> tenantGuids);
    
    // Retrieves information about the userand their entitlements and current Tenant TenantSettings
    Task<(UserEntitlements userEntitlements, TenantSettings tenantSettings)> Login(string username, string loginContextTenantGuid);
    
    // Retrieves the current EULA for the user from the microservice
    Task<UserEula> GetUserEula(string email);
    
    // Retrieves information about the userand their entitlements
    Task<UserEntitlements> GetUserInformation(string email);
    
    // Creates or edits a user and their current and future entitlements
    Task CreateOrEditUser(string email, string userName, string subscriberCode, string planCode, string tenants, bool sendInvitation);
    
    // Assign an option to a user
    Task AssignOptionToUser(string email, string subscriberId, string optionId);
    
    // Remove an existing option from a user
    Task RemoveOptionFromUser(string email, string subscriberId, string optionId);
    
    // Retrieves dictionary of subscription plans and seat counts for a user
    Task<List<Dictionary<string, string>>> GetSubscriptionPlans(string subscriberCode);
    
    // Retrieves dictionary of subscription options for a user
    Task<List<Dictionary<string, string>>> GetSubscriptionOptions(string subscriberCode);
    
    // Retrieves special option for this user and seats
    Task<Dictionary<string, string>> GetOptionSeats(string subscriberCode, string optionId);
        
    // Retrieves plan seats for this user
    Task<Dictionary<string, string>> GetPlanSeats(string subscriberCode, string planId);
    
    // Removes user from a plan
    Task RemoveUserFromPlan(string email, string subscriberId, string planId);
    
    // Removes user from a tenant
    Task RemoveUserFromTenant(string email, string subscriberId, string tenantGuid);
}
