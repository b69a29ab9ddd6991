/*
 * Holds two actions, captioned "Generate reports" and "Save products", as a translatable
 * NorrorelEnum with typed GetByName and GetAll wrappers.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums
{
    public class RecipeCreateProductActions : NorrorelEnum, IHasTranslateToken
    {
        #region TranslateToken
        /// <summary>
        /// IHasTranslateToken requires this property; it is a plain settable property with no logic
        /// here.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }
        #endregion

        [DisplaySequence(1)]
        [DefaultTranslation("Generate reports")]
        public static RecipeCreateProductActions GenerateReports;

        [DisplaySequence(2)]
        [DefaultTranslation("Save products")]
        public static RecipeCreateProductActions SaveProducts;

        /// <summary>
        /// Declared new to hide the inherited lookup and return this class directly, so callers
        /// need no cast.
        /// </summary>
        public new static RecipeCreateProductActions GetByName(string name)
        {
            return NorrorelEnum.GetByName<RecipeCreateProductActions>(name);
        }

        public new static List<RecipeCreateProductActions> GetAll()
        {
            return NorrorelEnum.GetAll<RecipeCreateProductActions>();
        }
    }
}
