/*
 * Adds an asynchronous validation call for application settings to the entity repository.
 */
using System.Threading.Tasks;

namespace Norrorel.Framework.Backend.Repositories;

public interface INorrorelApplicationSettingRepository : IEntityRepository
{
	Task ValidateApplicationSettings();
}
