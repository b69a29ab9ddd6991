/*
 * Holds the two ways of selecting products, all products or per folder, as static fields of a
 * sealed NorrorelEnum type. Because the type is sealed it cannot be subclassed to add values. Name
 * lookup and the list of all values are delegated to the base type's generic methods.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums
{
    public sealed class BestmixProductSelectionType : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("All products")]
        public static BestmixProductSelectionType AllProducts;

        [DefaultTranslation("Per folder")]
        public static BestmixProductSelectionType PerFolder;

        public NorrorelTranslateToken TranslateToken { get; set; }

        public static BestmixProductSelectionType GetByName(string name)
        {
            return GetByName<BestmixProductSelectionType>(name);
        }

        public static List<BestmixProductSelectionType> GetAll()
        {
            return GetAll<BestmixProductSelectionType>();
        }
    }
}
