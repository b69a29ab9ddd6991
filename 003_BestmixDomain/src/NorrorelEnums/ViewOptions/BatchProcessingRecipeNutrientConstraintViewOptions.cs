/*
 * Enumerates three layouts for batch recipe nutrient constraints: per nutrient, per recipe, or per
 * recipe and nutrient, each with a default translation. Instances carry a settable translate token
 * but no display sequence. Lookup by name and listing of all options both go through the
 * NorrorelEnum registry for this type.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums.ViewOptions
{
    public class BatchProcessingRecipeNutrientConstraintViewOptions : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Nutrient")]
        public static BatchProcessingRecipeNutrientConstraintViewOptions ViewPerNutrients;

        [DefaultTranslation("Recipe")]
        public static BatchProcessingRecipeNutrientConstraintViewOptions ViewPerRecipe;

        [DefaultTranslation("Recipe and nutrient")]
        public static BatchProcessingRecipeNutrientConstraintViewOptions ViewPerRecipeAndNutrients;

        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Returns the matching option already typed as this class, through the generic
        /// NorrorelEnum call.
        /// </summary>
        public static BatchProcessingRecipeNutrientConstraintViewOptions GetByName(string name)
        {
            return NorrorelEnum.GetByName<BatchProcessingRecipeNutrientConstraintViewOptions>(name);
        }

        public static List<BatchProcessingRecipeNutrientConstraintViewOptions> GetAll()
        {
            return NorrorelEnum.GetAll<BatchProcessingRecipeNutrientConstraintViewOptions>();
        }
    }
}
