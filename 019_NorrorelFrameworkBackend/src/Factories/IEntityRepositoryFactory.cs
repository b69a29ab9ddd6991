/*
 * Hands out entity repositories by generic type, by domain-type value or by repository interface.
 * BackendServices calls RegisterBackendServices from its constructor, so the factory receives the
 * service aggregate.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Backend.Interfaces;
using Norrorel.Framework.Backend.Repositories;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.Backend.Factories
{
    public interface IEntityRepositoryFactory
    {
        IEntityRepository<T> GetRepository<T>() where T : class, IDomainObject; //  Dybe interfaces
        IEntityRepository GetRepository(NorrorelDomainType t);
        T GetRepositoryByRepositoryInterface<T>() where T : class, IRepository;
        
        void RegisterBackendServices(IBackendServices backendServices);
    }
}
