/*
 * Validates a batch of imported entities of type T and runs the validation of every entity
 * concurrently. For each entity it clears old field errors, flags domain keys shared with another
 * entity in the batch, checks foreign keys and blob contents, and finally calls the virtual
 * Validate hook for type-specific rules. Init must run first to create the validators, which share
 * one foreign-key id cache across the whole import.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Backend.Interfaces;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;

namespace Norrorel.Framework.Backend.EntityValidators
{
    public class ImportValidatorBase<T> : IImportValidator<T> where T : class, IDomainObject
    {
        public IBackendServices BackendServices { get; private set; }
        private ConcurrentForeignKeyValidator _fkValidator;

        private BlobValidator _blobValidator;

        public void Init(IBackendServices backendServices)
        {
            this.BackendServices = backendServices;
            _fkValidator = new ConcurrentForeignKeyValidator(BackendServices);

            _blobValidator = new BlobValidator(_fkValidator);
        }

        public async Task ValidateCore(IList<IDomainObject> allEntitiesToimport)
        {
            // This is the non-generic entry point; Cast throws InvalidCastException if any item is
            // not a T.
            await ValidateCore(allEntitiesToimport.Cast<T>().ToList());
        }

        public async Task ValidateCore(IList<T> allEntitiesToimport)
        {
            // Select is lazy, and WhenAll enumerates it, so every validation starts before any of
            // them is awaited.
            var runningValidations = allEntitiesToimport.Select(x => ValidateCore(allEntitiesToimport, x));
            await Task.WhenAll(runningValidations);
        }

        public async Task ValidateCore(IList<IDomainObject> allEntitiesToimport, IDomainObject entityToValidate)
        {
            await ValidateCore(allEntitiesToimport.Cast<T>().ToList(), (T)entityToValidate);
        }

        public async Task ValidateCore(IList<T> allEntitiesToimport, T entityToValidate)
        {
            ((IHasFieldErrors)entityToValidate).FieldErrors.Clear();

            await ValidateDomainKeys(allEntitiesToimport, entityToValidate);

            await _fkValidator.Validate((IHasFieldErrors)entityToValidate);

            await _blobValidator.ValidateBlobs((IHasFieldErrors)entityToValidate);

            await Validate(allEntitiesToimport, entityToValidate);
        }

        private async Task ValidateDomainKeys(IList<T> allEntitiesToImport, T entityToValidate)
        {
            await Task.FromResult(true);

            var lookupByDomainKey = allEntitiesToImport.ToLookup(x => ((IHasDomainKey)x).DomainKey);

            // Groups the whole batch by domain key, and a group of more than one means the key is
            // duplicated. For example, if two of three entities share key K, each of those two
            // gets NotUnique on every field of the key and the third gets none.
            if (lookupByDomainKey[((IHasDomainKey)entityToValidate).DomainKey].Count() > 1)
            {
                var domainKey = new DomainObjects.Domainkeys.NorrorelDomainKey(entityToValidate);
                foreach (var fieldName in domainKey.FieldNames)
                    ((IHasFieldErrors)entityToValidate).FieldErrors.AddError(entityToValidate, fieldName, NorrorelTranslateToken.NotUnique);
            }
        }

        /// <summary>
        /// This is the override point for rules beyond keys and references; it runs last, so the
        /// entity already carries the errors from the built-in checks.
        /// </summary>
        public virtual async Task Validate(IList<T> allEntitiesToImport, T entityToValidate)
        {
            await Task.FromResult(true);
        }
    }
}
