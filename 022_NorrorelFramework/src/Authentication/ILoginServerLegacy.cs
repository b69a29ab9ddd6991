/*
 * Extends the login server with a Velopack configuration property and an asynchronous tenant
 * listing.
 */
using System.Threading.Tasks;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Helpers;

namespace Norrorel.Framework.Authentication;

public interface ILoginServerLegacy : ILoginServer
{
    VelopackConfiguration VelopackConfiguration { get; }
    Task<GetTenantsResult> GetTenants();
}
