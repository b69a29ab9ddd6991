/*
 * One composition row for a formula. It carries nullable ids for dimension, sub-recipe,
 * ingredient, product master and sub-product, each null when the row lacks it, plus a concentrate
 * flag.
 */
namespace Bestmix.Domain.Dtos.Formulas
{
    public class FormulaReadCompositionRow
    {
        public int? DimensionId { get; set; }
        public int FormulaId { get; set; }
        public int? SubRecipeId { get; set; }
        public int? IngredientId { get; set; }
        public int? ProductMasterId { get; set; }
        public int? SubProductId { get; set; }
        public bool IsConcentrate { get; set; }
    }
}
