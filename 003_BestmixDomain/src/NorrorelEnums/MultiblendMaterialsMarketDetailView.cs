/*
 * Defines the detail layouts offered for market materials as a NorrorelEnum whose only member is
 * TabControl. It adds typed name and full-set lookups that forward to the generic base methods.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Bestmix.Domain.NorrorelEnums
{
    public class MultiblendMaterialsMarketDetailView : NorrorelEnum
    {
        /// <summary>
        /// The default text here is written without a space, while the stock and contract stock
        /// detail layouts use "Tab control".
        /// </summary>
        [DefaultTranslation("TabControl")]
        public static MultiblendMaterialsMarketDetailView TabControl;

        /// <summary>
        /// EditorBrowsable Never keeps this lookup out of IntelliSense in other projects, but it
        /// stays callable.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static new MultiblendMaterialsMarketDetailView GetByName(String name)
        {
            // Casts the base lookup's result, so callers get this type back without a cast of
            // their own.
            return (MultiblendMaterialsMarketDetailView)GetByName<MultiblendMaterialsMarketDetailView>(name);
        }
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static new List<MultiblendMaterialsMarketDetailView> GetAll()
        {
            return GetAll<MultiblendMaterialsMarketDetailView>();
        }
    }
}
