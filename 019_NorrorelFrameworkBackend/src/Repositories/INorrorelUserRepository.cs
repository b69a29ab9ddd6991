/*
 * Adds a lookup that returns a user with security roles by email; the parameter is named username.
 */
using System.Threading.Tasks;
using Norrorel.Framework.DomainObjects.Common;

namespace Norrorel.Framework.Backend.Repositories;

public interface INorrorelUserRepository : IEntityRepository 
{
	Task<IUserWithSecurityRoles> GetByUserEmail(string username);
}
