/*
 * Holds the two percentage settings for a recipe declaration, recalculate to 100% or leave as is,
 * with typed lookup wrappers over the generic NorrorelEnum helpers.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums {
    public class RecipeDeclarationCalculationOfPercentage : NorrorelEnum, IHasTranslateToken {
        #region TranslateToken
        /// <summary>
        /// IHasTranslateToken requires this property; it is a plain settable property with no logic
        /// here.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }
        #endregion

        [DefaultTranslation("Recalculate to 100%")]
        public static RecipeDeclarationCalculationOfPercentage Recalculate;

        [DefaultTranslation("No recalculation")]
        public static RecipeDeclarationCalculationOfPercentage NoRecalculation;


        public new static RecipeDeclarationCalculationOfPercentage GetByName(string name) {
            return NorrorelEnum.GetByName<RecipeDeclarationCalculationOfPercentage>(name);
        }


        /// <summary>
        /// Hides the inherited GetAll so callers get a list already typed to this class.
        /// </summary>
        public new static List<RecipeDeclarationCalculationOfPercentage> GetAll() {
            return NorrorelEnum.GetAll<RecipeDeclarationCalculationOfPercentage>();
        }
    }
}
