/*
 * Builds the sets of materials the multiblend optimizer must treat as unavailable, keyed by
 * material, dimension and site. DetermineNotToUseMaterialsMultiDimension collects global "do not
 * use" entries for multi-dimensional recipes. DetermineNotToUseMaterials merges several
 * per-dimension signals into one dictionary: zero ingredient prices, unused market constraints,
 * formula material availability with overlays, and unused consumption constraints. It then appends
 * the global entries passed in. AvailableForSite resolves one material constraint and lets a
 * matching availability overlay override the constraint's own flag. The overlay collection on
 * _recipeMultiblend is shared state, and the zero-price step may remove overlays from it.
 */
using System.Collections.Concurrent;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;

namespace Bestmix.Business.Helpers.Multiblend;

public partial class MultiblendOptimizer
{
    /// <summary>
    /// Returns an empty dictionary for single-dimension recipes; otherwise one entry per material
    /// and site, each with dimension -1.
    /// </summary>
    private Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, NotAvailableMaterial>
        DetermineNotToUseMaterialsMultiDimension()
    {
        Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, NotAvailableMaterial> notAvailableMaterials = new ();

        if (_recipeMultiblend.IsMultiDimension)
        {
            (FormulaProjectMaterialMarketConstraintCollection materialMarketConstraints,
                FormulaProjectMaterialConstraintCollection materialConsumptionConstraints,
                FormulaProjectMaterialStockConstraintCollection materialStockConstraints,
                FormulaProjectMaterialStockConstraintCollection materialStockBatchConstraints,
                FormulaProjectContractMaterialConstraintCollection materialContractConstraints) constraints =
                this.GetConstraints(null, true);

            // A DimensionId of -1 marks a constraint that applies across all dimensions, and only
            // those with Use false are taken, as (material, site) pairs.
            IEnumerable<(NorrorelTypedId materialTypedId, int siteId)> toNotUseMaterials = constraints.materialMarketConstraints
                .Where(x => x.DimensionId == -1 && !x.Use)
                .Select(x => (x.MaterialTypedId, x.SiteId));

            // Consumption constraints may be absent, while market constraints are always queried.
            if (constraints.materialConsumptionConstraints != null)
            {
                toNotUseMaterials = toNotUseMaterials.Concat(
                    constraints.materialConsumptionConstraints
                        .Where(x => x.DimensionId == -1 && !x.Use)
                        .Select(x => (x.MaterialTypedId, x.SiteId)))
                    .Distinct();
            }

            toNotUseMaterials
                .Select(x => new MultiblendOptimizerDimensionGlobalUsedMaterial(x.materialTypedId,
                    -1, x.siteId))
                .ForEach(x =>
                {
                    // The indexer assigns rather than adds, so a pair produced twice overwrites
                    // its entry instead of throwing. The fourth flag, NoMarketPrice, is false
                    // here.
                    notAvailableMaterials[x] = new NotAvailableMaterial(true, true,
                        true, false);
                });
        }

        return notAvailableMaterials;
    }

    private Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, NotAvailableMaterial>
        DetermineNotToUseMaterials(
            CostsHelper costsHelper,
            RecipeMultiblendMaterialPricesHelper recipeMultiblendMaterialPricesHelper,
            FormulaProjectMaterialConstraintCollection? materialConsumptionConstraints,
            FormulaProjectMaterialMarketConstraintCollection materialMarketConstraints,
            List<MultiblendFormula> formulas,
            ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>>
                pricesCacheBySiteAndPriceListId,
            int? ingredientPricelistId, int? mappedDimensionId,
            Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, NotAvailableMaterial>
                notAvailableMaterialsMultiDimension,
            IEnumerable<FormulaProjectMaterialMarketTransferConstraint>? materialMarketTransferConstraints = null,
            IEnumerable<FormulaProjectMaterialStockTransferConstraint>? materialStockTransferConstraints = null)
    {
        // Top-level formulas and their included sub-formulas are combined by Union, so a
        // FormulaData reached both ways is processed once.
        List<FormulaData> formulaDatas = formulas.Select(x => x.FormulaData)
            .Union(formulas.SelectMany(x => x.FormulaData.IncludedSubFormulas)).ToList();
        // The bool value means "available"; false marks the material unavailable. The dictionary
        // is concurrent because the parallel site loop writes to it, and TryAdd keeps the first
        // value stored for a key.
        ConcurrentDictionary<MultiblendOptimizerDimensionGlobalUsedMaterialWithNoMarketPrice, bool>
            notAvailableMaterialsDic = new ();

        // The zero-price check runs only when visualPrice is null, meaning no replacement price
        // for missing ingredients applies to this pricelist, and only when the availability
        // setting is on.
        double? ingredientPricelistPrice = costsHelper
            .ApplyPriceForMissingIngredientPriceIfRequired(ingredientPricelistId.GetValueOrDefault(), null,
                BestmixDomainType.Recipe.Name).visualPrice;

        if (ingredientPricelistPrice == null && _businessServices.ApplicationSettings.RecipeApplyMaterialAvailability)
        {
            // Formulas are grouped by site, and each site runs as its own parallel task with its
            // own price cache.
            Parallel.ForEach(formulaDatas.GroupBy(x => x.SiteId), formulaBySiteId =>
            {
                int siteId = formulaBySiteId.Key;
                // Falls back to an empty cache when the site or pricelist has no entry; a null
                // pricelist id is looked up as 0.
                ConcurrentDictionary<NorrorelTypedId, PriceData> pricesCache =
                    pricesCacheBySiteAndPriceListId.GetValueForKey(siteId)
                        ?.GetValueForKey(ingredientPricelistId.GetValueOrDefault()) ?? new ConcurrentDictionary<NorrorelTypedId, PriceData>();

                // The site's ingredient materials plus any transfer-constraint materials for the
                // same site are collected, then deduplicated below.
                IEnumerable<NorrorelTypedId> materialTypedIds = formulaBySiteId
                    .SelectMany(y => y.MaterialConstraints).Where(y => y.IsIngredient).Select(y => y.MaterialTypedId);

                if (materialMarketTransferConstraints != null)
                {
                    materialTypedIds = materialTypedIds.Concat(materialMarketTransferConstraints
                        .Where(x => x.SiteId == siteId).Select(x => x.MaterialTypedId));
                }

                if (materialStockTransferConstraints != null)
                {
                    materialTypedIds = materialTypedIds.Concat(materialStockTransferConstraints
                        .Where(x => x.SiteId == siteId).Select(x => x.MaterialTypedId));
                }

                foreach (var materialTypedId in materialTypedIds.Distinct())
                {
                    // A null price is treated as 0, so a material with no price is recorded as
                    // unavailable with NoMarketPrice set to true.
                    if (recipeMultiblendMaterialPricesHelper.GetMaterialPrice(ingredientPricelistId,
                            materialTypedId, pricesCache).GetValueOrDefault() == 0)
                    {
                        notAvailableMaterialsDic.TryAdd(
                            new MultiblendOptimizerDimensionGlobalUsedMaterialWithNoMarketPrice(materialTypedId,
                                mappedDimensionId, siteId, true), false);

                        // Removing an overlay that says "available" stops the later
                        // AvailableForSite lookup from turning this material available again.
                        if (_recipeMultiblend.MaterialAvailabilityOverlays.IsNotNullOrEmpty())
                        {
                            // The lock is needed because every parallel site task may read and
                            // remove from the same overlay collection.
                            lock (_recipeMultiblend.MaterialAvailabilityOverlays)
                            {
                                FormulaProjectMaterialAvailabilityOverlay? existingOverlay = _recipeMultiblend
                                    .MaterialAvailabilityOverlays.GetByDomainKey(
                                        new FormulaProjectMaterialAvailabilityOverlay(
                                            materialTypedId.DomainTypeName, materialTypedId.Id, siteId,
                                            mappedDimensionId).DomainKey);

                                if (existingOverlay?.IsAvailable == true)
                                {
                                    _recipeMultiblend.MaterialAvailabilityOverlays.RemoveByDomainKey(existingOverlay.DomainKey);
                                }
                            }
                        }
                    }
                }
            });
        }

        // Unused market constraints contribute false. Formula material constraints contribute only
        // when AvailableForSite returns a value, so constraints with no signal are skipped.
        materialMarketConstraints
            .Where(x => !x.Use)
            .Select(x => (new MultiblendOptimizerDimensionGlobalUsedMaterialWithNoMarketPrice(x.MaterialTypedId,
                    mappedDimensionId, x.SiteId, false), noUse: (bool?)false))
            .Concat(formulaDatas
                .SelectMany(x => x.MaterialConstraints
                    .Select(y => (materialConstraint: y,
                        availableForSiteAndPrice: this.AvailableForSite(y, x.SiteId, mappedDimensionId))).Where(y =>
                        y.availableForSiteAndPrice.HasValue), (x, y) => (new MultiblendOptimizerDimensionGlobalUsedMaterialWithNoMarketPrice(y.materialConstraint.MaterialTypedId,
                        mappedDimensionId, x.SiteId, false), y.availableForSiteAndPrice)))
            .ForEach(x =>
            {
                // Item2 is never null here, because the market entries are false and the formula
                // entries are filtered on HasValue.
                notAvailableMaterialsDic.TryAdd(x.Item1, x.Item2!.Value);
            });


        // The stored availability is inverted into the first flag. For example, a value of false
        // yields NotAvailableMaterial(true, false, false, NoMarketPrice), with NoMarketPrice taken
        // from the key.
        Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, NotAvailableMaterial> notAvailableMaterials =
            notAvailableMaterialsDic.ToDictionary(x => x.Key.MultiblendOptimizerDimensionGlobalUsedMaterial,
                x => new NotAvailableMaterial(!x.Value, false, false,
                    x.Key.NoMarketPrice));


        // An unused consumption constraint forces the first three flags to true. An entry that
        // already exists keeps its NoMarketPrice, and a new entry gets false.
        if (materialConsumptionConstraints != null)
        {
            materialConsumptionConstraints
                .Where(x => !x.Use)
                .Select(x => new MultiblendOptimizerDimensionGlobalUsedMaterial(x.MaterialTypedId, mappedDimensionId,
                    x.SiteId))
                .ForEach(x =>
                {
                    NotAvailableMaterial existingMaterial = notAvailableMaterials
                        .GetOrAddValueForKey(x, () => new NotAvailableMaterial(true, true, true, false));
                    notAvailableMaterials[x] = new NotAvailableMaterial(true, true, true, existingMaterial.NoMarketPrice);
                });
        }

        // The global multi-dimension entries computed earlier are merged in last.
        notAvailableMaterials.AddRange(notAvailableMaterialsMultiDimension);
        return notAvailableMaterials;
    }

    /// <summary>
    /// Returns null when there is no signal, false when the constraint is not available, and the
    /// overlay's value when an overlay matches. For example, a flag of true with an overlay saying
    /// unavailable gives false, a flag of false with an overlay saying available gives true, and a
    /// flag of true with no overlay gives null.
    /// </summary>
    private bool? AvailableForSite(MaterialConstraint materialConstraint, int siteId, int? mappedDimensionId)
    {
        bool? available = null;
        if (!materialConstraint.AvailableForSiteAndPrice)
        {
            available = false;
        }

        if (_recipeMultiblend.MaterialAvailabilityOverlays.IsNotNullOrEmpty())
        {
            // The overlay is looked up by a domain key built from material type name, id, site and
            // mapped dimension, the same key the zero-price step removes by.
            FormulaProjectMaterialAvailabilityOverlay? availabilityOverlay = _recipeMultiblend
                .MaterialAvailabilityOverlays.GetByDomainKey(
                    new FormulaProjectMaterialAvailabilityOverlay(
                        materialConstraint.MaterialTypeName, materialConstraint.Id, siteId,
                        mappedDimensionId).DomainKey);

            if (availabilityOverlay != null)
            {
                available = availabilityOverlay.IsAvailable;
            }
        }

        return available;
    }
}
