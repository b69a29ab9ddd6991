/*
 * Lists whether a layout component declares ingredients, categories or both. Each static field is
 * one choice, and its DefaultTranslation attribute gives the default display text that is shown
 * for it.
 */
namespace Bestmix.Domain.NorrorelEnums
{
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    /// <summary>
    /// Determines if ingredients and/or categories are declared
    /// </summary>
    public class LayoutComponentDeclareAs : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Declaration ingredients")]
        public static LayoutComponentDeclareAs DeclarationIngredients;

        /// <summary>
        /// Combines the other two choices, so ingredients and categories are declared together.
        /// </summary>
        [DefaultTranslation("Declaration ingredients and categories")]
        public static LayoutComponentDeclareAs DeclarationIngredientsAndCategories;

        /// <summary>
        /// The default text ends in a space, so that exact string, with the space, is what is given
        /// as the default translation.
        /// </summary>
        [DefaultTranslation("Declaration categories ")]
        public static LayoutComponentDeclareAs DeclarationCategories;

        public NorrorelTranslateToken TranslateToken { get; set; }
    }
}
