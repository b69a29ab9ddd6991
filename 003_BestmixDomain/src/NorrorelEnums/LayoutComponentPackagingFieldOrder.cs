/*
 * Lists how a layout component prints packaging: the description alone, or the description
 * together with the quantity in one of two orders. Each static field is one choice, with its
 * default display text in a DefaultTranslation attribute.
 */
namespace Bestmix.Domain.NorrorelEnums
{
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    /// <summary>
    /// Specifies in which order the description and value are printed
    /// </summary>
    public class LayoutComponentPackagingFieldOrder : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// The only choice that leaves the quantity out and prints just the description.
        /// </summary>
        [DefaultTranslation("Description")]
        public static LayoutComponentPackagingFieldOrder Description;

        /// <summary>
        /// The description comes first, then the quantity, as in the default text.
        /// </summary>
        [DefaultTranslation("Description - Quantity")]
        public static LayoutComponentPackagingFieldOrder DescriptionQuantity;

        [DefaultTranslation("Quantity - Description")]
        public static LayoutComponentPackagingFieldOrder QuantityDescription;

        public NorrorelTranslateToken TranslateToken { get; set; }
    }
}
