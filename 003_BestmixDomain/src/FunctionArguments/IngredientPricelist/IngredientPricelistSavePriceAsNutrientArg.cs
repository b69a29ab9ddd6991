using Norrorel.Framework.Core;
using Bestmix.Domain.CustomOperations;
using Bestmix.Domain.IOC;

namespace Bestmix.Domain.FunctionArguments.IngredientPricelist;

/// <summary>
/// Identifies the ingredient pricelist whose price is saved as a nutrient; this id is all it
/// carries.
/// </summary>
public class IngredientPricelistSavePriceAsNutrientArg : CustomFunctionArgument
{
    public IngredientPricelistSavePriceAsNutrientArg(int ingredientPricelistId)
    {
        IngredientPricelistId = ingredientPricelistId;
    }

    public int IngredientPricelistId { get; }
}
