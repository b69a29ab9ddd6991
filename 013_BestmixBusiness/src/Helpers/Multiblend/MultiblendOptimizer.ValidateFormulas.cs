/*
 * Prepares and checks one multiblend optimization run against the instance state in
 * _recipeMultiblend, _sharedState and _businessServices. The clear methods reset consumption,
 * cost, price and status values left on the project's constraints and formulas. ValidateFormulas
 * runs a chain of recipe checks and puts per-formula messages in result.FormulaErrors;
 * project-level problems go in result.GlobalResult. It also calls ApplyConstraints and uses two of
 * the flags it returns. Other methods rebuild material constraints for dimension -1 and pick the
 * formulas to optimize by joining forecasts with a dimension's main formulas.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Optimization;
using System.Collections.Concurrent;
using System.Text.Json;

namespace Bestmix.Business.Helpers.Multiblend
{
	public partial class MultiblendOptimizer
	{
		/// <summary>
		/// Builds a new outer dictionary whose only key is the recipe's CustomerId and stores the
		/// given site/price-list cache under it. The inner cache is a reference type, so the caller
		/// and the new wrapper share the same object. TryAdd on the freshly created empty
		/// dictionary always succeeds.
		/// </summary>
		private static ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>>> PricesCacheByCustomerSiteAndPriceListId(RecipeMultiblend recipeMultiblend, ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>> pricesCacheBySiteAndPriceListId)
		{
			ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>>> pricesCache = [];
			pricesCache.TryAdd(recipeMultiblend.CustomerId, pricesCacheBySiteAndPriceListId);
			return pricesCache;
		}

		/// <summary>
		/// Consumption is reset only on material and consolidated constraints, and the lower and
		/// upper prices only on material constraints; external constraints lose just their cost
		/// fields.
		/// </summary>
		private void ClearPreviousGlobalData()
		{
			_recipeMultiblend.MaterialConstraints.ForEach(delegate (FormulaProjectMaterialConstraint x)
			{
				x.Consumption = 0.0;
				x.CostUnit = (x.CostFrom = (x.CostTill = null));
				x.LowerPrice = (x.UpperPrice = null);
			});
			_recipeMultiblend.ConsolidatedMaterialConstraints.ForEach(delegate (FormulaProjectConsolidatedMaterialConstraint x)
			{
				x.Consumption = 0.0;
				x.CostUnit = (x.CostFrom = (x.CostTill = null));
			});
			_recipeMultiblend.ExternalMaterialConstraints.ForEach(delegate (FormulaProjectExternalMaterialConstraint x)
			{
				x.CostUnit = (x.CostFrom = (x.CostTill = null));
			});
		}

		/// <summary>
		/// A null mappedDimensionId matches formulas whose DimensionId is null.
		/// VisualSingleblendPrice is cleared only when clearSingleblend is set;
		/// VisualMultiblendPrice is always cleared for a formula that is reset and has formula
		/// data.
		/// </summary>
		private void ClearPreviousDimensionData(int? mappedDimensionId, RecipeMultiblendDimensionData dimensionData, bool onlyMultiblend, bool clearSingleblend)
		{
			_recipeMultiblend.Formulas.Where((FormulaProjectFormula x) => x.DimensionId == mappedDimensionId).ForEach(delegate (FormulaProjectFormula x)
			{
				// With onlyMultiblend set, formulas typed as any other optimization type keep
				// their status and prices; untyped formulas are still reset.
				if (!onlyMultiblend || x.OptimizationTypeName == null || x.OptimizationTypeName == BestmixMultiblendOptimizationType.Multiblend.Name)
				{
					x.OptimizationStatusName = BestmixFormulaOptimizationStatus.Loaded.Name;
					FormulaData? valueForKey = dimensionData.Formulas.GetValueForKey(x.FormulaTypedId);
					if (valueForKey != null)
					{
						if (clearSingleblend)
						{
							valueForKey.VisualSingleblendPrice = null;
						}
						valueForKey.VisualMultiblendPrice = null;
					}
				}
			});
		}

		private void ValidateFormulas(bool hasFeatureMultiblendGold, bool hasFeatureIntegerOptimization, RecipeMultiblendDimensionData dimensionData, int? mappedDimensionId, List<MultiblendFormula> formulas, RecipeMultiblendOptimizationResult result)
		{
			// Keyed by EntityId; ToDictionary throws if two formulas share one.
			Dictionary<int, FormulaProjectFormula> projectFormulaByMainRecipeId = formulas.Select((MultiblendFormula x) => x.FormulaProjectFormula).ToDictionary((FormulaProjectFormula x) => x.EntityId);
			List<FormulaData> formulaDataList = (from x in dimensionData.Formulas.Values
				where x.Model.IsMainRecipe
				select x).ToList();
			// Matches each main recipe's FormulaData.Id against the EntityId keys, so only main
			// recipes that are among the passed formulas are kept.
			List<FormulaData> mainRecipesFormulaData = formulaDataList.Where((FormulaData x) => projectFormulaByMainRecipeId.ContainsKey(x.Id)).ToList();
			// Only the first three checks set this flag; the later checks add messages without
			// setting it. The flag is read only to suppress the no-recipes message further down.
			bool hasFormulaErrors = false;
			List<Bestmix.Domain.Dtos.FormulaMessageRow> messages;
			bool mainRecipeStateIsOk = RecipeMultiblendDataHelper.ValidateMainRecipesCompositionState(mainRecipesFormulaData, dimensionData, BestmixToken.ErrMsg_OptimizeManualMainHasOptimizableSub, out messages);
			if (!mainRecipeStateIsOk)
			{
				hasFormulaErrors = true;
				result.FormulaErrors.AddRange(messages);
			}
			// The materials check runs only when the composition check passed, so at most one of
			// these two sets of messages is added.
			if (mainRecipeStateIsOk && !RecipeMultiblendDataHelper.ValidateAllRecipesHaveMaterials(formulaDataList, BestmixToken.ErrMsg_OptimizeRecipeHasNoMaterials, out messages))
			{
				hasFormulaErrors = true;
				result.FormulaErrors.AddRange(messages);
			}
			// Users with the ignore-blocked-recipe permission skip this check entirely.
			if (!_businessServices.Context.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe) && !RecipeMultiblendDataHelper.ValidateThereAreNoBlockedRecipes(formulaDataList, BestmixToken.MsgBox_CannotOptimizeProjectWithBlockedRecipes, out messages))
			{
				hasFormulaErrors = true;
				result.FormulaErrors.AddRange(messages);
			}
			if (!RecipeMultiblendDataHelper.ValidateMultipleOccurrencesOfRecipes(formulaDataList, hasFeatureMultiblendGold, hasFeatureIntegerOptimization, _recipeMultiblend.IsBatchProject, _recipeMultiblend.IsMultiDimension, dimensionData.DimensionFormulaRelatedData, BestmixToken.ErrMsg_OptimizeMainUsedAsSubRecipe, BestmixToken.ErrMsg_OptimizeMultipleTimesSameRecipe, out messages))
			{
				result.FormulaErrors.AddRange(messages);
			}
			if (!RecipeMultiblendDataHelper.ValidateSingleModelCanBeBuiltForEachRecipe(projectFormulaByMainRecipeId, dimensionData.Formulas, hasFeatureMultiblendGold, _recipeMultiblend.IsBatchProject, dimensionData.DimensionFormulaRelatedData, BestmixToken.ErrMsg_OptimizeNoSingleModelForSameRecipe, BestmixToken.ErrMsg_OptimizeNoSingleModelForSameRecipeOverSBs, out messages))
			{
				result.FormulaErrors.AddRange(messages);
			}
			if (!RecipeMultiblendDataHelper.ValidateIncludedAbsoluteRecipes(dimensionData.Formulas, BestmixToken.ErrMsg_OptimizeAbsoluteIncludeNotFixed, out messages))
			{
				result.FormulaErrors.AddRange(messages);
			}
			(_, bool areAllProjectMaterialConstraintsLinked, bool areAllProjectConsolidatedMaterialConstraintsLinked, _) = ApplyConstraints(true);
			bool projectMaterialSitesMissing;
			// The first matching branch wins. For example, a single-dimension project whose
			// material and consolidated constraints are all linked is checked only for the stock
			// lists, never for the contract lists. A price list id of 0 or a null forecast list
			// always counts as missing.
			if (dimensionData.IngredientPricelistId == 0 || dimensionData.ForecastList == null)
			{
				projectMaterialSitesMissing = true;
			}
			else if (!_recipeMultiblend.IsMultiDimension && areAllProjectMaterialConstraintsLinked && (!_recipeMultiblend.StocklistId.HasValue || !_recipeMultiblend.StockPricelistId.HasValue))
			{
				projectMaterialSitesMissing = true;
			}
			else if (!_recipeMultiblend.IsMultiDimension && areAllProjectConsolidatedMaterialConstraintsLinked)
			{
				projectMaterialSitesMissing = !_recipeMultiblend.ContractStocklistId.HasValue || !_recipeMultiblend.ContractStockPricelistId.HasValue;
			}
			else
			{
				projectMaterialSitesMissing = false;
			}
			// Multi-dimension projects always take their lists from the dimension, whatever
			// ListsSourceName says.
			string listsSource = (_recipeMultiblend.IsMultiDimension ? BestmixMultiblendListsSource.Dimension.Name : _recipeMultiblend.ListsSourceName);
			// These early returns leave any FormulaErrors already collected in result and skip the
			// missing-list and active-product checks.
			if (_recipeMultiblend.OnlySaveDimensionChanges && !_recipeMultiblend.IsMultiDimension && !_recipeMultiblend.DimensionId.HasValue)
			{
				result.GlobalResult = new TokenWithParameters(BestmixToken.ErrMsg_MultiblendOptimizeMissingDimensionForSimulation);
				return;
			}
			// Fails only when no dimension is found on the project or on the working data set.
			if (listsSource == BestmixMultiblendListsSource.Dimension.Name && !_recipeMultiblend.IsMultiDimension && !_recipeMultiblend.DimensionId.HasValue && !_businessServices.WorkingDataSet.DimensionId.HasValue)
			{
				result.GlobalResult = new TokenWithParameters(BestmixToken.ErrMsg_MultiblendOptimizeMissingDimensionForRequiredLists);
				return;
			}
			if (projectMaterialSitesMissing)
			{
				TokenWithParameters globalResult;
				// Any source other than MultiblendProject or Dimension throws rather than
				// producing a message.
				if (!(listsSource == BestmixMultiblendListsSource.MultiblendProject.Name))
				{
					if (!(listsSource == BestmixMultiblendListsSource.Dimension.Name))
					{
						throw new NotImplementedException("BestmixMultiblendListsSource " + listsSource);
					}
					globalResult = new TokenWithParameters(BestmixToken.ErrMsg_MultiblendOptimizeMissingDimensionList);
				}
				else
				{
					globalResult = new TokenWithParameters(BestmixToken.ErrMsg_MultiblendOptimizeMissingMultiblendList);
				}
				result.GlobalResult = globalResult;
			}
			else
			{
				// An empty formula list is reported only when no earlier check set
				// hasFormulaErrors.
				if (!formulas.Any() && !hasFormulaErrors)
				{
					result.GlobalResult = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeNoRecipes);
					return;
				}
				// Production formulas in use for this dimension without an active product get an
				// error only when forecast minus MinimumForecast (null taken as 0) is above
				// -0.00001. With forecast 10 and minimum 10, the difference is 0, so an error is
				// added; with forecast 9.99 it is -0.01, so none is added. When no forecast value
				// is found, the difference is null, the comparison is false, and no error is
				// added.
				_recipeMultiblend.Formulas.Where((FormulaProjectFormula x) => x.Use && x.DimensionId == mappedDimensionId && x.OptimizationTypeName == BestmixMultiblendOptimizationType.Production.Name).ForEach(delegate (FormulaProjectFormula x)
				{
					// ForecastList is non-null here because a null list would have set
					// projectMaterialSitesMissing.
					ForecastValue? forecastValue = dimensionData.ForecastList.ForecastValues.Find(x.FormulaTypeName, x.Id);
					if (!dimensionData.ActiveProductTypedIdByRecipeId.ContainsKey(x.Id))
					{
						double? forecastAboveMinimum = forecastValue?.Value - _recipeMultiblend.MinimumForecast.GetValueOrDefault();
						double tolerance = -1.0E-05;
						if (forecastAboveMinimum > tolerance)
						{
							result.FormulaErrors.Add(new Bestmix.Domain.Dtos.FormulaMessageRow(x.FormulaTypedId, new TokenWithParameters(NorrorelTranslateToken.MsgBox_NoActiveProductTitle)));
						}
					}
				});
			}
		}

		private void UpdateMaterialsGlobalDim()
		{
			// Collects the material and site of every material constraint outside dimension -1,
			// with the third value left null. Duplicate pairs are then handled by the HashSet's
			// equality for this type.
			HashSet<MultiblendOptimizerGlobalUsedMaterial> globalUsedMaterials = _recipeMultiblend.MaterialConstraints.Where((FormulaProjectMaterialConstraint x) => x.DimensionId != -1).Select((FormulaProjectMaterialConstraint x) => new MultiblendOptimizerGlobalUsedMaterial(x.MaterialTypedId, x.SiteId, null)).ToHashSet();
			// The same set drives both the consumption and the market constraint lists, each
			// rebuilt for dimension -1.
			UpdateMaterials(_recipeMultiblend.MaterialConstraints, globalUsedMaterials, CreateConsumptionConstraint, -1);
			UpdateMaterials(_recipeMultiblend.MaterialMarketConstraints, globalUsedMaterials, CreateMarketConstraint, -1);
		}

		/// <summary>
		/// Removes every constraint of the mapped dimension and of dimension -1. It then adds one
		/// new constraint, made by createConstraint, for each used material that is not found among
		/// the remaining constraints with no dimension or dimension -1.
		/// </summary>
		private static void UpdateMaterials<T>(BlobValueCollection<T> materialConstraints, HashSet<MultiblendOptimizerGlobalUsedMaterial> usedMaterials, Func<NorrorelTypedId, int, int?, T> createConstraint, int? mappedDimensionId) where T : BlobValue, IHasMaterialTypedId, IHasSite, IHasDimension, new()
		{
			materialConstraints.RemoveAll((T x) => x.DimensionId == mappedDimensionId || x.DimensionId == -1);
			HashSet<MultiblendOptimizerGlobalUsedMaterial> alreadyExistingMaterials = materialConstraints.Where((T x) => x.DimensionId == -1 || x.DimensionId == null).Select((T x) => new MultiblendOptimizerGlobalUsedMaterial(x.MaterialTypedId, x.SiteId)).ToHashSet();
			materialConstraints.AddRange(usedMaterials.Where((MultiblendOptimizerGlobalUsedMaterial mat) => !alreadyExistingMaterials.Contains(mat)).Select((MultiblendOptimizerGlobalUsedMaterial x) => createConstraint(x.MaterialTypedId, x.SiteId, mappedDimensionId)));
		}

		private async Task<RecipeMultiblendDimensionData> GetDimensionData(int dimensionId)
		{
			// -1 is the dimension id UpdateMaterialsGlobalDim uses for the global dimension, and
			// it is rejected here.
			if (dimensionId == -1)
			{
				throw new Exception("Invalid dimension Id provided to GetDimensionData");
			}
			return await _sharedState.Dimensions.GetDimensionData(dimensionId);
		}

		/// <summary>
		/// Clears the solver model kept in the shared state.
		/// </summary>
		public void CleanUp()
		{
			_sharedState.ClearSolverModel();
		}

		private List<MultiblendFormula> GetFormulas(List<ProjectFormulasWithForecast> projectFormulas, int dimensionId)
		{
			// Keeps formulas with a positive forecast, plus Singleblend formulas even at zero
			// forecast. These are inner-joined on project formula Id = RecipeId, so a formula with
			// no matching main formula is dropped. A key that repeats on either side yields one
			// MultiblendFormula per matching pair.
			return projectFormulas.Where((ProjectFormulasWithForecast x) => x.Forecast > 0.0 || x.FormulaProjectFormula.OptimizationTypeName == BestmixMultiblendOptimizationType.Singleblend.Name).Join(_sharedState.Dimensions.GetMainFormulasWithoutSyncData(_recipeMultiblend, dimensionId), (ProjectFormulasWithForecast x) => x.FormulaProjectFormula.Id, (FormulaData y) => y.RecipeId, (ProjectFormulasWithForecast x, FormulaData formulaData) => new MultiblendFormula(x.FormulaProjectFormula, formulaData, x.Forecast)).ToList();
		}
	}
}
