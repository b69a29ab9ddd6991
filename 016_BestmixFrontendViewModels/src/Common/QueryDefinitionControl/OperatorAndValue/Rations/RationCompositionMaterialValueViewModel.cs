/*
 * Pairs a chosen ration composition material id with the text shown for it. The text is computed
 * once at construction from the material type and a list object cache. With no id it is a
 * translated prompt naming the material type; with an id it is the display value of the cached
 * entry of that type.
 */
using System;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Bestmix.Domain.Dtos.QueryDefinitions.Ration.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Rations;

public class RationCompositionMaterialValueViewModel
{
    private readonly RationCompositionMaterialType _rationCompositionMaterialType;
    public int? MaterialId { get; set; }

    public string DisplayText { get; }

    public RationCompositionMaterialValueViewModel(int? id, IListObjectCache listObjectCache, RationCompositionMaterialType rationCompositionMaterialType)
    {
        _rationCompositionMaterialType = rationCompositionMaterialType;
        MaterialId = id;
        // DisplayText is fixed here, so a later change to MaterialId does not refresh it; a new
        // selection needs a new instance.
        DisplayText = GetDisplayText(listObjectCache);
    }

    public override string ToString() => DisplayText;

    private string GetDisplayText(IListObjectCache listObjectCache)
    {
        if (!MaterialId.HasValue)
        {
            return NorrorelTranslateToken.UILabel_EntitySelection.WithParamsToLower(_rationCompositionMaterialType.TranslateToken).TokenTranslatedValue;
        }

        return GetDisplayTextForSelectedMaterial(listObjectCache);
    }

    private string GetDisplayTextForSelectedMaterial(IListObjectCache listObjectCache)
    {
        if (_rationCompositionMaterialType == RationCompositionMaterialType.Ingredient)
        {
            return listObjectCache.Get<ListIngredient>(MaterialId!.Value).DisplayValue;
        }

        if (_rationCompositionMaterialType == RationCompositionMaterialType.Recipe)
        {
            return listObjectCache.Get<ListRecipe>(MaterialId!.Value).DisplayValue;
        }

        if (_rationCompositionMaterialType == RationCompositionMaterialType.ProductMaster)
        {
            // Product masters are resolved through ListProduct: the one product with this
            // ProductMasterId and ActiveVersion set supplies the text. No match gives null, and
            // more than one makes SingleOrDefault throw.
            return listObjectCache.Get<ListProduct>().SingleOrDefault(p => p.ProductMasterId == MaterialId && p.ActiveVersion)?.DisplayValue;
        }

        // Any material type other than the three handled above is rejected here.
        throw new ArgumentException();
    }
}
