/*
 * Prepares a production order in the client-side shared state for optimization, changing it and
 * its related products, included production orders and lots in place. Execute reads the order, its
 * template and its product from the shared-state dictionaries. It returns early with a flagged
 * result when a constrained lot lacks update permission or an ingoing-weight template has no
 * usable quantity. Otherwise it builds the material tree, initializes products through
 * InitializeProductUsingHistoricalValues, and applies constraints and visual values to the main
 * and included orders. ProcessProductionOrderForLotSync collects the lot links for one server
 * synchronization call, and its results are written back into the shared state.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.Procision;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.Trackers.Procision;
using Bestmix.Domain.Enums;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders
{
	///     Initialize a production order entity from the shared state.
	///     Mutates the entity in place.
	[ExecutesSharedFunction("ProductionOrderInitializeOnClient")]
	public sealed partial class ProductionOrderInitializeOnClient : BestmixSharedFunctionExecutor<ProductionOrder>
	{
		/// <summary>
		/// Every path returns an Ok response, so callers must check the
		/// InsufficientPermissionsOnLots and InvalidQuantity flags rather than Success to detect a
		/// rejected initialization.
		/// </summary>
		public override async Task<FunctionResponse> Execute(FunctionArgument args)
		{
			// The shared state only exists as the unserialized pass-through object, so both checks
			// must run before anything else and throw before any mutation.
			Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
			Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderInitializeOnClient requires IProcisionSharedState");

			// A pass-through object of another type makes this cast throw an InvalidCastException.
			IProcisionSharedState sharedState = (IProcisionSharedState)args.PassThroughObject!;
			ProductionOrderInitializeOnClientArg functionArgs = args.Json.FromJson<ProductionOrderInitializeOnClientArg>()!;
			Ensure.That(functionArgs != null, "SharedFunction ProductionOrderInitializeOnClient requires ProductionOrderInitializeOnClientArg");

			int entityId = functionArgs.EntityId;
			// These dictionary indexers throw KeyNotFoundException when the order, its template or
			// its product has not been loaded into the shared state.
			ProductionOrder entity = sharedState.ProductionOrdersById[entityId];
			ProductionOrderTemplate template = sharedState.ProductionOrderTemplatesById[entity.TemplateId];
			bool productHasChanged = functionArgs.ProductHasChanged;

			FormulaHelper formulaHelper = new(BusinessServices);

			Product product = sharedState.ProductsById[entity.ProductId];

			// Client-side permission checks on linked lots
			IEnumerable<Lot> forbiddenLotsCheck = entity.ProductionOrderLotConstraints.Select(x => sharedState.LotsById[x.Id]).Where(lot => !Permissions.HasDataPermission(lot, Norrorel.Framework.Enums.EntityPermission.Update, false));
			// The query is lazy, so Any stops at the first lot without update permission; a
			// constraint whose lot is missing from LotsById throws here. Returning at this point
			// leaves the entity unchanged.
			if (forbiddenLotsCheck.Any())
			{
				return FunctionResponse.Ok(new ProductionOrderInitializeOnClientResult(new List<int> { }) { InsufficientPermissionsOnLots = true });
			}

			// This is the first mutation of the entity, so the permission check above must stay
			// before it.
			entity.OptimizationStatusName = BestmixFormulaOptimizationStatus.Loaded.Name;

			// Build material tree from constraints for this entity
			MaterialTree materialTree = ProductionOrderMaterialTreeHelper.BuildTreeFromConstraints(entityId, sharedState.ProductionOrdersById);
			// The tree is stored under the main order id and replaces any tree stored earlier for
			// the same order.
			sharedState.ProductionOrdersRelatedData.MaterialTreeByMainProductionOrderId[entityId] = materialTree;

			// Get included production orders so they can all be sent to the server
			List<ProductionOrder> includedProductionOrders = ProductionOrderMaterialTreeHelper.GetIncludedProductionOrdersForMainProductionOrder(entity, sharedState);

			// Collect the production orders and the ids of all involved products
			List<ProductionOrder> entityWithIncludes;
			IEnumerable<int> includedProductIds;
			// Multilevel orders take their product ids from the included orders. Otherwise the ids
			// of products nested in the main product's composition tree are used, for example
			// sub-recipe product 12 inside the main product gives {12}.
			if (entity.AllowMultilevel && entity.HasIncludedProductionOrders)
			{
				// Prepend keeps the main order first, followed by the included orders, for the
				// loops further down.
				entityWithIncludes = includedProductionOrders.Prepend(entity).ToList();
				includedProductIds = includedProductionOrders.Select(x => x.ProductId).Distinct();
			}
			else
			{
				entityWithIncludes = new List<ProductionOrder>(1) { entity };
				// ToDictionary throws if two products share a typed id.
				Dictionary<NorrorelTypedId, RecipeBase> allProductsByTypedId = sharedState.ProductsById.ToDictionary(kv => kv.Value.GetTypedId(), kv => kv.Value as RecipeBase);
				includedProductIds = FormulaMaterialTreeHelper.BuildTreeFromComposition(product, allProductsByTypedId).GetMaterialTypedIds().Where(x => x.IsProduct()).Select(x => x.Id).Distinct();
			}

			// Pre-set ingredient pricelist override
			product.IngredientPricelistIdOverride = entity.IngredientPricelistId ?? default;

			// The pricelist override is set just before, so product initialization sees it; a null
			// pricelist id becomes the default value 0.
			await InitializeProductUsingHistoricalValues(product, includedProductIds, sharedState, formulaHelper);

			// The evaporation factor is read only after initialization and is then pushed to the
			// included orders below.
			entity.ProductEvaporationFactor = product.EvaporationFactor;

			// Visual amounts on entity leading weight
			if ((BusinessServices.ApplicationSettings.LeadingWeightInProductionOrderName == BestmixLeadingWeight.IngoingWeight.Name && entity.IngoingQuantity != null)
				 || (BusinessServices.ApplicationSettings.LeadingWeightInProductionOrderName == BestmixLeadingWeight.NetWeight.Name && entity.Quantity != null))
			{
				// Visual quantities are recalculated only when the quantity for the configured
				// leading weight is present.
				await ExecuteSharedFunction(SharedFunction.ProductionOrderCalculateVisualQuantities, entity, null);
			}

			// Included orders receive the main order's factor, not the factor of their own
			// product.
			foreach (ProductionOrder includedProductionOrder in includedProductionOrders)
			{
				includedProductionOrder.ProductEvaporationFactor = entity.ProductEvaporationFactor;
			}

			// Validate entity quantity for the ingoing leading weight
			if (template.LeadingWeightName == BestmixProductionOrderLeadingWeight.IngoingWeight.Name)
			{
				// Quantities below 1e-6 count as missing, so 0.0000005 is rejected. This check
				// runs after product initialization, so those changes remain on the products.
				if (entity.Quantity == null || entity.Quantity < 1e-6)
				{
					return FunctionResponse.Ok(new ProductionOrderInitializeOnClientResult(new List<int> { })
					{
						InvalidQuantity = true
					});
				}
			}

			// Handle previous production order
			ProductionOrder? previousProductionOrder = null;
			Product? previousLinkedProduct = null;
			// An id equal to default (0) means there is no previous production order.
			int previousProductionOrderId = sharedState.PreviousProductionOrderIdByProductionOrderId.GetValueForKey(entityId);
			if (previousProductionOrderId != default)
			{
				previousProductionOrder = sharedState.ProductionOrdersById.GetValueForKey(previousProductionOrderId);

				// When the previous order's product is not in the shared state,
				// previousLinkedProduct stays null and its analysis configuration is not copied
				// further down.
				if (sharedState.ProductsById.TryGetValue(previousProductionOrder.ProductId, out previousLinkedProduct))
				{
					previousProductionOrder.ProductEvaporationFactor = previousLinkedProduct.EvaporationFactor;
				}

				if ((BusinessServices.ApplicationSettings.LeadingWeightInProductionOrderName == BestmixLeadingWeight.IngoingWeight.Name && previousProductionOrder.IngoingQuantity != null)
					 || (BusinessServices.ApplicationSettings.LeadingWeightInProductionOrderName == BestmixLeadingWeight.NetWeight.Name && previousProductionOrder.Quantity != null))
				{
					// This uses the same leading-weight condition as for the main order.
					await ExecuteSharedFunction(SharedFunction.ProductionOrderCalculateVisualQuantities, previousProductionOrder);
				}
			}

			// Client-side validation
			ProductionOrderInitializationHelper.ValidateState(entity, product, previousProductionOrder);

			// Load lot packagings of the full packaging rules of the production line
			if (entity.ProductionLineId != null)
			{
				// The line, its production rules and the lot packagings referenced by
				// full-packaging rules are loaded into the domain object cache. The returned
				// packagings are discarded; only the caching matters here.
				ProductionLine productionLine = await BusinessServices.DomainObjectCache.Cache<ProductionLine>(entity.ProductionLineId.Value, true);
				HashSet<int> packagingIds = (await BusinessServices.DomainObjectCache.Cache<ProductionRule>(productionLine.ProductionRuleSelections.Select(x => x.EntityId), true))
					.Where(x => x.DomainSubTypeName == BestmixProductionRuleSubType.FullPackaging.Name)
					.SelectMany(x => x.RuleDefinitions, (x, y) => y.EntityId).ToHashSet();
				await BusinessServices.DomainObjectCache.Cache<LotPackaging>(packagingIds, true);
			}

			// Apply production constraints on all production orders
			if (!template.UseProductCompositionAsConstraints)
			{
				// Runs only when the template does not use the product composition as constraints.
				// The default constraint type differs for included and main orders.
				foreach (ProductionOrder pItem in entityWithIncludes)
				{
					HashSet<NorrorelTypedId> materialTypedIds = pItem.ProductionOrderMaterialConstraints.Select(x => x.MaterialTypedId).ToHashSet();
					Product pItemProduct = sharedState.ProductsById.GetValueForKey(pItem.ProductId);
					string defaultConstraintTypeName = ProductionOrderInitializationHelper.GetDefaultConstraintType(pItem.IsInclude);
					ProductionOrderInitializationHelper.ApplyProductionConstraints(pItem.ProductionOrderMaterialConstraints, pItemProduct.MaterialInfos, materialTypedIds, defaultConstraintTypeName);
				}
			}

			// Convert quantities to visual/base-unit values (basal weight)
			UnitConverter unitConverter = await UnitConverterFactory.BuildUnitConverter(BusinessServices);
			// Basal-weight conversion runs only for orders with a basal quantity. Internal and
			// consolidated constraints are visualized only when the order has any.
			foreach (ProductionOrder pItem in entityWithIncludes)
			{
				if (pItem.BasalQuantity != null)
				{
					ProductionOrderCalculateVisualValuesHelper.CalculateVisualQuantityForBasalWeight(pItem, unitConverter, WorkingDataSet);
				}

				Product productInfo = sharedState.ProductsById.GetValueForKey(pItem.ProductId);

				if (pItem.ProductionOrderInternalMaterialConstraints.Any())
				{
					ProductionOrderInitializationHelper.SetVisualInternalConstraints(pItem.ProductionOrderInternalMaterialConstraints, productInfo);
				}

				if (pItem.ProductionOrderConsolidatedMaterialConstraints.Any())
				{
					ProductionOrderInitializationHelper.SetVisualConsolidatedConstraints(pItem.ProductionOrderConsolidatedMaterialConstraints, productInfo);
				}
			}

			// Copy analysis config from product to production orders
			CopyAnalysisConfigFromProduct(entity, product);
			// The previous order receives its product's analysis configuration only if that
			// product was found earlier.
			if (previousLinkedProduct != null)
			{
				CopyAnalysisConfigFromProduct(previousProductionOrder!, previousLinkedProduct);
			}

			// Visualize reference nutrient value
			await new ReferenceNutrientHelper(BusinessServices).VisualizeReferenceNutrientValue(new List<Domain.DomainObjectInterfaces.IHasReferenceNutrient> { entity });

			// Active unit system
			entity.UnitSystemId = WorkingDataSet.UnitSystemId;

			// Collect linked lots to synchronize
			bool saveAfterSync = !productHasChanged;
			// When the product changed, saveAfterSync is false, so the server's save data is not
			// restored over the order's in-memory values.
			List<ProductionOrderSynchronizeLotsArgItem> synchronizeLargItems = new();

			// Process main production order lots
			HashSet<int> linkedLotIds = ProcessProductionOrderForLotSync(entity, sharedState, synchronizeLargItems).ToHashSet();

			// Also process included production orders (multilevel) — collect their linked lots too
			if (entity.AllowMultilevel && entity.HasIncludedProductionOrders)
			{
				foreach (ProductionOrder includedPO in includedProductionOrders)
				{
					linkedLotIds.AddRange(ProcessProductionOrderForLotSync(includedPO, sharedState, synchronizeLargItems));
				}
			}

			// Send all lots to the server in one call; the save data is only restored when the product has not changed
			if (synchronizeLargItems.Count > 0)
			{
				// One server call covers every order that needs synchronizing. On failure nothing
				// is written back and the method still continues and returns Ok.
				FunctionResponse response = await ExecuteFunction(ApiFunction.Procision_SynchronizeLots, entity,
					new SynchronizeLotsArgCollection(synchronizeLargItems, saveAfterSync));

				if (response.Success)
				{
					ProductionOrderSynchronizeLotsResultCollection resultCollection = response.Result!.Json.FromJson<ProductionOrderSynchronizeLotsResultCollection>()!;
					foreach (ProductionOrderSynchronizeLotsResultItem syncedItem in resultCollection.SyncedItems)
					{
						// Each synced item is matched back to its shared-state order through the
						// id in its save data.
						ProductionOrder productionOrderToSync = sharedState.ProductionOrdersById.GetValueForKey(syncedItem.GenericSaveData.Id);
						if (saveAfterSync)
						{
							productionOrderToSync.RestoreSaveData(syncedItem.GenericSaveData);
						}

						// Lot composition and lot constraints are overwritten whether or not the
						// save data was restored.
						productionOrderToSync.ProductionOrderLotComposition.OverwriteFrom(syncedItem.ProductionOrderLotComposition, false);
						productionOrderToSync.ProductionOrderLotConstraints.OverwriteFrom(syncedItem.ProductionOrderLotConstraints, false);
					}
				}
			}

			// Calculate visual analysis for all linked lots
			ProductionOrderCalculateAnalysisHelper.ApplyAnalysisOverlaysFromEquationToLots(entity, sharedState.LotsById.Values);

			// Visual lot prices
			UnitConverterComposition unitConverterComposition = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);
			// Prices are calculated for every lot in the shared state, not only for the linked
			// ones.
			ProductionOrderCompositionHelper productionOrderCompositionHelper = new(unitConverter, unitConverterComposition);
			productionOrderCompositionHelper.CalculateLotVisualPrice(sharedState.LotsById.Values, WorkingDataSet);

			// Arrange parameter values by the template
			ProductionOrderParametersHelper.ArrangeParameterValuesByTemplate(entity, template);

			// Reset tracked state once
			entity.InitializationPhase.ClearDirty(Domain.Enums.ProductionOrderInitializationPhase.OptimizationLoaded);

			// The result lists the linked lot ids of the main order and, for multilevel orders, of
			// its included orders.
			return FunctionResponse.Ok(new ProductionOrderInitializeOnClientResult(linkedLotIds.ToList()));
		}

		/// <summary>
		///     Initialize product(s) related to a production order using historical values.
		///     Adds constrained materials missing in the composition, initializes absolute amounts,
		///     calculates visual analysis values, prices, amounts and nutrient constraints.
		/// </summary>
		private async Task InitializeProductUsingHistoricalValues(Product mainProduct, IEnumerable<int> includedProductIds, IProcisionSharedState sharedState, FormulaHelper formulaHelper)
		{
			// The main product comes first and is always initialized, even when it is absent from
			// includedProductIds.
			List<Product> productsToInitialize = new() { mainProduct };

			// Except removes the main product and duplicate ids, and ids that do not resolve to a
			// Product are skipped. For example, main 5 with ids {5,12,12,7} yields 12 and 7.
			foreach (int includedProductId in includedProductIds.Distinct().Except(new List<int>() { mainProduct.Id }))
			{
				RecipeBase? includedRecipe = sharedState.ProductsById.GetValueForKey(includedProductId) as RecipeBase;
				if (includedRecipe is Product includedProduct)
				{
					productsToInitialize.Add(includedProduct);
				}
			}

			// One converter is built and shared by the local functions below.
			UnitConverter unitConverter = await UnitConverterFactory.BuildUnitConverter(BusinessServices);

			// Adds a zero absolute composition entry for each constrained material not yet in the
			// composition, so every constraint has a composition line.
			static void AddMissingMaterialsInComposition(Product product)
			{
				product.MaterialConstraints.Select(y => y.MaterialTypedId)
					.Except(product.Composition.Select(y => y.MaterialTypedId))
					.ForEach(y => product.Composition.Add(new(y)
					{
						AmountOnBase = 0d,
						AmountBaseName = BestmixAmountBase.Absolute.Name
					}));
			}

			// Copies AmountOnBase into AmountAbsolute, turning null into 0. A base other than
			// Absolute or Percentage throws.
			static void InitializeComposition(Product product)
			{
				product.Composition.ForEach(y =>
				{
					Ensure.That(y.AmountBaseName == BestmixAmountBase.Absolute.Name || y.AmountBaseName == BestmixAmountBase.Percentage.Name, $"Product {product.Id} contains a material {y.MaterialTypedId} which has a non-abolute amount ({y.AmountBaseName})");
					y.AmountAbsolute = y.AmountOnBase ?? default;
				});
			}

			// This is the value of one price-weight unit in base units. If that unit is 1000 base
			// units, an added cost of 0.5 becomes a visual added cost of 500. A null factor makes
			// the visual prices null.
			double? priceWeightUnitFactor = unitConverter.ConvertValueFromUnitToBase(1, WorkingDataSet.PriceWeightUnitId);
			int? currencyId = WorkingDataSet.CurrencyId;

			// Runs once per product, concurrently for all products, after InitializeComposition
			// has run on every one of them.
			async Task InitializeProductHeader(Product product)
			{
				AddMissingMaterialsInComposition(product);

				// Total
				double total = product.Composition.Sum(y => y.AmountAbsolute ?? default);
				// Missing absolute amounts count as 0. Composition 90 + 10 = 100 with evaporation
				// factor 0.8 gives total 125, so a persisted analysis value of 25 yields 0.2 per
				// product.
				total /= product.EvaporationFactor;

				// Visual analysis value on recipe base
				product.Analysis.ForEach(x =>
				{
					x.ValueAbsolute = x.PersistedValue;
					x.ValueOnProduct = x.ValueAbsolute / total;
				});

				// Visual product prices
				product.VisualAddedCost = product.AddedCost * priceWeightUnitFactor;
				product.VisualProductionCost = product.ProductionCost * priceWeightUnitFactor;
				product.VisualMargin = product.Margin * priceWeightUnitFactor;
				product.VisualTotalPriceOnProduct = product.TotalPriceOnProduct * priceWeightUnitFactor;

				// Convert to the currency of the unit converter
				if (product.CurrencyId != currencyId)
				{
					// Converts one unit of the product's currency to base and then to the working
					// currency. If the product unit is 2 base and the working unit is 4 base, the
					// factor is 0.5.
					Nullable<double> currencyFactor = unitConverter.ConvertValueFromUnitToBase(1d, product.CurrencyId);
					currencyFactor = unitConverter.ConvertValueFromBaseToUnit(currencyFactor, currencyId);
					product.TotalPrice *= currencyFactor;
					product.TotalPriceOnProduct *= currencyFactor;
					product.VisualTotalPrice *= currencyFactor;
					product.VisualTotalPriceOnProduct *= currencyFactor;
					product.VisualAddedCost *= currencyFactor;
					product.VisualProductionCost *= currencyFactor;
					product.VisualMargin *= currencyFactor;
					product.MaterialInfos.ForEach(x => x.Price *= currencyFactor);
					product.OverlayPrice *= currencyFactor;
					product.OverlayPriceOnProduct *= currencyFactor;
					// Setting the currency last means a second run finds the currencies equal and
					// does not scale the prices again.
					product.CurrencyId = currencyId;
				}

				// Assign type names to material constraints and composition items (implicit defaults)
				product.MaterialConstraints.Where(x => x.ConstraintTypeName == null).ForEach(x => x.ConstraintTypeName = x.ConstraintType.Name);
				// Composition items without a constraint type default to Amount.
				product.Composition.Where(x => x.ConstraintTypeName == null).ForEach(x => x.ConstraintTypeName = BestmixFormulaMaterialConstraintType.Amount.Name);

				// Calculate visual amounts (formula and sub-recipes)
				await new FormulaCalculateCompositionAmountsHelper(BusinessServices, formulaHelper).CalculateVisualAmountsFormulaAndSubRecipes(product);

				// The freshly calculated visual amounts are copied into the Main fields, so this
				// must follow the amount calculation.
				product.Composition.ForEach(x =>
				{
					x.VisualAmountAbsoluteMain = x.VisualAmountAbsolute;
					x.VisualAmountPercentageMain = x.VisualAmountPercentage;
				});

				// Visual analysis calculation
				AnalysisCalculator analysisCalculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(product, BusinessServices);
				analysisCalculator.CalculateAnalysisDisplayValues();

				// Visual constraints calculation
				await new FormulaCalculateVisualNutrientConstraintsHelper(BusinessServices).CalculateVisualNutrientConstraints(product);
			}

			// All compositions get their absolute amounts before any header starts, because the
			// headers run concurrently.
			productsToInitialize.ForEach(InitializeComposition);

			// Awaiting WhenAll rethrows the first exception from any product's initialization.
			await Task.WhenAll(productsToInitialize.Select(InitializeProductHeader));
		}

		/// <summary>
		///     Approved orders keep the lots of their lot composition; other orders are linked to the
		///     unarchived lots in the shared state of their own materials at their site. A sync entry
		///     is added when these differ from the lots in the composition. Returns the linked lot ids.
		/// </summary>
		private static List<int> ProcessProductionOrderForLotSync(ProductionOrder productionOrder, IProcisionSharedState sharedState, List<ProductionOrderSynchronizeLotsArgItem> synchronizeLotsArgItems)
		{
			// These are the lot ids currently recorded in the order's lot composition.
			HashSet<int> lotIdsInComposition = productionOrder.ProductionOrderLotComposition.Select(x => x.Id).ToHashSet();
			// Composition ids with no lot in the shared state are left out of persistedLots but
			// remain in lotIdsInComposition for the comparison.
			List<Lot> persistedLots = lotIdsInComposition.Where(x => sharedState.LotsById.ContainsKey(x)).Select(x => sharedState.LotsById[x]).ToList();
			List<int> linkedLotIds;
			// Approved orders keep only their composition lots that exist in the shared state.
			if (productionOrder.IsApproved)
			{
				linkedLotIds = persistedLots.Select(x => x.Id).ToList();
			}
			else
			{
				// Lots qualify only if they are at the order's site, are not archived and are
				// linked to one of the order's own materials.
				HashSet<NorrorelTypedId> ownMaterialTypedIds = ProductionOrderInitializationHelper.GetOwnMaterialTypedIds(productionOrder).ToHashSet();
				linkedLotIds = sharedState.LotsById.Values
					.Where(x => x.SiteId == productionOrder.SiteId && !x.IsArchived && ownMaterialTypedIds.Contains(x.LinkedMaterialTypedId))
					.Select(x => x.Id).ToList();
			}

			// A sync entry records the order together with its new linked lot ids.
			if (ProductionOrderInitializationHelper.CalculateIfLotsNeedSynchronizing(persistedLots, lotIdsInComposition, linkedLotIds))
			{
				synchronizeLotsArgItems.Add(new ProductionOrderSynchronizeLotsArgItem(productionOrder, linkedLotIds));
			}

			// The ids are returned even when no sync entry was added.
			return linkedLotIds;
		}

		/// <summary>
		/// Copies the dry matter and reference nutrient fields; it is used for the main order and
		/// for the previous order.
		/// </summary>
		private static void CopyAnalysisConfigFromProduct(ProductionOrder productionOrder, Product product)
		{
			productionOrder.DryMatterValue = product.DryMatterValue;
			productionOrder.ReferenceNutrientId = product.ReferenceNutrientId;
			productionOrder.ReferenceNutrientValue = product.ReferenceNutrientValue;
		}
	}
}
