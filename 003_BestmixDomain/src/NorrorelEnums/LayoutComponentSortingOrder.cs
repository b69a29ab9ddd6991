/*
 * Lists the keys a layout component can sort its entries by: code, description or value. Each
 * static field is one choice, with its default display text in a DefaultTranslation attribute.
 */
namespace Bestmix.Domain.NorrorelEnums
{
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    /// <summary>
    /// The sorting order that should be used.
    /// </summary>
    public class LayoutComponentSortingOrder : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Code")]
        public static LayoutComponentSortingOrder Code;

        [DefaultTranslation("Description")]
        public static LayoutComponentSortingOrder Description;

        /// <summary>
        /// Sorts by the value itself instead of by a text field.
        /// </summary>
        [DefaultTranslation("Value")]
        public static LayoutComponentSortingOrder Value;

        public NorrorelTranslateToken TranslateToken { get; set; }
    }
}
