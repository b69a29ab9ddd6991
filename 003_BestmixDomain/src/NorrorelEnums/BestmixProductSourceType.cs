/*
 * Distinguishes whether a product source is kept per product or per product and per site, using
 * two translated static fields of a NorrorelEnum. The TranslateToken property and both static
 * helpers are marked EditorBrowsable(Never), which hides them from IntelliSense but does not stop
 * callers from using them. The helpers forward to the base type's generic lookups.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;
using System.ComponentModel;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixProductSourceType : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Per product")]
        public static BestmixProductSourceType PerProduct;

        [DefaultTranslation("Per product and per site")]
        public static BestmixProductSourceType PerProductPerSite;

        [EditorBrowsable(EditorBrowsableState.Never)]
        public NorrorelTranslateToken TranslateToken { get; set; }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static BestmixProductSourceType GetByName(string name)
        {
            return GetByName<BestmixProductSourceType>(name);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixProductSourceType> GetAll()
        {
            return GetAll<BestmixProductSourceType>();
        }
    }
}
