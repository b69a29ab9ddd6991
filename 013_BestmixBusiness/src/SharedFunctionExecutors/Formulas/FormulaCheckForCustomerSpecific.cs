/*
 * Reports whether a formula uses only materials that are not customer-specific, meaning every
 * checked item has CustomerId -1. The result is written into the incoming argument object, which
 * is echoed back. With no formula id in the argument, the executor's own entity is checked.
 * Otherwise a Recipe or Ration is loaded from the domain object cache, its included sub-recipes
 * are refreshed, and that formula is checked instead.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
	[ExecutesSharedFunction(nameof(FormulaCheckForCustomerSpecific))]
	public class FormulaCheckForCustomerSpecific : BestmixSharedFunctionExecutor<Domain.DomainObjects.Formulas.Formula>
	{
		public override async Task<FunctionResponse> Execute(FunctionArgument args)
		{
			// If the JSON gives null, a new argument object is used, so the property can be set
			// further down.
			FormulaCheckForCustomerSpecificArg customArg = args.Json.FromJson<FormulaCheckForCustomerSpecificArg>() ?? new FormulaCheckForCustomerSpecificArg();
			// A missing argument is treated as one without a formula id, so the entity itself is checked.
			if (customArg?.FormulaTypedId == null)
			{
				customArg.ContainsOnlyCustomerBaseMaterials = await CheckForCustomerSpecificMaterials(Entity);
			}
			else
			{
				Domain.DomainObjects.Formulas.Formula formula;
				// Only the Recipe and Ration domain types are handled; any other type name throws
				// NotImplementedException.
				if (customArg.FormulaTypedId.DomainTypeName == BestmixDomainType.Recipe.Name)
				{
					formula = await BusinessServices.DomainObjectCache.Cache<Recipe>(customArg.FormulaTypedId.Id, true);
				}
				else if (customArg.FormulaTypedId.DomainTypeName == BestmixDomainType.Ration.Name)
				{
					formula = await BusinessServices.DomainObjectCache.Cache<Ration>(customArg.FormulaTypedId.Id, true);
				}
				else
				{
					throw new NotImplementedException($"DomainType {customArg.FormulaTypedId.DomainTypeName} is not yet implemented.");
				}

				// This refresh has to come before the check, because
				// CheckForCustomerSpecificMaterials reads IncludedSubRecipes.
				await new FormulaUpdateIncludedSubRecipesHelper(BusinessServices).UpdateIncludedSubRecipes(formula);

				bool containsOnlyCustomerBaseMaterials = await CheckForCustomerSpecificMaterials(formula);
				customArg.ContainsOnlyCustomerBaseMaterials = containsOnlyCustomerBaseMaterials;
			}

			// The response returns the caller's own argument, with
			// ContainsOnlyCustomerBaseMaterials now filled in.
			return FunctionResponse.Ok().WithJsonObject(customArg);
		}

		/// <summary>
		/// Sub-recipes with Id -1 are skipped. The result is true only when every remaining
		/// sub-recipe, ingredient line and product line has CustomerId -1. All returns true on an
		/// empty set, so a formula with no sub-recipes, ingredients or products counts as true. One
		/// ingredient with CustomerId 12 makes the result false.
		/// </summary>
		private async Task<bool> CheckForCustomerSpecificMaterials(Domain.DomainObjects.Formulas.Formula formula)
		{
			var subRecipes = formula.IncludedSubRecipes.Where(x => x.Id != -1);
			var ingredients = formula.Composition.Where(x => x.IsIngredient);
			var ingredientIds = ingredients.Select(x => x.Id);
			var activeProducts = formula.Composition.Where(x => x.IsProduct);
			var activeProductIds = activeProducts.Select(x => x.Id);

			// These cache loads have to finish before the Get calls below read the same ids.
			await BusinessServices.ListObjectCache.CacheListObjects<ListIngredient>(ingredientIds);
			await BusinessServices.ListObjectCache.CacheListObjects<ListProduct>(activeProductIds);
			await BusinessServices.ListObjectCache.CacheListObjects<ListIngredientPricelist>(new List<int>() { formula.IngredientPricelistId.GetValueOrDefault() });

			var listIngredients = BusinessServices.ListObjectCache.Get<ListIngredient>(ingredientIds).ToList();
			var listProducts = BusinessServices.ListObjectCache.Get<ListProduct>(activeProductIds).ToList();
			var listIngredientPricelist = BusinessServices.ListObjectCache.Get<ListIngredientPricelist>(formula.IngredientPricelistId.GetValueOrDefault());

			// Each composition line is matched to its list object by id and kept in composition
			// order, so a material that appears on two lines is checked twice.
			var ingredientListObjects = ingredients.Select(compositionValue => listIngredients.FirstOrDefault(x => x.Id == compositionValue.Id)).ToList();

			var productListObjects = activeProducts.Select(compositionValue => listProducts.FirstOrDefault(x => x.Id == compositionValue.Id)).ToList();

			return subRecipes.All(x => x.CustomerId == -1) && ingredientListObjects.All(x => x.CustomerId == -1) && productListObjects.All(x => x.CustomerId == -1);
		}
    }
}
