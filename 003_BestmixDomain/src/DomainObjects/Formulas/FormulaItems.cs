using System.Collections.Generic;

namespace Bestmix.Domain.DomainObjects.Formulas
{
    /// <summary>
    /// An item listed for a formula: an ingredient, an included recipe or a product.
    /// </summary>
    public abstract class FormulaItem
    {
    }

    public class FormulaItemCollection : List<FormulaItem>
    {
    }

    /// <summary>
    /// An ingredient item, identified by its material type and number (the material's id).
    /// </summary>
    public class IngredientFormulaItem : FormulaItem
    {
        public string MaterialTypeName { get; set; }

        public int MaterialNumber { get; set; }
    }

    public class RecipeFormulaItem : FormulaItem
    {
        public int Id { get; set; }
    }

    public class ProductFormulaItem : FormulaItem
    {
        public int Id { get; set; }
    }
}
