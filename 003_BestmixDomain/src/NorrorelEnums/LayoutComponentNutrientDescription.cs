/*
 * Lists the ways a layout component can describe a nutrient: its description, its extended
 * description or a fixed declaration text. Each static field is one choice, and its
 * DefaultTranslation attribute gives the default display text.
 */
namespace Bestmix.Domain.NorrorelEnums
{
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    /// <summary>
    /// The used description of the nutrient
    /// </summary>
    public class LayoutComponentNutrientDescription : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Description")]
        public static LayoutComponentNutrientDescription Description;

        [DefaultTranslation("Extended description")]
        public static LayoutComponentNutrientDescription ExtendedDescription;

        [DefaultTranslation("Fixed declaration text")]
        public static LayoutComponentNutrientDescription FixedDeclarationText;

        /// <summary>
        /// Holds the translation token that IHasTranslateToken asks for.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }
    }
}
