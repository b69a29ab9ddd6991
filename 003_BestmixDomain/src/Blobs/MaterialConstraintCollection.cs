namespace Bestmix.Domain.Blobs
{
    using System.Collections.Generic;
    using System.Linq;

    using Norrorel.Framework.Blobs;
    using Norrorel.Framework.Core;

    /// <summary>
    /// Represents a collection for material constraints.
    /// </summary>
    public sealed class MaterialConstraintCollection : BlobValueCollection<MaterialConstraint>
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MaterialConstraintCollection"/> class.
        /// </summary>
        public MaterialConstraintCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MaterialConstraintCollection"/> class with a specified content.
        /// </summary>
        /// <param name="content">
        ///     The content.
        /// </param>
        public MaterialConstraintCollection(IEnumerable<MaterialConstraint> content)
            : base(content)
        {
        }

        #endregion

        #region Public Methods and Operators

        /// <inheritdoc />
        public override BlobValueCollection<MaterialConstraint> WithoutEmpty()
        {
            // Unlike other collections this override drops nothing; it only reorders, placing
            // every concentrate after every non-concentrate and keeping sequence order within each
            // group. For example sequences 3 and 7 sort as 3 and 7 when not concentrate but as
            // 10003 and 10007 when concentrate. The grouping holds only while sequence values stay
            // below 10000.
            return new MaterialConstraintCollection(
                this.OrderBy(x => (int)x.Sequence + (x.IsConcentrate ? 10000 : 0)));
        }

        /// <summary>
        /// Find method for MaterialConstraint instances.
        /// </summary>
        /// <param name="materialTypedId">
        /// The MaterialTypedId value (Material).
        /// </param>
        /// <param name="isConcentrate">
        /// The IsConcentrate value.
        /// </param>
        /// <returns>
        /// The <see cref="MaterialConstraint"/>.
        /// </returns>
        public MaterialConstraint Find(NorrorelTypedId materialTypedId, bool isConcentrate = false)
        {
            // A throwaway constraint is built only to reuse its DomainKey, so a lookup key always
            // matches the key the stored items produce for the same material and concentrate flag.
            return this.GetByDomainKey(new MaterialConstraint(materialTypedId, isConcentrate).DomainKey);
        }

        #endregion
    }
}
