/*
 * Walks the database blob fields of an entity and checks the foreign keys inside each blob,
 * recursing into nested blobs and blob value collections. Every error is recorded on the object
 * passed as entityWithFieldErrors, even when the key sits deep inside a blob. Foreign-key checks
 * are delegated to the shared ConcurrentForeignKeyValidator, so blobs reuse its id sets.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Linq;
using System.Threading.Tasks;

namespace Norrorel.Framework.Backend.EntityValidators
{
    public class BlobValidator
    {
        private readonly ConcurrentForeignKeyValidator _fkValidator;
        public BlobValidator(ConcurrentForeignKeyValidator fkValidator)
        {
            _fkValidator = fkValidator;
        }

        public async Task ValidateBlobs(IHasFieldErrors entityToValidate)
        {
            await ValidateBlobs(entityToValidate, entityToValidate);
        }

        /// <summary>
        /// entityToValidate may be a nested blob rather than the entity itself; a type without
        /// meta-model class info is skipped.
        /// </summary>
        public async Task ValidateBlobs(IHasFieldErrors entityWithFieldErrors, object entityToValidate)
        {
            var classInfo = NorrorelMetaModel.GetClassInfo(entityToValidate.GetType());
            if (classInfo is null) return;

            foreach (var field in classInfo.GetAllFieldInfos().Where(x => x.IsDatabaseField))
            {
                if (!field.IsBlobField) continue;

                var blob = field.FieldPropInfo.GetValue(entityToValidate);
                if (blob is null) continue;

                await ValidateBlob(entityWithFieldErrors, blob);
            }
        }

        private async Task ValidateBlob(IHasFieldErrors entityWithFieldErrors, object blob)
        {
            // A blob object or value first gets its own foreign keys checked and then has its own
            // blob fields walked, so nesting is followed to any depth.
            if (blob is BlobObject || blob is BlobValue)
            {
                await _fkValidator.Validate(entityWithFieldErrors, blob);
                await this.ValidateBlobs(entityWithFieldErrors, blob);
            }

            // Collection items go through ValidateBlob one at a time, each awaited in order.
            if (blob is IBlobValueCollection blobValueCollection)
            {
                foreach (var blobValue in blobValueCollection)
                    await ValidateBlob(entityWithFieldErrors, blobValue);
            }
        }
    }
}
