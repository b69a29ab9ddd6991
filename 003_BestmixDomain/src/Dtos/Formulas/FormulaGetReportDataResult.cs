/*
 * Collects the settings read for a formula report: label nutrient ids, customer production
 * parameters, site rounding factors keyed by int, recipe and product production properties, and
 * five id selections for nutrients, ingredient nutrients, allergens, recipe allergens and claims.
 * It has no behavior beyond the constructor, which stores each argument by reference. The
 * parameterless constructor leaves every member null.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class FormulaGetReportDataResult
    {
        public List<int> NutrientPropertyLabelNutrientIds { get; set; }
        public MaterialProductionPropertiesCollection CustomerProductionParameters { get; set; }
        public Dictionary<int, ProductionProperties> SiteRoundingFactors { get; set; }
        public List<RecipeProductionProperty> RecipeProducionProperties { get; set; }
        public List<ProductProductionProperty> ProductProductionProperties { get; set; }
        public List<int> NutrientSelection { get; set; }
        public List<int> NutrientIngredientSelection { get; set; }
        public List<int> AllergenSelection { get; set; }
        public List<int> AllergenForRecipeSelection { get; set; }
        public List<int> ClaimSelection { get; set; }

        public FormulaGetReportDataResult() { }

        /// <summary>
        /// The parameter order differs from the property order: allergenForRecipeSelection comes
        /// before allergenSelection. Positional callers must pass the recipe allergen list ninth
        /// and the general allergen list tenth. RecipeProducionProperties keeps its spelling, which
        /// is what serialized names and callers depend on.
        /// </summary>
        public FormulaGetReportDataResult(List<int> nutrientPropertyLabelNutrientIds, 
            MaterialProductionPropertiesCollection customerProductionParameters, 
            Dictionary<int,ProductionProperties> siteRoundingFactors, 
            List<RecipeProductionProperty> recipeProductionProperties,
            List<ProductProductionProperty> productProductionProperties,
            List<int> nutrientSelection,
            List<int> nutrientIngredientSelection,
            List<int> allergenForRecipeSelection,
            List<int> allergenSelection,
            List<int> claimSelection)
        {
            this.NutrientPropertyLabelNutrientIds = nutrientPropertyLabelNutrientIds;
            this.CustomerProductionParameters = customerProductionParameters;
            this.SiteRoundingFactors = siteRoundingFactors;
            this.RecipeProducionProperties = recipeProductionProperties;
            this.ProductProductionProperties = productProductionProperties;
            this.NutrientSelection = nutrientSelection;
            this.NutrientIngredientSelection = nutrientIngredientSelection;
            this.AllergenForRecipeSelection = allergenForRecipeSelection;
            this.AllergenSelection = allergenSelection;
            this.ClaimSelection = claimSelection;
        }
    }
}
