/*
 * A flat result row pairing a recipe and a nutrient with a constraint type name, a value and its
 * bounds. Every numeric field is double?, so an absent minimum, maximum, limit or target stays
 * null rather than becoming zero.
 */
namespace Bestmix.Domain.Dtos.Formulas
{
    public class RecipeOverviewAnalysisAndNutrientConstraintDto
    {
        public RecipeOverviewAnalysisAndNutrientConstraintDto()
        { }

        public int RecipeId { get; set; }
        public int NutrientId { get; set; }
        public string ConstraintTypeName { get; set; }
        public double? Value { get; set; }
        public double? Minimum { get; set; }
        public double? Maximum { get; set; }
        public double? LowerLimit { get; set; }
        public double? UpperLimit { get; set; }
        public double? Target { get; set; }
    }
}
