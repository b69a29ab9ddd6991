/*
 * Holds the three filter choices of the parameter overview, recipes, products and ingredients, as
 * NorrorelEnum members with a translate token. Unlike the view enums here, it declares no typed
 * lookups of its own.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Bestmix.Domain.NorrorelEnums
{
    public class ParameterOverviewFilterSelection : NorrorelEnum, IHasTranslateToken
    {
        #region members
        [DefaultTranslation("Recipes")]
        public static ParameterOverviewFilterSelection Recipes;

        [DefaultTranslation("Products")]
        public static ParameterOverviewFilterSelection Products;

        [DefaultTranslation("Ingredients")]
        public static ParameterOverviewFilterSelection Ingredients;
        #endregion members

        #region IHasTranslateToken
        /// <summary>
        /// Instance property demanded by IHasTranslateToken; nothing in this class sets it.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }
        #endregion IHasTranslateToken
    }
}
