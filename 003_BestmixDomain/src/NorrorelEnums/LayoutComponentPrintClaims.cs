namespace Bestmix.Domain.NorrorelEnums
{
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    /// <summary>
    /// Indicates how to print the claims. You can choose between the calculated status and the declaration status.
    /// </summary>
    public class LayoutComponentPrintClaims : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// Prints each claim with its calculated status.
        /// </summary>
        [DefaultTranslation("Calculated status")]
        public static LayoutComponentPrintClaims CalculatedStatus;

        /// <summary>
        /// Prints each claim with its declaration status instead of the calculated one.
        /// </summary>
        [DefaultTranslation("Declaration status")]
        public static LayoutComponentPrintClaims DeclarationStatus;

        public NorrorelTranslateToken TranslateToken { get; set; }
    }
}
