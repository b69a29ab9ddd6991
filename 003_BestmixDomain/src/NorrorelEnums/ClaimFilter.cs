/*
 * Holds the two states of a claim filter, all entries or only "Yes", each with a default caption.
 * No typed lookups are declared here.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class ClaimFilter : NorrorelEnum, IHasTranslateToken 
    {
        [DefaultTranslation("All")]
        public static ClaimFilter All;

        [DefaultTranslation("Yes")]
        public static ClaimFilter Yes;

        public NorrorelTranslateToken TranslateToken { get; set; }
    }
}
