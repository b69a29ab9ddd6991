namespace Bestmix.Domain.NorrorelEnums
{
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    /// <summary>
    /// Used to specify from where the font settings of the labelprint should be retrieved.
    /// </summary>
    public class LayoutComponentUseFontFrom : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// Takes font settings from the component itself.
        /// </summary>
        [DefaultTranslation("Component")]
        public static LayoutComponentUseFontFrom Component;

        /// <summary>
        /// Takes font settings from the label definition rather than the component.
        /// </summary>
        [DefaultTranslation("Label definition")]
        public static LayoutComponentUseFontFrom LabelDefinition;

        public NorrorelTranslateToken TranslateToken { get; set; }
    }
}
