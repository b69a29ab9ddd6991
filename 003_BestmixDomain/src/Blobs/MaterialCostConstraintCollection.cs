namespace Bestmix.Domain.Blobs
{
    using System.Collections.Generic;
    using System.Linq;

    using Norrorel.Framework.Blobs;
    using Norrorel.Framework.Core;

    /// <summary>
    /// Represents a collection for material cost constraints.
    /// </summary>
    public sealed class MaterialCostConstraintCollection : BlobValueCollection<MaterialCostConstraint>
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MaterialCostConstraintCollection"/> class.
        /// </summary>
        public MaterialCostConstraintCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MaterialCostConstraintCollection"/> class with a specified content.
        /// </summary>
        /// <param name="materialCostConstraints">
        ///     The content.
        /// </param>
        public MaterialCostConstraintCollection(IEnumerable<MaterialCostConstraint> materialCostConstraints)
            : base(materialCostConstraints)
        {
        }

        #endregion

        #region Public Methods and Operators

        /// <inheritdoc />
        public override BlobValueCollection<MaterialCostConstraint> WithoutEmpty()
        {
            // Keeps only constraints whose IsNotEmptyOrDefault is true; an empty collection yields
            // an empty collection.
            return new MaterialCostConstraintCollection(this.Where(mc => mc.IsNotEmptyOrDefault));
        }

        /// <summary>
        /// Find method for MaterialCostConstraint instances.
        /// </summary>
        /// <param name="materialTypedId">
        /// The MaterialTypedId value (Material).
        /// </param>
        /// <returns>
        /// The <see cref="MaterialCostConstraint"/>.
        /// </returns>
        public MaterialCostConstraint Find(NorrorelTypedId materialTypedId)
        {
            // Builds a temporary constraint from the typed id's id and type name so the key is
            // produced exactly as stored items produce it. The temporary item sets Use to true,
            // but Use is not part of the key.
            return this.GetByDomainKey(new MaterialCostConstraint(materialTypedId.Id, materialTypedId.DomainTypeName).DomainKey);
        }

        #endregion
    }
}
