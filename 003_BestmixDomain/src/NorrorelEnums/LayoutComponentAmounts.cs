/*
 * Lists which amounts a layout component uses: the value, the target, or the combined target /
 * value choice. Each choice carries its default display text in its DefaultTranslation attribute.
 */
namespace Bestmix.Domain.NorrorelEnums
{
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    /// <summary>
    /// Specifies which amounts are used
    /// </summary>
    public class LayoutComponentAmounts : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Value")]
        public static LayoutComponentAmounts Value;

        [DefaultTranslation("Target")]
        public static LayoutComponentAmounts Target;

        /// <summary>
        /// The default text joins both amounts with a slash, and the field name spells the slash as
        /// "Or".
        /// </summary>
        [DefaultTranslation("Target / Value")]
        public static LayoutComponentAmounts TargetOrValue;

        public NorrorelTranslateToken TranslateToken { get; set; }
    }
}
