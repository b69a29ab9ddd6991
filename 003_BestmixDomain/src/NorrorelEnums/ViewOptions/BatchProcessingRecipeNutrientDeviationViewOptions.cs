/*
 * Enumerates three layouts for batch recipe nutrient deviations: per nutrient, per recipe, or per
 * recipe and nutrient, each with a default translation. Instances carry a settable translate token
 * and have no display sequence. Name lookup and the full list come from the NorrorelEnum registry
 * for this type.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums.ViewOptions
{
    public class BatchProcessingRecipeNutrientDeviationViewOptions : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Nutrient")]
        public static BatchProcessingRecipeNutrientDeviationViewOptions ViewPerNutrients;

        [DefaultTranslation("Recipe")]
        public static BatchProcessingRecipeNutrientDeviationViewOptions ViewPerRecipe;

        [DefaultTranslation("Recipe and nutrient")]
        public static BatchProcessingRecipeNutrientDeviationViewOptions ViewPerRecipeAndNutrients;

        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Returns the matching option already typed as this class, through the generic
        /// NorrorelEnum call.
        /// </summary>
        public static BatchProcessingRecipeNutrientDeviationViewOptions GetByName(string name)
        {
            return NorrorelEnum.GetByName<BatchProcessingRecipeNutrientDeviationViewOptions>(name);
        }

        public static List<BatchProcessingRecipeNutrientDeviationViewOptions> GetAll()
        {
            return NorrorelEnum.GetAll<BatchProcessingRecipeNutrientDeviationViewOptions>();
        }
    }
}
