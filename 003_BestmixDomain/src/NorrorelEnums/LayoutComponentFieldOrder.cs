/*
 * Lists the two orders in which a layout component prints a description and its value. Each choice
 * carries its default display text, which names the order from left to right.
 */
namespace Bestmix.Domain.NorrorelEnums
{
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    /// <summary>
    /// Specifies in which order the description and value are printed
    /// </summary>
    public class LayoutComponentFieldOrder : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// The description comes first and the value follows, as in the default text "Description -
        /// Value".
        /// </summary>
        [DefaultTranslation("Description - Value")]
        public static LayoutComponentFieldOrder DescriptionValue;

        [DefaultTranslation("Value - Description")]
        public static LayoutComponentFieldOrder ValueDescription;

        public NorrorelTranslateToken TranslateToken { get; set; }
    }
}
