namespace Bestmix.Domain.NorrorelEnums
{
    using System.Collections.Generic;
    using System.ComponentModel;

    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;

    /// <summary> Used to determine the detail view of Contracts on the Multiblend page. </summary>
    public class MultiblendContractsDetailViewType : NorrorelEnum
    {
        /// <summary>
        /// TabControl is the only choice, so lookups by any other name find nothing.
        /// </summary>
        [DefaultTranslation("TabControl")]
        public static MultiblendContractsDetailViewType TabControl;

        /// <summary> Returns the MultiblendContractsDetailViewType which has the specified name as its name. </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static MultiblendContractsDetailViewType GetByName(string name)
        {
            // Hidden from the editor's member list, though still callable; resolves a stored name
            // to the one field.
            return GetByName<MultiblendContractsDetailViewType>(name);
        }

        /// <summary> Returns a full list of all MultiblendContractsDetailViewType. </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<MultiblendContractsDetailViewType> GetAll()
        {
            // Returns a list holding only TabControl.
            return GetAll<MultiblendContractsDetailViewType>();
        }
    }
}
