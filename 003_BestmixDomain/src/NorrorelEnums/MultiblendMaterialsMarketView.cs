/*
 * Lists the two layouts of the market materials screen, overview only or overview together with
 * detail, as NorrorelEnum members. Typed lookups by name and for the whole set forward to the
 * generic GetByName and GetAll of the base.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Bestmix.Domain.NorrorelEnums
{
    public class MultiblendMaterialsMarketView : NorrorelEnum
    {
        [DefaultTranslation("Overview")]
        public static MultiblendMaterialsMarketView Overview;

        [DefaultTranslation("Overview and detail")]
        public static MultiblendMaterialsMarketView OverviewAndDetail;


        /// <summary>
        /// 'new' hides the base static GetByName, so a call through this class returns this type.
        /// EditorBrowsable Never keeps it out of IntelliSense without blocking calls.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static new MultiblendMaterialsMarketView GetByName(String name)
        {
            return (MultiblendMaterialsMarketView)GetByName<MultiblendMaterialsMarketView>(name);
        }
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static new List<MultiblendMaterialsMarketView> GetAll()
        {
            return GetAll<MultiblendMaterialsMarketView>();
        }
    }
}
