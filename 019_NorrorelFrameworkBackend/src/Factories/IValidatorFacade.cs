/*
 * Runs validation for one entity or for a list, with an isBatch flag that only the single-entity
 * overload defaults to false. IValidatorFactory exposes list validation per domain type.
 */
using Norrorel.Framework.Backend.Interfaces;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Norrorel.Framework.Backend.Factories
{
    public interface IValidatorFacade
    {
        Task Validate<T>(IBackendServices backendServices, T entity, bool isBatch = false) where T : class, IDomainObject, new();
        Task Validate<T>(IBackendServices backendServices, IList<T> entities, bool isBatch) where T : class, IDomainObject, new(); // coreValidator...
    }

    public interface IValidatorFactory<T> where T : class, IDomainObject, new()
    {
        Task Validate(IBackendServices backendServices, IList<T> entities, bool isBatch);
    }
}
