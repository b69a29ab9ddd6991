/*
 * Keeps a list of material price values on the framework's blob collection base and can copy the
 * whole list deeply.
 */
namespace Bestmix.Domain.Blobs
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Norrorel.Framework.Blobs;

    public class MaterialPriceValueCollection : BlobValueCollection<MaterialPriceValue>, ICloneable
    {
        #region Constructors and Destructors

        public MaterialPriceValueCollection()
        {
        }

        public MaterialPriceValueCollection(IEnumerable<MaterialPriceValue> content)
        {
            // Adds the given items themselves, not copies of them.
            this.AddRange(content);
        }

        #endregion

        #region Public Methods and Operators

        public MaterialPriceValueCollection Clone()
        {
            var result = new MaterialPriceValueCollection();
            // Clones each element, so edits to the copy never reach the original's values.
            result.AddRange(this.Select(x => x.Clone()));

            return result;
        }

        object ICloneable.Clone()
        {
            return this.Clone();
        }

        #endregion
    }
}
