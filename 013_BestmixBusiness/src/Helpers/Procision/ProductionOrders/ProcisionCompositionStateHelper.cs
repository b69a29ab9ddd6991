/*
 * Builds the composition state of one or more main production orders in the shared Procision
 * state, and maps grid edits to set-value arguments. BuildCompositionState first collects each
 * main order with its included orders and previous order, and links every usable lot to a material
 * typed id. It then fills lot and constraint visual values, matches the previous order's includes
 * to the current ones by product master, and walks the already stored material tree. The walk
 * builds cumulative evaporation factors per parent node and allocated quantities and percentages
 * per node. The node data and factor maps are written back into the shared related data, and only
 * then is the main order's visual total summed from them. The two static Build…Arg methods are
 * independent of that flow.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.Trackers.Procision;
using System.Collections.Concurrent;

namespace Bestmix.Business.Helpers.Procision.ProductionOrders;

/// <summary>
/// Holds only the injected services and shared state; every method either reads the shared
/// dictionaries or writes results back into them and onto the cached production orders.
/// </summary>
public sealed class ProcisionCompositionStateHelper
{
    /// <summary>
    /// Source of the unit converters that BuildCompositionState builds on each call.
    /// </summary>
    private readonly IBestmixSharedBusinessServices _businessServices;
    /// <summary>
    /// Shared cache of production orders, products, lots, formulas and related data; this class
    /// reads the material trees stored there and writes per-node data, lot links and evaporation
    /// factors back into it.
    /// </summary>
    private readonly IProcisionSharedState _sharedState;

    public ProcisionCompositionStateHelper(IBestmixSharedBusinessServices businessServices, IProcisionSharedState sharedState)
    {
        _businessServices = businessServices;
        _sharedState = sharedState;
    }

    /// <summary>
    /// Entry point: recomputes all composition data for the given main production orders. Each id
    /// is expected to exist in the shared production orders together with its product and material
    /// tree, since later lookups index those dictionaries directly.
    /// </summary>
    public async Task BuildCompositionState(List<int> mainProductionOrderIds)
    {
        // Related data is cleared before rebuilding, so results from an earlier call cannot mix
        // with this one.
        _sharedState.ProductionOrdersRelatedData.Clear();

        // One approved main order is enough to make isApproved true; an id missing from the shared
        // orders counts as not approved.
        bool isApproved = mainProductionOrderIds.Any(id => _sharedState.ProductionOrdersById.TryGetValue(id, out ProductionOrder? order) && order.IsApproved);

        (Dictionary<int, ProductionOrderWithRelatedEntities> productionOrderRelationByMainProductionOrderId, List<ProductionOrder> mainProductionOrdersWithIncludes) = GetMainProductionOrderData(mainProductionOrderIds);
        // The typed ids of all main and included orders are deduplicated through the hash set
        // before being resolved to materials, so shared materials are looked up once.
        Dictionary<NorrorelTypedId, IMaterial> materialsByTypedId = ProductionOrderInitializationHelper.GetMaterialsByTypedId(mainProductionOrdersWithIncludes.SelectMany(ProductionOrderInitializationHelper.GetOwnMaterialTypedIds).ToHashSet(), _sharedState.ProcisionFormulaCache.IngredientsById, _sharedState.ProductsById, _sharedState.ProductionOrdersById);

        (List<Lot> ingredientLots, List<Lot> productLots) = _sharedState.LotsById.Values.Where(lot => isApproved || !lot.IsArchived).Partition(lot => lot.IsIngredient);

        // Only product materials are kept here, grouped by their product master, so a lot that
        // carries a product master id can later be tied to the product typed id(s) of that master.
        Dictionary<int, HashSet<NorrorelTypedId>> productTypedIdsByProductMasterId = materialsByTypedId.Where(kv => kv.Key.DomainTypeName == BestmixDomainType.Product.Name)
                                                                              .GroupBy(kv => ((Product)kv.Value).ProductMasterId)
                                                                              .ToDictionary(group => group.Key, group => group.Select(kv => kv.Key).ToHashSet());

        // The resulting map decides which lot composition entries count anywhere below; lots
        // missing from it are silently skipped.
        Dictionary<int, NorrorelTypedId> linkedMaterialTypedIdByLotId = GetLinkedMaterialTypedIdByLotId(ingredientLots, productLots, productTypedIdsByProductMasterId);

        // The converters are built once per call and shared by the one composition helper used for
        // every order.
        UnitConverter.UnitConverter unitConverter = await UnitConverterFactory.BuildUnitConverter(_businessServices, null);
        UnitConverterComposition unitCompositionConverter = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);
        var productionOrderCompositionHelper = new ProductionOrderCompositionHelper(unitConverter, unitCompositionConverter);
        // This loop covers every cached production order, not only the main orders and their
        // includes; for each one the absolute lot amounts are computed before the visual lot
        // amounts.
        foreach (var productionOrder in _sharedState.ProductionOrdersById.Values)
        {
            ProductionOrderCompositionHelper.CalculateLotAmountAbsolute(productionOrder);
            productionOrderCompositionHelper.CalculateLotVisualAmounts(productionOrder);
        }

        // Each main order is handled on its own; every result below is stored under that main
        // order's id.
        foreach (int mainProductionOrderId in mainProductionOrderIds)
        {
            // The relation was filled for every id in mainProductionOrderIds, so this lookup finds
            // an entry for each of them.
            ProductionOrderWithRelatedEntities productionOrderRelation = productionOrderRelationByMainProductionOrderId.GetValueForKey(mainProductionOrderId);

            // The main order comes first, followed by its includes; together they form the set of
            // orders whose lot compositions the traversal reads by production order id.
            var productionOrders = new List<ProductionOrder> { productionOrderRelation.MainProductionOrder };
            productionOrders.AddRange(productionOrderRelation.IncludedProductionOrders);
            // For each order in the group, its lot composition entries are kept only if the
            // entry's Id is a linked lot, then grouped by the material that lot stands for.
            // Example: entries for lots 11 and 12, both linked to ingredient A, become one list
            // under A.
            Dictionary<int, Dictionary<NorrorelTypedId, List<CompositionValue>>> productionOrderLotCompositionValuesByMaterialTypedIdByProductionOrderId = productionOrders.ToDictionary(po => po.Id, po =>
                                                                                                                                                     po.ProductionOrderLotComposition.Where(x => linkedMaterialTypedIdByLotId.ContainsKey(x.Id))
                                                                                                                                                       .GroupBy(x => linkedMaterialTypedIdByLotId.GetValueForKey(x.Id))
                                                                                                                                                       .ToDictionary(x => x.Key, x => x.ToList()));

            // Built per main order because each may have its own previous order; without one, the
            // cache carries null and previous-order values are left out.
            PreviousProductionOrderCache previousProductionOrderCache = CreatePreviousProductionOrderCache(productionOrderRelation.PreviousProductionOrder, productionOrderRelation.MainProductionOrder, linkedMaterialTypedIdByLotId);

            // Maps each material typed id to the ids of all usable lots for it; it is built the
            // same way on every pass.
            var lotsByLinkedMaterialTypedId = new Dictionary<NorrorelTypedId, List<int>>();
            // Ingredient lots are grouped directly by the material they are linked to.
            ingredientLots.GroupBy(x => x.LinkedMaterialTypedId).ForEach(x => lotsByLinkedMaterialTypedId.Add(x.Key, x.Select(lot => lot.Id).ToList()));
            // Product lots count only if they carry a product master id that belongs to one of the
            // loaded product materials.
            productLots.Where(x => x.ProductMasterId.HasValue)
                       .Where(x => productTypedIdsByProductMasterId.ContainsKey(x.ProductMasterId!.Value))
                       .GroupBy(x => x.ProductMasterId)
                       .ForEach(x =>
                        {
                            HashSet<NorrorelTypedId> products = productTypedIdsByProductMasterId.GetValueForKey(x.Key!.Value);
                            // Every product typed id of that master gets the full list of the
                            // master's lot ids. Dictionary.Add throws if a key is already present.
                            products.ForEach(product => lotsByLinkedMaterialTypedId.Add(product, x.Select(lot => lot.Id).ToList()));
                        });

            // Runs for the main order and for each included order.
            foreach (ProductionOrder productionOrder in productionOrders)
            {
                // The chained assignment stores each order's own materials with their lot id lists
                // in the shared related data and keeps a local reference to the same dictionary.
                Dictionary<NorrorelTypedId, List<int>> lotIdsByLinkedMaterialTypedId = _sharedState.ProductionOrdersRelatedData.LotIdsByLinkedMaterialTypedIdByProductionOrderId[productionOrder.Id] =
                    ProductionOrderInitializationHelper.GetOwnMaterialTypedIds(productionOrder).ToDictionary(typedId => typedId, typedId => lotsByLinkedMaterialTypedId.GetValueForKey(typedId));
                productionOrderCompositionHelper.CalculateLotConstraintVisualValues(productionOrder.ProductionOrderLotConstraints);
                // Union merges regular and added material constraints and drops duplicates under
                // the constraints' equality before their visual values are computed together.
                IEnumerable<MaterialConstraint> materialConstraints = productionOrder.ProductionOrderMaterialConstraints.Union(productionOrder.ProductionOrderAddedMaterialConstraints);
                productionOrderCompositionHelper.CalculateMaterialConstraintVisualValues(new MaterialConstraintCollection(materialConstraints));
            }

            // Fills the per-node data for this main order and writes it into the shared related
            // data. The total below reads that data, so this call must come first.
            HydrateMainProductionOrderRelatedData(productionOrderRelation, previousProductionOrderCache, productionOrderCompositionHelper, _sharedState.ProductionOrdersRelatedData, linkedMaterialTypedIdByLotId,
                                                  productionOrderLotCompositionValuesByMaterialTypedIdByProductionOrderId, _sharedState.ProductionOrdersById, _sharedState.ProductsById);

            // Visuals recalculated. Do last step.
            CalculateVisualTotalAllocatedQuantity(mainProductionOrderId);
            // Clears the material tree phase flag only after all values for this main order have
            // been written.
            productionOrderRelation.MainProductionOrder.InitializationPhase.ClearDirty(ProductionOrderInitializationPhase.MaterialTree);
        }
    }

    /// <summary>
    /// Sums the visual allocated quantity of the top-level tree nodes onto the main order, with
    /// null counting as 0. Example: top-level nodes holding 40, null and 60 give 100.
    /// </summary>
    private void CalculateVisualTotalAllocatedQuantity(int mainProductionOrderId)
    {
        // Both maps are read with the indexer, so the tree and the node data must already be
        // stored for this main order or a KeyNotFoundException is thrown.
        MaterialTree materialTree = _sharedState.ProductionOrdersRelatedData.MaterialTreeByMainProductionOrderId[mainProductionOrderId];
        Dictionary<int, ProductionOrderMaterialNodeData> productionOrderDataByNodeId = _sharedState.ProductionOrdersRelatedData.ProductionOrderDataByNodeIdByMainProductionOrderId[mainProductionOrderId];

        _sharedState.ProductionOrdersById[mainProductionOrderId].VisualAllocatedQuantity = materialTree.GetMainLevelNodeIds()
                                                                                                       .Select(treeNodeId => productionOrderDataByNodeId[treeNodeId])
                                                                                                       .Sum(productionOrderNodeData => productionOrderNodeData.VisualAllocatedQuantity ?? 0);
    }

    /// <summary>
    /// Maps lot id to material typed id. Ingredient lots use their own linked material id. A
    /// product lot maps to the single product typed id registered for its product master.
    /// </summary>
    private static Dictionary<int, NorrorelTypedId> GetLinkedMaterialTypedIdByLotId(List<Lot> ingredientLots, List<Lot> productLots, Dictionary<int, HashSet<NorrorelTypedId>> productTypedIdsByProductMasterId)
    {
        // ToDictionary throws on a duplicate lot id; the partition keeps ingredient and product
        // lots apart, so the two sources do not overlap.
        Dictionary<int, NorrorelTypedId> linkedMaterialTypedIdByLotId = ingredientLots.ToDictionary(lot => lot.Id, lot => lot.LinkedMaterialTypedId);
        productLots.Where(lot => lot.ProductMasterId.HasValue)
                   .Where(lot => productTypedIdsByProductMasterId.ContainsKey(lot.ProductMasterId!.Value))
                   .ForEach(lot =>
                    {
                        HashSet<NorrorelTypedId> productTypedIds = productTypedIdsByProductMasterId.GetValueForKey(lot.ProductMasterId!.Value);
                        // A product lot cannot be tied to one product when its master has several
                        // product typed ids among the loaded materials. Such lots stop the whole
                        // build with this exception instead of being mapped ambiguously.
                        if (productTypedIds.Count > 1)
                        {
                            throw new NotSupportedException("Multiple products from same product master on main level.");
                        }

                        // The set holds exactly one element at this point, so this adds a single
                        // entry for the lot.
                        productTypedIds.ForEach(product => linkedMaterialTypedIdByLotId.Add(lot.Id, product));
                    });


        return linkedMaterialTypedIdByLotId;
    }

    /// <summary>
    /// Collects, for each main id, the order, its product, its previous order and its includes. It
    /// also builds the flat list of all main and included orders used for the material lookup. The
    /// result type deconstructs into the tuple that BuildCompositionState uses.
    /// </summary>
    private MainProductionOrderData GetMainProductionOrderData(List<int> mainProductionOrderIds)
    {
        var productionOrderRelationByMainProductionOrderId = new Dictionary<int, ProductionOrderWithRelatedEntities>(mainProductionOrderIds.Count);
        var mainProductionOrdersWithIncludes = new List<ProductionOrder>();
        foreach (int mainProductionOrderId in mainProductionOrderIds)
        {
            ProductionOrder mainProductionOrder = _sharedState.ProductionOrdersById.GetValueForKey(mainProductionOrderId);
            Product linkedProduct = _sharedState.ProductsById.GetValueForKey(mainProductionOrder.ProductId);
            // The previous-order map is read by id; an id of 0 (default) is handled just below as
            // "no previous order".
            int previousProductionOrderId = _sharedState.PreviousProductionOrderIdByProductionOrderId.GetValueForKey(mainProductionOrderId);
            // A previous id of 0 gives null, and that null is what every later previous-order step
            // checks.
            ProductionOrder? previousProductionOrder = previousProductionOrderId == default ? null : _sharedState.ProductionOrdersById.GetValueForKey(previousProductionOrderId);

            // The state is validated before any related data for this order is gathered.
            ProductionOrderInitializationHelper.ValidateState(mainProductionOrder, linkedProduct, previousProductionOrder);

            List<ProductionOrder> includedProductionOrders = ProductionOrderMaterialTreeHelper.GetIncludedProductionOrdersForMainProductionOrder(mainProductionOrder, _sharedState);
            // A repeated main id overwrites its relation entry, but it adds its orders to the flat
            // list again; the typed ids are deduplicated later.
            productionOrderRelationByMainProductionOrderId[mainProductionOrderId] = new ProductionOrderWithRelatedEntities(mainProductionOrder, includedProductionOrders, linkedProduct, previousProductionOrder);

            mainProductionOrdersWithIncludes.Add(mainProductionOrder);

            mainProductionOrdersWithIncludes.AddRange(includedProductionOrders);
        }

        return new MainProductionOrderData(productionOrderRelationByMainProductionOrderId, mainProductionOrdersWithIncludes);
    }

    /// <summary>
    /// Matches the previous order, and with multilevel its includes level by level, to the current
    /// orders. The lot composition values of each previous order are stored under the matching
    /// current order id. With no previous order both maps stay null, so the cache holds either all
    /// three values or only nulls.
    /// </summary>
    private PreviousProductionOrderCache CreatePreviousProductionOrderCache(ProductionOrder? previousProductionOrder, ProductionOrder mainProductionOrder, Dictionary<int, NorrorelTypedId> linkedMaterialTypedIdByLotId)
    {
        Dictionary<int, int>? previousProductionOrderIdByCurrentProductionOrderId = null;
        Dictionary<int, Dictionary<NorrorelTypedId, List<CompositionValue>>>? previousProductionOrderLotCompositionValuesByMaterialTypedIdByProductionOrderId = null;
        if (previousProductionOrder is not null)
        {
            List<ProductionOrder> previousProductionOrdersWithIncludes = [previousProductionOrder];
            // Seeds the previous→current mapping with the two top-level orders; every deeper
            // pairing is found from an already paired parent.
            Dictionary<int, int> currentProductionOrderIdByPreviousProductionOrderId = new()
                                                                                       {
                                                                                           { previousProductionOrder.Id, mainProductionOrder.Id }
                                                                                       };
            // Includes are paired only for multilevel main orders that have includes; otherwise
            // only the top-level orders are compared.
            if (mainProductionOrder.AllowMultilevel && mainProductionOrder.HasIncludedProductionOrders)
            {
                var includesToProcess = new Queue<ProductionOrder>();
                // Breadth-first walk. Each dequeued previous include is paired in turn and its own
                // matched includes are queued. Example: previous P1 includes P2 (master 7) and
                // current C1 includes C2 (master 7), so P2 maps to C2 and P2 is queued next.
                EnqueuePOsForPreviousParent(previousProductionOrder, includesToProcess, currentProductionOrderIdByPreviousProductionOrderId, _sharedState.ProductionOrdersById);

                while (includesToProcess.Count > 0)
                {
                    ProductionOrder po = includesToProcess.Dequeue();
                    EnqueuePOsForPreviousParent(po, includesToProcess, currentProductionOrderIdByPreviousProductionOrderId, _sharedState.ProductionOrdersById);
                    previousProductionOrdersWithIncludes.Add(po);
                }
            }

            // Keys are current order ids, so the traversal can look up previous values with the
            // same production order id it uses for current values. Lots outside the linked map are
            // dropped, as for the current orders.
            previousProductionOrderLotCompositionValuesByMaterialTypedIdByProductionOrderId = previousProductionOrdersWithIncludes.ToDictionary(po => currentProductionOrderIdByPreviousProductionOrderId.GetValueForKey(po.Id),
                                                                                                                                                 po => po.ProductionOrderLotComposition.Where(x => linkedMaterialTypedIdByLotId.ContainsKey(x.Id))
                                                                                                                                                         .GroupBy(x => linkedMaterialTypedIdByLotId.GetValueForKey(x.Id))
                                                                                                                                                         .ToDictionary(x => x.Key, x => x.ToList()));
            // Inverted to current→previous so the evaporation factor loop can go from a tree
            // node's order to its previous counterpart.
            previousProductionOrderIdByCurrentProductionOrderId = currentProductionOrderIdByPreviousProductionOrderId.ToDictionary(x => x.Value, x => x.Key);
        }

        return new PreviousProductionOrderCache(previousProductionOrder, previousProductionOrderIdByCurrentProductionOrderId, previousProductionOrderLotCompositionValuesByMaterialTypedIdByProductionOrderId);
    }

    /// <summary>
    /// Pairs the includes of one previous order with the includes of its current counterpart by
    /// product master id. Matched previous includes are queued for the next level. The previous
    /// order must already be in the mapping, which holds for the seed and for everything queued
    /// here.
    /// </summary>
    private static void EnqueuePOsForPreviousParent(ProductionOrder previousProductionOrder, Queue<ProductionOrder> includesToProcess, Dictionary<int, int> currentProductionOrderIdByPreviousProductionOrderId,
                                                    ConcurrentDictionary<int, ProductionOrder> productionOrdersById)
    {
        // Looks up the current counterpart through the mapping and resolves its own include typed
        // ids to production orders.
        List<ProductionOrder> currentIncludedPOs = ProductionOrderInitializationHelper.GetOwnMaterialTypedIds(productionOrdersById.GetValueForKey(currentProductionOrderIdByPreviousProductionOrderId.GetValueForKey(previousProductionOrder.Id)))
                                                                                      .Where(x => x.IsInclude())
                                                                                      .Select(x => productionOrdersById.GetValueForKey(x.Id))
                                                                                      .ToList();

        // Masters are compared by count after Distinct. Example: masters 3, 3 and 5 give 2
        // distinct against 3 orders, which throws, because two includes of one master could not be
        // told apart.
        if (currentIncludedPOs.Select(x => x.ProductMasterId).Distinct().Count() != currentIncludedPOs.Count)
        {
            throw new NotSupportedException("Multiple products from same product master on same level.");
        }

        // The previous includes are keyed by product master; ToDictionary throws if two of them
        // share a master.
        Dictionary<int, ProductionOrder> previousIncludedPOsProductMasterIds = ProductionOrderInitializationHelper.GetOwnMaterialTypedIds(previousProductionOrder)
                                                                                                                  .Where(x => x.IsInclude())
                                                                                                                  .Select(x => productionOrdersById.GetValueForKey(x.Id))
                                                                                                                  .ToList()
                                                                                                                  .ToDictionary(x => x.ProductMasterId);
        // Current includes without a previous include of the same master get no counterpart, and
        // so no previous values later on.
        foreach (ProductionOrder currentIncludedPO in currentIncludedPOs)
        {
            if (previousIncludedPOsProductMasterIds.TryGetValue(currentIncludedPO.ProductMasterId, out ProductionOrder? previousIncludedPO))
            {
                currentProductionOrderIdByPreviousProductionOrderId[previousIncludedPO.Id] = currentIncludedPO.Id;
                includesToProcess.Enqueue(previousIncludedPO);
            }
        }
    }

    /// <summary>
    /// Computes per-node values for one main order's material tree and stores three results in the
    /// shared related data: node data by node id, the lot link map and the evaporation factors by
    /// parent node.
    /// </summary>
    private static void HydrateMainProductionOrderRelatedData(ProductionOrderWithRelatedEntities productionOrderRelation, PreviousProductionOrderCache previousProductionOrderCache, ProductionOrderCompositionHelper compositionHelper, ProductionOrdersRelatedData productionOrderRelatedData,
                                                              Dictionary<int, NorrorelTypedId> linkedMaterialTypedIdByLotId,
                                                              Dictionary<int, Dictionary<NorrorelTypedId, List<CompositionValue>>> productionOrderLotCompositionValuesByMaterialTypedIdByProductionOrderId, ConcurrentDictionary<int, ProductionOrder> productionOrdersById,
                                                              ConcurrentDictionary<int, Product> productsById)
    {
        ProductionOrder po = productionOrderRelation.MainProductionOrder;
        MaterialTree materialTree = productionOrderRelatedData.MaterialTreeByMainProductionOrderId.GetValueForKey(po.Id);
        var productionOrderDataByNodeId = new Dictionary<int, ProductionOrderMaterialNodeData>();

        // Starts at int.MinValue so the first node always triggers the per-parent calculation.
        int evaporationFactorCalculatedForParentValue = int.MinValue;
        Product product = null;
        double evaporationFactor = 1;
        // Parent node 0 is the tree root; its cumulative evaporation factor is 1, and nested
        // parents multiply onto it.
        Dictionary<int, double> evaporationFactorByParentNodeId = new()
                                                                  {
                                                                      { 0, evaporationFactor }
                                                                  };

        // Decides whether previous-order evaporation factors are computed at all.
        bool isPreviousExists = previousProductionOrderCache.PreviousProductionOrder is not null;
        double previousProductionOrderEvaporationFactor = 1;
        Dictionary<int, double> previousPOEvaporationFactorByParentNodeId = new()
                                                                            {
                                                                                { 0, previousProductionOrderEvaporationFactor }
                                                                            };

        // Per-parent factor built from product composition amounts; the root starts at 1 and
        // product nodes write their entry as they are visited.
        double productEvaporationFactor = 1;
        Dictionary<int, double> productEvaporationFactorByParentNodeId = new()
                                                                         {
                                                                             { 0, productEvaporationFactor }
                                                                         };

        var productVisualAmountsAbsolute = new Dictionary<int, double?>();
        var productVisualAmountsPercentage = new Dictionary<int, double?>();
        // Parent-first pass over the tree. The per-parent block runs again whenever the parent
        // differs from the node visited just before.
        foreach (NorrorelTreeNode item in materialTree.TreeNodesWithoutRoot)
        {
            // calculate only if new parentNodeId
            if (item.ParentNodeId != evaporationFactorCalculatedForParentValue)
            {
                // The root's children belong to the main order; deeper nodes belong to the
                // production order the parent node stands for.
                var productionOrderForNodeId = item.ParentNodeId == 0 ? productionOrderRelation.MainProductionOrder : ProductionOrderMaterialTreeHelper.GetProductionOrderForNodeId(item.ParentNodeId, materialTree, productionOrdersById);
                // product is the product of the order that owns this parent node, and it stays set
                // for the sibling nodes that follow.
                product = productsById.GetValueForKey(productionOrderForNodeId.ProductId);

                // The indexer needs an entry for this parent. That entry is written further down
                // when the parent node itself was visited as a product node, so parents must come
                // before their children.
                productEvaporationFactor = productEvaporationFactorByParentNodeId[item.ParentNodeId];

                double keepEvaporationFactorForParentNodeId = evaporationFactor;
                // The factor is computed once per parent: the factor in effect for the previous
                // group times the product's EvaporationFactor. Example: 1 × 0.9 gives 0.9 for the
                // first nested parent.
                if (!evaporationFactorByParentNodeId.TryGetValue(item.ParentNodeId, out evaporationFactor))
                {
                    evaporationFactorByParentNodeId[item.ParentNodeId] = evaporationFactor = keepEvaporationFactorForParentNodeId * product.EvaporationFactor;
                }

                double keepEvaporationFactorForPreviousParentNodeId = previousProductionOrderEvaporationFactor;
                // Computed only if the order owning this parent has a previous counterpart;
                // otherwise no entry is stored for this parent and its children get no previous
                // quantities.
                if (isPreviousExists && previousProductionOrderCache.PreviousProductionOrderIdByCurrentProductionOrderId.TryGetValue(productionOrderForNodeId.Id, out int previousProductionOrderId))
                {
                    ProductionOrder previousProductionOrder = productionOrdersById[previousProductionOrderId];
                    // Same cumulative rule as above, using the previous order's product.
                    if (!previousPOEvaporationFactorByParentNodeId.TryGetValue(item.ParentNodeId, out previousProductionOrderEvaporationFactor))
                    {
                        Product previousProduct = productsById.GetValueForKey(previousProductionOrder.ProductId);
                        previousPOEvaporationFactorByParentNodeId[item.ParentNodeId] = previousProductionOrderEvaporationFactor = keepEvaporationFactorForPreviousParentNodeId * previousProduct.EvaporationFactor;
                    }
                }

                evaporationFactorCalculatedForParentValue = item.ParentNodeId;
            }

            // For a nested production order node, its product is used instead, so the composition
            // lookup works on product ids.
            NorrorelTypedId materialTypedId = materialTree.GetTypedIdForNodeId(item.NodeId, false);
            if (materialTypedId.IsProductionOrder())
            {
                ProductionOrder productionOrder = productionOrdersById[materialTypedId.Id];
                materialTypedId = NorrorelTypedId.Create(BestmixDomainType.Product, productionOrder.ProductId);
            }

            // Finds this material in the parent product's composition; the main order's
            // WithRejectedMaterials flag is passed on.
            CompositionValue? productCompositionValue = ProductionOrderCompositionHelper.GetProductCompositionValue(materialTypedId, product, productionOrderRelation.MainProductionOrder.WithRejectedMaterials);
            if (materialTypedId.IsProduct())
            {
                // Since * binds tighter than ??, this is (factor × amount) ?? 0, so a missing
                // composition value stores 0. Example: 1 × 25 gives 25 for this node's children.
                productEvaporationFactorByParentNodeId[item.NodeId] = productEvaporationFactor * productCompositionValue?.AmountAbsolute ?? 0;
            }

            // These three totals come from the main order and its product, so they are the same
            // for every node.
            double productTotalAmount = productionOrderRelation.LinkedProduct.Composition.Sum(x => x.AmountAbsolute ?? 0);
            double baseProductAmount = productionOrderRelation.MainProductionOrder.IngoingQuantity ?? 0;
            double visualBaseProductAmount = productionOrderRelation.MainProductionOrder.VisualIngoingQuantity ?? 0;

            // Example: with a helper result of 10, a product factor of 0.5 and an evaporation
            // factor of 0.8, the stored value is 10 × 0.5 / 0.8 = 6.25.
            productVisualAmountsAbsolute[item.NodeId] = compositionHelper.CalculateProductVisualAmountAbsolute(productCompositionValue, productTotalAmount, baseProductAmount) * productEvaporationFactor / evaporationFactor;
            // The percentage is taken against the main order's visual ingoing quantity.
            productVisualAmountsPercentage[item.NodeId] = ProductionOrderCompositionHelper.CalculateProductVisualAmountPercentage(productVisualAmountsAbsolute[item.NodeId], visualBaseProductAmount);
        }

        // The traversal's first tuple element holds the parent node id, so each group is one set
        // of siblings. Within a group each node's share of the summed allocated quantity is filled
        // in. Example: siblings with 30 and 70 get 30 and 70 percent.
        GetMainProductionOrderDataByTreeTraversal(po, previousProductionOrderCache, compositionHelper, productionOrderLotCompositionValuesByMaterialTypedIdByProductionOrderId, productionOrdersById,
                                                  materialTree, evaporationFactor, evaporationFactorByParentNodeId, previousPOEvaporationFactorByParentNodeId, productVisualAmountsAbsolute, productVisualAmountsPercentage)
                                                 .GroupBy(x => x.PreviousProductionOrderId)
                                                 .ForEach(x =>
                                                  {
                                                      // Sum skips null quantities; a total of 0 sets every
                                                      // share in the group to 0 to avoid dividing by zero.
                                                      double? total = x.Sum(y => y.ProductionOrderMaterialNodeData.AllocatedQuantity);
                                                      x.ForEach(y =>
                                                                productionOrderDataByNodeId[y.TreeNodeId] = new ProductionOrderMaterialNodeData(y.ProductionOrderMaterialNodeData.AllocatedQuantity,
                                                                                                                                                y.ProductionOrderMaterialNodeData.VisualAllocatedQuantity,
                                                                                                                                                y.ProductionOrderMaterialNodeData.ProductVisualAmountAbsolute, y.ProductionOrderMaterialNodeData.ProductVisualAmountPercentage,
                                                                                                                                                total == 0d
                                                                                                                                                    ? 0
                                                                                                                                                    : y.ProductionOrderMaterialNodeData.AllocatedQuantity
                                                                                                                                                    / total * 100d,
                                                                                                                                                y.ProductionOrderMaterialNodeData.ProductionOrderVisualAmountPercentageMain,
                                                                                                                                                y.ProductionOrderMaterialNodeData.PreviousProductionOrderVisualAmountPercentageMain,
                                                                                                                                                y.ProductionOrderMaterialNodeData.AllocatedLots));
                                                  });

        // These writes are what CalculateVisualTotalAllocatedQuantity and later readers of the
        // shared related data depend on.
        productionOrderRelatedData.ProductionOrderDataByNodeIdByMainProductionOrderId[po.Id] = productionOrderDataByNodeId;
        productionOrderRelatedData.LinkedMaterialTypedIdByLotIdByMainProductionOrderId[po.Id] = linkedMaterialTypedIdByLotId;
        productionOrderRelatedData.EvaporationFactorByParentNodeIdByMainProductionOrderId[po.Id] = evaporationFactorByParentNodeId;
    }

    /// <summary>
    /// Child-first pass over the tree. It sums lot quantities upward into each parent node and
    /// writes the totals onto nested production orders. It returns per-node data with the parent
    /// node id as first element; the sibling share is left at 0 for the caller to fill.
    /// </summary>
    private static List<(int PreviousProductionOrderId, int TreeNodeId, ProductionOrderMaterialNodeData ProductionOrderMaterialNodeData)> GetMainProductionOrderDataByTreeTraversal(ProductionOrder entity, PreviousProductionOrderCache previousProductionOrderCache,
                                                                                                                                                                                 ProductionOrderCompositionHelper compositionHelper,
                                                                                                                                                                                 Dictionary<int, Dictionary<NorrorelTypedId, List<CompositionValue>>> productionOrderLotCompositionValuesByMaterialTypedIdByProductionOrderId,
                                                                                                                                                                                 ConcurrentDictionary<int, ProductionOrder> productionOrdersById,
                                                                                                                                                                                 MaterialTree materialTree, double evaporationFactor, Dictionary<int, double> evaporationFactorByParentNodeId,
                                                                                                                                                                                 Dictionary<int, double> previousPOEvaporationFactorByParentNodeId,
                                                                                                                                                                                 Dictionary<int, double?> productVisualAmountsAbsolute, Dictionary<int, double?> productVisualAmountsPercentage)
    {
        // Owner of the current parent group; it is always set on the first node because
        // previousParentNodeId starts at int.MinValue.
        ProductionOrder? production = null;
        int previousParentNodeId = int.MinValue;
        var parentVisualIngoingQuantityAbsolute = new Dictionary<int, double>();
        var parentTotalLotCount = new Dictionary<int, int>();
        var parentPreviousVisualIngoingQuantityAbsolute = new Dictionary<int, double?>();
        // One entry per node, held until all nodes are done, since the share of the main total
        // needs the sum of the top-level nodes.
        var processedNodes = new List<(int ParentNodeId, int NodeId, double? VisualIngoingQuantity, double? VisualIngoingQuantityAbsolute, double? ProductVisualAmountAbsolute, double? ProductVisualAmountPercentage, double? PreviousPOVisualAmountPercentageMain, int TotalLotCount)>();

        // Reversed order makes sure the children of a nested order have already added into its
        // totals when the nested node itself is reached.
        foreach (NorrorelTreeNode item in materialTree.TreeNodesWithoutRootReversed)
        {
            if (item.ParentNodeId != previousParentNodeId)
            {
                // TryAdd keeps sums already started if a parent group shows up again later.
                parentVisualIngoingQuantityAbsolute.TryAdd(item.ParentNodeId, 0);
                parentTotalLotCount.TryAdd(item.ParentNodeId, 0);
                parentPreviousVisualIngoingQuantityAbsolute.TryAdd(item.ParentNodeId, 0);
                production = item.ParentNodeId == 0 ? entity : ProductionOrderMaterialTreeHelper.GetProductionOrderForNodeId(item.ParentNodeId, materialTree, productionOrdersById);
                // The passed-in evaporationFactor is replaced here on the first node, so each
                // group uses its own parent's factor.
                evaporationFactor = evaporationFactorByParentNodeId[item.ParentNodeId];
                previousParentNodeId = item.ParentNodeId;
            }

            NorrorelTypedId materialTypedId = materialTree.GetTypedIdForNodeId(item.NodeId, false);

            double parentIngoingQuantityAbsolute;
            int parentLotCount;
            double? previousParentVisualIngoingQuantityAbsolute = default;

            bool isPreviousExists = previousProductionOrderCache.PreviousProductionOrder is not null;
            if (materialTypedId.IsProductionOrder())
            {
                // A nested order's node takes the quantities its children have already summed
                // under its node id.
                parentIngoingQuantityAbsolute = parentVisualIngoingQuantityAbsolute.GetValueForKey(item.NodeId);
                parentLotCount = parentTotalLotCount.GetValueForKey(item.NodeId);
                if (isPreviousExists)
                {
                    previousParentVisualIngoingQuantityAbsolute = parentPreviousVisualIngoingQuantityAbsolute.GetValueForKey(item.NodeId);
                }
            }
            else
            {
                // Leaf values come from the lot compositions of the order owning the parent, for
                // this material; a material with no linked lots gives an empty list.
                List<CompositionValue> productionOrderMaterialLotCompositionValues =
                    productionOrderLotCompositionValuesByMaterialTypedIdByProductionOrderId.GetValueForKey(production!.Id).GetValueForKey(materialTypedId) ?? [];
                // Example: lot amounts 40 and 20 with a parent factor of 0.8 give 60 / 0.8 = 75.
                parentIngoingQuantityAbsolute = productionOrderMaterialLotCompositionValues.Sum(c => c.AmountAbsolute ?? 0) / evaporationFactor;
                // Only entries that report HasCompositionValue count as lots.
                parentLotCount = productionOrderMaterialLotCompositionValues.Count(x => x.HasCompositionValue);

                if (isPreviousExists)
                {
                    // Previous values are stored under the current order id, so the same
                    // production.Id works here.
                    List<CompositionValue> parentPreviousProductionOrderMaterialLotCompositionValues = previousProductionOrderCache.PreviousProductionOrderLotCompositionValuesByMaterialTypedIdByProductionOrderId?.GetValueForKey(production.Id)
                                                                                                                                  ?.GetValueForKey(materialTypedId) ??
                                                                                                                                  [];
                    // With no previous factor for this parent, the quantity stays null and the
                    // node gets no previous share.
                    if (previousPOEvaporationFactorByParentNodeId.TryGetValue(item.ParentNodeId, out double previousPOEvaporationFactor))
                    {
                        previousParentVisualIngoingQuantityAbsolute = parentPreviousProductionOrderMaterialLotCompositionValues.Sum(c => c.AmountAbsolute ?? 0) / previousPOEvaporationFactor;
                    }
                }
            }

            // Adds this node into its parent's totals, which the parent's own node reads when the
            // walk reaches it.
            parentVisualIngoingQuantityAbsolute[item.ParentNodeId] += parentIngoingQuantityAbsolute;
            parentTotalLotCount[item.ParentNodeId] += parentLotCount;
            // A null previous quantity leaves the parent's previous total unchanged; a null
            // running total counts as 0.
            if (isPreviousExists && previousParentVisualIngoingQuantityAbsolute is not null)
            {
                double keepPreviousParentVisualIngoingQuantityAbsolute = parentPreviousVisualIngoingQuantityAbsolute[item.ParentNodeId] ?? 0;
                parentPreviousVisualIngoingQuantityAbsolute[item.ParentNodeId] = keepPreviousParentVisualIngoingQuantityAbsolute + previousParentVisualIngoingQuantityAbsolute;
            }

            // Converts the absolute quantity once, for both the nested order's fields and the node
            // data.
            double? visualIngoingQuantityAbsolute = compositionHelper.ConvertToVisualAbsolute(parentIngoingQuantityAbsolute);
            if (materialTypedId.IsProductionOrder())
            {
                ProductionOrder currentProductionOrder = productionOrdersById[materialTypedId.Id];
                currentProductionOrder.VisualAllocatedQuantity = visualIngoingQuantityAbsolute;
                currentProductionOrder.IngoingQuantity = parentIngoingQuantityAbsolute;
                currentProductionOrder.VisualIngoingQuantity = visualIngoingQuantityAbsolute;
                // Quantity is ingoing divided by the parent group's evaporation factor. Example:
                // 75 / 0.8 = 93.75.
                currentProductionOrder.Quantity = currentProductionOrder.IngoingQuantity / evaporationFactor;
                currentProductionOrder.VisualQuantity = currentProductionOrder.VisualIngoingQuantity / evaporationFactor;
            }

            double? percent = default;
            if (isPreviousExists && previousParentVisualIngoingQuantityAbsolute is not null)
            {
                double? previousVisualIngoingQuantity = previousProductionOrderCache.PreviousProductionOrder!.VisualIngoingQuantity;
                // The share is taken against the previous main order's visual ingoing quantity at
                // every level; a null there gives a null percent.
                percent = compositionHelper.ConvertToVisualAbsolute(previousParentVisualIngoingQuantityAbsolute) / previousVisualIngoingQuantity * 100d;
            }

            processedNodes.Add((item.ParentNodeId, item.NodeId, parentIngoingQuantityAbsolute, visualIngoingQuantityAbsolute, productVisualAmountsAbsolute[item.NodeId], productVisualAmountsPercentage[item.NodeId], percent, parentLotCount));
        }

        // Only top-level nodes count toward the main total, and null quantities add 0.
        double totalVisualAllocatedQuantity = processedNodes.Where(x => x.ParentNodeId == 0).Sum(x => x.VisualIngoingQuantityAbsolute ?? 0);

        return processedNodes.Select(x =>
                              {
                                  (int parentNodeId, int nodeId, double? parentIngoingQuantityAbsolute, double? visualIngoingQuantityAbsolute, double? productVisualAmountAbsolute, double? productVisualAmountPercentage, double? previousPOVisualAmountPercentageMain, var totalLotCount) = x;
                                  double? productionOrderVisualAmountPercentageMain = 0;
                                  // With a zero total the share stays 0. Example: 25 of a total of
                                  // 100 gives 25.
                                  if (totalVisualAllocatedQuantity != 0d)
                                  {
                                      productionOrderVisualAmountPercentageMain = x.VisualIngoingQuantityAbsolute / totalVisualAllocatedQuantity * 100d;
                                  }

                                  // The fifth value is 0 here; the caller replaces it with the
                                  // node's share among its siblings.
                                  return (parentNodeId, nodeId, new ProductionOrderMaterialNodeData(parentIngoingQuantityAbsolute, visualIngoingQuantityAbsolute, productVisualAmountAbsolute,
                                                                                                    productVisualAmountPercentage, 0, productionOrderVisualAmountPercentageMain, previousPOVisualAmountPercentageMain,
                                                                                                    totalLotCount));
                              }).ToList();
    }

    /// <summary>
    /// Turns an edited lot grid column into a per-lot set-value argument for the given parent
    /// order.
    /// </summary>
    public static ProductionOrderSetMaterialValueArg BuildSetLotValueArg(int parentProductionOrderId, ProductionOrderLotCompositionRow row, string gridFieldName)
    {
        string fieldName;
        object? value;
        // The three minimum columns all map to the VisualMinimum field and the quantity value,
        // whichever one was edited; the maximum columns work the same way.
        switch (gridFieldName)
        {
            case nameof(ProductionOrderLotCompositionRow.Use):
                fieldName = nameof(ProductionOrderLotCompositionRow.Use);
                value = row.Use;
                break;
            case nameof(ProductionOrderLotCompositionRow.VisualMinimum):
            case nameof(ProductionOrderLotCompositionRow.VisualMinimumQuantity):
            case nameof(ProductionOrderLotCompositionRow.VisualMinimumBatch):
                fieldName = nameof(ProductionOrderLotCompositionRow.VisualMinimum);
                value = row.VisualMinimumQuantity;
                break;
            case nameof(ProductionOrderLotCompositionRow.VisualMaximum):
            case nameof(ProductionOrderLotCompositionRow.VisualMaximumQuantity):
            case nameof(ProductionOrderLotCompositionRow.VisualMaximumBatch):
                fieldName = nameof(ProductionOrderLotCompositionRow.VisualMaximum);
                value = row.VisualMaximumQuantity;
                break;
            // Any other column has no mapping and throws.
            default:
                throw new NotImplementedException("gridFieldName " + gridFieldName);
        }

        // The view name tells the receiver that the value applies per lot.
        return new ProductionOrderSetMaterialValueArg(parentProductionOrderId, row.MaterialTypedId, row.ConstraintTypeName, fieldName, BestmixProductionOrderCompositionView.PerLot.Name, value);
    }

    /// <summary>
    /// Turns an edited material grid column into a per-material set-value argument. The parent
    /// order id comes from the row itself, and the limits can be edited here as well as minimum,
    /// maximum and use.
    /// </summary>
    public static ProductionOrderSetMaterialValueArg BuildSetMaterialValueArg(ProductionOrderMaterialCompositionRow row, string gridFieldName)
    {
        string fieldName;
        object? value;
        switch (gridFieldName)
        {
            // Unlike the lot version, the value taken is the row's VisualMinimum, not its quantity
            // column; the maximum columns follow the same pattern.
            case nameof(ProductionOrderMaterialCompositionRow.VisualMinimum):
            case nameof(ProductionOrderMaterialCompositionRow.VisualMinimumQuantity):
            case nameof(ProductionOrderMaterialCompositionRow.VisualMinimumBatch):
                fieldName = nameof(ProductionOrderMaterialCompositionRow.VisualMinimum);
                value = row.VisualMinimum;
                break;
            case nameof(ProductionOrderMaterialCompositionRow.VisualMaximum):
            case nameof(ProductionOrderMaterialCompositionRow.VisualMaximumQuantity):
            case nameof(ProductionOrderMaterialCompositionRow.VisualMaximumBatch):
                fieldName = nameof(ProductionOrderMaterialCompositionRow.VisualMaximum);
                value = row.VisualMaximum;
                break;
            case nameof(ProductionOrderMaterialCompositionRow.Use):
                fieldName = nameof(ProductionOrderMaterialCompositionRow.Use);
                value = row.Use;
                break;
            case nameof(ProductionOrderMaterialCompositionRow.VisualLowerLimit):
                fieldName = nameof(ProductionOrderMaterialCompositionRow.VisualLowerLimit);
                value = row.VisualLowerLimit;
                break;
            case nameof(ProductionOrderMaterialCompositionRow.VisualUpperLimit):
                fieldName = nameof(ProductionOrderMaterialCompositionRow.VisualUpperLimit);
                value = row.VisualUpperLimit;
                break;
            default:
                throw new NotImplementedException("gridFieldName " + gridFieldName);
        }

        // The per-material view name sets it apart from the lot arguments built above.
        return new ProductionOrderSetMaterialValueArg(row.ParentProductionOrderId, row.MaterialTypedId, row.ConstraintTypeName, fieldName, BestmixProductionOrderCompositionView.PerMaterial.Name, value);
    }

    /// <summary>
    /// Carries the two results of GetMainProductionOrderData: relations by main id and the flat
    /// list of all main and included orders.
    /// </summary>
    private sealed class MainProductionOrderData
    {
        public readonly Dictionary<int, ProductionOrderWithRelatedEntities> ProductionOrderRelationByMainProductionOrderId;
        public readonly List<ProductionOrder> MainProductionOrdersWithIncludes;

        public MainProductionOrderData(Dictionary<int, ProductionOrderWithRelatedEntities> productionOrderRelationByMainProductionOrderId, List<ProductionOrder> mainProductionOrdersWithIncludes)
        {
            ProductionOrderRelationByMainProductionOrderId = productionOrderRelationByMainProductionOrderId;
            MainProductionOrdersWithIncludes = mainProductionOrdersWithIncludes;
        }

        /// <summary>
        /// Lets the result be split into two variables with tuple syntax.
        /// </summary>
        public void Deconstruct(out Dictionary<int, ProductionOrderWithRelatedEntities> productionOrderRelationByMainProductionOrderId, out List<ProductionOrder> mainProductionOrdersWithIncludes)
        {
            productionOrderRelationByMainProductionOrderId = ProductionOrderRelationByMainProductionOrderId;
            mainProductionOrdersWithIncludes = MainProductionOrdersWithIncludes;
        }
    }

    /// <summary>
    /// Previous-order data for one main order; both maps are set when PreviousProductionOrder is
    /// set and null otherwise.
    /// </summary>
    private sealed class PreviousProductionOrderCache
    {
        public readonly ProductionOrder? PreviousProductionOrder;

        /// <summary>
        /// Current order id to previous order id, used to find the previous product for evaporation
        /// factors.
        /// </summary>
        public readonly Dictionary<int, int>? PreviousProductionOrderIdByCurrentProductionOrderId;

        /// <summary>
        /// Previous lot composition values by current order id, then by material typed id, so they
        /// line up with the current values.
        /// </summary>
        public readonly Dictionary<int, Dictionary<NorrorelTypedId, List<CompositionValue>>>? PreviousProductionOrderLotCompositionValuesByMaterialTypedIdByProductionOrderId;

        public PreviousProductionOrderCache(ProductionOrder? previousProductionOrder, Dictionary<int, int>? previousProductionOrderIdByCurrentProductionOrderId,
                                            Dictionary<int, Dictionary<NorrorelTypedId, List<CompositionValue>>>? previousProductionOrderLotCompositionValuesByMaterialTypedIdByProductionOrderId)
        {
            PreviousProductionOrder = previousProductionOrder;
            PreviousProductionOrderIdByCurrentProductionOrderId = previousProductionOrderIdByCurrentProductionOrderId;
            PreviousProductionOrderLotCompositionValuesByMaterialTypedIdByProductionOrderId = previousProductionOrderLotCompositionValuesByMaterialTypedIdByProductionOrderId;
        }
    }
}
