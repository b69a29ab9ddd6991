namespace Bestmix.Domain.NorrorelEnums
{
    using System.Collections.Generic;
    using System.ComponentModel;

    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;

    /// <summary> Used to determine the detail view of Materials consumption on the Multiblend page. </summary>
    public class MultiblendMaterialsConsumptionDetailView : NorrorelEnum
    {
        /// <summary>
        /// Shows materials consumption per recipe; the other choice is TabControl.
        /// </summary>
        [DefaultTranslation("Per recipe")]
        public static MultiblendMaterialsConsumptionDetailView PerRecipe;

        [DefaultTranslation("TabControl")]
        public static MultiblendMaterialsConsumptionDetailView TabControl;

        /// <summary> Returns the MultiblendMaterialsConsumptionDetailView which has the specified name as its name. </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static MultiblendMaterialsConsumptionDetailView GetByName(string name)
        {
            // Hidden from the editor's member list but still callable; a renamed field no longer
            // matches.
            return GetByName<MultiblendMaterialsConsumptionDetailView>(name);
        }

        /// <summary> Returns a full list of all MultiblendMaterialsConsumptionDetailViews. </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<MultiblendMaterialsConsumptionDetailView> GetAll()
        {
            // Lists both detail views.
            return GetAll<MultiblendMaterialsConsumptionDetailView>();
        }
    }
}
