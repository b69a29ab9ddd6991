/*
 * Holds one chosen composition material (an ingredient or a product) for a product query condition
 * and works out the label shown for it. The label is computed once, in the constructor. With an
 * id, the label is that entity's display value, read from the list object cache list that matches
 * the material type. Without an id, the label is a translated entity-selection prompt filled with
 * the material type's token. ToString returns the same label.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.Dtos.QueryDefinitions.Product.Composition.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue;
using System;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Products
{
    public class ProductCompositionMaterialValueViewModel
    {
        /// <summary>
        /// Decides which cache list the id is looked up in, and which token fills the prompt when
        /// no id is set.
        /// </summary>
        private readonly ProductCompositionMaterialType _productCompositionMaterialType;

        /// <summary>
        /// Setting this after construction does not refresh DisplayText, because the label is only
        /// computed in the constructor.
        /// </summary>
        public int? MaterialId { get; set; }

        public string DisplayText { get; }

        public ProductCompositionMaterialValueViewModel(int? id, IListObjectCache listObjectCache, ProductCompositionMaterialType productCompositionMaterialType)
        {
            _productCompositionMaterialType = productCompositionMaterialType;

            MaterialId = id;
            // Must come after both fields above are assigned, because GetDisplayText reads
            // MaterialId and the material type.
            DisplayText = GetDisplayText(listObjectCache);
        }

        public override string ToString()
        {
            return DisplayText;
        }

        private string GetDisplayText(IListObjectCache listObjectCache)
        {
            if (MaterialId.HasValue)
            {
                return GetDisplayTextForSelectedMaterial(listObjectCache);
            }

            return NorrorelTranslateToken.UILabel_EntitySelection.WithParamsToLower(_productCompositionMaterialType.TranslateToken).TokenTranslatedValue;
        }

        /// <summary>
        /// Only called when MaterialId has a value, so MaterialId.Value cannot throw here.
        /// </summary>
        private string GetDisplayTextForSelectedMaterial(IListObjectCache listObjectCache)
        {
            if (_productCompositionMaterialType == ProductCompositionMaterialType.Ingredient)
            {
                return listObjectCache.Get<ListIngredient>(MaterialId.Value).DisplayValue;
            }
            if (_productCompositionMaterialType == ProductCompositionMaterialType.Product)
            {
                return listObjectCache.Get<ListProductMaster>(MaterialId.Value).DisplayValue;
            }

            // Any material type other than Ingredient or Product, with an id set, makes
            // construction throw.
            throw new ArgumentException();
        }
    }
}
