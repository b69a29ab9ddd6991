/*
 * Writes a changed price of one material into an existing multiblend solver model, for the market,
 * stock and contract stock price lists. Where it can, it updates transfer constraint prices and
 * the objective coefficients of consumption variables in place. Each setter reads prices from the
 * dimension's price cache and calls EnsureSolverStatusRestart when setRestart is set. It calls
 * EnsureSolverStatusRebuild when the in-place path is refused or cannot cover the change. When
 * another price list of the dimension has the same id, a setter first calls the sibling setter
 * with setSamePricelistPrice false, so the siblings do not call each other back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework;
using Bestmix.Business.Calculation;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Exceptions;
using Bestmix.Domain.Helpers;
using Bestmix.Optimization.Solvers;

namespace Bestmix.Business.Helpers.Multiblend
{
	public partial class MultiblendOptimizer
	{
		/// <summary>
		/// Returns hasChangedPrice, and signals the solver status through shared state rather than
		/// through the return value.
		/// </summary>
		private async Task<bool> SetGlobalMaterialMarketPrice(UnitConverterPrice priceConverter, CostsHelper costsHelper, RecipeMultiblendDimensionHelper dimensionHelper, NorrorelTypedId materialTypedId, int siteId, int dimensionId, bool executeSingleBlendOptimization, bool reOptimizeSingleblend, bool setRestart, bool setSamePricelistPrice = true)
		{
			var hasChangedPrice = false;
			var rebuildModel = false;
			// When CanRestart refuses, the whole in-place update is skipped and a rebuild is
			// requested at the end.
			if (CanRestart(executeSingleBlendOptimization))
			{
				var ingredientPricelistId = 0;
				// Multiplier from the user's price unit system to base units, found by converting
				// the value 1. For example, a factor of 0.5, price 250, extra costs 5 and forecast
				// 2 give an objective of (250 + 5) * 0.5 * 2 = 255.
				var priceFactor = priceConverter.ConvertValueFromUnitSystemToBase(1).Value;
				// The objective coefficient of a consumption variable is the material price of its site, plus extra costs, per forecast unit, in base price units.
				void UpdateSolverVariableCoefficient(SolverVariable solverVariable, int siteIdOfVariable, double forecast, double extraCosts, System.Collections.Concurrent.ConcurrentDictionary<int, System.Collections.Concurrent.ConcurrentDictionary<int, System.Collections.Concurrent.ConcurrentDictionary<NorrorelTypedId, PriceData>>> pricesCacheBySiteAndPriceListId, int pricelistId)
				{
					var price = pricesCacheBySiteAndPriceListId.GetValueForKey(siteIdOfVariable)?.GetValueForKey(pricelistId)?.GetValueForKey(materialTypedId)?.VisualPriceOnProduct ?? 0;
					_sharedState.SolverModel.Solver.SetObjective(solverVariable, (price + extraCosts) * priceFactor * forecast);
				}
				// The requested dimension goes first, so ingredientPricelistId is set on the first
				// pass and reused for every other dimension.
				var dimensionIds = new List<int> { dimensionId };
				if (_recipeMultiblend.IsMultiDimension)
				{
					dimensionIds.AddRange(_recipeMultiblend.DimensionSelections.Select(x => x.EntityId).Where(x => x != dimensionId));
				}
				foreach (var currentDimensionId in dimensionIds)
				{
					var dimensionData = await GetDimensionData(currentDimensionId);
					if (currentDimensionId == dimensionId)
					{
						ingredientPricelistId = dimensionData.IngredientPricelistId;
					}
					// setSamePricelistPrice false in the nested calls stops the stock and contract
					// stock setters from calling back into this method.
					if (setSamePricelistPrice)
					{
						if (ingredientPricelistId != 0 && dimensionData.StockPricelistId == ingredientPricelistId)
						{
							await SetGlobalMaterialStockPrice(materialTypedId, siteId, setRestart, false);
							// The nested call may have requested a rebuild, so CanRestart is asked
							// again before continuing.
							rebuildModel = !CanRestart(executeSingleBlendOptimization);
						}
						if (!rebuildModel && ingredientPricelistId != 0 && dimensionData.ContractStockPricelistId == ingredientPricelistId)
						{
							await SetGlobalMaterialContractStockPrice(priceConverter, costsHelper, dimensionHelper, materialTypedId, siteId, dimensionId, setRestart, false);
							rebuildModel = !CanRestart(executeSingleBlendOptimization);
						}
					}
					// Only dimensions whose ingredient price list equals the requested dimension's
					// list are updated. Others are left untouched.
					if (!rebuildModel && dimensionData.IngredientPricelistId == ingredientPricelistId)
					{
						var mappedDimensionId = dimensionHelper.GetMappedDimensionId(currentDimensionId);
						var recipeMultiblendMaterialPricesHelper = RecipeMultiblendMaterialPricesHelper.CreateInstance(_businessServices, mappedDimensionId, dimensionData, _recipeMultiblend, costsHelper);
						var cachePricesBySiteAndPriceListId = dimensionData.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId;
						_recipeMultiblend.MaterialMarketTransferConstraints
											.Where(x => x.ToDimensionId == mappedDimensionId && x.MaterialTypedId == materialTypedId)
											.ForEach(x =>
											{
												// Uses indexers, not GetValueForKey, so the cache
												// must hold an entry for the constraint's site, the
												// price list and the material, or a
												// KeyNotFoundException is thrown.
												x.VisualPrice = GetVisualPrice(cachePricesBySiteAndPriceListId[x.SiteId][ingredientPricelistId][materialTypedId].VisualPriceOnProduct, x.Cost);
												x.Price = x.VisualPrice * priceFactor;
											});
						var parentIncludeTypedIds = _sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.ParentIncludeTypedIdsByMaterialTypedIdByDimensionId.GetValueForKey(currentDimensionId)?.GetValueForKey(materialTypedId);
						// The material comes in through a parent include used by a formula that is
						// not the main recipe, so its cost does not map to a single variable
						// coefficient and the model must be rebuilt.
						if (parentIncludeTypedIds.IsNotNullOrEmpty() && dimensionData.Formulas.Values.Where(x => !x.Model.IsMainRecipe).Select(x => x.GetTypedId()).Intersect(parentIncludeTypedIds).Any())
						{
							rebuildModel = true;
							break;
						}
						// A material that is an ingredient of a single-blend optimization that
						// must be re-optimized forces a rebuild instead of a coefficient patch.
						if (reOptimizeSingleblend && dimensionData.RecipeMultiblendDimensionOptimizationData.SingleblendIngredients != null && dimensionData.RecipeMultiblendDimensionOptimizationData.SingleblendIngredients.Contains(materialTypedId))
						{
							rebuildModel = true;
							break;
						}
						// Market consumption variables of this material at every site other than
						// the global one. Only these carry the material price directly in the
						// objective.
						var globalIngredientConsumptionDatas = _sharedState.GlobalConsumptionMaterialDatas
																		.Where(x => x.MaterialTypedId == materialTypedId && x.SiteId != _globalSiteId && x.MultiblendOptimizerGlobalConsumptionMaterialDataType == MultiblendOptimizerGlobalConsumptionMaterialDataType.Market && x.SolverVariable != null)
																		.ToList();
						// An empty list also fails Any, so a material with no market consumption
						// variable leads to a rebuild.
						if (!globalIngredientConsumptionDatas.Any(CanRestart))
						{
							rebuildModel = true;
						}
						else
						{
							foreach (var globalConsumptionMaterialData in globalIngredientConsumptionDatas)
							{
								// Global consumption variables use forecast 1 and no extra costs,
								// so their coefficient is the site price times priceFactor.
								UpdateSolverVariableCoefficient(globalConsumptionMaterialData.SolverVariable, globalConsumptionMaterialData.SiteId, 1, 0, cachePricesBySiteAndPriceListId, ingredientPricelistId);
							}
						}
						if (!rebuildModel)
						{
							// Named ingredient variables carry the forecast and extra costs of
							// their formula, so their coefficient scales with the forecast.
							var namedIngredientDatas = dimensionData.RecipeMultiblendDimensionOptimizationData.FormulaIngredientDatasIncludes.Where(CanRestart);
							foreach (var namedIngredientData in namedIngredientDatas)
							{
								UpdateSolverVariableCoefficient(namedIngredientData.SolverVariable, namedIngredientData.SiteId, namedIngredientData.Forecast, namedIngredientData.ExtraCosts, cachePricesBySiteAndPriceListId, ingredientPricelistId);
								// A named ingredient whose added cost was skipped for lack of a
								// price cannot be corrected in place. It escalates to a rebuild.
								if (namedIngredientData.NotAppliedAddedCostBecauseNoPrice)
								{
									rebuildModel = true;
									break;
								}
							}
						}
						// The restart is requested before the rebuild check, so with setRestart
						// both statuses may be set in one call.
						if (setRestart)
						{
							EnsureSolverStatusRestart();
						}
						if (rebuildModel)
						{
							break;
						}
					}
				}
				// With hasChangedPrice false, this adds a rebuild whenever setRestart is true.
				rebuildModel |= !hasChangedPrice & setRestart;
			}
			else
			{
				rebuildModel = true;
			}
			if (rebuildModel)
			{
				EnsureSolverStatusRebuild();
			}
			return hasChangedPrice;
		}

		/// <summary>
		/// Updates the stock price of a material in the current dimension.
		/// </summary>
		public async Task SetGlobalMaterialStockPrice(NorrorelTypedId materialTypedId, int siteId, bool setRestart, bool setSamePricelistPrice = true)
		{
			// When the second flag of the result is false, the method returns at once without
			// requesting a restart or a rebuild.
			var constraintApplyingResult = ApplyConstraints(true);
			if (!constraintApplyingResult.Item2)
			{
				return;
			}
			var rebuildModel = false;
			if (CanRestart(false))
			{
				var dimensionData = await GetDimensionData(_sharedState.CurrentDimensionId);
				var priceConverter = await UnitConverterFactory.BuildUnitPriceConverter(_businessServices);
				var costsHelper = new CostsHelper(_businessServices, priceConverter);
				// A null stock price list becomes 0, which skips the same-price-list checks below.
				var ingredientPricelistId = dimensionData.StockPricelistId ?? 0;
				if (setSamePricelistPrice)
				{
					if (ingredientPricelistId != 0 && dimensionData.IngredientPricelistId == ingredientPricelistId)
					{
						await SetGlobalMaterialMarketPrice(materialTypedId, siteId, _sharedState.CurrentDimensionId, false);
						rebuildModel = !CanRestart(false);
					}
					if (!rebuildModel && ingredientPricelistId != 0 && dimensionData.ContractStockPricelistId == ingredientPricelistId)
					{
						await SetGlobalMaterialContractStockPrice(materialTypedId, siteId, _sharedState.CurrentDimensionId, false);
						rebuildModel = !CanRestart(false);
					}
				}
				if (!rebuildModel)
				{
					var priceFactor = priceConverter.ConvertValueFromUnitSystemToBase(1).Value;
					var cachePricesBySiteAndPriceListId = dimensionData.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId;
					// Only stock-subtype transfers leaving the current dimension carry this
					// material's stock price.
					_recipeMultiblend.MaterialStockTransferConstraints
										.Where(x => x.FromDimensionId == _sharedState.CurrentDimensionId && x.MaterialTypedId == materialTypedId && x.DomainSubTypeName == BestmixStockSubType.Stock.Name)
										.ForEach(x =>
										{
											var ingredientPrice = cachePricesBySiteAndPriceListId.GetValueForKey(x.SiteId)?.GetValueForKey(ingredientPricelistId)?.GetValueForKey(materialTypedId)?.VisualPriceOnProduct;
											// A missing cache price may be replaced by the
											// helper's substitute for missing ingredient prices.
											// If it is still null, it falls back to 0.
											ingredientPrice = costsHelper.ApplyPriceForMissingIngredientPriceIfRequired(ingredientPricelistId, ingredientPrice, BestmixDomainType.Recipe.Name).Item1 ?? 0;
											// Cost is in base units and is divided back into the
											// unit system before it is added. For example, price
											// 100, Cost 20 and factor 2 give VisualPrice 110 and
											// Price 220. A null Cost makes both null.
											x.VisualPrice = ingredientPrice + ((double?)x.Cost / priceFactor);
											x.Price = x.VisualPrice * priceFactor;
										});
					// Stock consumption variables of this material, excluding site -1 and entries
					// without a solver variable.
					var consumptionMaterialDatasForTheSiteAndPrice = _sharedState.GlobalConsumptionMaterialDatas
																		.Where(x => x.MaterialTypedId == materialTypedId && x.SiteId != -1 && x.MultiblendOptimizerGlobalConsumptionMaterialDataType == MultiblendOptimizerGlobalConsumptionMaterialDataType.Stock && x.SolverVariable != null)
																		.ToList();
					if (!consumptionMaterialDatasForTheSiteAndPrice.Any())
					{
						// With no stock variable to patch, a rebuild is requested only when a
						// restart was asked for.
						rebuildModel = setRestart;
					}
					else
					{
						foreach (var consumptionMaterialDataForTheSiteAndPrice in consumptionMaterialDatasForTheSiteAndPrice)
						{
							var solverVariable = consumptionMaterialDataForTheSiteAndPrice.SolverVariable;
							var ingredientPrice = cachePricesBySiteAndPriceListId.GetValueForKey(consumptionMaterialDataForTheSiteAndPrice.SiteId)?.GetValueForKey(ingredientPricelistId)?.GetValueForKey(materialTypedId)?.VisualPriceOnProduct;
							ingredientPrice = costsHelper.ApplyPriceForMissingIngredientPriceIfRequired(ingredientPricelistId, ingredientPrice, BestmixDomainType.Recipe.Name).Item1 ?? 0;
							// A zero price while material availability is applied requests a
							// rebuild, but the coefficient is still written.
							if (ingredientPrice == 0 && _businessServices.ApplicationSettings.RecipeApplyMaterialAvailability)
							{
								rebuildModel = true;
							}
							_sharedState.SolverModel.Solver.SetObjective(solverVariable, ingredientPrice.Value * priceFactor);
						}
						if (setRestart)
						{
							EnsureSolverStatusRestart();
						}
					}
				}
			}
			else
			{
				rebuildModel = true;
			}
			if (rebuildModel)
			{
				EnsureSolverStatusRebuild();
			}
		}

		/// <summary>
		/// Builds the converter and helpers itself and always passes setRestart true to the full
		/// overload.
		/// </summary>
		public async Task SetGlobalMaterialContractStockPrice(NorrorelTypedId materialTypedId, int siteId, int dimensionId, bool setSamePricelistPrice = true)
		{
			var priceConverter = await UnitConverterFactory.BuildUnitPriceConverter(_businessServices);
			var costsHelper = new CostsHelper(_businessServices, priceConverter);
			var dimensionHelper = new RecipeMultiblendDimensionHelper(_recipeMultiblend);
			await SetGlobalMaterialContractStockPrice(priceConverter, costsHelper, dimensionHelper, materialTypedId, siteId, dimensionId, true, setSamePricelistPrice);
		}
		public async Task SetGlobalMaterialContractStockPrice(UnitConverterPrice priceConverter, CostsHelper costsHelper, RecipeMultiblendDimensionHelper dimensionHelper, NorrorelTypedId materialTypedId, int siteId, int dimensionId, bool setRestart, bool setSamePricelistPrice = true)
		{
			var hasChangedPrice = false;
			var constraintApplyingResult = ApplyConstraints(true);
			// Uses the third flag of the constraint result. When it is false, nothing is updated
			// or signalled.
			if (!constraintApplyingResult.Item3)
			{
				return;
			}
			var rebuildModel = false;
			if (CanRestart(false))
			{
				var ingredientPricelistId = 0;
				var priceFactor = priceConverter.ConvertValueFromUnitSystemToBase(1).Value;
				// The objective coefficient of a consumption variable is the material price of its site, plus extra costs, per forecast unit, in base price units.
				void UpdateSolverVariableCoefficient(SolverVariable solverVariable, int siteIdOfVariable, double forecast, double extraCosts, System.Collections.Concurrent.ConcurrentDictionary<int, System.Collections.Concurrent.ConcurrentDictionary<int, System.Collections.Concurrent.ConcurrentDictionary<NorrorelTypedId, PriceData>>> pricesCacheBySiteAndPriceListId, int pricelistId)
				{
					var price = pricesCacheBySiteAndPriceListId.GetValueForKey(siteIdOfVariable)?.GetValueForKey(pricelistId)?.GetValueForKey(materialTypedId)?.VisualPriceOnProduct ?? 0;
					_sharedState.SolverModel.Solver.SetObjective(solverVariable, (price + extraCosts) * priceFactor * forecast);
				}
				var dimensionIds = new List<int> { dimensionId };
				if (_recipeMultiblend.IsMultiDimension)
				{
					dimensionIds.AddRange(_recipeMultiblend.DimensionSelections.Select(x => x.EntityId).Where(x => x != dimensionId));
				}
				foreach (var currentDimensionId in dimensionIds)
				{
					var dimensionData = await GetDimensionData(currentDimensionId);
					if (currentDimensionId == dimensionId)
					{
						// The contract stock price list of the requested dimension becomes the
						// list compared against every dimension. Null is treated as 0.
						ingredientPricelistId = dimensionData.ContractStockPricelistId ?? 0;
					}
					if (setSamePricelistPrice)
					{
						if (ingredientPricelistId != 0 && dimensionData.IngredientPricelistId == ingredientPricelistId)
						{
							await SetGlobalMaterialMarketPrice(materialTypedId, siteId, dimensionId, false);
							rebuildModel = !CanRestart(false);
						}
						// This check does not test rebuildModel, so the stock setter runs even
						// after the market call, and rebuildModel is recomputed after each nested
						// call.
						if (ingredientPricelistId != 0 && dimensionData.StockPricelistId == ingredientPricelistId)
						{
							await SetGlobalMaterialStockPrice(materialTypedId, siteId, setRestart, false);
							rebuildModel = !CanRestart(false);
						}
					}
					// Only dimensions whose contract stock price list equals the requested one are
					// updated.
					if (!rebuildModel && dimensionData.ContractStockPricelistId != 0 && dimensionData.ContractStockPricelistId == ingredientPricelistId)
					{
						var mappedDimensionId = dimensionHelper.GetMappedDimensionId(currentDimensionId);
						var recipeMultiblendMaterialPricesHelper = RecipeMultiblendMaterialPricesHelper.CreateInstance(_businessServices, mappedDimensionId, dimensionData, _recipeMultiblend, costsHelper);
						var cachePricesBySiteAndPriceListId = dimensionData.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId;
						_recipeMultiblend.MaterialStockTransferConstraints
											.Where(x => x.FromDimensionId == mappedDimensionId && x.MaterialTypedId == materialTypedId && x.DomainSubTypeName == BestmixStockSubType.Stock.Name)
											.ForEach(x =>
											{
												// Unlike the market path, no transfer cost is
												// passed, so the price is the cached contract stock
												// price alone. The indexers require the cache entry
												// to exist.
												x.VisualPrice = GetVisualPrice(cachePricesBySiteAndPriceListId[x.SiteId][ingredientPricelistId][materialTypedId].VisualPriceOnProduct);
												x.Price = x.VisualPrice * priceFactor;
											});
						// Contract stock consumption variables of the material at every site other
						// than the global one.
						var globalIngredientConsumptionDatas = _sharedState.GlobalConsumptionMaterialDatas
																		.Where(x => x.MaterialTypedId == materialTypedId && x.SiteId != _globalSiteId && x.MultiblendOptimizerGlobalConsumptionMaterialDataType == MultiblendOptimizerGlobalConsumptionMaterialDataType.ContractStock)
																		.ToList();
						// An empty list or one where no entry can restart leads to a rebuild
						// instead of coefficient updates.
						if (!globalIngredientConsumptionDatas.Any(CanRestart))
						{
							rebuildModel = true;
						}
						else
						{
							foreach (var globalConsumptionMaterialData in globalIngredientConsumptionDatas)
							{
								UpdateSolverVariableCoefficient(globalConsumptionMaterialData.SolverVariable, globalConsumptionMaterialData.SiteId, 1, 0, cachePricesBySiteAndPriceListId, ingredientPricelistId);
							}
						}
						if (setRestart)
						{
							EnsureSolverStatusRestart();
						}
						if (rebuildModel)
						{
							break;
						}
					}
				}
				// As in the market setter, setRestart alone is enough to request a rebuild here.
				rebuildModel |= !hasChangedPrice & setRestart;
			}
			else
			{
				rebuildModel = true;
			}
			if (rebuildModel)
			{
				EnsureSolverStatusRebuild();
			}
		}
	}
}
