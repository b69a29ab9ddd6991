/*
 * One ingredient's entry in a price list: price value, fixed cost, minimum and maximum, each
 * nullable so an unset figure stays null and is not read as zero.
 */
namespace Bestmix.Domain.Dtos.Multiblend.Models
{
    public class RecipeMultiblendIngredientPricelistValueRowModel
    {
        public RecipeMultiblendIngredientPricelistValueRowModel()
        {
        }

        public int IngredientPricelistId { get; set; }
        public int IngredientId { get; set; }
        public double? Value { get; set; }
        public double? FixedCostValue { get; set; }
        public double? Minimum { get; set; }
        public double? Maximum { get; set; }
    }
}
