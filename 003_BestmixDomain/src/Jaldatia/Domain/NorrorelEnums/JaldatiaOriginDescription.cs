using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Jaldatia.Domain.NorrorelEnums
{
    /// <summary>
    /// Which description text to show. There are no typed helpers, so callers use the base methods.
    /// </summary>
    public class JaldatiaOriginDescription: NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Description")]
        public static JaldatiaOriginDescription Description;

        [DefaultTranslation("Extended description")]
        public static JaldatiaOriginDescription ExtendedDescription;

        public NorrorelTranslateToken TranslateToken { get; set; }
    }
}
