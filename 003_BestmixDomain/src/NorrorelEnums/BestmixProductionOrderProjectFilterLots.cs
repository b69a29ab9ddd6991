/*
 * Filters the lots shown for a project by status: all, available, in composition or rejected. The
 * four values are translated static fields of a ComVisible NorrorelEnum with no DisplaySequence.
 * TranslateToken, GetByName and GetAll stay public but are hidden from IntelliSense through
 * EditorBrowsable(Never). The two static methods forward to the base type's generic
 * implementations with this type argument.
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
    /// Lot status filter for project on BestPORUserDefined
    /// </summary>
    [ComVisible(true)]
    public class BestmixProductionOrderProjectFilterLots : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// This All belongs to this type alone; BestmixProductionOrderProjectFilterMaterials and
        /// BestmixProductVersionFilter declare their own separate All fields of their own types.
        /// </summary>
        [DefaultTranslation("All")]
        public static BestmixProductionOrderProjectFilterLots All;

        [DefaultTranslation("Available")]
        public static BestmixProductionOrderProjectFilterLots Available;

        [DefaultTranslation("In composition")]
        public static BestmixProductionOrderProjectFilterLots InComposition;

        [DefaultTranslation("Rejected")]
        public static BestmixProductionOrderProjectFilterLots Rejected;

        [EditorBrowsable(EditorBrowsableState.Never)]
        public NorrorelTranslateToken TranslateToken { get; set; }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static BestmixProductionOrderProjectFilterLots GetByName(string name)
        {
            return GetByName<BestmixProductionOrderProjectFilterLots>(name);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixProductionOrderProjectFilterLots> GetAll()
        {
            return GetAll<BestmixProductionOrderProjectFilterLots>();
        }
    }
}
