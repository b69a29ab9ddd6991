/*
 * Adds an asynchronous validation call for equation models to the entity repository.
 */
using System.Threading.Tasks;

namespace Norrorel.Framework.Backend.Repositories;

public interface INorrorelEquationModelRepository : IEntityRepository
{
	Task ValidateEquationModels();
}
