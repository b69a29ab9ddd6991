/*
 * Defines the material kinds a product composition filter can refer to, as NorrorelEnum members
 * with default display text. It also supplies the list of kinds to offer for selection, which is
 * narrower when the filter is built for a compendium.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Product.Composition.Enums
{
    public class ProductCompositionMaterialType : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslationAttribute("Ingredient")]
        public static ProductCompositionMaterialType Ingredient = null;

        [DefaultTranslationAttribute("Product")]
        public static ProductCompositionMaterialType Product = null;

        public NorrorelTranslateToken TranslateToken { get; set; }

        public static List<ProductCompositionMaterialType> GetProductCompositionMaterialTypes(
            bool buildFilterForCompendium = false)
        {
            // For a compendium filter only Ingredient is offered, in a new one-item list.
            if (buildFilterForCompendium)
            {
                return new List<ProductCompositionMaterialType>
                {
                    Ingredient
                };
            }

            // Otherwise it returns whatever NorrorelEnum.GetAll yields for this type.
            return NorrorelEnum.GetAll<ProductCompositionMaterialType>();
        }
    }
}
