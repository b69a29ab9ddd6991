/*
 * Lists the ways a layout component can describe a claim: its description, its extended
 * description or a fixed declaration text. Each static field is one choice, and its
 * DefaultTranslation attribute gives the default display text.
 */
namespace Bestmix.Domain.NorrorelEnums
{
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    /// <summary>
    /// The used description of the claim
    /// </summary>
    public class LayoutComponentClaimDescription : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Description")]
        public static LayoutComponentClaimDescription Description;

        [DefaultTranslation("Extended description")]
        public static LayoutComponentClaimDescription ExtendedDescription;

        [DefaultTranslation("Fixed declaration text")]
        public static LayoutComponentClaimDescription FixedDeclarationText;

        /// <summary>
        /// Holds the translation token that IHasTranslateToken asks for.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }
    }
}
