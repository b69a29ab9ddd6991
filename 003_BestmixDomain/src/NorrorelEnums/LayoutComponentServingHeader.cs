namespace Bestmix.Domain.NorrorelEnums
{
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    /// <summary>
    /// Used to specify the heading that is used in the heading of the serving table
    /// </summary>
    public class LayoutComponentServingHeader : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// Headings of the serving table show the portion's description.
        /// </summary>
        [DefaultTranslation("Description of the portion")]
        public static LayoutComponentServingHeader DescriptionOfThePortion;

        /// <summary>
        /// Headings show the serving code instead of the description.
        /// </summary>
        [DefaultTranslation("Code of the serving")]
        public static LayoutComponentServingHeader CodeOfTheServing;

        public NorrorelTranslateToken TranslateToken { get; set; }
    }
}
