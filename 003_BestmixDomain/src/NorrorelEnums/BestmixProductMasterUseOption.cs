/*
 * Offers two choices for how product master data is used, Historical and Recalculated, each with a
 * default translation and a DisplaySequence of 1 and 2. GetByName and GetAll forward to the base
 * NorrorelEnum generic helpers with this type argument, and TranslateToken satisfies
 * IHasTranslateToken.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixProductMasterUseOption : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Historical")]
        [DisplaySequence(1)]
        public static BestmixProductMasterUseOption Historical;

        [DefaultTranslation("Recalculated")]
        [DisplaySequence(2)]
        public static BestmixProductMasterUseOption Recalculated;

        public NorrorelTranslateToken TranslateToken { get; set; }

        public static BestmixProductMasterUseOption GetByName(string name)
        {
            return GetByName<BestmixProductMasterUseOption>(name);
        }

        public static List<BestmixProductMasterUseOption> GetAll()
        {
            return GetAll<BestmixProductMasterUseOption>();
        }
    }
}
