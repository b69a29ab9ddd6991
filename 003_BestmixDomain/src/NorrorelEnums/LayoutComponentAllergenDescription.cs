/*
 * Lists the ways a layout component can describe an allergen: its description, its extended
 * description or a fixed declaration text. Each static field is one choice, and its
 * DefaultTranslation attribute gives the default display text.
 */
namespace Bestmix.Domain.NorrorelEnums
{
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    /// <summary>
    /// The used description of the allergen
    /// </summary>
    public class LayoutComponentAllergenDescription : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Description")]
        public static LayoutComponentAllergenDescription Description;

        [DefaultTranslation("Extended description")]
        public static LayoutComponentAllergenDescription ExtendedDescription;

        [DefaultTranslation("Fixed declaration text")]
        public static LayoutComponentAllergenDescription FixedDeclarationText;

        /// <summary>
        /// Holds the translation token that IHasTranslateToken asks for.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }
    }
}
