/*
 * Holds the two choices for how a recipe declaration is declared, product or ingredient, with
 * typed lookup wrappers over the generic NorrorelEnum helpers.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums {
    public class RecipeDeclarationDeclareAs : NorrorelEnum, IHasTranslateToken {
        #region TranslateToken
        /// <summary>
        /// IHasTranslateToken requires this property; it is a plain settable property with no logic
        /// here.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }
        #endregion

        [DefaultTranslation("Product")]
        public static RecipeDeclarationDeclareAs Product;

        [DefaultTranslation("Ingredient")]
        public static RecipeDeclarationDeclareAs Ingredient;


        /// <summary>
        /// Declared new so the lookup returns this class instead of the base type.
        /// </summary>
        public new static RecipeDeclarationDeclareAs GetByName(string name) {
            return NorrorelEnum.GetByName<RecipeDeclarationDeclareAs>(name);
        }

        public new static List<RecipeDeclarationDeclareAs> GetAll() {
            return NorrorelEnum.GetAll<RecipeDeclarationDeclareAs>();
        }

    }

}
