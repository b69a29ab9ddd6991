/*
 * Holds the rows of a lookup table. Through IHasCustomBlobReferences it reports the parameter and
 * nutrient ids the rows refer to, and it removes the values that refer to a given id. WithoutEmpty
 * drops rows whose HasValues is false.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Enums;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Domain.Blobs
{
    public class LookupTableParameterValuesCollection: BlobValueCollection<LookupTableParameterValues>, IHasCustomBlobReferences
    {
        #region Constructor

        public LookupTableParameterValuesCollection()
        {
        }

        public LookupTableParameterValuesCollection(IEnumerable<LookupTableParameterValues> items)
        {
            AddRange(items);
        }
        #endregion Constructor

        #region Overrides: BlobValueCollection<LookupTableParameterValues>

        public override BlobValueCollection<LookupTableParameterValues> WithoutEmpty()
        {
            // A row counts as empty when none of its three value collections holds a non-null
            // persisted value. The source collection is not modified.
            return new LookupTableParameterValuesCollection(this.Where(x => x.HasValues));
        }

        #endregion Overrides: BlobValueCollection<LookupTableParameterValues>
        #region Implementation: IHasCustomBlobReferences

        public EntityBlobReferenceCollection GetCustomBlobReferences(string blobFieldName) {
            var result = new EntityBlobReferenceCollection();
            // Input and result parameter ids are gathered separately, and each group is made
            // distinct only within itself, so an id used as both input and result appears in two
            // merged sets. Nutrient ids come from each value's NutrientConstraint. All three
            // groups use SetNull as the foreign key delete action.
            result.Merge(new EntityBlobReferenceCollection(blobFieldName, BestmixDomainType.Parameter, this.SelectMany(x => x.InputParameterValues).Select(x=> x.ParameterId).Distinct(), NorrorelForeignKeyDeleteAction.SetNull));
            result.Merge(new EntityBlobReferenceCollection(blobFieldName, BestmixDomainType.Parameter, this.SelectMany(x => x.ResultParameterValues).Select(x=> x.ParameterId).Distinct(), NorrorelForeignKeyDeleteAction.SetNull));
            result.Merge(new EntityBlobReferenceCollection(blobFieldName, BestmixDomainType.Nutrient, this.SelectMany(x=>x.NutrientConstraintValues).Select(x => x.NutrientConstraint.NutrientId).Distinct(), NorrorelForeignKeyDeleteAction.SetNull));
            return result;
        }

        /// <summary>
        /// For a nutrient, removes nutrient constraint values referring to the id; otherwise removes
        /// input and result values whose domain key equals the id. Returns how many were removed.
        /// </summary>
        public int RemoveCustomBlobReference(NorrorelDomainType domainType, int id) {
            var result = 0;
            // Any domain type other than Nutrient falls through to the parameter branch below.
            if (Equals(domainType, BestmixDomainType.Nutrient)) {
                foreach (var tableEntry in this) {
                    // Materialized with ToList before removing, so NutrientConstraintValues is not
                    // modified while a query over it is still being enumerated. Every matching
                    // value in every row is counted.
                    var stale = tableEntry.NutrientConstraintValues.Where(x => x.NutrientConstraint.NutrientId == id).ToList();
                    foreach (var value in stale) {
                        tableEntry.NutrientConstraintValues.Remove(value);
                        result++;
                    }
                }
                return result;
            }
            foreach (var tableEntry in this) {
                // Any matching key among input or result values is removed.
                var user = tableEntry.InputParameterValues.GetByDomainKey($"{id}");
                if (user != null) {
                    tableEntry.InputParameterValues.Remove(user);
                    result++;
                }
                user = tableEntry.ResultParameterValues.GetByDomainKey($"{id}");
                if (user != null) {
                    tableEntry.ResultParameterValues.Remove(user);
                    result++;
                }
            }
            return result;
        }
        #endregion Implementation IHasCustomBlobReferences
    }
}
