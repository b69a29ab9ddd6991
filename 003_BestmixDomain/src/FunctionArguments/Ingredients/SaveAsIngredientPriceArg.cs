/*
 * Immutable argument for saving a price as an ingredient price. It holds a new-ingredient flag, a
 * nullable price, the pricelist id, a price save mode string and an optional overlay type id, all
 * fixed at construction.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Ingredients;

public class SaveAsIngredientPriceArg : CustomFunctionArgument
{
    public SaveAsIngredientPriceArg(bool isNewIngredient, double? price, int ingredientPriceListId, string savePriceMode, int? overlayTypeId)
    {
        IsNewIngredient = isNewIngredient;
        Price = price;
        IngredientPriceListId = ingredientPriceListId;
        SavePriceMode = savePriceMode;
        OverlayTypeId = overlayTypeId;
    }

    public bool IsNewIngredient { get; }


    public double? Price { get; }


    public int IngredientPriceListId { get; }


    public string SavePriceMode { get; }


    public int? OverlayTypeId { get; }
}
