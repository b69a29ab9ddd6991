/*
 * Lists what a recipe composition view shows: the recipe, the active product, or both. The class
 * is sealed and its members carry translate tokens. Besides the typed lookups, it has two helpers
 * that return the subset of members accepted for the deviation report and for recipe comparison.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Sealed, so no subclass can add members to this value set.
    /// </summary>
    public sealed class BestmixRecipeCompositionDisplayType : NorrorelEnum, IHasTranslateToken
    {
        #region Variables

        [DefaultTranslation("Recipe")]
        public static BestmixRecipeCompositionDisplayType Recipe;

        [DefaultTranslation("Active product")]
        public static BestmixRecipeCompositionDisplayType ActiveProduct;

        [DefaultTranslation("Recipe and active product")]
        public static BestmixRecipeCompositionDisplayType RecipeAndActiveProduct;

        #endregion
        #region Properties

        public NorrorelTranslateToken TranslateToken { get; set; }

        #endregion
        #region NorrorelEnum Members

        public new static BestmixRecipeCompositionDisplayType
            GetByName(string name)
        {
            return (BestmixRecipeCompositionDisplayType)GetByName<BestmixRecipeCompositionDisplayType>(name);
        }

        public static List<BestmixRecipeCompositionDisplayType> GetAll()
        {
            return GetAll<BestmixRecipeCompositionDisplayType>();
        }

        /// <summary>
        /// Returns Recipe and ActiveProduct only, leaving out the combined RecipeAndActiveProduct.
        /// A new array is built on each call, so a caller can change it freely.
        /// </summary>
        public static BestmixRecipeCompositionDisplayType[] GetValidateForDeviationReport()
        {
            return new[] { Recipe, ActiveProduct };
        }

        /// <summary>
        /// Gives the same two members as GetValidateForDeviationReport, but in a separate array, so
        /// changing one result does not affect the other.
        /// </summary>
        public static BestmixRecipeCompositionDisplayType[] GetValidateForRecipeCompare()
        {
            return new[] { Recipe, ActiveProduct };
        }

        #endregion
    }
}
