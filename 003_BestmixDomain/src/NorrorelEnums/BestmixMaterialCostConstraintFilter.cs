/*
 * Two-valued filter choosing all materials or only those with cost constraints. Its TranslateToken
 * and typed lookups are marked EditorBrowsable Never, hiding them from IntelliSense without making
 * them uncallable; unlike BestmixLotAvailableFilter the class is not marked ComVisible.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using System.Collections.Generic;
using Norrorel.Framework.DomainObjectInterfaces;
using System.ComponentModel;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixMaterialCostConstraintFilter : NorrorelEnum, IHasTranslateToken
    {

        #region properties

        [DefaultTranslation("All")]
        public static BestmixMaterialCostConstraintFilter All;

        [DefaultTranslation("With constraints")]
        public static BestmixMaterialCostConstraintFilter WithConstraints;

        #endregion properties

        [EditorBrowsable(EditorBrowsableState.Never)]
        public NorrorelTranslateToken TranslateToken{ get; set; }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static BestmixMaterialCostConstraintFilter GetByName(string name) => GetByName<BestmixMaterialCostConstraintFilter>(name);

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixMaterialCostConstraintFilter> GetAll() => GetAll<BestmixMaterialCostConstraintFilter>();
    }
}
