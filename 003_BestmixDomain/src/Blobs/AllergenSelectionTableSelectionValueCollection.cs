/*
 * Collection of allergen selection table choices that also reports and removes its own entity
 * references. GetCustomBlobReferences splits the items by their default flag. Default tables are
 * reported with a Cascade delete action and the others with SetNull, and ids are made distinct
 * within each group. RemoveCustomBlobReference is the matching removal step: it removes a
 * non-default selection by id and refuses a default one. HasSelectedDefault reports whether any
 * default is present.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Domain.Blobs
{
    public class AllergenSelectionTableSelectionValueCollection : BlobValueCollection<AllergenSelectionTableSelectionValue>, IHasCustomBlobReferences
    {
        public AllergenSelectionTableSelectionValueCollection() { }
        public AllergenSelectionTableSelectionValueCollection(IEnumerable<AllergenSelectionTableSelectionValue> content) => this.AddRange(content);

        public EntityBlobReferenceCollection GetCustomBlobReferences(string blobFieldName)
        {
            var collection = new EntityBlobReferenceCollection();
            // Default selections: for example, items {(4, default), (4, default), (7, not
            // default)} give the id set {4} here with Cascade.
            collection.Merge(new EntityBlobReferenceCollection(
              blobFieldName,
              BestmixDomainType.AllergenSelectionTable,
              this
                .Where(x => x.IsDefault)
                .Select(x => x.AllergenSelectionTableId)
                .Distinct(),
              NorrorelForeignKeyDeleteAction.Cascade));

            // Non-default selections: with the example above this gives {7} with SetNull. An id
            // that appears both as default and non-default ends up in both sets.
            collection.Merge(new EntityBlobReferenceCollection(
              blobFieldName,
              BestmixDomainType.AllergenSelectionTable,
              this
                .Where(x => !x.IsDefault)
                .Select(x => x.AllergenSelectionTableId)
                .Distinct(),
              NorrorelForeignKeyDeleteAction.SetNull));

            return collection;
        }

        /// <summary>
        /// Returns how many values were removed, 0 or 1. The domainType argument is not used; the
        /// match is on EntityId only.
        /// </summary>
        public int RemoveCustomBlobReference(NorrorelDomainType domainType, int id)
        {
            // SingleOrDefault throws InvalidOperationException if two values share the same table
            // id.
            var value = this.SingleOrDefault(x => x.EntityId == id);

            if (value == null) return 0;

            // A default selection is reported with Cascade, so removing it here is refused with an
            // exception instead of returning 0.
            if (value.IsDefault) throw new NorrorelException(NorrorelExceptionCode.Database, "Cannot remove a blocking relation on Default allergen selection table");

            this.Remove(value);
            return 1;
        }

        public bool HasSelectedDefault() => this.Any(x => x.IsDefault);
    }
}
