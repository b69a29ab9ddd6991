using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Fixed set of detail layouts for contract stock materials; its only choice, TabControl, shows
    /// detail in tabs. Members are static fields that the NorrorelEnum base fills in, so none are
    /// assigned here.
    /// </summary>
    public class MultiblendMaterialsContractStockDetailView : NorrorelEnum
    {
        [DefaultTranslation("Tab control")]
        public static MultiblendMaterialsContractStockDetailView TabControl;

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static new MultiblendMaterialsContractStockDetailView GetByName(String name)
        {
            // Hides the base lookup so callers get this type back without casting; the base does
            // the name matching.
            return (MultiblendMaterialsContractStockDetailView)GetByName<MultiblendMaterialsContractStockDetailView>(name);
        }
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static new List<MultiblendMaterialsContractStockDetailView> GetAll()
        {
            return GetAll<MultiblendMaterialsContractStockDetailView>();
        }
    }
}
