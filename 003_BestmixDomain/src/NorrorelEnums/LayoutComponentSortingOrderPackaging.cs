/*
 * Lists the keys for sorting packagings: code, description or quantity. It matches the general
 * sorting order, except that quantity takes the place of value. Each choice carries its default
 * display text in a DefaultTranslation attribute.
 */
namespace Bestmix.Domain.NorrorelEnums
{
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    /// <summary>
    /// Specifies the order in which the packagings should be sorted
    /// </summary>
    public class LayoutComponentSortingOrderPackaging : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Code")]
        public static LayoutComponentSortingOrderPackaging Code;

        [DefaultTranslation("Description")]
        public static LayoutComponentSortingOrderPackaging Description;

        /// <summary>
        /// The choice here that orders packagings by a number rather than by text.
        /// </summary>
        [DefaultTranslation("Quantity")]
        public static LayoutComponentSortingOrderPackaging Quantity;

        public NorrorelTranslateToken TranslateToken { get; set; }
    }
}
