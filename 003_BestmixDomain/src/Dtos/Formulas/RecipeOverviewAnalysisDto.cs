/*
 * One analysis value for a recipe and a nutrient, given both on dry matter and on product, either
 * of which may be null.
 */
namespace Bestmix.Domain.Dtos.Formulas
{
    public class RecipeOverviewAnalysisDto
    {
        public RecipeOverviewAnalysisDto()
        { }

        public int RecipeId { get; set; }
        public int NutrientId { get; set; }
        public double? ValueOnDryMatter { get; set; }
        public double? ValueOnProduct { get; set; }
    }
}
