/*
 * Generates products for the wizard's current recipe through one server function call and stores
 * what comes back. CreateProducts reads the recipe, material tree and post-processing action rows
 * from SharedState, builds the argument list with PopulateGenerateProductArgs, serializes the main
 * recipe with its includes, and calls RecipePostProcessingGenerateProducts. On success it fills
 * the view model's compliance, rule, product master, template and pricelist fields, builds formula
 * caches, and then assigns the created products to the recipe. SharedState.Entity must be a
 * Recipe, since it is cast directly.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Tracking;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.PostProcessing;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.PostProcessing;
using Bestmix.Domain.FunctionArguments.Recipes;
using Bestmix.Domain.Helpers;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Wizard.CreateMultipleSitesProducts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
#nullable enable annotations
#pragma warning disable CS1591, CS0108, CS0114

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts
{
	public partial class ProductsViewModel : WizardExPageViewModelBase, IFormulaCompositionViewModelConductor<Product>, ICanHaveMultipleViews, IHasFieldErrors
	{
		/// <summary>
		/// Returns the RecipeId of every generate argument, not the ids of the created products. An
		/// empty result means either nothing was requested or nothing was created, and in both
		/// cases recipe.Products is reset to an empty collection.
		/// </summary>
		private async Task<IEnumerable<int>> CreateProducts()
		{
			Dictionary<NorrorelTypedId, List<NorrorelTypedId>> includeIds = default(Dictionary<NorrorelTypedId, List<NorrorelTypedId>>);
			Recipe recipe = (Recipe)SharedState.Entity;
			MaterialTree materialTree = SharedState.MaterialTree;
			List<GenerateProductArg> generateProductArgs = PopulateGenerateProductArgs();
			// Returning here skips the server call entirely, so none of the cached fields are
			// touched.
			if (generateProductArgs.IsNullOrEmpty())
			{
				recipe.Products = new OverwritableCollection<Product>();
				return Enumerable.Empty<int>();
			}
			// Only the recipe's own id goes into the main set. The include set starts empty, and
			// that same instance is later handed to BuildFormulaCachesForMainAndIncludes.
			HashSet<int> mainRecipeIds = new HashSet<int>();
			mainRecipeIds.Add(recipe.Id);
			HashSet<int> includeRecipeIds = new HashSet<int>();
			// This user setting decides whether rule values come from conditions. A missing value
			// means false; otherwise the stored JSON is parsed as a bool, so a stored "true" gives
			// true.
			NorrorelUserSettingKey orCreateUserTemplateKey = GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsFormula_ShowValuesOnEndProduct);
			string valueForKey = UserSettingsService.Data.GetValueForKey(orCreateUserTemplateKey.Name);
			bool ruleValuesFromConditions;
			if (valueForKey == null)
			{
				ruleValuesFromConditions = false;
			}
			else
			{
				ruleValuesFromConditions = valueForKey.FromJson<bool>();
			}
			string defaultConstraintTypeNameFromUserSettingsForFormula = BestmixFormulaMaterialConstraintType.GetDefaultConstraintTypeNameFromUserSettingsForFormula(recipe, UserSettingsService);
			int? customIngredientPricelistId;
			// The ingredient pricelist override is sent only when the recipe's pricelist source is
			// Dimension. For any other source, including a null name, the server gets null.
			if (!(recipe.PricelistSourceName == BestmixPricelistSource.Dimension.Name))
			{
				customIngredientPricelistId = null;
			}
			else
			{
				customIngredientPricelistId = recipe.IngredientPricelistIdOverride;
			}
			string serializedMainRecipe;
			using (NorrorelTracker.StartRequest("CreateProducts: CreateProducts Serialize mainRecipe"))
			{
				// includeIds is passed as out and is filled during serialization.
				serializedMainRecipe = RecipeSharedDomainPostProcessingHelper.SerializeMainRecipeWithIncludes(recipe, out includeIds);
			}
			List<RecipeDomainKeyWithIsActiveVersion> list = null;
			// Additional recipes are read only in multiple-sites mode, where SharedState must also
			// implement ISharedCreateProductsMultipleSites; otherwise null is sent.
			if (SharedState.IsMultipleSitesPostProcessing)
			{
				list = (from x in ((ISharedCreateProductsMultipleSites)SharedState).AdditionalRecipes
					select new RecipeDomainKeyWithIsActiveVersion(x.Id, x.Code, x.SiteId, x.CustomerId, x.ActiveVersion, x.FormulaMasterGuid)).ToList();
			}
			// Each flag is true when at least one action row asks to generate a label: this one
			// checks the main-level rows and the next checks the sub-level rows.
			bool linkActionsToProductOrMaterialAndPackagingType = SharedState.MainLevelActionRows.Any((PostProcessingActionRow r) => r.ProductLabelActionName == BestmixProductLabelAction.GenerateLabel.Name);
			bool linkActionsToProductOrMaterialAndPackagingType2 = SharedState.SubLevelActionRows.Any((PostProcessingActionRow r) => r.ProductLabelActionName == BestmixProductLabelAction.GenerateLabel.Name);
			bool calculateGHSForRecipe = Permissions.HasFeature(BestmixFeature.GHS);
			FunctionResponse response = await ExecuteFunction(ApiFunction.RecipePostProcessingGenerateProducts, recipe, new RecipePostProcessingGenerateProductsArg(new RecipeIdWithDefaultConstraintType(recipe.Id, defaultConstraintTypeNameFromUserSettingsForFormula), recipe.Id, mainRecipeIds, serializedMainRecipe, recipe.FormulaDimension?.DimensionId, materialTree.ToDTO(), includeRecipeIds, SharedState.ParticipatingRecipeNodeIds, SharedState.IsMultipleSitesPostProcessing, list, ruleValuesFromConditions, generateProductArgs, customIngredientPricelistId, linkActionsToProductOrMaterialAndPackagingType, linkActionsToProductOrMaterialAndPackagingType2, calculateGHSForRecipe));
			// A failed call throws with the server's reason and leaves recipe.Products and the
			// cached fields unchanged.
			if (!response.Success)
			{
				throw new NorrorelException(NorrorelExceptionCode.Internal, response.ReasonFailure);
			}
			RecipePostProcessingGenerateProductsResult recipePostProcessingGenerateProductsResult;
			using (NorrorelTracker.StartRequest("CreateProducts: CreateProducts Deserialize response"))
			{
				recipePostProcessingGenerateProductsResult = response.Result.Json.FromJson<RecipePostProcessingGenerateProductsResult>();
			}
			if (recipePostProcessingGenerateProductsResult.CreatedProducts.IsNullOrEmpty())
			{
				recipe.Products = new OverwritableCollection<Product>();
				return Enumerable.Empty<int>();
			}
			_activeComplianceFrameworks = recipePostProcessingGenerateProductsResult.ActiveComplianceFrameworks;
			_compendiumRulesWithConditions = recipePostProcessingGenerateProductsResult.CompendiumRulesWithConditions;
			// ToDictionary throws if the server returns two masters or two templates with the same
			// Id.
			_productMasterById = recipePostProcessingGenerateProductsResult.ProductMasters.ToDictionary((ProductMaster x) => x.Id);
			_productMasterTemplateById = recipePostProcessingGenerateProductsResult.ProductMasterTemplates.ToDictionary((ProductMasterTemplate x) => x.Id);
			_ingredientPricelistData = recipePostProcessingGenerateProductsResult.IngredientPricelistData;
			// Caches are built before the products are assigned, using the same argument list and
			// id sets that went into the request.
			BuildFormulaCachesForMainAndIncludes(recipe, generateProductArgs, mainRecipeIds, includeRecipeIds, recipePostProcessingGenerateProductsResult);
			recipe.Products = recipePostProcessingGenerateProductsResult.CreatedProducts;
			return from arg in generateProductArgs
				select arg.RecipeId;
		}
	}
}
