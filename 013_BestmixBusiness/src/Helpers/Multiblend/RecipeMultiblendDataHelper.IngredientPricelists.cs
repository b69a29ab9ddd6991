/*
 * Fetches ingredient price lists, price list site overlays, ingredient site overlays and
 * production properties for an optimization run, and merges the returned rows into lookup
 * dictionaries. Each Get method skips work on empty input, executes an ApiFunction with _entity
 * and an argument object, throws NorrorelException when the response fails, deserializes the JSON
 * result and hands every row to a static Add method. Most rows land in
 * _sharedState.GlobalFormulaRelatedData, while ingredient site overlays go into the FormulaCache
 * passed in. The price list and overlay rows are merged with Parallel.ForEach, so their Add
 * methods lock each dictionary they write. GetIngredientSiteOverlay also swaps the cache's
 * customer overlay maps with backups kept in the shared data, depending on whether the entity has
 * an AnalysisSiteId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Models;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Blobs;

namespace Bestmix.Business.Helpers.Multiblend;

public partial class RecipeMultiblendDataHelper
{
    // --- Ingredient Pricelists ---

    private async Task GetIngredientPriceList(List<int> ingredientPricelistIds, int customerOverlayId)
    {
        // An empty id list skips the remote call, so nothing is added to the shared data.
        if (ingredientPricelistIds.Any())
        {
            var response = await _businessServices.ExecuteFunction(
                ApiFunction.RecipeMultiblendGetIngredientPricelistForOptimize,
                _entity,
                new RecipeMultiblendGetIngredientPricelistForOptimizeArg(ingredientPricelistIds, customerOverlayId));
            if (!response.Success)
            {
                throw new NorrorelException(Norrorel.Framework.NorrorelEnums.NorrorelExceptionCode.Enums, response.ReasonFailure);
            }
            var rowModelResult = response.Result.Json.FromJson<RecipeMultiblendGetIngredientPricelistForOptimizeResult>();

            // Rows are merged concurrently with default ParallelOptions, so
            // ParallelAddIngredientPricelist must lock the shared dictionaries it writes.
            Parallel.ForEach(rowModelResult.IngredientPricelists, new ParallelOptions { }, (x) =>
            {
                ParallelAddIngredientPricelist(x, _sharedState.GlobalFormulaRelatedData);
            });
        }
    }

    /// <summary>
    /// Merges one row: it adds the price list if its Id is new and appends price values for
    /// ingredients not yet present. When the row carries a customer overlay, it also stores that
    /// overlay under customer id and then price list id.
    /// </summary>
    public static void ParallelAddIngredientPricelist(RecipeMultiblendIngredientPricelistRowModel row,
        RecipeMultiblendFormulaRelatedData globalFormulaRelatedData)
    {
        // The lock covers the lookup, the duplicate check and the append together, so two rows for
        // the same price list cannot both pass the check and add the same ingredient.
        lock (globalFormulaRelatedData.IngredientPricelistById)
        {
            // Only the first row seen for an Id supplies Code, FolderId, CustomerId and UnitId.
            // Later rows with that Id contribute only price values, and their header fields are
            // ignored.
            var ingredientPricelist = globalFormulaRelatedData.IngredientPricelistById.GetOrAddValueForKey(row.Id, () =>
            {
                var ingredientPricelist = new IngredientPricelist
                {
                    Id = row.Id,
                    Code = row.Code,
                    FolderId = row.FolderId,
                    CustomerId = row.PricelistCustomerId,
                    UnitId = row.UnitId,
                    IngredientPriceValues = new IngredientPriceValueCollection(),
                };
                return ingredientPricelist;
            });
            // First value wins per ingredient: if the list already holds ingredients {5, 7} and
            // the row brings 7 and 9, only the value for 9 is appended.
            var existingIngredientPriceValues = new HashSet<int>(ingredientPricelist.IngredientPriceValues.Select(x => x.IngredientId));

            ingredientPricelist.IngredientPriceValues.AddRange(row.IngredientPriceValues.Where(x => !existingIngredientPriceValues.Contains(x.IngredientId)).Select(x => new IngredientPriceValue
            {
                IngredientPriceListId =   x.IngredientPricelistId,
                IngredientId = x.IngredientId,
                Value = x.Value,
                FixedCostValue = x.FixedCostValue,
                Minimum = x.Minimum,
                Maximum = x.Maximum,
            }));
        }

        // A CustomerOverlayId of zero or less means the row has no customer overlay. The overlay
        // is a local object until it is stored, so it is built outside any lock.
        if (row.CustomerOverlayId > 0)
        {
            // Customer overlays always get SiteId -1 here, just as site overlays below always get
            // CustomerId -1.
            var ingredientPricelistCustomerOverlay = new IngredientPricelistCustomerOverlay
            {
                IngredientPricelistId = row.Id,
                SiteId = -1,
                CustomerId = row.CustomerOverlayCustomerId,
                IngredientPriceValues = new IngredientPriceValueCollection(),
            };
            // Unlike the base price values, overlay values copy only Value and FixedCostValue, so
            // Minimum and Maximum keep their defaults.
            ingredientPricelistCustomerOverlay.IngredientPriceValues.AddRange(row.CustomerOverlayIngredientPriceValues.Select(x => new IngredientPriceValue
            {
                IngredientPriceListId = x.IngredientPricelistId,
                IngredientId = x.IngredientId,
                Value = x.Value,
                FixedCostValue = x.FixedCostValue
            }));
            // This lock is separate from the price list lock because it guards a different
            // dictionary.
            lock (globalFormulaRelatedData.IngredientPricelistCustomerOverlayByCustomerId)
            {
                // The inner dictionary for a customer is created on first use and registered while
                // still holding the lock.
                if (!globalFormulaRelatedData.IngredientPricelistCustomerOverlayByCustomerId.TryGetValue(ingredientPricelistCustomerOverlay.CustomerId, out var ingredientPricelistCustomerOverlayByPricelistId))
                {
                    ingredientPricelistCustomerOverlayByPricelistId = new Dictionary<int, IngredientPricelistCustomerOverlay>();
                    globalFormulaRelatedData.IngredientPricelistCustomerOverlayByCustomerId.Add(ingredientPricelistCustomerOverlay.CustomerId, ingredientPricelistCustomerOverlayByPricelistId);
                }

                // Assigning through the indexer replaces any earlier overlay for the same customer
                // and price list outright. Base price values, by contrast, are merged.
                ingredientPricelistCustomerOverlayByPricelistId[ingredientPricelistCustomerOverlay.IngredientPricelistId] = ingredientPricelistCustomerOverlay;
            }
        }
    }

    private async Task GetIngredientPricelistSiteOverlay(List<int> ingredientPricelistIds, List<int> siteIds)
    {
        // Both lists must be non-empty: no price list ids or no site ids means no request.
        if (ingredientPricelistIds.Any() && siteIds.Any())
        {
           
            var response = await _businessServices.ExecuteFunction(
                ApiFunction.RecipeMultiblendGetIngredientPricelistSiteOverlayForOptimize,
                _entity,
                new RecipeMultiblendGetIngredientPricelistSiteOverlayForOptimizeArg(ingredientPricelistIds, siteIds));
            if (!response.Success)
            {
                throw new NorrorelException(Norrorel.Framework.NorrorelEnums.NorrorelExceptionCode.Enums, response.ReasonFailure);
            }
            var rowModelResult = response.Result.Json.FromJson<RecipeMultiblendGetIngredientPricelistSiteOverlayForOptimizeResult>();

            Parallel.ForEach(rowModelResult.IngredientPricelistSiteOverlays, new ParallelOptions { }, (x) =>
            {
                ParallelAddIngredientPricelistSiteOverlay(x, _sharedState.GlobalFormulaRelatedData);
            });
        }
    }

    /// <summary>
    /// Builds one site overlay and stores it under site id and then price list id. It is called
    /// from Parallel.ForEach, hence the lock.
    /// </summary>
    public static void ParallelAddIngredientPricelistSiteOverlay(RecipeMultiblendIngredientPricelistSiteOverlayRowModel row,
        RecipeMultiblendFormulaRelatedData globalDimensionFormulaRelatedData)
    {
        var ingredientPricelistSiteOverlay = new IngredientPricelistSiteOverlay
        {
            IngredientPricelistId = row.IngredientPricelistId,
            SiteId = row.SiteId,
            CustomerId = -1,
            IngredientPriceValues = new IngredientPriceValueCollection(),
        };
        // Site overlay values keep Minimum and Maximum, which customer overlay values do not copy.
        ingredientPricelistSiteOverlay.IngredientPriceValues.AddRange(row.IngredientPriceValues.Select(x => new IngredientPriceValue
        {
            IngredientPriceListId =  x.IngredientPricelistId,
            IngredientId = x.IngredientId,
            Value = x.Value,
            FixedCostValue = x.FixedCostValue,
            Minimum = x.Minimum,
            Maximum = x.Maximum,
        }));

        lock (globalDimensionFormulaRelatedData.IngredientPricelistSiteOverlayBySiteId)
        {
            if (!globalDimensionFormulaRelatedData.IngredientPricelistSiteOverlayBySiteId.TryGetValue(ingredientPricelistSiteOverlay.SiteId, out var ingredientPricelistSiteOverlayByPricelistId))
            {
                ingredientPricelistSiteOverlayByPricelistId = new Dictionary<int, IngredientPricelistSiteOverlay>();
                globalDimensionFormulaRelatedData.IngredientPricelistSiteOverlayBySiteId.Add(ingredientPricelistSiteOverlay.SiteId, ingredientPricelistSiteOverlayByPricelistId);
            }

            // A later row for the same site and price list replaces the earlier overlay rather
            // than merging with it.
            ingredientPricelistSiteOverlayByPricelistId[ingredientPricelistSiteOverlay.IngredientPricelistId] = ingredientPricelistSiteOverlay;
        }
    }


    // --- IngredientSiteOverlay ---
    private async Task GetIngredientSiteOverlay(List<int> ingredientIds, List<int> siteIds, FormulaCache formulaCache)
    {
        // With an analysis site set, the siteIds argument is discarded and replaced by that site's
        // parent chain from the cache's hierarchy helper.
        if (_entity.AnalysisSiteId != null)
        {
            // Look for all the parents of this site
            siteIds = formulaCache.SiteHierarchyHelper.GetParentsWithoutBase((int)_entity.AnalysisSiteId, true, true);
        }
        if (_entity.CustomerId > 0)
        {
            // For customers we have two possibilities:
            // 1) Overlay values are related to a specific site --> Get the parent of the specific site
            // OR
            // 2) Overlay values are not related to a specific site --> Get the site associated with the customer
            if (_entity.AnalysisSiteId != null)
            {
                // We do not have a site associated to the customer for this multiblend
                _sharedState.GlobalFormulaRelatedData.BackupSiteIdForOverlayValuesByCustomerId ??= formulaCache.SiteIdForOverlayValuesByCustomerId;
                // The backup is taken only when none exists (??=), so repeated calls keep the
                // first saved map. The cache then holds empty maps while an analysis site is set.
                formulaCache.SiteIdForOverlayValuesByCustomerId = [];

                // This follows the same pattern for customer overlays: save the map once, then
                // leave the cache empty.
                _sharedState.GlobalFormulaRelatedData.BackupCustomerOverlayByCustomerId ??= formulaCache.CustomerOverlayByCustomerId;
                formulaCache.CustomerOverlayByCustomerId = [];
            }
            else
            {
                // We have a site associated to the customer from which we must get overlay values
                if (_sharedState.GlobalFormulaRelatedData.BackupSiteIdForOverlayValuesByCustomerId != null)
                {
                    // The backup is restored and cleared, so it is restored once. If no backup
                    // exists, the cache's current maps stay as they are.
                    formulaCache.SiteIdForOverlayValuesByCustomerId = _sharedState.GlobalFormulaRelatedData.BackupSiteIdForOverlayValuesByCustomerId;
                    _sharedState.GlobalFormulaRelatedData.BackupSiteIdForOverlayValuesByCustomerId = null;
                }
                if (_sharedState.GlobalFormulaRelatedData.BackupCustomerOverlayByCustomerId != null)
                {
                    formulaCache.CustomerOverlayByCustomerId = _sharedState.GlobalFormulaRelatedData.BackupCustomerOverlayByCustomerId;
                    _sharedState.GlobalFormulaRelatedData.BackupCustomerOverlayByCustomerId = null;
                }
            }
            // This applies only without an analysis site. When the customer maps to a site, that
            // site's parent chain (from _dimensionData's helper, not the cache's) is added to
            // siteIds. Distinct drops repeats: siteIds [1, 2] plus parents [4, 1] gives [1, 2, 4].
            if (_entity.AnalysisSiteId == null && formulaCache.SiteIdForOverlayValuesByCustomerId.TryGetValue(_entity.CustomerId, out int siteId))
            {
                siteIds = [.. siteIds.Concat(_dimensionData.SiteHierarchyHelper.GetParentsWithoutBase(siteId, true, true)).Distinct()];
            }
        }
        if (ingredientIds.Any() && siteIds.Any())
        {
            
            // An ingredient is kept if at least one site lacks a cached overlay for it. With sites
            // [1, 2], ingredient 10 cached only at site 1 is kept and requested for both sites,
            // while ingredient 11 cached at both is dropped.
            ingredientIds = [.. ingredientIds.Where(ingredientId => siteIds.Any(
                siteId => !formulaCache.SiteOverlayBySiteId.TryGetValue(siteId, out var ingredientSiteOverlay) || !ingredientSiteOverlay.ContainsKey(ingredientId)))];
            // If every ingredient is already cached for every site, the remote call is skipped.
            if (ingredientIds.Any())
            {
                var response = await _businessServices.ExecuteFunction(
                    ApiFunction.RecipeMultiblendGetIngredientSiteOverlayForOptimize,
                    _entity,
                    new RecipeMultiblendGetIngredientSiteOverlayForOptimizeArg(ingredientIds, siteIds));
                if (!response.Success)
                {
                    throw new NorrorelException(Norrorel.Framework.NorrorelEnums.NorrorelExceptionCode.Enums, response.ReasonFailure);
                }
                var rowModelResult = response.Result.Json.FromJson<RecipeMultiblendGetIngredientSiteOverlayForOptimizeResult>();

                Parallel.ForEach(rowModelResult.IngredientSiteOverlays, new ParallelOptions { }, (x) =>
                {
                    // These rows go into formulaCache, not the shared state, which is why the
                    // cache is checked above before fetching.
                    ParallelAddIngredientSiteOverlay(x, formulaCache);
                });


            }
        }
    }

    /// <summary>
    /// Builds one ingredient site overlay, parsing its analysis JSON outside the lock so the lock
    /// only guards the dictionary write.
    /// </summary>
    private static void ParallelAddIngredientSiteOverlay(RecipeMultiblendIngredientSiteOverlayRowModel row,
        FormulaCache formulaCache)
    {
        var ingredientSiteOverlay = new IngredientSiteOverlay
        {
            IngredientId = row.IngredientId,
            SiteId = row.SiteId,
            CustomerId = -1,
            Analysis = row.AnalysisValuesJson.FromJson<AnalysisValueCollection>(),
            DryMatterValue = row.DryMatterValue
        };

        lock (formulaCache.SiteOverlayBySiteId)
        {
            if (!formulaCache.SiteOverlayBySiteId.TryGetValue(ingredientSiteOverlay.SiteId, out var ingredientSiteOverlayByIngredientId))
            {
                ingredientSiteOverlayByIngredientId = new Dictionary<int, IngredientSiteOverlay>();
                formulaCache.SiteOverlayBySiteId.Add(ingredientSiteOverlay.SiteId, ingredientSiteOverlayByIngredientId);
            }

            // An existing entry for the same site and ingredient is replaced with the freshly
            // fetched one.
            ingredientSiteOverlayByIngredientId[ingredientSiteOverlay.IngredientId] = ingredientSiteOverlay;
        }
    }

    private async Task GetProductionProperties(List<int> ingredientIds, List<int> includedRecipeIds, List<int> includedProductIds, List<int> siteIds)
    {
        // This needs site ids and at least one non-empty id list. A null id list counts as empty
        // through ?.Any() == true, but siteIds itself is used without a null check.
        if (siteIds.Any()
                    &&
                    (ingredientIds?.Any() == true || includedRecipeIds?.Any() == true || includedProductIds?.Any() == true))
        {
            var response = await _businessServices.ExecuteFunction(ApiFunction.RecipeMultiblendGetProductionPropertiesForOptimize,
                    _entity,
                    new RecipeMultiblendGetProductionPropertiesForOptimizeArg(ingredientIds, includedRecipeIds, includedProductIds, siteIds));
            if (!response.Success)
            {
                throw new NorrorelException(Norrorel.Framework.NorrorelEnums.NorrorelExceptionCode.Enums, response.ReasonFailure);
            }
            var rowModelResult = response.Result.Json.FromJson<RecipeMultiblendGetProductionPropertiesForOptimizeResult>();

            // Each result list may be null and is checked on its own. These rows are added one by
            // one on the calling thread, not in parallel.
            if (rowModelResult.IngredientProductionProperties is not null)
            {
                rowModelResult.IngredientProductionProperties.ForEach(x => AddIngredientProductionProperties(x, _sharedState.GlobalFormulaRelatedData));
            }
            if (rowModelResult.IncludedRecipeProductionProperties is not null)
            {
                rowModelResult.IncludedRecipeProductionProperties.ForEach(x => AddRecipeProductionProperties(x, _sharedState.GlobalFormulaRelatedData));
            }
            if (rowModelResult.IncludedProductProductionProperties is not null)
            {
                rowModelResult.IncludedProductProductionProperties.ForEach(x => AddProductProductionProperties(x, _sharedState.GlobalFormulaRelatedData));
            }
            // Once the returned rows are stored, every requested product still gets an entry at
            // every site.
            if (includedProductIds?.Any() == true)
            {
                // If the result carries no list of product ids, the set is empty, so every product
                // is treated as having no production properties anywhere.
                var productIdsWithAnyProductionProperties = rowModelResult.IncludedProductIdsWithAnyProductionProperties?.ToHashSet() ?? [];

                AddMissingProductProductionProperties(includedProductIds, siteIds, productIdsWithAnyProductionProperties, _sharedState.GlobalFormulaRelatedData);
            }
        }
    }

    /// <summary>
    /// For each site, creates the product dictionary if needed, then adds a placeholder for each
    /// requested product that has no entry there. Existing entries are left untouched.
    /// </summary>
    private static void AddMissingProductProductionProperties(IEnumerable<int> productIds, IEnumerable<int> siteIds,
        HashSet<int> productIdsWithAnyProductionProperties, RecipeMultiblendFormulaRelatedData globalFormulaRelatedData)
    {
        foreach (var siteId in siteIds)
        {
            if (!globalFormulaRelatedData.ProductProductionPropertiesBySiteId.TryGetValue(siteId, out var productionPropertiesForSite))
            {
                productionPropertiesForSite = [];
                globalFormulaRelatedData.ProductProductionPropertiesBySiteId.Add(siteId, productionPropertiesForSite);
            }

            foreach (var productId in productIds)
            {
                if (!productionPropertiesForSite.ContainsKey(productId))
                {
                    // The placeholder has three nulls, and its last argument is true only for
                    // products missing from the set. For products [4, 8] where only 8 is in the
                    // set, 4 gets true and 8 gets false at a site lacking both.
                    productionPropertiesForSite[productId] = new ProductionProperties(null, null, null, !productIdsWithAnyProductionProperties.Contains(productId));
                }
            }
        }
    }
}
