/*
 * Holds the single validation choice for the recipe nutrient deviation report: the recalculated
 * analysis values of the active product. The class is sealed, its member carries a translate
 * token, and GetByName and GetAll forward to the generic base-enum methods.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public sealed class BestmixRecipeNutrientDeviationReportValidateType : NorrorelEnum, IHasTranslateToken
    {
        #region Variables

        /// <summary>
        /// This is the only member, so GetAll yields at most one entry, and GetByName matches only
        /// this name.
        /// </summary>
        [DefaultTranslation("Recalculated analysis values of active product")]
        public static BestmixRecipeNutrientDeviationReportValidateType RecalculatedAnalysisValuesOfActiveProduct;

        #endregion

        #region Properties

        /// <summary>
        /// Required by IHasTranslateToken. It holds the translated text shown for the one member.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }

        #endregion
        #region NorrorelEnum Members

        public new static BestmixRecipeNutrientDeviationReportValidateType GetByName(string name)
        {
            return (BestmixRecipeNutrientDeviationReportValidateType)GetByName<BestmixRecipeNutrientDeviationReportValidateType>(name);
        }

        public static System.Collections.Generic.List<BestmixRecipeNutrientDeviationReportValidateType> GetAll()
        {
            return GetAll<BestmixRecipeNutrientDeviationReportValidateType>();
        }

        #endregion
    }
}
