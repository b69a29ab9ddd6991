/*
 * Prepares the formula data of a multiblend dimension in phases that are gated by each formula's
 * InitializationPhase dirty flags. Loading attaches composition blobs, aligns compositions with
 * constraints, and builds a material tree per main recipe. It stores these trees and the
 * included-recipe mappings in the shared dimension data, then runs the optimization phase. The
 * optimization phase reads those trees to pull in dependent recipes, normalizes amounts and
 * constraints, and clears the optimization flag. The two consumption entry points refuse any
 * selected formula whose optimization flag is still dirty, so optimization must run before
 * consumption.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.Backend;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Tracking;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Trackers.Multiblend;
using Bestmix.Business.Helpers;
using Bestmix.Business.SharedFunctionExecutors;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework;
using Jaldatia.EquationKeywordParser;
using Bestmix.Reporting.Reports;

namespace Bestmix.Business.Helpers.Multiblend;

public sealed partial class FormulaDataHelper
{
	private readonly IBestmixSharedBusinessServices _businessServices;
	private readonly FormulaDataVisualValuesHelper _visualValuesHelper;
	private readonly FormulaDataCalculateCompositionAmountsHelper _formulaDataCalculateCompositionAmountsHelper;
	/// <summary>
	/// Read once in the constructor. Construction fails when the setting is missing, so this field
	/// always holds the configured id.
	/// </summary>
	private readonly int _systemNutrientDryMatterId;

	public FormulaDataHelper(IBestmixSharedBusinessServices businessServices, FormulaDataVisualValuesHelper visualValuesHelper = null)
	{
		_businessServices = businessServices;
		// When no helper is supplied, one is built from the same services. That instance is then
		// handed to the composition amounts helper on the next line.
		_visualValuesHelper = visualValuesHelper ?? new FormulaDataVisualValuesHelper(_businessServices);
		_formulaDataCalculateCompositionAmountsHelper = new FormulaDataCalculateCompositionAmountsHelper(_businessServices, _visualValuesHelper);

		// The check has to run before the read below, because GetValueOrDefault would otherwise
		// turn a missing setting into 0.
		if (!_businessServices.ApplicationSettings.SystemNutrientDryMatterId.HasValue)
		{
			throw new ArgumentNullException(nameof(_businessServices.ApplicationSettings.SystemNutrientDryMatterId));
		}

		_systemNutrientDryMatterId = _businessServices.ApplicationSettings.SystemNutrientDryMatterId.GetValueOrDefault();
	}

	/// <summary>
	/// Called with the recipes loaded for one dimension. Every step mutates the passed FormulaData
	/// objects and dimensionFormulaRelatedData in place, and it ends by running the optimization
	/// phase for the main recipes.
	/// </summary>
	public async Task InitializeRecipeModelsFromLoadedResults
	(
		RecipeMultiblend recipeMultiblend,
		List<FormulaData> recipes,
		int dimensionId,
		Dictionary<int, string> compositionBlobsByRecipeId,
		IDictionary<int, NorrorelTypedId> activeProductTypedIdByProductMasterId,
		IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId,
		RecipeMultiblendFormulaRelatedData globalFormulaRelatedData,
		RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData
	)
	{
		using (new StopWatchTimer("InitializeRecipeModelsFromLoadedResults", NorrorelTrackCategory.Multiblend, null))
		{
			// An empty recipe list does nothing at all, and the optimization phase is skipped too.
			if (recipes.Any())
			{
				await PreInitializeFormulas(recipes, _businessServices);

				var mapper = new RecipeMultiblendDimensionHelper(recipeMultiblend);

				int? mappedDimensionId = mapper.GetMappedDimensionId(dimensionId);

				foreach (var item in recipes)
				{
					if (item.HasIncludedMaster)
					{
						// Replace RecipeId with recipeId from dictionary
						int recipeId = item.IsMainFormula ? item.Id : dimensionFormulaRelatedData.MainRecipeIdsForIncludedRecipeId.GetValueForKey(item.Id).First();

						RecipeMultiblendDataHelper.ReplaceActiveProductsWithTheirProductMasterForFormula
						(
							NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, recipeId),
							item.Model.TypedId,
							item,
							activeProductTypedIdByProductMasterId,
							dimensionFormulaRelatedData
						);
					}

					// Clear out included recipes that we know aren't present anymore
					if (dimensionFormulaRelatedData.MainRecipeIdsForIncludedRecipeId.ContainsKey(item.Id))
					{
						// All three included-recipe mappings are dropped together for this id, so
						// they never disagree about it.
						dimensionFormulaRelatedData.MainRecipeIdsForIncludedRecipeId.TryRemove(item.Id, out _);
						dimensionFormulaRelatedData.MainRecipeIdsForOptimizableIncludedRecipeId.TryRemove(item.Id, out _);
						dimensionFormulaRelatedData.TypedIdMappingForOwnLevelOfIncludedRecipeId.TryRemove(item.Id, out _);
					}

					// Set composition blob
					string compositionValueCollectionJson = compositionBlobsByRecipeId.GetValueForKey(item.Id);

					// A recipe with no stored blob gets an empty collection, so
					// CompositionOverride is never left null by this loop.
					CompositionValueCollection compositionCollection =
						compositionValueCollectionJson != null
							? compositionValueCollectionJson.FromJson<CompositionValueCollection>()
							: new CompositionValueCollection();

					item.Model.CompositionOverride = compositionCollection;

					// We dont trust the backend regarding constraintsts/composition anymore
					SyncMaterialCollections(item);
				}

				// With material data cached for included formulas, recipe typed ids are stripped
				// from every included product's set of main formulas in this dimension. Other
				// typed ids in those sets are kept.
				if (globalFormulaRelatedData.MultiblendMaterialsCache.CacheMaterialDataForIncludedFormulas)
				{
					// Clear out recipes for all dimensions because recipes are already cached
					foreach (var item in dimensionFormulaRelatedData.MainFormulaTypedIdsForIncludedProductId)
					{
						item.Value.RemoveWhere(mainFormulaTypedId => mainFormulaTypedId.IsRecipe());
					}
				}

				// Only main recipes go on to the optimization phase. Their included recipes are
				// added there from the material trees built in the loop below.
				var mainRecipes = recipes.Where(recipe => recipe.Model.IsMainRecipe).ToList();

				foreach (var item in recipes.Where(recipe => recipe.Model.IsMainRecipe))
				{
					// Build MaterialTree/Node structure
					MaterialTree materialTree = FormulaDataMaterialTreeHelper.BuildTreeFromComposition
					(
						item, 
						activeProductTypedIdByProductMasterId, 
						formulasByTypedId, 
						_businessServices.Context.Permissions
					);

					// Stored per main formula typed id. InitializeRecipeModelsForOptimization
					// reads this tree back to find the recipes a main formula depends on.
					dimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId[item.Model.TypedId] = materialTree;

					// Included materials
					FormulaDataMaterialTreeHelper.SyncFormulaRelatedDataWithMainAndIncludedRecipes
					(
						materialTree,
						item,
						formulasByTypedId,
						globalFormulaRelatedData,
						dimensionFormulaRelatedData,
						dimensionId
					);

					FormulaDataMaterialTreeHelper.PostProcessMaterialTree
					(
						materialTree,
						item,
						recipeMultiblend,
						mappedDimensionId,
						activeProductTypedIdByProductMasterId,
						formulasByTypedId,
						dimensionFormulaRelatedData,
						_businessServices.ApplicationSettings.SaveMainConstraintsWithSubrecipe,
						_businessServices.ApplicationSettings.UseRecipeVersions
					);

					// Replace ActiveProducts with their ProductMaster again for our main recipe only,
					// it's included dependencies got resolved before
					if (item.HasIncludedMaster)
					{
						// Runs after the tree has been post-processed, so the tree work sees
						// product masters while the main recipe ends up with active products
						// again.
						RecipeMultiblendDataHelper.ReplaceProductMastersWithTheirActiveProductForMainFormula
						(
							item,
							activeProductTypedIdByProductMasterId,
							dimensionFormulaRelatedData,
							formulasByTypedId
						);
					}

					// Includedd products (optimizable)
					FormulaDataMaterialTreeHelper.SyncFormulaRelatedDataWithIncludedProducts(materialTree, item, globalFormulaRelatedData, dimensionFormulaRelatedData);
				}

				await InitializeRecipeModelsForOptimization(recipeMultiblend, mainRecipes, formulasByTypedId, globalFormulaRelatedData, dimensionFormulaRelatedData);
			}
		}
	}

	// NOTE: SHOULD NOT!!!! BE USED FOR ANOTHER DIMENSIONS THAN THE CURRENT 
	private static bool SyncMaterialCollections(FormulaData recipe)
	{
		bool changed = false;

		var constraintTypedIds = recipe.MaterialConstraints.Select(x => x.MaterialTypedId)
			.ToHashSet();

		var compositionTypedIds = recipe.Composition.Select(x => x.MaterialTypedId)
			.ToHashSet();

		if (compositionTypedIds.Except(constraintTypedIds).Any())
		{
			// Removal runs first, so the later Add never sees entries that lack a constraint.
			recipe.Composition.RemoveAll(x => !constraintTypedIds.Contains(x.MaterialTypedId));

			changed = true;
		}

		var neededConstraintTypedIds = constraintTypedIds.Except(compositionTypedIds)
			.ToList();

		if (neededConstraintTypedIds.Any())
		{
			neededConstraintTypedIds.ForEach(constraintTypedId =>
			{
				recipe.Composition.Add(new CompositionValue(constraintTypedId, false)
				{
					AmountBaseName = BestmixAmountBase.Percentage.Name
				});
			});

			changed = true;
		}

		return changed;
	}

	/// <summary>
	/// Handles only the formulas still dirty for the optimization phase. It can be called directly
	/// or at the end of loading.
	/// </summary>
	public async Task InitializeRecipeModelsForOptimization
	(
		RecipeMultiblend recipeMultiblend,
		List<FormulaData> formulas,
		IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId,
		RecipeMultiblendFormulaRelatedData globalFormulaRelatedData,
		RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData
	)
	{
		using (new StopWatchTimer("InitializeRecipeModelsForOptimization", NorrorelTrackCategory.Multiblend, null))
		{
			// Non-main formulas are always eligible. Main formulas are eligible only when valid.
			var formulasToInitialize = formulas.Where(x =>
			{
				// We dont need to initialize optimization for invalid main formulas. (Always Workspace recipe)
				return (x.IsValidMainFormula || !x.IsMainFormula) 
					&& x.InitializationPhase.IsDirty(FormulaInitializationPhase.Optimization);
			}).ToList();

			if (formulasToInitialize.Any())
			{
				var mainFormulasToInitialize = formulasToInitialize.Where(x => x.IsMainFormula).ToList();

				// Assumes the material tree for each such main formula is already in
				// MaterialTreeByMainFormulaTypedId.
				if (mainFormulasToInitialize.Any(mainFormula => mainFormula.HasIncludedRecipes))
				{
					// Make sure we have all the dependent recipes in our formulasToInitialize, let's look them up from their related data
					HashSet<NorrorelTypedId> existingTypedIds = formulasToInitialize.Select(x => x.Model.TypedId).ToHashSet();

					var formulaDependencies = mainFormulasToInitialize.Where(mainFormula => mainFormula.HasIncludedRecipes)
						.SelectMany(mainFormula =>
						{
							// Collects recipe typed ids from the tree that are not already
							// selected. Distinct keeps a recipe shared by several main formulas
							// from being added twice.
							return dimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(mainFormula.Model.TypedId)
								.GetMaterialTypedIds()
								.Where(typedId => typedId.IsRecipe() && !existingTypedIds.Contains(typedId));
						})
						.Distinct()
						.Select(typedId => formulasByTypedId.GetValueForKey(typedId))
						// No need to fire up initializing if already been done
						.Where(x => x.InitializationPhase.IsDirty(FormulaInitializationPhase.Optimization));

					// Add with their depeneded ordered sequence
					formulasToInitialize.AddRange(formulaDependencies);
				}

				// Must come here since we updated the original list adding in dependencies
				foreach (FormulaData item in formulasToInitialize)
				{
					// The evaporation factor is set on the added dependencies as well, ahead of
					// pre-initialization.
					item.Model.EvaporationFactor = EvaporationFactor(item);
				}

				await PreInitializeFormulas(formulasToInitialize, _businessServices);

				// Main formulas are switched from recipe amounts to amounts, and the other
				// formulas the opposite way.
				ConvertAmountRecipeToAmount(mainFormulasToInitialize);
				ConvertAmountToAmountRecipe(formulasToInitialize.Where(x => !x.IsMainFormula));

				CleanupReferenceNutrientConstraints(formulasToInitialize);
				CleanupReferenceExternalConstraints(formulasToInitialize);
				CleanupUnusedMaterials(mainFormulasToInitialize, dimensionFormulaRelatedData, formulasByTypedId);

				await VisualizeCosts(formulasToInitialize);

				await ApplyProductionProperties
				(
					mainFormulasToInitialize,
					globalFormulaRelatedData,
					dimensionFormulaRelatedData,
					formulasByTypedId
				);

				// The flag is cleared only after every step has finished. If a step throws, the
				// formulas stay dirty and are picked up again on the next call.
				formulasToInitialize.ForEach(x => x.InitializationPhase.ClearDirty(FormulaInitializationPhase.Optimization));
			}
		}
	}

	/// <summary>
	/// Consumption phase for main recipes that take part in the current dimension's forecast.
	/// Recipes that do not take part, are invalid, or are already clean are skipped.
	/// </summary>
	public async Task InitializeRecipeModelsConsumption
	(
		RecipeMultiblend recipeMultiblend,
		int currentDimensionId,
		List<FormulaData> mainFormulas,
		ForecastList forecastList,
		IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId,
		RecipeMultiblendFormulaRelatedData globalFormulaRelatedData,
		RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData,
		IDictionary<int, ExternalConstraint> externalConstraintsById,
		Dictionary<int, INutrient> nutrientsById
	)
	{
		using var stopWatch = new StopWatchTimer("InitializeRecipeModelsConsumption", NorrorelTrackCategory.Multiblend, null);

		// The whole list is rejected if any entry is not a main formula, even though
		// non-participating entries would be filtered out anyway.
		if (mainFormulas.Any(x => !x.IsMainFormula))
		{
			throw new InvalidOperationException($"{nameof(InitializeRecipeModelsConsumption)} invoked on a formula that is not a main formula from within Multiblend");
		}

		var forecastHelper = new MultiblendForecastHelper(recipeMultiblend, forecastList);

		var recipeIdsThatParticipate = forecastHelper.GetMainRecipeIdsThatParticipate(currentDimensionId, onLoad: false, optimizationOnly: false);

		var formulasToInitialize = mainFormulas.Where(x =>
		{
			return recipeIdsThatParticipate.Contains(x.RecipeId)
				&& x.IsValidMainFormula &&
				x.InitializationPhase.IsDirty(FormulaInitializationPhase.Consumption);
		}).ToList();

		// Enforces the phase order: only formulas whose optimization phase has already been
		// cleared may be initialized for consumption.
		if (formulasToInitialize.Any(x => x.InitializationPhase.IsDirty(FormulaInitializationPhase.Optimization)))
		{
			throw new InvalidOperationException($"{nameof(InitializeRecipeModelsConsumption)} invoked on a formula that doesn't have FormulaInitializationPhase Optimization");
		}

		await InitializeConsumption
		(
			recipeMultiblend,
			formulasToInitialize,
			formulasByTypedId,
			globalFormulaRelatedData,
			dimensionFormulaRelatedData,
			externalConstraintsById,
			nutrientsById,
			stopWatch
		);
	}

	/// <summary>
	/// Same consumption phase for fixed main formulas, but without the forecast participation
	/// filter.
	/// </summary>
	public async Task InitializeFixedModelsConsumption
	(
		RecipeMultiblend recipeMultiblend,
		List<FormulaData> mainFormulas,
		IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId,
		RecipeMultiblendFormulaRelatedData globalFormulaRelatedData,
		RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData,
		IDictionary<int, ExternalConstraint> externalConstraintsById,
		Dictionary<int, INutrient> nutrientsById
	)
	{
		using var stopWatch = new StopWatchTimer("InitializeFixedModelsConsumption", NorrorelTrackCategory.Multiblend, null);

		// Each formula must be a main formula that is a product, fixed, or manual. Otherwise the
		// whole call is rejected before any work is done.
		if (mainFormulas.Any(x => !x.IsMainFormula || (!x.IsProduct && !x.IsFixed && !x.IsManual)))
		{
			throw new InvalidOperationException($"{nameof(InitializeFixedModelsConsumption)} invoked on a formula that is not a main fixed formula from within Multiblend");
		}

		// Invalid formulas and formulas already clean for consumption are skipped silently.
		var formulasToInitialize = mainFormulas.Where(x => x.IsValidMainFormula && x.InitializationPhase.IsDirty(FormulaInitializationPhase.Consumption)).ToList();

		// Enforces the same phase order as for recipes: the optimization phase must already have
		// been cleared.
		if (formulasToInitialize.Any(x => x.InitializationPhase.IsDirty(FormulaInitializationPhase.Optimization)))
		{
			throw new InvalidOperationException($"{nameof(InitializeFixedModelsConsumption)} invoked on a formula that doesn't have FormulaInitializationPhase Optimization");
		}

		await InitializeConsumption
		(
			recipeMultiblend,
			formulasToInitialize,
			formulasByTypedId,
			globalFormulaRelatedData,
			dimensionFormulaRelatedData,
			externalConstraintsById,
			nutrientsById,
			stopWatch
		);
	}
}
