/*
 * Declares a repository set up with its parent factory and database settings, with no hook
 * argument.
 */
using Norrorel.Framework.Backend.Factories;

namespace Norrorel.Framework.Backend.Repositories;

public interface ICustomRepository : IRepository
{
	void Init(IEntityRepositoryFactory parentFactory, DbSettings dbSettings);
}
