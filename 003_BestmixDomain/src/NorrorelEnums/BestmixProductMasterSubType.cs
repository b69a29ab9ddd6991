/*
 * Declares the subtypes of the product master on a ComVisible NorrorelDomainSubType with a single
 * value, Product. Product has singular and plural default translations and an ImageName attribute
 * set to null. GetByName and GetAll carry EditorBrowsable(Never), which hides them from
 * IntelliSense, and they forward to the base type's generic lookups.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Subtypes for Bestmix product master
    /// </summary>
    [ComVisible(true)]
    public class BestmixProductMasterSubType : NorrorelDomainSubType
    {
        [DefaultTranslation("Product")]
        [DefaultTranslationPlural("Products")]
        [ImageName(null)]
        public static BestmixProductMasterSubType Product;

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static BestmixProductMasterSubType GetByName(string name)
        {
            return GetByName<BestmixProductMasterSubType>(name);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixProductMasterSubType> GetAll()
        {
            return GetAll<BestmixProductMasterSubType>();
        }
    }
}
