/*
 * Pairs a product id and a nutrient id with an optional value.
 */
namespace Bestmix.Domain.Dtos.Formulas
{
    public class ProductAnalysisValueOnProductDto
    {
        public int ProductId { get; set; }
        public int NutrientId { get; set; }
        public double? ValueOnProduct { get; set; }
    }
}
