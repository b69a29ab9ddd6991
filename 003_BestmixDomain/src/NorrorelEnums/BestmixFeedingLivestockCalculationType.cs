/*
 * Defines a translatable NorrorelEnum with two members, Individual and Average, and no typed
 * lookup wrappers, so lookups go through the base class's generic methods.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixFeedingLivestockCalculationType : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation(@"Individual feeding")]
        public static BestmixFeedingLivestockCalculationType Individual;

        [DefaultTranslation(@"Average feeding per livestock stage")]
        public static BestmixFeedingLivestockCalculationType Average;

        public NorrorelTranslateToken TranslateToken { get; set; }
    }
}
