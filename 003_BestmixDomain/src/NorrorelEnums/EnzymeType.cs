/*
 * Classifies enzymes as framework-enum values and converts the enzyme type used elsewhere in the
 * domain into one of them. The predicates then test a classified value: Phytase and Other count as
 * enzymes, and None or Unknown do not.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Bestmix.Domain.NorrorelEnums
{
    public class EnzymeType : NorrorelEnum
    {
        [DefaultTranslation("Unknown")]
        public static EnzymeType Unknown;
        [DefaultTranslation("None")]
        public static EnzymeType None;
        [DefaultTranslation("Phytase")]
        public static EnzymeType Phytase;
        [DefaultTranslation("Other")]
        public static EnzymeType Other;

        /// <summary>
        /// A null name gives None, a name equal to BestmixEnzymeType.Phytase.Name gives Phytase,
        /// and any other name gives Other, so this conversion never yields Unknown.
        /// </summary>
        public static EnzymeType EnzymeTypeFromBestmixEnzymeType(string bestmixEnzymeTypeName)
        {
            if (bestmixEnzymeTypeName == null)
            {
                return EnzymeType.None;
            }

            return bestmixEnzymeTypeName == BestmixEnzymeType.Phytase.Name
                ? EnzymeType.Phytase
                : EnzymeType.Other;
        }

        /// <summary>
        /// The null-conditional passes null for a null object, so a missing enzyme type also maps
        /// to None.
        /// </summary>
        public static EnzymeType EnzymeTypeFromBestmixEnzymeType(BestmixEnzymeType bestmixEnzymeType)
        {
            return EnzymeTypeFromBestmixEnzymeType(bestmixEnzymeType?.Name);
        }

        public static bool IsPhytase(EnzymeType enzymeType)
        {
            return enzymeType == Phytase;
        }

        public static bool IsEnzymeOnInclusionRate(EnzymeType enzymeType)
        {
            return enzymeType == Other;
        }

        /// <summary>
        /// True only for Phytase or Other; None and Unknown both give false.
        /// </summary>
        public static bool IsEnzyme(EnzymeType enzymeType)
        {
            return IsPhytase(enzymeType) || IsEnzymeOnInclusionRate(enzymeType);
        }

        public static EnzymeType GetByName(string name)
        {
            return GetByName<EnzymeType>(name);
        }
    }
}
