/*
 * Names the ways a nutrient value can be expressed: absolute, on product, on DM or on a reference
 * nutrient. These are translated and sequenced static fields of a ComVisible NorrorelEnum. Besides
 * the usual name lookup and full list, GetNonAbsolute returns the GetAll values with Absolute
 * removed. TranslateToken and all three static methods are hidden from IntelliSense.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Nutrient value types
    /// </summary>
    [ComVisible(true)]
    public class BestmixProductionOrderNutrientValueType : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Absolute")]
        [DisplaySequence(1)]
        public static BestmixProductionOrderNutrientValueType Absolute;

        [DefaultTranslation("On product")]
        [DisplaySequence(2)]
        public static BestmixProductionOrderNutrientValueType OnProduct;

        [DefaultTranslation("On DM")]
        [DisplaySequence(3)]
        public static BestmixProductionOrderNutrientValueType OnDM;

        /// <summary>
        /// DisplaySequence goes from 3 straight to 5 here; no field in this type carries 4.
        /// </summary>
        [DefaultTranslation("On reference nutrient")]
        [DisplaySequence(5)]
        public static BestmixProductionOrderNutrientValueType OnRef;

        [EditorBrowsable(EditorBrowsableState.Never)]
        public NorrorelTranslateToken TranslateToken { get; set; }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static BestmixProductionOrderNutrientValueType GetByName(string name)
        {
            return GetByName<BestmixProductionOrderNutrientValueType>(name);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixProductionOrderNutrientValueType> GetAll()
        {
            return GetAll<BestmixProductionOrderNutrientValueType>();
        }

        /// <summary>
        /// Builds a new list from GetAll without Absolute, using the != operator of this type; LINQ
        /// Where keeps GetAll's order. Of the four fields declared here, OnProduct, OnDM and OnRef
        /// remain.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixProductionOrderNutrientValueType> GetNonAbsolute()
        {
            return GetAll<BestmixProductionOrderNutrientValueType>().Where(x => x != Absolute).ToList();
        }
    }
}
