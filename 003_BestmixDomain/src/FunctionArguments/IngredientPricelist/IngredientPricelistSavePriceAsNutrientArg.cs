/*
 * Immutable argument holding the id of the ingredient pricelist whose price is to be saved as a
 * nutrient.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.IngredientPricelist;

public class IngredientPricelistSavePriceAsNutrientArg : CustomFunctionArgument
{
    public IngredientPricelistSavePriceAsNutrientArg(int ingredientPricelistId)
    {
        IngredientPricelistId = ingredientPricelistId;
    }

    public int IngredientPricelistId { get; }
}
