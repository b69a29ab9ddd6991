/*
 * Wrapper for a recipe price calculation equation run, listing price rows plus one set of
 * processed recipe ids and another of recipe ids without an active product.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Equations
{
    public class RecipePriceCalculationEquationResultWrapper : EquationResultWrapper
    {
        public List<RecipePriceCalculationEquationPrice> RecipePriceCalculationEquationPrices { get; set; }
        public HashSet<int> ProcessedRecipeIds { get; set; }
        public HashSet<int> RecipeIdsWithoutActiveProduct { get; set; }
    }

    /// <summary>
    /// Each row links a recipe pricelist, a recipe and a product master by id and holds three
    /// optional prices, where null means no value rather than zero.
    /// </summary>
    public class RecipePriceCalculationEquationPrice
    {
        public int RecipePricelistId { get; set; }
        public int RecipeId { get; set; }
        public int ProductMasterId { get; set; }
        public double? EquationPrice { get; set; }
        public double? PricelistPrice { get; set; }
        public double? WdsPrice { get; set; }
    }
}
