// CalculateVisualProductConsumptions and CalculateConsolidatedVisualProductConsumptions of another generation of
// RecipeMultiblendMaterialsHelper, moved here unchanged from RecipeMultiblendMaterialsHelper.UpdateConsumption.cs: they walk a
// node-data graph (NodeDatas.SelectEntities<NodeData>, BaseForMaterialsFormulaNodeData, GetProduct,
// GetProductForMaterialConstraints, GetVisualAmountsMainFormulaAndProductNodeData, CreateAgeEnumerable, CreateHelper,
// GetConsumptionForMaterial, GetConsolidatedConsumptionForMaterial, GetGlobalDimensionDataNode; namespaces
// Bestmix.Business.Helpers.Multiblend.Nodes and Bestmix.Business.Logic.Multiblend) that exists nowhere in the tree.
// The versions that build are the first commit's GetMaterialConsumptionByFormulaTypedIdByCachedModelDimensionIdAsync
// (.MaterialConsumptionByFormula, per material and site) and GetSyncedMaterialIdsByMainTypedIdAndMainRecipeId (.SyncedMaterialIdsByMainRecipe, the consolidated one); the
// callers call those. This file is left out of the build.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend.Nodes;
using Bestmix.Business.Logic.Multiblend;
using Bestmix.Business.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Multiblend.Nodes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain;
using Norrorel.Framework;


namespace Bestmix.Business.Helpers.Multiblend;

public partial class RecipeMultiblendMaterialsHelper
{
    /// <summary>
    /// Walks every BaseForMaterialsFormulaNodeData in the entity's node datas and, for each product
    /// id its product yields, adds one visual consumption per age and customer. The sums go into
    /// the maps that _entity.GetConsumptionForMaterial returns for the customer's site and
    /// dimension, and also for the global dimension when IsMultiDimension is true. After the age
    /// and customer loops, the totals for that product id are handed to UpdateConsumption for site
    /// 0. Each distinct product id gets exactly one entry in the returned map.
    /// </summary>
    public async Task<Dictionary<NorrorelTypedId, Dictionary<int, double?>>> CalculateVisualProductConsumptions(int currentDimensionId)
    {
        // Keyed by product typed id; the TryGetValue check below adds an id only the first time it
        // is met, even when several node datas or products list it.
        var productConsumptions = new Dictionary<NorrorelTypedId, Dictionary<int, double?>>();

        // Per-site scratch sums, reused for every product id and cleared before each one's age and
        // customer loop, so totals from one product never leak into the next.
        var globalDimensionVisualConsumptionBySiteId = new Dictionary<int, double?>();
        var visualConsumptionBySiteId = new Dictionary<int, double?>();
        foreach (var nodeDataForMaterials in _entity.NodeDatas.SelectEntities<NodeData>().OfType<BaseForMaterialsFormulaNodeData>())
        {
            var product = nodeDataForMaterials.GetProduct(_entity.NodeDatas);
            // A node data without a product is skipped, so it adds nothing to the result or to any
            // consumption map.
            if (product == null)
            {
                continue;
            }

            // One product can stand for several typed ids, and each id gets its own full pass over
            // ages and customers below.
            var productIds = product.GetProductForMaterialConstraints();

            foreach (var productId in productIds)
            {
                if (!productConsumptions.TryGetValue(productId, out var productConsumption))
                {
                    productConsumptions.Add(productId,
                        productConsumption = new Dictionary<int, double?>());
                }

                // The forecast depends only on the node data and the whole NodeDatas set, not on
                // productId, so every product id of one node data sees the same value.
                var forecastValue = nodeDataForMaterials.GetForecastValue(_entity.NodeDatas);

                // A new helper for each product id; its EvaporationFactor and EvaporationFactors
                // feed every consumption computed for this id.
                var helper = _entity.CreateHelper();
                // Running totals over all ages and customers of this product id; they stay null
                // until the first addition, and the ?? 0 below then turns them into plain sums.
                double? globalSiteGlobalDimensionConsumption = null;
                double? globalSiteSpecificDimensionConsumption = null;
                visualConsumptionBySiteId.Clear();
                globalDimensionVisualConsumptionBySiteId.Clear();

                // Every age times every customer: with 3 ages and 2 customers, 6 consumptions are
                // computed and each is added to the maps below.
                await foreach (var age in _entity.CreateAgeEnumerable())
                {
                    foreach (var customer in _entity.Customers)
                    {
                        var visualAmountsMainNodeData =
                            await nodeDataForMaterials.GetVisualAmountsMainFormulaAndProductNodeData(helper, age, customer);

                        // The product-specific evaporation factor is the ValueWithOne of the first
                        // entry whose Material typed id equals productId, and it falls back to 1
                        // when no entry matches or the value is null.
                        var visualConsumption = CalculateConsumptionForNode(forecastValue, visualAmountsMainNodeData,
                            nodeDataForMaterials.GetIsPercentual(), helper.EvaporationFactor,
                            helper.EvaporationFactors.FirstOrDefault(x => x.Material?.TypedId == productId)?.ValueWithOne ?? 1,
                            _entity.FactorConsumption);

                        var siteId = customer.SiteId;
                        var globalDimensionId = _entity.GetGlobalDimensionDataNode();
                        var dimensionId = customer.DimensionId;

                        #region Recettes Multiblend Global

                        {
                            // Global-dimension sums are kept only when IsMultiDimension is true;
                            // otherwise just the customer's own dimension is updated below.
                            if (_entity.IsMultiDimension == true)
                            {
                                // Read, add and write back: GetOrAddValueForKey seeds 0.0 for a
                                // site not yet present, and the indexer stores the new total. For
                                // example, a stored 2.5 plus a consumption of 1.0 leaves 3.5 for
                                // that site.
                                var productGlobalDimensionConsumption = _entity.GetConsumptionForMaterial(productId, siteId, globalDimensionId, isGlobalDimension: true);
                                {
                                    // consommation du produit sur le site pour la dimension Globale
                                    var productGlobalSiteGlobalDimensionConsumption = productGlobalDimensionConsumption.GetOrAddValueForKey(siteId,
                                        () => 0.0D);

                                    productGlobalSiteGlobalDimensionConsumption +=
                                        visualConsumption;

                                    productGlobalDimensionConsumption[siteId] = productGlobalSiteGlobalDimensionConsumption;


                                    // This product's global-dimension sum per site; the map is
                                    // cleared for each product id, so it never mixes products.
                                    globalDimensionVisualConsumptionBySiteId[siteId] =
                                        globalDimensionVisualConsumptionBySiteId.GetOrAddValueForKey(siteId, () => 0)
                                        + visualConsumption;

                                    // Sum over all sites for the global dimension, later passed to
                                    // UpdateConsumption both by value and by ref.
                                    globalSiteGlobalDimensionConsumption =
                                        (globalSiteGlobalDimensionConsumption ?? 0) +
                                        visualConsumption;
                                }
                            }
                        }
                        #endregion

                        // Runs for every customer whatever IsMultiDimension is, using the same
                        // read, add and write-back pattern for the customer's own dimension.
                        var productDimensionConsumption = _entity.GetConsumptionForMaterial(productId, siteId, dimensionId);
                        {
                            // consommation du produit sur le site pour la dimension
                            var productSiteConsumption = productDimensionConsumption.GetOrAddValueForKey(siteId, () => 0.0D);

                            productSiteConsumption += visualConsumption;

                            productDimensionConsumption[siteId] = productSiteConsumption;

                            // This per-site map is passed to both UpdateConsumption calls after
                            // the loops.
                            visualConsumptionBySiteId[siteId] = visualConsumptionBySiteId.GetOrAddValueForKey(siteId, () => 0)
                                                                + visualConsumption;

                            globalSiteSpecificDimensionConsumption =
                                (globalSiteSpecificDimensionConsumption ?? 0) +
                                visualConsumption;
                        }
                    }
                }

                // Once all ages and customers are summed, the site-0 roll-up uses the
                // global-dimension map only in multi-dimension mode.
                if (_entity.IsMultiDimension == true)
                {
                    var productGlobalDimensionConsumption = _entity.GetConsumptionForMaterial(productId, 0, _entity.GetGlobalDimensionDataNode(), isGlobalDimension: true);
                    UpdateConsumption(siteId: 0, globalSiteGlobalDimensionConsumption, productGlobalDimensionConsumption,
                        visualConsumptionBySiteId,
                        ref globalSiteGlobalDimensionConsumption, ref globalSiteSpecificDimensionConsumption);
                }

                // The specific-dimension roll-up at site 0 always runs, after the global one when
                // that applies.
                var productSpecificDimensionConsumption = _entity.GetConsumptionForMaterial(productId, 0, isGlobalDimension: false);
                UpdateConsumption(siteId: 0, globalSiteSpecificDimensionConsumption, productSpecificDimensionConsumption,
                    visualConsumptionBySiteId,
                    ref globalSiteGlobalDimensionConsumption, ref globalSiteSpecificDimensionConsumption);
            }
        }

        return productConsumptions;
    }

    /// <summary>
    /// Same walk over node datas, product ids, ages and customers as the visual version. Here each
    /// consumption is added under key 0 of the consolidated map for the customer's site and
    /// dimension, and the per-site sums are then rolled into the consolidated map for site 0 with
    /// no dimension.
    /// </summary>
    public async Task<Dictionary<NorrorelTypedId, Dictionary<int, double?>>> CalculateConsolidatedVisualProductConsumptions(int currentDimensionId)
    {
        var productConsumptions = new Dictionary<NorrorelTypedId, Dictionary<int, double?>>();
        var visualConsumptionBySiteId = new Dictionary<int, double?>();
        foreach (var nodeDataForMaterials in _entity.NodeDatas.SelectEntities<NodeData>().OfType<BaseForMaterialsFormulaNodeData>())
        {
            var product = nodeDataForMaterials.GetProduct(_entity.NodeDatas);
            if (product == null)
            {
                continue;
            }

            var productIds = product.GetProductForMaterialConstraints();

            foreach (var productId in productIds)
            {
                if (!productConsumptions.TryGetValue(productId, out var productConsumption))
                {
                    productConsumptions.Add(productId,
                        productConsumption = new Dictionary<int, double?>());
                }

                var forecastValue = nodeDataForMaterials.GetForecastValue(_entity.NodeDatas);

                var helper = _entity.CreateHelper();

                // Cleared for each product id, so UpdateConsumption only sees this id's per-site
                // sums.
                visualConsumptionBySiteId.Clear();
                await foreach (var age in _entity.CreateAgeEnumerable())
                {
                    foreach (var customer in _entity.Customers)
                    {
                        var visualAmountsMainNodeData =
                            await nodeDataForMaterials.GetVisualAmountsMainFormulaAndProductNodeData(helper, age, customer);

                        var visualConsumption = CalculateConsumptionForNode(forecastValue, visualAmountsMainNodeData,
                            nodeDataForMaterials.GetIsPercentual(), helper.EvaporationFactor,
                            helper.EvaporationFactors.FirstOrDefault(x => x.Material?.TypedId == productId)?.ValueWithOne ?? 1,
                            _entity.FactorConsumption);

                        var siteId = customer.SiteId;

                        // The site and dimension already select the map, so inside it every amount
                        // is added under key 0: two customers at the same site and dimension with
                        // 1.0 and 2.0 add 3.0 to that key.
                        var productSiteSpecificDimensionConsumption =
                            _entity.GetConsolidatedConsumptionForMaterial(productId, siteId, customer.DimensionId);
                        {
                            var productSiteSpecificSiteGlobalDimensionConsumption = productSiteSpecificDimensionConsumption.GetOrAddValueForKey(0,
                                () => 0.0D);
                            productSiteSpecificSiteGlobalDimensionConsumption +=
                                visualConsumption;
                            productSiteSpecificDimensionConsumption[0] = productSiteSpecificSiteGlobalDimensionConsumption;

                            visualConsumptionBySiteId[siteId] =
                                visualConsumptionBySiteId.GetOrAddValueForKey(siteId, () => 0) + visualConsumption;
                        }
                    }
                }

                // The site-0 map with a null dimension; its current key-0 value is passed as the
                // total to UpdateConsumption.
                var productSpecificDimensionConsumption = _entity.GetConsolidatedConsumptionForMaterial(productId, 0, null);
                // These start null for each product id and reach UpdateConsumption only by ref.
                double? globalSiteGlobalDimensionConsumption = null;
                double? globalSiteSpecificDimensionConsumption = null;
                UpdateConsumption(
                    siteId: 0,
                    productSpecificDimensionConsumption.GetValueForKey(0),
                    productSpecificDimensionConsumption,
                    visualConsumptionBySiteId,
                    ref globalSiteGlobalDimensionConsumption,
                    ref globalSiteSpecificDimensionConsumption);
            }
        }

        return productConsumptions;
    }
}
