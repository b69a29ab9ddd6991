/*
 * Collects the filters for fetching formula report data. These are report definition ids, excluded
 * data source categories, id lists for customers, sites, ingredients, recipes, formulas and animal
 * types, and optional ids for nutrient, allergen and claim selection tables.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class FormulasGetReportDataArg : CustomFunctionArgument
	{
		/// <summary>
		/// No argument is validated or copied, so null lists and the caller's own list instances
		/// are stored as they are.
		/// </summary>
		public FormulasGetReportDataArg(List<int> reportDefinitionIds, HashSet<string> excludedDataSourceCategories, List<int> customerIds, List<int> siteIds, List<int> ingredientIds, List<int> recipeIds, List<int> formulaIds, int? nutrientSelectionTableId, int? nutrientSelectionTableForIngredientId, List<int> animalTypeIds, int? allergenSelectionTableForRecipeId, int? allergenSelectionTableId, int? claimSelectionTableId)
		{
			ReportDefinitionIds = reportDefinitionIds;
			ExcludedDataSourceCategories = excludedDataSourceCategories;
			CustomerIds = customerIds;
			SiteIds = siteIds;
			IngredientIds = ingredientIds;
			RecipeIds = recipeIds;
			FormulaIds = formulaIds;
			NutrientSelectionTableId = nutrientSelectionTableId;
			NutrientSelectionTableForIngredientId = nutrientSelectionTableForIngredientId;
			AnimalTypeIds = animalTypeIds;
			AllergenSelectionTableForRecipeId = allergenSelectionTableForRecipeId;
			AllergenSelectionTableId = allergenSelectionTableId;
			ClaimSelectionTableId = claimSelectionTableId;
		}

		/// <summary>
		/// Private setters mean the constructor is the only place these values are set.
		/// </summary>
		public List<int> ReportDefinitionIds { get; private set; }
		/// <summary>
		/// As a HashSet, this holds each category name at most once and supports fast membership
		/// checks.
		/// </summary>
		public HashSet<string> ExcludedDataSourceCategories { get; private set; }
		public List<int> CustomerIds { get; private set; }
		public List<int> SiteIds { get; private set; }
		public List<int> IngredientIds { get; private set; }
		public List<int> RecipeIds { get; private set; }
		public List<int> FormulaIds { get; private set; }
		/// <summary>
		/// Each selection table id is nullable, so null can be passed when no table is given.
		/// </summary>
		public int? NutrientSelectionTableId { get; private set; }
		public int? NutrientSelectionTableForIngredientId { get; private set; }
		public List<int> AnimalTypeIds { get; private set; }
		public int? AllergenSelectionTableForRecipeId { get; private set; }
		public int? AllergenSelectionTableId { get; private set; }
		public int? ClaimSelectionTableId { get; private set; }
	}
}
