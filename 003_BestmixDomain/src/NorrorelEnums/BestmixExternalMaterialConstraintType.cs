using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Represents a bestmix external material constraint type.
    /// </summary>
    public class BestmixExternalMaterialConstraintType : NorrorelDomainSubType
    {
        /// <summary>
        /// The Comb member is shown as "Combination"; GetByName needs the member name, not that
        /// caption.
        /// </summary>
        [DefaultTranslation("Sum")]
        [DisplaySequence(1)]
        [ImageName("ExternalConstraint")]
        public static BestmixExternalMaterialConstraintType Sum;

        [DefaultTranslation("Ratio")]
        [DisplaySequence(2)]
        [ImageName("ExternalConstraint")]
        public static BestmixExternalMaterialConstraintType Ratio;

        /// <summary>
        /// DisplaySequence keeps Sum, Ratio and Combination in that order wherever the types are
        /// listed.
        /// </summary>
        [DefaultTranslation("Combination")]
        [DisplaySequence(3)]
        [ImageName("ExternalConstraint")]
        public static BestmixExternalMaterialConstraintType Comb;

        /// <summary>
        /// Gets the <see cref="BestmixExternalMaterialConstraintType"/> instance by name.
        /// </summary>
        /// <param name="name">The name.</param>
        public static BestmixExternalMaterialConstraintType GetByName(string name) => GetByName<BestmixExternalMaterialConstraintType>(name);

        /// <summary>
        /// Gets all <see cref="BestmixExternalMaterialConstraintType"/> instances.
        /// </summary>
        public static List<BestmixExternalMaterialConstraintType> GetAll() => GetAll<BestmixExternalMaterialConstraintType>();
    }
}
