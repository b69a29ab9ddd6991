/*
 * Validates domain objects being imported, each against the whole import list. The untyped form
 * lets callers that only hold a runtime Type validate. The generic form adds overloads typed to
 * one domain class.
 */
using System.Collections.Generic;
using Norrorel.Framework.Backend.Interfaces;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Threading.Tasks;
using Norrorel.Framework.Core;

namespace Norrorel.Framework.Backend.EntityValidators
{

    public interface IImportValidator
    {

        void Init(IBackendServices backendServices);

        Task ValidateCore(IList<IDomainObject> allEntitiesToimport);
        Task ValidateCore(IList<IDomainObject> allEntitiesToimport, IDomainObject entityToValidate);
    }

    public interface IImportValidator<T> : IImportValidator where T : class, IDomainObject
    {

        Task ValidateCore(IList<T> allEntitiesToimport);
        Task ValidateCore(IList<T> allEntitiesToimport, T entityToValidate);

    }

}
