namespace Bestmix.Domain.Dtos.Labeling
{
    using System;

    /// <summary>
    /// Representation of declaration.
    /// </summary>
    public class LabelDeclaration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LabelDeclaration" /> class.
        /// </summary>
        public LabelDeclaration()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LabelDeclaration" /> class.
        /// </summary>
        /// <param name="declarationSetId">The declaration set id.</param>
        /// <param name="alternativeSetId">The alternative set id.</param>
        public LabelDeclaration(int declarationSetId, int? alternativeSetId)
        {
            this.DeclarationSetId = declarationSetId;
            this.AlternativeSetId = alternativeSetId;
        }

        /// <summary>
        /// Gets or sets the declaration set id.
        /// </summary>
        /// <value>
        /// The declaration set id.
        /// </value>
        public int DeclarationSetId { get; set; }

        /// <summary>
        /// Gets or sets the alternative set id.
        /// </summary>
        /// <value>
        /// The alternative set id.
        /// </value>
        public int? AlternativeSetId { get; set; }

        /// <summary>
        /// Equals the LabelDeclaration object <paramref name="other" />.
        /// </summary>
        /// <param name="other">The LabelDeclaration object to compare this instance with.</param>
        public bool Equals(LabelDeclaration other)
        {
            // Handle null
            if (other is null)
            {
                // An instance is never equal to null, and this check also keeps the field
                // comparison below from dereferencing null.
                return false;
            }

            // Handle object references
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Two declarations are equal only when both the declaration set id and the alternative
            // set id match; a null alternative id equals only another null.
            return this.DeclarationSetId == other.DeclarationSetId && this.AlternativeSetId == other.AlternativeSetId;
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Handle null
            if (obj is null)
            {
                return false;
            }

            // Handle object references
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Handle changed object types.
            if (obj.GetType() != this.GetType())
            {
                // The exact runtime types must match, so an instance of a derived class never
                // equals a base instance even when the ids match.
                return false;
            }

            // Handle other LabelDeclaration instances.
            return this.Equals((LabelDeclaration)obj);
        }

        /// <summary>
        /// Gets the hash code.
        /// </summary>
        /// <returns><see cref="int" />.</returns>
        public override int GetHashCode()
        {
            // The hash uses only DeclarationSetId, so declarations that differ only in
            // AlternativeSetId share a hash. This still agrees with Equals, because equal objects
            // always have the same DeclarationSetId. For example, set id 5 gives (5 * 397) ^ 5 =
            // 1985 ^ 5 = 1988.
            return (this.DeclarationSetId * 397) ^ this.DeclarationSetId.GetHashCode();
        }

        /// <summary>
        /// The equals comparison operator.
        /// </summary>
        /// <param name="l1">The <see cref="LabelDeclaration" />.</param>
        /// <param name="l2">The comparison <see cref="LabelDeclaration" />.</param>
        /// <returns>
        ///   <c>true</c> if equal; otherwise <c>false</c>.
        /// </returns>
        public static bool operator ==(LabelDeclaration l1, LabelDeclaration l2)
        {
            // When either side is null, the static object.Equals handles the comparison, so two
            // nulls are equal and one null is never equal to an instance.
            if (l1 is null || l2 is null)
            {
                // No member is called on a null operand here, so comparing with null never throws.
                return Equals(l1, l2);
            }

            return l1.Equals(l2);
        }

        /// <summary>
        /// The not equal comparison operator.
        /// </summary>
        /// <param name="l1">The <see cref="LabelDeclaration" />.</param>
        /// <param name="l2">The comparison <see cref="LabelDeclaration" />.</param>
        /// <returns>
        ///   <c>true</c> if not equal; otherwise <c>false</c>.
        /// </returns>
        public static bool operator !=(LabelDeclaration l1, LabelDeclaration l2)
        {
            // This mirrors operator == so that != is always its exact negation, including when
            // either operand is null.
            if (l1 is null || l2 is null)
            {
                return !Equals(l1, l2);
            }

            return !l1.Equals(l2);
        }
    }
}
