/*
 * Six constraint kinds, with static predicates that classify a kind by its Name. Each predicate
 * has a typed overload that reads type.Name and a string overload that does the comparison, so a
 * caller holding only a stored name gets the same answer. The groups overlap: Sum counts as both
 * sum and consolidated, MainSum only as sum, Ratio only as consolidated, and MainRatio and
 * MainComb as neither.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    [ComVisible(true)]
    public sealed class BestmixInternalMaterialConstraintType : NorrorelEnum, IHasTranslateToken
    {
        /// <inheritdoc />
        [EditorBrowsable(EditorBrowsableState.Never)]
        public NorrorelTranslateToken TranslateToken { get; set; }
        
        [DefaultTranslation("Sum")]
        public static BestmixInternalMaterialConstraintType Sum;

        [DefaultTranslation("Ratio")]
        public static BestmixInternalMaterialConstraintType Ratio;

        [DefaultTranslation("Main sum")]
        public static BestmixInternalMaterialConstraintType MainSum;

        [DefaultTranslation("Main ratio")]
        public static BestmixInternalMaterialConstraintType MainRatio;

        [DefaultTranslation("Combination")]
        public static BestmixInternalMaterialConstraintType MainComb;

        [DefaultTranslation("Nutrient contribution")]
        public static BestmixInternalMaterialConstraintType MainNutrientContribution;
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static BestmixInternalMaterialConstraintType GetByName(string name)
        {
            return GetByName<BestmixInternalMaterialConstraintType>(name);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixInternalMaterialConstraintType> GetAll()
        {
            return GetAll<BestmixInternalMaterialConstraintType>();
        }

        /// <summary>
        /// Reads type.Name before delegating, so a null argument throws NullReferenceException
        /// rather than returning false.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static bool IsSum(BestmixInternalMaterialConstraintType type)
        {
            return IsSum(type.Name);
        }

        public static bool IsSum(string typeName)
        {
            // String equality here is ordinal and case-sensitive, so a name that differs only in
            // letter case is not a sum.
            return typeName == Sum.Name || typeName == MainSum.Name;
        }

        public static bool IsNutrientContribution(BestmixInternalMaterialConstraintType type)
        {
            return IsNutrientContribution(type.Name);
        }
        
        public static bool IsNutrientContribution(string typeName)
        {
            // MainNutrientContribution is the only kind with this flag, and it is neither a sum
            // nor consolidated.
            return typeName == MainNutrientContribution.Name;
        }

        public static bool IsConsolidated(BestmixInternalMaterialConstraintType type)
        {
            return IsConsolidated(type.Name);
        }

        public static bool IsConsolidated(string typeName)
        {
            // Only the two non-Main kinds pass, so MainSum and MainRatio return false here.
            return typeName == Sum.Name || typeName == Ratio.Name;
        }
    }
}
