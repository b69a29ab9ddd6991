/*
 * Two ways to order production orders, by production date or by sequence, declared as translated
 * static fields of a NorrorelEnum with no DisplaySequence. GetByName and GetAll forward to the
 * base type's generic methods with this type, and TranslateToken fulfils IHasTranslateToken.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixProductionOrderSortingMethod : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("On production date")]
        public static BestmixProductionOrderSortingMethod ProductionDate;

        [DefaultTranslation("On sequence")]        
        public static BestmixProductionOrderSortingMethod Sequence;

        public NorrorelTranslateToken TranslateToken { get; set; }

        public static BestmixProductionOrderSortingMethod GetByName(string name)
        {
            return GetByName<BestmixProductionOrderSortingMethod>(name);
        }

        public static List<BestmixProductionOrderSortingMethod> GetAll()
        {
            return GetAll<BestmixProductionOrderSortingMethod>();
        }
    }
}
