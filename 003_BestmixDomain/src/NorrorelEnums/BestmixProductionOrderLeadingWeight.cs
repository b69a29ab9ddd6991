/*
 * Chooses which weight leads a production order, basal weight or ingoing/net weight, using two
 * translated static fields of a NorrorelEnum. The default translation of IngoingWeight covers both
 * ingoing and net weight. TranslateToken stays browsable, while GetByName and GetAll are hidden
 * from IntelliSense; both forward to the base type's generic lookups with this type.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;
using System.ComponentModel;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Type specification on project import of BestPORUserDefined
    /// </summary>
    public class BestmixProductionOrderLeadingWeight : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Basal weight")]
        public static BestmixProductionOrderLeadingWeight BasalWeight;

        [DefaultTranslation("Ingoing/net weight")]
        public static BestmixProductionOrderLeadingWeight IngoingWeight;

        public NorrorelTranslateToken TranslateToken { get; set; }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static BestmixProductionOrderLeadingWeight GetByName(string name)
        {
            return GetByName<BestmixProductionOrderLeadingWeight>(name);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixProductionOrderLeadingWeight> GetAll()
        {
            return GetAll<BestmixProductionOrderLeadingWeight>();
        }
    }
}
