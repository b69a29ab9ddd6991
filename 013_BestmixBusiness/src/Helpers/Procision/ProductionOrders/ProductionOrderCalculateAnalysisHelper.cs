/*
 * Builds the composition rows and ingredient analysis overlays that CompositionAnalysisCalculator
 * consumes for a production order, then either has the calculator write analysis onto the order or
 * returns per-lot analysis values. Lots are gathered from the order and, recursively, from each
 * nested production order reached through its material constraints, with each lot tagged with the
 * order it came from. GetAnalysisData turns those pairs into composition rows. Rows for
 * sub-products become generic ingredient rows whose overlay is the sub-product's analysis scaled
 * by its total composition, overwritten by the lot's own values. Equation overlays are applied in
 * place to lot analysis collections by a separate entry point.
 */
using System.Collections.Concurrent;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Business.Helpers.Procision.ProductionOrders
{
	public sealed class ProductionOrderCalculateAnalysisHelper
	{
		private readonly IBestmixSharedBusinessServices _businessServices;

		public ProductionOrderCalculateAnalysisHelper(IBestmixSharedBusinessServices businessServices)
		{
			_businessServices = businessServices;
		}

		/// <summary>
		/// Builds one composition row from a (composition value, lot, parent order) tuple.
		/// ValueOutgoing divides the amount by the evaporation factor, so 50 with factor 0.5 gives
		/// 100. With no composition value, both values stay null and the amount-base check is
		/// skipped.
		/// </summary>
		private static CompositionValueWithCustomerSite CreateCompositionValueWithCustomerSite(double evaporationFactor, (CompositionValue? CompositionValue, Lot Lot, NorrorelTypedId) x)
		{
			if (x.CompositionValue != null)
			{
				var compositionAmountIsAbsolute = x.CompositionValue?.AmountBaseName == BestmixAmountBase.Absolute.Name || x.CompositionValue?.AmountBaseName == BestmixAmountBase.Percentage.Name;

				Ensure.That(compositionAmountIsAbsolute, $"Formula {x.Item3.Id} contains a material {x.CompositionValue?.MaterialTypedId} which has a non-abolute amount ({x.CompositionValue?.AmountBaseName})");
			}

			return new CompositionValueWithCustomerSite
			{
				Id = x.Lot.LinkedMaterialId,
				MaterialTypeName = x.Lot.LinkedMaterialTypeName,
				LotId = x.Lot.Id,
				CustomerId = -1,
				SiteId = x.Lot.SiteId ?? -1,
				FormulaTypedId = x.Item3,
				Value = x.CompositionValue?.AmountOnBase,
				ValueOutgoing = x.CompositionValue?.AmountOnBase / evaporationFactor,
			};
		}

		/// <summary>
		/// Every parent order id must be present in productionOrdersById, because the indexer
		/// throws on a missing key.
		/// </summary>
		public static (List<CompositionValueWithCustomerSite> Composition, EntityIngredientOverlaysCollection IngredientAnalysisOverlays) GetAnalysisData(List<(CompositionValue? CompositionValue, Lot Lot, NorrorelTypedId ParentProductionOrderTypedId)> compositionWithLots, Product product, IDictionary<int, Product> productsById, ConcurrentDictionary<int, ProductionOrder> productionOrdersById)
		{
			var compositionToMatch = new List<CompositionValueWithCustomerSite>(compositionWithLots.Count);

			// Keyed by lot id, so a later tuple for the same lot replaces the earlier one.
			var lotsMap = new Dictionary<int, Lot>(compositionWithLots.Count);
			var lotsWithAnalysisOverlays = new HashSet<Lot>();

			foreach (var item in compositionWithLots)
			{
				lotsMap[item.Lot.Id] = item.Lot;

				if (item.Lot.HasAnalysisOverlaysForParentProductionOrder(productionOrdersById[item.ParentProductionOrderTypedId.Id]))
				{
					lotsWithAnalysisOverlays.Add(item.Lot);
				}

				var compositionValueWithCustomerSite = CreateCompositionValueWithCustomerSite(product.EvaporationFactor, item);

				compositionToMatch.Add(compositionValueWithCustomerSite);
			}

			// Only ingredient lots become overlays here; product lots get theirs in the loop
			// below.
			var ingredientAnalysisOverlays = new EntityIngredientOverlaysCollection(lotsWithAnalysisOverlays.Where(x => x.IsIngredient).Select(x => new EntityIngredientOverlays { IngredientId = x.LinkedMaterialId, LotId = x.Id, Analysis = x.Analysis }));
			
			// A separate list is needed because rows are removed from compositionToMatch while
			// this list is enumerated.
			var compositionWithProducts = compositionToMatch.Where(x => !x.IsIngredient).ToList();

			var subProducts = product.Composition.Where(x => x.IsProduct && x.Id > 0).Distinct().Select(x => productsById[x.Id]).ToList();

			var subProductsById = subProducts.ToDictionary(x => x.Id);
			// When several sub-products share a product master, the first one wins.
			var subProductsByProductMasterId = subProducts.GroupBy(x => x.ProductMasterId).ToDictionary(x => x.Key, x => x.First());

			foreach (var x in compositionWithProducts)
			{
				// A sub-product is matched by material id first, and otherwise through the product
				// master of the row's lot; that lot is expected to have a ProductMasterId.
				if (!subProductsById.TryGetValue(x.MaterialTypedId.Id, out var subProductFormula))
				{
					if (x.LotId != null)
					{
						if (lotsMap.TryGetValue(x.LotId.Value, out var l))
						{
							subProductFormula = subProductsByProductMasterId.GetValueForKey(l.ProductMasterId!.Value);
						}
					}
				}

				if (subProductFormula != null)
				{
					// Set to zero to match an analysis from the lots table
					// Set the type name to Ingredient to match a generic ingredient from the lots table
					x.Id = 0;
					x.MaterialTypeName = BestmixDomainType.Ingredient.Name;
					// The row's lot, or null when the row has no lot; a null lot never counts as
					// having overlays.
					var subProductAnalysis = x.LotId != null ? lotsMap[x.LotId.Value] : null;
					if (subProductFormula.Analysis.Any() || lotsWithAnalysisOverlays.Contains(subProductAnalysis))
					{
						// The divisor is the sub-product's total absolute amount per unit of
						// output. For example, amounts summing to 100 with evaporation factor 1
						// give 100, so a nutrient value of 250 becomes 2.5.
						var divideBy = subProductFormula.Composition.Sum(y =>
						{
							Ensure.That(y.AmountBaseName == BestmixAmountBase.Absolute.Name || y.AmountBaseName == BestmixAmountBase.Percentage.Name, $"Product {subProductFormula.Id} contains a material {y.MaterialTypedId} which has a non-abolute amount ({y.AmountBaseName})");
							return y.AmountOnBase.GetValueOrDefault();
						}) / subProductFormula.EvaporationFactor;

						var isDivisionIsOne = true;

						var analysis = subProductFormula.Analysis;

						// Totals within 1e-6 of 1 leave the analysis unscaled and still shared
						// with the sub-product.
						if (Math.Abs(divideBy - 1.0) > 1e-06)
						{
							// A zero total yields an empty analysis instead of dividing by zero.
							if (divideBy == 0.0)
							{
								analysis = new AnalysisValueCollection();
							}
							else
							{
								// The analysis is cloned before scaling so the sub-product's own
								// analysis is not altered.
								analysis = analysis.Clone();
								analysis.ForEach(y => y.PersistedValue = y.PersistedValue / divideBy);
							}
							// isDivisionIsOne stays true only while overlay.Analysis is still the
							// sub-product's own collection.
							isDivisionIsOne = false;
						}

						// IngredientId is 0 here because x.Id was reset above, which matches the
						// generic lot key used by callers.
						var overlay = new EntityIngredientOverlays { IngredientId = x.Id, LotId = x.LotId, Analysis = analysis };

						ingredientAnalysisOverlays.Add(overlay);

						// The lot's own analysis values take precedence over the values derived
						// from the formula.
						if (subProductAnalysis != null && subProductAnalysis.Analysis.Any())
						{
							if (isDivisionIsOne)
							{
								// The shared collection is cloned before lot values are written
								// into it.
								overlay.Analysis = overlay.Analysis.Clone();
								isDivisionIsOne = false;
							}
							// ToDictionary throws if the overlay holds the same nutrient twice.
							var overlayByTemplateId = overlay.Analysis.ToDictionary(y => y.NutrientId);

							foreach (var analysisValue in subProductAnalysis.Analysis)
							{
								// Existing nutrients take the lot value, and missing ones are
								// appended. For example, scaled protein 2.5 with lot protein 3 and
								// fat 1 gives protein 3 plus a new fat entry of 1.
								overlayByTemplateId.GetOrAddValueForKey(analysisValue.NutrientId, () =>
								{
									var a = new AnalysisValue { NutrientId = analysisValue.NutrientId };
									overlay.Analysis.Add(a);
									return a;
								}).PersistedValue = analysisValue.PersistedValue;
							}
						}
					}
				}
				else
				{
					// Non-ingredient rows with no matching sub-product are dropped from the
					// result.
					compositionToMatch.Remove(x);
				}
			}

			return (compositionToMatch, ingredientAnalysisOverlays);
		}

		/// <summary>
		/// Writes the main order's equation overlays into each lot's analysis, in place.
		/// </summary>
		public static void ApplyAnalysisOverlaysFromEquationToLots(
			ProductionOrder mainProductionOrder,
			IEnumerable<Lot> lots)
		{
			if (mainProductionOrder.ProductionOrderLotOverlayAnalysis.Count == 0)
			{
				return;
			}

			// Lots listed in an optimization info with IgnoreLotAnalysis keep their analysis
			// unchanged.
			foreach (var lot in lots.Where(x => mainProductionOrder.ProductionOrderOptimizationInfos.Where(y => y.IgnoreLotAnalysis).All(y => y.Lot.Id != x.Id)))
			{
				ApplyLotAnalysisOverlaysFromEquation(mainProductionOrder.ProductionOrderLotOverlayAnalysis, lot.Id, lot.Analysis);
			}
		}

		private static void ApplyLotAnalysisOverlaysFromEquation(
			ProductionOrderLotOverlayAnalysisCollection lotAnalysisOverlaysFromEquation,
			int lotId,
			AnalysisValueCollection analysis)
		{
			// Get lot analysis overlays from the equation

			var lotOverlayAnalysis = lotAnalysisOverlaysFromEquation;
			// Lots without an overlay entry are left untouched.
			if (!lotOverlayAnalysis.TryGetByLotId(lotId, out var lotOverlayAnalysisFromEquation))
			{
				return;
			}

			// The order of the analysis is important, so we are not using the columns of the Collection, such as ordinal
			// Instead, loop through the lot Analysis collection and add new nutrient analysis overlays at the end of it.

			analysis.DisableNotification();

			foreach (var lotAnalysis in lotOverlayAnalysisFromEquation.LotOverlayAnalysis)
			{
				if (analysis.TryGetByNutrientId(lotAnalysis.NutrientId, out var nutrientAnalysis))
				{
					nutrientAnalysis.PersistedValue = lotAnalysis.PersistedValue;
					continue;
				}

				analysis.Add(lotAnalysis);
			}

			// Notifications are suppressed during the updates, then one collection-changed
			// notification is forced so listeners see a single change.
			analysis.EnableNotification(forceCollectionChangedNotification: true);
		}

		/// <summary>
		/// Returns one analysis entry per lot that the calculator produced a result for.
		/// </summary>
		public async Task<List<IngredientAnalysisValues>> GetAnalysisFromConstraints(
			ProductionOrder productionOrder,
			ICollection<Lot> lots,
			Product product,
			FormulaCache cache,
			IDictionary<int, Product> productsById,
			ConcurrentDictionary<int, ProductionOrder> productionOrdersById)
		{
			// Lot and parent-order pairs are joined to the given lots by lot id. A null
			// composition value is passed, so rows carry no amounts.
			var (compositionToMatch, ingredientAnalysisOverlays) = GetAnalysisData(ProductionOrderCompositionHelper.DetermineLotAndParentProductionOrderTypedIds(productionOrder, productionOrdersById)
				.Join(
				lots,
				x => x.Item1.Id,
				x => x.Id,
				(x, lot) => ((CompositionValue?)null, lot, x.Item2)).ToList(), product, productsById, productionOrdersById);
			var calculator = new CompositionAnalysisCalculator(_businessServices);
			var ingredientsAnalysisResult = await calculator.GetIngredientAnalysis(
				composition: compositionToMatch,
				formulaCache: cache,
				entityIngredientOverlaysCollection: ingredientAnalysisOverlays);
			// Uses the report dry-matter nutrient if set, otherwise the system dry-matter
			// nutrient, otherwise 0.
			var dryMatterNutrientId = _businessServices.ApplicationSettings.ProcisionDryMatterToBePrintedOnReportId ?? _businessServices.ApplicationSettings.SystemNutrientDryMatterId.GetValueOrDefault();
			var analysis = new List<IngredientAnalysisValues>();
			// Non-ingredient lots use ingredient id 0 in the key, matching sub-product rows that
			// GetAnalysisData reset to 0. A missing site becomes -1 on both sides.
			lots.Join(
				ingredientsAnalysisResult,
				x => new { IngredientId = x.IsIngredient ? x.LinkedMaterialId : 0, SiteId = x.SiteId ?? -1, LotId = (int?)x.Id },
				x => new { IngredientId = x.IngredientId, SiteId = x.SiteId, LotId = x.LotId },
				(lot, ingredientAnalysisValue) => (lot, ingredientAnalysisValue)).ForEach(x =>
				{
					// Null when the result has no dry-matter nutrient.
					var dryMatterValue = x.ingredientAnalysisValue.Analysis.GetByNutrientId(dryMatterNutrientId)?.ValueAbsolute;

					analysis.Add(new IngredientAnalysisValues(
							x.ingredientAnalysisValue.IngredientId,
							x.lot.Id,
							-1,
							x.lot.SiteId ?? -1,
							BestmixAnalysisBase.OnProduct.Name,
							x.ingredientAnalysisValue.Analysis,
							dryMatterValue,
							false,
							false));
				});
			return analysis;
		}

		/// <summary>
		/// Unlike GetAnalysisFromConstraints, passes the real composition amounts, and the
		/// calculator applies the analysis to the order.
		/// </summary>
		public async Task CalculateAnalysisValues(ProductionOrder productionOrder, Product product, Dictionary<int, Lot> lotsById, FormulaCache cache, IDictionary<int, Product> productsById, ConcurrentDictionary<int, ProductionOrder> productionOrdersById)
		{
			var maps = GetAnalysisData(GetMaterialsWithLots(productionOrder, lotsById, productionOrdersById), product, productsById, productionOrdersById);
			var compositionToMatch = maps.Composition;
			var ingredientAnalysisOverlays = maps.IngredientAnalysisOverlays;

			var calculator = new CompositionAnalysisCalculator(_businessServices);
			await calculator.CalculateAnalysis(productionOrder, compositionToMatch, cache, ingredientAnalysisOverlays);
		}

		public static HashSet<Lot> GetLotsForProductionOrder(ProductionOrder productionOrder, Dictionary<int, Lot> lotsById, ConcurrentDictionary<int, ProductionOrder> productionOrdersById)
		{
			// The set removes lots that appear in more than one order.
			var lots = new HashSet<Lot>(productionOrder.ProductionOrderLotConstraints.Count);

			GetLotsForProductionOrderRecursive(productionOrder, lotsById, productionOrdersById, lots);

			return lots;
		}

		private static void GetLotsForProductionOrderRecursive(ProductionOrder productionOrder, Dictionary<int, Lot> lotsById, ConcurrentDictionary<int, ProductionOrder> productionOrdersById, HashSet<Lot> lots)
		{
			// Each lot constraint id must be present in lotsById.
			lots.AddRange(productionOrder.ProductionOrderLotConstraints.Where(x => x.IsLot).Select(x => x.MaterialTypedId.Id).Distinct().Select(x => lotsById[x]));

			// Recurses into every nested production order, which must be present in
			// productionOrdersById.
			productionOrder.ProductionOrderMaterialConstraintsWithAddedMaterialConstraints().Where(x => x.IsProductionOrder).ForEach(x => GetLotsForProductionOrderRecursive(productionOrdersById[x.Id], lotsById, productionOrdersById, lots));
		}

		/// <summary>
		/// Unlike GetLotsForProductionOrder, keeps every composition entry, duplicates included, in
		/// traversal order.
		/// </summary>
		public static List<(CompositionValue? CompositionValue, Lot Lot, NorrorelTypedId ParentProductionOrderTypedId)> GetMaterialsWithLots(ProductionOrder productionOrder, Dictionary<int, Lot> lotsById, ConcurrentDictionary<int, ProductionOrder> productionOrdersById)
		{
			var productionOrderMaterialsWithLots = new List<(CompositionValue? CompositionValue, Lot Lot, NorrorelTypedId ParentProductionOrderTypedId)>();

			GetMaterialsWithLotsRecursive(productionOrder, lotsById, productionOrdersById, productionOrderMaterialsWithLots);

			return productionOrderMaterialsWithLots;
		}

		private static void GetMaterialsWithLotsRecursive(ProductionOrder productionOrder, Dictionary<int, Lot> lotsById, ConcurrentDictionary<int, ProductionOrder> productionOrdersById, List<(CompositionValue? CompositionValue, Lot Lot, NorrorelTypedId ParentProductionOrderTypedId)> productionOrderMaterialsWithLots)
		{
			// Each row is tagged with its own order, so GetAnalysisData can check lot overlays
			// against the order that used the lot.
			var parentProductionOrderTypedId = productionOrder.GetTypedId();

			productionOrderMaterialsWithLots.AddRange(productionOrder.ProductionOrderLotComposition.Select(x => ((CompositionValue?)x, lotsById[x.MaterialTypedId.Id], parentProductionOrderTypedId)));

			productionOrder.ProductionOrderMaterialConstraintsWithAddedMaterialConstraints().Where(x => x.IsProductionOrder).ForEach(x => GetMaterialsWithLotsRecursive(productionOrdersById[x.Id], lotsById, productionOrdersById, productionOrderMaterialsWithLots));
		}
	}
}
