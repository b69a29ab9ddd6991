/*
 * Lists how the guaranteed analysis is printed: not at all, in one column or in two columns. Each
 * static field is one choice, with its default display text in a DefaultTranslation attribute.
 */
namespace Bestmix.Domain.NorrorelEnums
{
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    /// <summary>
    /// In what way the guaranteed analysis should be printed
    /// </summary>
    public class LayoutComponentPrintGuaranteedAnalysis : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// The default text "No" marks the choice of not printing; the other two choices each set a
        /// column count.
        /// </summary>
        [DefaultTranslation("No")]
        public static LayoutComponentPrintGuaranteedAnalysis No;

        [DefaultTranslation("In one column")]
        public static LayoutComponentPrintGuaranteedAnalysis InOneColumn;

        [DefaultTranslation("In two columns")]
        public static LayoutComponentPrintGuaranteedAnalysis InTwoColumns;

        public NorrorelTranslateToken TranslateToken { get; set; }
    }
}
