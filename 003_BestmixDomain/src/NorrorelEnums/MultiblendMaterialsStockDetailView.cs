/*
 * Defines the detail layouts for stock materials as a NorrorelEnum with the single member
 * TabControl. It adds typed lookups that pass through to the generic base methods.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Bestmix.Domain.NorrorelEnums
{
    public class MultiblendMaterialsStockDetailView : NorrorelEnum
    {

        [DefaultTranslation("Tab control")]
        public static MultiblendMaterialsStockDetailView TabControl;

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static new MultiblendMaterialsStockDetailView GetByName(String name)
        {
            // Hides the base GetByName with a version typed to this class, casting the generic
            // lookup's result.
            return (MultiblendMaterialsStockDetailView)GetByName<MultiblendMaterialsStockDetailView>(name);
        }
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static new List<MultiblendMaterialsStockDetailView> GetAll()
        {
            return GetAll<MultiblendMaterialsStockDetailView>();
        }
    }
}
