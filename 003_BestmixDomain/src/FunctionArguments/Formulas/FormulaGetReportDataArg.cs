/*
 * Carries everything a report data request needs: report definition ids, data source categories to
 * exclude, the customer and site, ingredient ids, and optional ids for the recipe, product, animal
 * type and the nutrient, allergen and claim selection tables.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class FormulaGetReportDataArg : CustomFunctionArgument
    {
        /// <summary>
        /// The constructor takes thirteen positional parameters, several of the same int? type.
        /// allergenSelectionTableForRecipeId comes before allergenSelectionTableId here, although
        /// the properties list them the other way round. Callers must follow this parameter order,
        /// because a swap still compiles.
        /// </summary>
        public FormulaGetReportDataArg(List<int> reportDefinitionIds, HashSet<string> excludedDataSourceCategories, int customerId, int siteId, List<int> ingredientIds, int? recipeId, int? productId, int? nutrientSelectionTableId, int? nutrientSelectionTableForIngredientId, int? animalTypeId, int? allergenSelectionTableForRecipeId, int? allergenSelectionTableId, int? claimSelectionTableId)
        {
            ReportDefinitionIds = reportDefinitionIds;
            ExcludedDataSourceCategories = excludedDataSourceCategories;
            CustomerId = customerId;
            SiteId = siteId;
            IngredientIds = ingredientIds;
            RecipeId = recipeId;
            ProductId = productId;
            NutrientSelectionTableId = nutrientSelectionTableId;
            NutrientSelectionTableForIngredientId = nutrientSelectionTableForIngredientId;
            AnimalTypeId = animalTypeId;
            AllergenSelectionTableForRecipeId = allergenSelectionTableForRecipeId;
            AllergenSelectionTableId = allergenSelectionTableId;
            ClaimSelectionTableId = claimSelectionTableId;
        }

        /// <summary>
        /// All setters are private, so every value comes from the constructor. For an int? id, null
        /// means it was not supplied.
        /// </summary>
        public List<int> ReportDefinitionIds { get; private set; }
        
        public HashSet<string> ExcludedDataSourceCategories { get; private set; }

        public int CustomerId { get; private set; }

        public int SiteId { get; private set; }

        public List<int> IngredientIds { get; private set; }

        public int? RecipeId { get; private set; }

        public int? ProductId { get; private set; }

        public int? NutrientSelectionTableId { get; private set; }

        public int? NutrientSelectionTableForIngredientId { get; private set; }

        public int? AnimalTypeId { get; private set; }

        public int? AllergenSelectionTableId { get; private set; }
        
        public int? AllergenSelectionTableForRecipeId { get; private set; }

        public int? ClaimSelectionTableId { get; private set; }
    }
}
