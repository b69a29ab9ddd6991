namespace Bestmix.Domain.NorrorelEnums
{
    using System.Collections.Generic;
    using System.ComponentModel;

    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;

    /// <summary> Used to determine the detail view of Consolidated materials on the Multiblend page. </summary>
    public class MultiblendConsolidatedMaterialsDetailView : NorrorelEnum
    {
        /// <summary>
        /// TabControl is the only choice, so lookups by any other name find nothing.
        /// </summary>
        [DefaultTranslation("TabControl")]
        public static MultiblendConsolidatedMaterialsDetailView TabControl;

        /// <summary> Returns the MultiblendConsolidatedMaterialsDetailView which has the specified name as its name. </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static MultiblendConsolidatedMaterialsDetailView GetByName(string name)
        {
            // Hidden from the editor's member list, though still callable; resolves a stored name
            // to the one field.
            return GetByName<MultiblendConsolidatedMaterialsDetailView>(name);
        }

        /// <summary> Returns a full list of all MultiblendConsolidatedMaterialsDetailView. </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<MultiblendConsolidatedMaterialsDetailView> GetAll()
        {
            // Returns a list holding only TabControl.
            return GetAll<MultiblendConsolidatedMaterialsDetailView>();
        }
    }
}
