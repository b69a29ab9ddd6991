/*
 * Lists the outcomes a product refresh can report, as named static members that each carry an
 * English default translation. Lookup by name and listing of all members are forwarded to the
 * generic NorrorelEnum base methods with this type as the argument.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;
using System.ComponentModel;


namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixRefreshProductsStatus : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Refresh")]
        public static BestmixRefreshProductsStatus Refresh;

        [DefaultTranslation("No active product")]
        public static BestmixRefreshProductsStatus NoActiveProduct;

        [DefaultTranslation("Multilevel product")]
        public static BestmixRefreshProductsStatus MultilevelProduct;

        [DefaultTranslation("No price list")]
        public static BestmixRefreshProductsStatus NoPricelist;

        /// <summary>
        /// EditorBrowsable(Never) only hides this member from IntelliSense member lists, and it
        /// stays callable from code; the same holds for the two lookup methods below.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public NorrorelTranslateToken TranslateToken { get; set; }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static BestmixRefreshProductsStatus GetByName(string name) => GetByName<BestmixRefreshProductsStatus>(name);

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixRefreshProductsStatus> GetAll() => GetAll<BestmixRefreshProductsStatus>();
    }
}
