/*
 * Declares two optimization subtypes for production orders, main level only or all levels, on a
 * sealed NorrorelDomainSubType. DisplaySequence numbers them 1 and 2. Unlike the NorrorelEnum
 * types alongside it, this type has no TranslateToken property. GetByName and GetAll are hidden
 * from IntelliSense and forward to the base type's generic lookups.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Subtypes for Bestmix production orders
    /// </summary>
    public sealed class BestmixProductionOrderSubType : NorrorelDomainSubType
    {
        [DisplaySequence(1)]
        [DefaultTranslation("Main level optimization")]
        public static BestmixProductionOrderSubType MainLevelOptimization;

        [DisplaySequence(2)]
        [DefaultTranslation("All levels optimization")]
        public static BestmixProductionOrderSubType AllLevelsOptimization;

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static BestmixProductionOrderSubType GetByName(string name)
        {
            return GetByName<BestmixProductionOrderSubType>(name);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixProductionOrderSubType> GetAll()
        {
            return GetAll<BestmixProductionOrderSubType>();
        }
    }
}
