/*
 * Declares importing a list of domain objects of type T; the flag for updating referential
 * mappings defaults to true.
 */
using System.Collections.Generic;
using System.Threading.Tasks; 
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.Backend.ManagerInterfaces;

public interface IImportManager<T> : IManager where T : class, IDomainObject 
    {
        Task ImportEntities(IList<T> entitiestoImport, bool updateReferentialMappings = true);
    }
