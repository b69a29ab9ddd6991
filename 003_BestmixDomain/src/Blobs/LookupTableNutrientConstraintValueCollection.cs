/*
 * A collection of nutrient constraint values. Its WithoutEmpty override returns a new collection
 * holding only the values that have a persisted value.
 */
using Norrorel.Framework.Blobs;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Blobs
{
    public class LookupTableNutrientConstraintValueCollection : BlobValueCollection<LookupTableNutrientConstraintValue>
    {
        #region Constructor

        public LookupTableNutrientConstraintValueCollection()
        {
        }

        public LookupTableNutrientConstraintValueCollection(IEnumerable<LookupTableNutrientConstraintValue> content)
        {
            AddRange(content);
        }

        #endregion Constructor

        #region Overrides: BlobValueCollection<LookupTableNutrientConstraintValue>

        public override BlobValueCollection<LookupTableNutrientConstraintValue> WithoutEmpty()
        {
            // Only null counts as empty, so a value whose PersistedValue is an empty string is
            // kept. The source collection is not modified.
            return new LookupTableNutrientConstraintValueCollection(this.Where(x => x.PersistedValue != null));
        }
        #endregion Overrides: BlobValueCollection<LookupTableNutrientConstraintValue>
    }
}
