namespace Bestmix.Domain.NorrorelEnums
{
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    /// <summary>
    /// Indicates how to print the allergens. You can choose between the calculated status and the declaration status.
    /// </summary>
    public class LayoutComponentPrintAllergens : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// Prints each allergen with its calculated status.
        /// </summary>
        [DefaultTranslation("Calculated status")]
        public static LayoutComponentPrintAllergens CalculatedStatus;

        /// <summary>
        /// Prints each allergen with its declaration status instead of the calculated one.
        /// </summary>
        [DefaultTranslation("Declaration status")]
        public static LayoutComponentPrintAllergens DeclarationStatus;

        public NorrorelTranslateToken TranslateToken { get; set; }
    }
}
