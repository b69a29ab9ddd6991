/*
 * Lists which value a layout component uses for its serving columns: the amount on the product,
 * the serving on the product, an amount per serving with or without the dilutor, or an amount per
 * day with the dilutor. Each static field is one choice, with its default display text in a
 * DefaultTranslation attribute.
 */
namespace Bestmix.Domain.NorrorelEnums
{
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    /// <summary>
    /// Used to specify what value should be used for the serving columns
    /// </summary>
    public class LayoutComponentServingValue : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("On product")]
        public static LayoutComponentServingValue OnProduct;

        [DefaultTranslation("Serving on product")]
        public static LayoutComponentServingValue ServingOnProduct;

        /// <summary>
        /// The field name spells out the words "with dilutor", which the default text puts in
        /// parentheses.
        /// </summary>
        [DefaultTranslation("Per serving (with dilutor)")]
        public static LayoutComponentServingValue PerServingWithDilutor;

        [DefaultTranslation("Per serving (without dilutor)")]
        public static LayoutComponentServingValue PerServingWithoutDilutor;

        /// <summary>
        /// Among the per-day choices, only the variant with the dilutor is declared.
        /// </summary>
        [DefaultTranslation("Per day (with dilutor)")]
        public static LayoutComponentServingValue PerDayWithDilutor;

        public NorrorelTranslateToken TranslateToken { get; set; }
    }
}
