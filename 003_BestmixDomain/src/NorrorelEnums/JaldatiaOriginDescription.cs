/*
 * Declares two description choices, Description and ExtendedDescription, with default display
 * texts and a translate token. No typed wrappers exist, so lookups use the generic NorrorelEnum
 * forms.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixOriginDescription: NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Description")]
        public static BestmixOriginDescription Description;

        [DefaultTranslation("Extended description")]
        public static BestmixOriginDescription ExtendedDescription;

        public NorrorelTranslateToken TranslateToken { get; set; }
    }
}
