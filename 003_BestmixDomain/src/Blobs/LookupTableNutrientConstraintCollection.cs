/*
 * Typed collection of LookupTableNutrientConstraint values, either empty or filled through
 * AddRange from a given sequence.
 */
namespace Bestmix.Domain.Blobs
{
    using System.Collections.Generic;

    using Norrorel.Framework.Blobs;

    public class LookupTableNutrientConstraintCollection : BlobValueCollection<LookupTableNutrientConstraint>
    {
        #region Constructors and Destructors

        public LookupTableNutrientConstraintCollection()
        {
        }

        public LookupTableNutrientConstraintCollection(IEnumerable<LookupTableNutrientConstraint> content)
        {
            // Items are added with AddRange after base construction, not passed to a base
            // constructor.
            this.AddRange(content);
        }

        #endregion
    }
}
