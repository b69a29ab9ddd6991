/*
 * Declares a login server at a read-only URL that creates authentication clients, logs on with
 * tenant settings and a subscription plan name, and logs off.
 */
using System.Threading.Tasks;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Session;

namespace Norrorel.Framework.Authentication;

public interface ILoginServer
{
    public string Url { get; }
    public Task<IAuthenticationClient> CreateAuthenticationClient();
    public Task<NorrorelSession> Logon(TenantServerSettings tenantServerSettings, string subscriptionPlanName);


    public Task Logoff();
}
