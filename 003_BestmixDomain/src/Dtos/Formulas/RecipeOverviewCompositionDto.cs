/*
 * A flat row describing one material in a recipe's composition, with an optional ingredient or
 * sub-formula id and a nullable percentage and ingoing weight.
 */
namespace Bestmix.Domain.Dtos.Formulas
{
    public class RecipeOverviewCompositionDto
    {
        /// <summary>
        /// isHistoricalProduct is false when omitted. HierarchicalKey, ParentHierarchicalKey and
        /// IngredientOverlayDescription are not constructor parameters, so they stay null until set
        /// afterwards.
        /// </summary>
        public RecipeOverviewCompositionDto(int recipeId, int materialId, string materialType, int? ingredientId, int? subFormulaId, double? percentage, double? ingoingWeight, bool isHistoricalProduct = false)
        {
            RecipeId = recipeId;
            MaterialId = materialId;
            MaterialType = materialType;
            IngredientId = ingredientId;
            SubFormulaId = subFormulaId;
            Percentage = percentage;
            IngoingWeight = ingoingWeight;
            IsHistoricalProduct = isHistoricalProduct;
        }

        public int RecipeId { get; set; }
        public int MaterialId { get; set; }
        public string MaterialType { get; set; }
        public int? IngredientId { get; set; }
        public int? SubFormulaId { get; set; }
        public double? Percentage { get; set; }
        public double? IngoingWeight { get; set; }
        public string HierarchicalKey { get; set; }
        public string ParentHierarchicalKey { get; set; }
        public string IngredientOverlayDescription { get; set; }
        public bool IsHistoricalProduct { get; set; }
    }
}
