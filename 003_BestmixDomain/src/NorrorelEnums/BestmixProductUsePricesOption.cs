/*
 * Declares two price-use options as translated static fields with a DisplaySequence of 1 and 2.
 * The second field is named Current but carries the default translation Recalculated, so its name
 * in code and its display text differ. GetByName and GetAll forward to the base type with this
 * type argument.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixProductUsePricesOption : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Historical")]
        [DisplaySequence(1)]
        public static BestmixProductUsePricesOption Historical;

        [DefaultTranslation("Recalculated")]
        [DisplaySequence(2)]
        public static BestmixProductUsePricesOption Current;

        public NorrorelTranslateToken TranslateToken { get; set; }

        public static BestmixProductUsePricesOption GetByName(string name)
        {
            return GetByName<BestmixProductUsePricesOption>(name);
        }

        public static List<BestmixProductUsePricesOption> GetAll()
        {
            return GetAll<BestmixProductUsePricesOption>();
        }
    }
}
