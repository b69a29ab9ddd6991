/*
 * Three-level availability of a material, where DisplaySequence values 1 to 3 order them
 * Available, Partially available, Not available. GetByName and GetAll wrap the base class's
 * generic lookups, and TranslateToken is the settable token IHasTranslateToken asks for.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using System.Collections.Generic;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixMaterialAvailability : NorrorelEnum, IHasTranslateToken
    {
        #region properties

        [DefaultTranslation("Available")]
        [DisplaySequence(1)]
        public static BestmixMaterialAvailability Available;

        [DefaultTranslation("Partially available")]
        [DisplaySequence(2)]
        public static BestmixMaterialAvailability PartiallyAvailable;

        [DefaultTranslation("Not available")]
        [DisplaySequence(3)]
        public static BestmixMaterialAvailability NotAvailable;

        #endregion properties

        public NorrorelTranslateToken TranslateToken { get; set; }

        public static BestmixMaterialAvailability GetByName(string name) => GetByName<BestmixMaterialAvailability>(name);

        public static List<BestmixMaterialAvailability> GetAll() => GetAll<BestmixMaterialAvailability>();

    }
}
