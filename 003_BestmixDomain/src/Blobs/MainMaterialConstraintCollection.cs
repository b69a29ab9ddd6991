using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// Represents a collection of <see cref="MainMaterialConstraint"/> objects.
    /// </summary>
    /// <seealso cref="BlobValueCollection{T}" />
    public class MainMaterialConstraintCollection : BlobValueCollection<MainMaterialConstraint>
    {
        public MainMaterialConstraintCollection()
        {
        }

        /// <summary>
        /// The content is added through the base collection's AddRange, so how duplicate keys are
        /// handled depends on that collection.
        /// </summary>
        public MainMaterialConstraintCollection(IEnumerable<MainMaterialConstraint> content)
        {
            AddRange(content);
        }

        /// <summary>
        /// Gets the material constraint with the specified domain key, if available.
        /// </summary>
        /// <param name="materialTypedId">The material's typed id.</param>
        /// <param name="isConcentrate">Determines if the material is taken into account as a complete ingredient, or if only the concentrate is considered.</param>
        /// <param name="formulaTypedId">The formula's typed id.</param>
        /// <returns>MainMaterialConstraint.</returns>
        /// <seealso cref="MainMaterialConstraint.DomainKey"/>
        public MainMaterialConstraint Find(NorrorelTypedId materialTypedId, bool isConcentrate, NorrorelTypedId formulaTypedId)
        {
            // A temporary constraint is built only to compute the DomainKey for the lookup. This
            // keeps the key format identical to the one used by stored items.
            return ((OverwritableCollection<MainMaterialConstraint>)this).GetByDomainKey(new MainMaterialConstraint(materialTypedId, isConcentrate, formulaTypedId).DomainKey);
        }

        /// <summary>
        /// Gets a material constraint collection without empty material constraint records.
        /// </summary>
        /// <returns>BlobValueCollection&lt;MainMaterialConstraint&gt;.</returns>
        /// <seealso cref="Norrorel.Framework.Blobs.BlobValueCollection{MainMaterialConstraint}.WithoutEmpty" />
        public override BlobValueCollection<MainMaterialConstraint> WithoutEmpty()
        {
            // Records whose FormulaId is 0 or negative count as empty. Their limit values are not
            // considered at all.
            return new MainMaterialConstraintCollection(this.Where(x => x.FormulaId > 0));
        }
    }
}
