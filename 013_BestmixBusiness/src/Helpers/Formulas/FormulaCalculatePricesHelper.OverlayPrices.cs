/*
 * Works out prices for formulas during a price calculation. Overlay prices on included recipes
 * come from ingredient pricelist entries, and overlay prices on included products come from
 * per-customer product master prices. Product price data is rebuilt from ingredient material
 * infos, and the code decides which pricelist, site, customer and ingredient combinations are
 * needed. SetOverlayPricesFromIngredientOnIncludes walks the include tree depth-first and reports
 * changed sub formulas to the main formula. CollectPriceListCalculationData assigns pricelists to
 * sub formulas, may prune stored prices through RemoveObsoletePrices, and then lists what to load.
 * SetPricelistFromSource sets a recipe's pricelist override from the working dimension when
 * dimensions are enabled.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.ProductMasters;
using Bestmix.Domain.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Formulas
{
	public partial class FormulaCalculatePricesHelper
	{
		/// <summary>
		/// Determine OverlayPrice based on IngredientPricelist for included Recipe
		/// </summary>
		/// <param name="mainFormula"></param>
		/// <param name="formula"></param>
		/// <returns></returns>
		private async Task SetOverlayPricesFromIngredientOnIncludes(Formula mainFormula, Formula formula)
		{
			// Only recipe includes are handled; the recursive call at the end of the loop repeats
			// this for nested includes, always looking sub formulas up in mainFormula.
			foreach (var include in formula.MaterialConstraints.Where(x => x.IsRecipe))
			{
				var subFormula = mainFormula.GetSubFormula(include.MaterialTypedId);
				// An include with no sub formula is skipped, and so are its nested includes.
				if (subFormula == null)
				{
					continue;
				}

				// Kept so a change can be detected after the price is recomputed.
				var oldOverlayPrice = subFormula.OverlayPrice;
				// A price that earlier came from an ingredient is cleared so it can be recomputed;
				// a manually set overlay price survives unless the ingredient branch below runs.
				if (subFormula.OverlayPriceFromIngredient)
				{
					subFormula.OverlayPrice = null;
				}

				subFormula.OverlayPriceFromIngredient = false;
				if (subFormula.ApplyIngredientPriceWhenIncluded)
				{
					var ingredientId = subFormula.SaveAsIngredientId;
					if (ingredientId.HasValue)
					{
						// From here on any overlay price, manual or not, is dropped; it stays null
						// when the including formula has no pricelist or no matching price data
						// exists.
						subFormula.OverlayPrice = null;

						if (formula.IngredientPricelistId.HasValue)
						{
							// The key combines the including formula's pricelist, site and
							// customer with the sub formula's ingredient id, and is looked up in
							// the main formula's Prices.
							var priceData = mainFormula.Prices.GetByDomainKey(new PriceData(formula.IngredientPricelistId.Value,
								formula.SiteId, formula.CustomerId, subFormula.SaveAsIngredientId.Value).DomainKey);
							if (priceData != null)
							{
								var unitConverter = await GetUnitConverter();
								var wds = new WorkingDataSet(_businessServices.Context);
								// Override fields take precedence over the working data set.
								var currencyId = _overrideCurrencyId ?? wds.CurrencyId;
								var priceWeightUnitId = _overridePriceWeightUnitId ?? wds.PriceWeightUnitId;

								// A sub formula without a currency adopts the target currency, so
								// the conversion below leaves the value unchanged in currency.
								if (!subFormula.CurrencyId.HasValue)
								{
									subFormula.CurrencyId = currencyId;
								}
								// With no visual price, the costs helper's fallback for the recipe
								// type is used; only the first tuple item is kept.
								if (!priceData.VisualPrice.HasValue)
								{
									priceData = (await CostsHelper()).ApplyPriceForMissingIngredientPriceIfRequired(priceData,
										BestmixDomainType.Recipe.Name).Item1;
								}

								// The price per price weight unit is converted to base weight,
								// then from the working currency into the sub formula's currency.
								subFormula.OverlayPrice = unitConverter.ConvertValueFromUnitToUnit(
									unitConverter.ConvertValueFromUnitToBase(priceData.VisualPrice, priceWeightUnitId, true), currencyId,
									subFormula.CurrencyId);
								subFormula.OverlayPriceFromIngredient = true;
							}
						}
					}
				}

				// Only an actual change marks the sub formula as changed on the main formula.
				if (subFormula.OverlayPrice != oldOverlayPrice)
				{
					mainFormula.SetChangedSubFormula(include.MaterialTypedId);
				}

				await SetOverlayPricesFromIngredientOnIncludes(mainFormula, subFormula);
			}
		}

		/// <summary>
		/// Determine OverlayPrice based on ProductMasterId
		/// </summary>
		/// <param name="mainFormulas"></param>
		/// <returns></returns>
		private async Task SetOverlayPricesForIncludedProducts(List<Formula> mainFormulas)
		{
			var unitConverter = await GetUnitConverter();
			// Only Ration objects are handled, grouped by customer because the price function
			// takes one customer id per call.
			var customerRations = mainFormulas.OfType<Ration>().GroupBy(x => x.CustomerId);
			foreach (var customerRation in customerRations)
			{
				// Products not yet determined lose their overlay price; determined ones keep it
				// and are not queried again.
				customerRation.SelectMany(x => x.IncludedSubProducts.Where(a => !a.OverlayPriceDetermined)).ForEach(x => x.OverlayPrice = null);

				var customerId = customerRation.Key;
				// Ids of product constraints on the rations and on their included sub recipes;
				// only included products referenced there get priced.
				var productIds = customerRation.SelectMany(x =>
					x.MaterialConstraints.Concat(x.IncludedSubRecipes.SelectMany(y => y.MaterialConstraints)).Where(a => a.IsProduct))
				.Select(x => x.Id)
				.ToHashSet();

				if (productIds.Any())
				{
					var activeProducts = customerRation.SelectMany(x => x.IncludedSubProducts.Where(
						a => a.ActiveVersion && !a.OverlayPriceDetermined && productIds.Contains(a.Id)))
						.ToList();

					if (activeProducts.Any())
					{
						// One function call per customer covers all product masters of that group.
						var productMasterIds = activeProducts.Select(x => (int?)x.ProductMasterId).ToList();
						var productMasterCustomerPriceDatas = (await _businessServices.ExecuteFunction(ApiFunction.RationGetProductMasterCustomerPrices, new Ration(), new FunctionArgument
						{
							Int = customerId,
							IntList = productMasterIds
						})).Result.Json.FromJson<List<ProductMasterCustomerPriceData>>();
						// ToDictionary throws if the result holds the same ProductMasterId twice.
						var priceDataPerProductMasterId = productMasterCustomerPriceDatas.ToDictionary(x => x.ProductMasterId);

						foreach (var includedProduct in activeProducts)
						{
							// When priceData is null, the overlay price stays null from the reset
							// above.
							var priceData = priceDataPerProductMasterId.GetValueForKey(includedProduct.ProductMasterId);
							if (priceData != null)
							{
								if (!includedProduct.CurrencyId.HasValue)
								{
									includedProduct.CurrencyId = priceData.CurrencyId;
								}

								includedProduct.OverlayPrice = unitConverter.ConvertValueFromUnitToUnit(priceData.Price, priceData.CurrencyId, includedProduct.CurrencyId);
							}
							// Set even without a price, so the product is skipped on later calls.
							includedProduct.OverlayPriceDetermined = true;
						}
					}
				}
			}
		}

		private async Task UpdatePriceDataProducts(List<Formula> mainFormulas)
		{
			var priceWeightUnitId = _wds.PriceWeightUnitId;
			var unitConverter = await GetUnitConverter();
			// Reciprocal of one base unit expressed in the price weight unit; if that conversion
			// gives 0.001, amountPerUnit is 1000.
			var amountPerUnit = 1 / unitConverter.ConvertValueFromBaseToUnit(1, priceWeightUnitId);
			var currencyId = _wds.CurrencyId;
			foreach (var formula in mainFormulas.OfType<Product>())
			{
				// Prices are rebuilt from scratch on every call.
				formula.Prices = new OverwritableCollection<PriceData>();
				// The product and its included sub products all write into the main product's
				// Prices.
				var subProducts = new List<Product> { formula };
				subProducts.AddRange(formula.IncludedSubProducts);
				foreach (var includedProduct in subProducts)
				{
					// amountPerUnit is carried from the product's currency through base into the
					// working currency, giving the factor applied to material prices.
					var adjustedArticlePrice = unitConverter.ConvertValueFromBaseToUnit(
						unitConverter.ConvertValueFromUnitToBase(amountPerUnit, includedProduct.CurrencyId), currencyId);

					foreach (var materialInfo in includedProduct.FormulaMaterialInfos.Where(x => x.IsIngredient))
					{
						// A missing pricelist becomes 0; for a duplicate domain key the first
						// product processed wins.
						var priceData = new PriceData(includedProduct.IngredientPricelistId ?? 0, includedProduct.SiteId, includedProduct.CustomerId, materialInfo.Id);
						if (formula.Prices.GetByDomainKey(priceData.DomainKey) == null)
						{
							priceData.PriceBaseName = BestmixPriceBase.OnProduct.Name;
							priceData.VisualPriceOnProduct = materialInfo.Price * adjustedArticlePrice;
							priceData.UpdateVisualPrice();
							formula.Prices.Add(priceData);
						}
					}
				}
			}
		}

		private List<PriceListCalculationData> CollectPriceListCalculationData(Formula formula, bool removeObsoletePrices)
		{
			SetIngredientPricelistForSubformulas(formula);
			// The main formula is added after its included sub formulas.
			var mainAndIncludedFormulas = new List<Formula>(formula.IncludedSubFormulas) { formula };
			// Distinct uses PriceListToGet as its own comparer, so each pricelist, site and
			// customer combination with a pricelist appears once.
			var priceListsToGet = mainAndIncludedFormulas.Select(x => new PriceListToGet
			{
				IngredientPriceListId = x.IngredientPricelistId,
				SiteId = x.SiteId,
				CustomerId = x.CustomerId
			}).Where(x => x.IngredientPriceListId.HasValue).Distinct(new PriceListToGet()).ToList();
			// Pruning runs before ingredient ids are assigned for loading.
			if (removeObsoletePrices)
			{
				RemoveObsoletePrices(priceListsToGet, formula, mainAndIncludedFormulas);
			}
			foreach (var priceList in priceListsToGet)
			{
				// Called with true here and false when pruning.
				priceList.IngredientIds = DetermineIngredientIds(formula, mainAndIncludedFormulas, priceList, true);
			}

			// Combinations with no ingredient ids are dropped; Value is safe because entries
			// without a pricelist were filtered out.
			var result = priceListsToGet.Where(p => p.IngredientIds != null && p.IngredientIds.Any()).Select(x => new PriceListCalculationData
			{
				PriceListId = x.IngredientPriceListId.Value,
				CustomerId = x.CustomerId,
				SiteId = x.SiteId,
				IngredientIds = x.IngredientIds
			}).ToList();
			return result;
		}

		private async Task SetPricelistFromSource(List<Formula> mainFormulas)
		{
			// Nothing happens unless both the setting and the Dimension feature are on.
			if (!_businessServices.ApplicationSettings.UseDimensions || !_businessServices.Context.Permissions.HasFeature(BestmixFeature.Dimension))
			{
				return;
			}

			// Recipes that already have an override, including one fixed at 0 earlier, are left
			// alone.
			var recipes = mainFormulas.Select(x => x as Recipe).Where(x => x != null && !x.IngredientPricelistIdOverride.HasValue).ToList();
			if (!recipes.Any())
			{
				return;
			}

			Dimension dimension = null;
			var pricelistHasReadPermission = false;
			// Without a dimension id, dimension stays null and permission false, so
			// Dimension-source recipes get override 0.
			if (_wds.DimensionId.HasValue)
			{
				dimension = await _businessServices.DomainObjectCache.Cache<Dimension>(_wds.DimensionId.Value);
				if (dimension.PricelistId.HasValue)
				{
					pricelistHasReadPermission = await _businessServices.SecurityManager.HasEntityPermission(dimension.PricelistId.Value, BestmixDomainType.IngredientPricelist, EntityPermission.Read);
				}
			}

			foreach (var recipe in recipes)
			{
				var pricelistSource = NorrorelEnum.GetByName<BestmixPricelistSource>(recipe.PricelistSourceName);
				if (pricelistSource.Name == BestmixPricelistSource.Dimension.Name && pricelistHasReadPermission)
				{
					recipe.IngredientPricelistIdOverride = dimension.PricelistId;
				}
				else if (pricelistSource.Name == BestmixPricelistSource.Dimension.Name)
				{
					// Dit recept wil de dimensions pricelist gebruiken, maar de gebruiker heeft geen read permission op deze pricelist of er is geen dimensie op dit recept (zoals in het rapporteringsmenu).
					// In dat geval wijzigen we IngredientPricelistIdOverride definitief in 0 zodat alle prijzen van ingredienten en producten 0 worden, en het recept ook gewoon geopend kan worden.
					recipe.IngredientPricelistIdOverride = 0;
				}
				else
				{
					// Other sources keep the override null, so the recipe's own pricelist applies.
					recipe.IngredientPricelistIdOverride = null;
				}
			}
		}

		private void RemoveObsoletePrices(List<PriceListToGet> priceListsToGet, Formula formula, List<Formula> mainAndIncludedFormulas)
		{
			// With no current or removed prices there is nothing to prune.
			if (!formula.Prices.Any() && !formula.RemovedPrices.Any())
			{
				return;
			}
			var allRequiredPriceDataDomainKeys = new HashSet<string>();

			foreach (var priceList in priceListsToGet)
			{
				var ingredientIds = DetermineIngredientIds(formula, mainAndIncludedFormulas, priceList, false);
				foreach (var ingredientId in ingredientIds)
				{
					var domainKey = new PriceData(priceList.IngredientPriceListId.Value, priceList.SiteId, priceList.CustomerId, ingredientId).DomainKey;
					allRequiredPriceDataDomainKeys.Add(domainKey);
				}
			}

			// A sub formula opened on its own also keeps the prices its top-level formula needs.
			if (formula.IsOpenedAsIncludedSubFormula)
			{
				var priceListCalc = ((RecipeBase)formula).TopLevelFormulaPriceListCalculationData;
				if (priceListCalc != null)
				{
					foreach (var ingredientId in priceListCalc.IngredientIds)
					{
						var domainKey = new PriceData(priceListCalc.PriceListId, priceListCalc.SiteId, priceListCalc.CustomerId, ingredientId).DomainKey;
						allRequiredPriceDataDomainKeys.Add(domainKey);
					}
				}
			}

			// Both lists are pruned with the same key set.
			formula.Prices.RemoveAll(x => !allRequiredPriceDataDomainKeys.Contains(x.DomainKey));
			formula.RemovedPrices.RemoveAll(x => !allRequiredPriceDataDomainKeys.Contains(x.DomainKey));
		}
	}
}
