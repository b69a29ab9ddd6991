/*
 * Creates import validators either for a compile-time domain type or for a runtime Type; the
 * runtime form returns the untyped validator interface.
 */
using Norrorel.Framework.Backend.EntityValidators;
using Norrorel.Framework.Backend.Interfaces;
using Norrorel.Framework.DomainObjectInterfaces;
using System;

namespace Norrorel.Framework.Backend.Factories
{
    public interface IImportValidatorFactory
    {
        IImportValidator<T> CreateImportValidator<T>(IBackendServices backendServices) where T : class, IDomainObject;
        IImportValidator CreateImportValidator(Type domainObjectType, IBackendServices backendServices);
    }
}
