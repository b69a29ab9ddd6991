/*
 * Enumerates three ways to lay out a batch recipe composition change: per material, per recipe, or
 * per recipe and material, each with a default translation. Instances carry a settable translate
 * token but no display sequence. The static methods pass name lookup and listing to the
 * NorrorelEnum registry for this type.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums.ViewOptions
{
    public class BatchProcessingRecipeChangeCompositionViewOptions : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Material")]
        public static BatchProcessingRecipeChangeCompositionViewOptions ViewPerMaterials;

        [DefaultTranslation("Recipe")]
        public static BatchProcessingRecipeChangeCompositionViewOptions ViewPerRecipe;

        [DefaultTranslation("Recipe and material")]
        public static BatchProcessingRecipeChangeCompositionViewOptions ViewPerRecipeAndMaterials;

        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Returns the matching option already typed as this class, through the generic
        /// NorrorelEnum call.
        /// </summary>
        public static BatchProcessingRecipeChangeCompositionViewOptions GetByName(string name)
        {
            return NorrorelEnum.GetByName<BatchProcessingRecipeChangeCompositionViewOptions>(name);
        }

        public static List<BatchProcessingRecipeChangeCompositionViewOptions> GetAll()
        {
            return NorrorelEnum.GetAll<BatchProcessingRecipeChangeCompositionViewOptions>();
        }
    }
}
