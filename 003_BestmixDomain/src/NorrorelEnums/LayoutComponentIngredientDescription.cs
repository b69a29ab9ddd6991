/*
 * Lists how a layout component names an ingredient: by its description or by its E-number. Each
 * static field is one choice, with its default display text in a DefaultTranslation attribute.
 */
namespace Bestmix.Domain.NorrorelEnums
{
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    /// <summary>
    /// The used description of the ingredient
    /// </summary>
    public class LayoutComponentIngredientDescription : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Description")]
        public static LayoutComponentIngredientDescription Description;

        /// <summary>
        /// The field name drops the hyphen that the default text "E-number" keeps.
        /// </summary>
        [DefaultTranslation("E-number")]
        public static LayoutComponentIngredientDescription ENumber;

        public NorrorelTranslateToken TranslateToken { get; set; }
    }
}
