/*
 * Filters the materials of a project into all, available, or those with constraints, using three
 * translated static fields of a ComVisible NorrorelEnum. TranslateToken and both static helpers
 * are public but hidden from IntelliSense by EditorBrowsable(Never). GetByName and GetAll hand
 * this type to the base class's generic lookups.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Constraints status filter for project on BestPORUserDefined
    /// </summary>
    [ComVisible(true)]
    public class BestmixProductionOrderProjectFilterMaterials : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("All")]
        public static BestmixProductionOrderProjectFilterMaterials All;

        [DefaultTranslation("Available")]
        public static BestmixProductionOrderProjectFilterMaterials Available;

        /// <summary>
        /// This WithConstraints is separate from the field of the same name in
        /// BestmixProductionOrderViewAnalysis; the two types are not interchangeable.
        /// </summary>
        [DefaultTranslation("With constraints")]
        public static BestmixProductionOrderProjectFilterMaterials WithConstraints;

        [EditorBrowsable(EditorBrowsableState.Never)]
        public NorrorelTranslateToken TranslateToken { get; set; }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static BestmixProductionOrderProjectFilterMaterials GetByName(string name)
        {
            return GetByName<BestmixProductionOrderProjectFilterMaterials>(name);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixProductionOrderProjectFilterMaterials> GetAll()
        {
            return GetAll<BestmixProductionOrderProjectFilterMaterials>();
        }
    }
}
