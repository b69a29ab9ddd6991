/*
 * Lists the two layouts of the stock materials screen, overview only or overview with detail, as
 * NorrorelEnum members. It mirrors the market view enum member for member, and its typed lookups
 * wrap the base generics.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Bestmix.Domain.NorrorelEnums
{
    public class MultiblendMaterialsStockView : NorrorelEnum
    {
        [DefaultTranslation("Overview")]
        public static MultiblendMaterialsStockView Overview;

        [DefaultTranslation("Overview and detail")]
        public static MultiblendMaterialsStockView OverviewAndDetail;


        /// <summary>
        /// Hidden from IntelliSense by EditorBrowsable Never. It narrows the generic lookup to this
        /// type with a cast.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static new MultiblendMaterialsStockView GetByName(String name)
        {
            return (MultiblendMaterialsStockView)GetByName<MultiblendMaterialsStockView>(name);
        }
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static new List<MultiblendMaterialsStockView> GetAll()
        {
            return GetAll<MultiblendMaterialsStockView>();
        }
    }
}
