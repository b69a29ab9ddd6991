/*
 * Works out material availability per site and dimension for a recipe multiblend. It folds
 * per-site values into global aggregates and flags which values come from availability overlays on
 * the entity. Site id -1 and dimension id -1 act as the global keys throughout.
 * CalculateSharedStateGlobalAvailabilities rewrites the shared-state cache in place, merging each
 * dimension's site values into a dimension-wide entry and a global entry.
 * GetAffectedOverlaysResult reads one dimension of that same cache, builds an overlay lookup with
 * GetAvailabilityOverlaysDictionary and asks the global or site lookup for each affected material.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Helpers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Business.Helpers.Multiblend
{
    public static class RecipeMultiblendMaterialAvailabilityOverlayHelper
    {
        /// <summary>
        /// Builds a material -&gt; dimension -&gt; site-id set lookup from the entity's overlays,
        /// keeping only materials in materialsToConsider. A mapped dimension of -1 keeps overlays
        /// of every dimension; otherwise only overlays whose DimensionId equals mappedDimensionId
        /// survive. Overlays with no DimensionId are grouped under currentDimensionId. Example with
        /// -1 selected: overlays (M, no dimension, site 3) and (M, no dimension, site 4) with
        /// current dimension 2 give {M: {2: {3, 4}}}.
        /// </summary>
        public static Dictionary<NorrorelTypedId, Dictionary<int, HashSet<int>>> GetAvailabilityOverlaysDictionary(IEnumerable<Domain.Blobs.FormulaProjectMaterialAvailabilityOverlay> materialAvailabilityOverlays, HashSet<NorrorelTypedId> materialsToConsider, int currentDimensionId, int? mappedDimensionId)
        {
            var isGlobalDimensionSelected = mappedDimensionId == -1;

            return materialAvailabilityOverlays
                .Where(x => (isGlobalDimensionSelected || x.DimensionId == mappedDimensionId) && materialsToConsider.Contains(x.MaterialTypedId))
                .GroupBy(x => x.MaterialTypedId)
                .ToDictionary(x => x.Key, x => x.GroupBy(c => c.DimensionId ?? currentDimensionId).ToDictionary(d => d.Key, e => e.Select(a => a.SiteId).ToHashSet()));
        }
        /// <summary>
        /// Reads the global (site -1) value of the material. The overlay flag is set when the
        /// material has any overlay entry and either all dimensions are selected or one of its
        /// entries is keyed by currentDimensionId. Null maps give a null availability and a false
        /// flag.
        /// </summary>
        public static (Domain.NorrorelEnums.BestmixMaterialAvailability?, bool) GetGlobalMaterialAvailability(Dictionary<int, Dictionary<NorrorelTypedId, Domain.NorrorelEnums.BestmixMaterialAvailability>>? overlayedAvailabilitiesByMaterialTypedIdBySiteId, Dictionary<NorrorelTypedId, Dictionary<int, HashSet<int>>>? siteIdsWithOverlayByDimensionIdByMaterialTypedId, int currentDimensionId, int? mappedDimensionId, NorrorelTypedId materialTypedId, bool includeIsFromOverlay)
        {
            var availability = overlayedAvailabilitiesByMaterialTypedIdBySiteId?.GetValueForKey(-1)?.GetValueForKey(materialTypedId);

            var isOverlay = siteIdsWithOverlayByDimensionIdByMaterialTypedId?.TryGetValue(materialTypedId, out var siteIdsWithOverlayByDimensionId) == true
                && (mappedDimensionId == -1
                    || siteIdsWithOverlayByDimensionId.ContainsKey(currentDimensionId));

            return GetResult(availability, isOverlay, includeIsFromOverlay);
        }
        /// <summary>
        /// Does the same lookup for one site. With all dimensions selected, the flag is set if any
        /// dimension's set contains the site; otherwise only the set under currentDimensionId
        /// counts.
        /// </summary>
        public static (Domain.NorrorelEnums.BestmixMaterialAvailability?, bool) GetSiteMaterialAvailability(Dictionary<int, Dictionary<NorrorelTypedId, Domain.NorrorelEnums.BestmixMaterialAvailability>>? overlayedAvailabilitiesByMaterialTypedIdBySiteId, Dictionary<NorrorelTypedId, Dictionary<int, HashSet<int>>>? siteIdsWithOverlayByDimensionIdByMaterialTypedId, int siteId, int currentDimensionId, int? mappedDimensionId, NorrorelTypedId materialTypedId, bool includeIsFromOverlay)
        {
            var availability = overlayedAvailabilitiesByMaterialTypedIdBySiteId?.GetValueForKey(siteId)?.GetValueForKey(materialTypedId);

            var isOverlay = siteIdsWithOverlayByDimensionIdByMaterialTypedId?.TryGetValue(materialTypedId, out var siteIdsWithOverlayByDimensionId) == true
                && (
                mappedDimensionId == -1
                    ? siteIdsWithOverlayByDimensionId.Any(x => x.Value.Contains(siteId))
                    : siteIdsWithOverlayByDimensionId.TryGetValue(currentDimensionId, out var siteIdsWithOverlay) && siteIdsWithOverlay.Contains(siteId)
            );

            return GetResult(availability, isOverlay, includeIsFromOverlay);
        }
        public static void CalculateSharedStateGlobalAvailabilities(Domain.NorrorelEnums.MultiblendAvailabilities multiblendAvailabilities, RecipeMultiblendSharedState sharedState, HashSet<NorrorelTypedId> materialTypedIds, bool isMultiDimension)
        {
            // This cache slice for the usage is keyed dimension -> site -> material. If it is
            // absent, the method returns without changing anything.
            var availabilityByMaterialTypedIdBySiteIdByDimensionId = sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.AvailabilityByMaterialTypedIdBySiteIdByDimensionIdByUsage.GetValueOrDefault((multiblendAvailabilities, true));
            if (availabilityByMaterialTypedIdBySiteIdByDimensionId == null)
                return;
            // In multi-dimension mode the -1 dimension holds the cross-dimension totals; otherwise
            // the current dimension plays that role.
            var globalDimensionKey = isMultiDimension ? -1 : sharedState.CurrentDimensionId;
            var globalSiteKey = -1;

            // Results are gathered here and copied into the cache only after the loops, so the
            // cache dictionaries are not modified while the dimension loop enumerates them.
            var calculatedGlobalAvailabilitiesByMaterialTypedIdBySiteIdByDimensionId = new Dictionary<int, Dictionary<int, Dictionary<NorrorelTypedId, Domain.NorrorelEnums.BestmixMaterialAvailability>>>();
            var calculatedGlobalByDimension = new Dictionary<int, Dictionary<NorrorelTypedId, Domain.NorrorelEnums.BestmixMaterialAvailability>>();
            calculatedGlobalAvailabilitiesByMaterialTypedIdBySiteIdByDimensionId[globalDimensionKey] = calculatedGlobalByDimension;

            var calculatedGlobalAvailabilitiesByMaterialTypedId = new Dictionary<NorrorelTypedId, Domain.NorrorelEnums.BestmixMaterialAvailability>();
            calculatedGlobalAvailabilitiesByMaterialTypedIdBySiteIdByDimensionId[globalDimensionKey][globalSiteKey] = calculatedGlobalAvailabilitiesByMaterialTypedId;

            var multiblendAvailabilityBySiteIdByMaterialTypedIdByDimensionId = availabilityByMaterialTypedIdBySiteIdByDimensionId.GetValueOrDefault(globalDimensionKey);
            var siteIdsForGlobalCalculation = multiblendAvailabilityBySiteIdByMaterialTypedIdByDimensionId?.Keys.Where(x => x != globalSiteKey)?.ToList();

            // Seeds an empty map for each real site of the global dimension. The per-site folding
            // below indexes calculatedGlobalByDimension[siteId] directly, so a site found in
            // another dimension but not here throws KeyNotFoundException.
            siteIdsForGlobalCalculation?.ForEach(siteId => calculatedGlobalAvailabilitiesByMaterialTypedIdBySiteIdByDimensionId[globalDimensionKey][siteId] = []);

            // In multi-dimension mode the global dimension itself is skipped, so its stored totals
            // are not counted as input again.
            foreach (var availabilityByMaterialTypedIdBySiteIdByDimensionIdPair in availabilityByMaterialTypedIdBySiteIdByDimensionId.Where(x => (!isMultiDimension || x.Key != globalDimensionKey)))
            {
                var (dimensionId, multiblendAvailabilityBySiteIdByMaterialTypedId) = availabilityByMaterialTypedIdBySiteIdByDimensionIdPair;
                var siteIdsForDimensionCalculation = multiblendAvailabilityBySiteIdByMaterialTypedId.Where(x => (x.Key != globalSiteKey));
                calculatedGlobalAvailabilitiesByMaterialTypedIdBySiteIdByDimensionId[dimensionId] = new Dictionary<int, Dictionary<NorrorelTypedId, Domain.NorrorelEnums.BestmixMaterialAvailability>>();
                calculatedGlobalAvailabilitiesByMaterialTypedIdBySiteIdByDimensionId[dimensionId][globalSiteKey] = new Dictionary<NorrorelTypedId, Domain.NorrorelEnums.BestmixMaterialAvailability>();

                foreach (var materialTypedId in materialTypedIds)
                {
                    // Folds this material across all real sites of the dimension. Example: site
                    // values X, X, Y give X, then X, then PartiallyAvailable. Each site value is
                    // also merged into that site's cross-dimension entry.
                    Domain.NorrorelEnums.BestmixMaterialAvailability? availability = null;
                    foreach (var (siteId, multiblendAvailabilityByMaterialTypedId) in siteIdsForDimensionCalculation)
                    {
                        if (multiblendAvailabilityByMaterialTypedId.TryGetValue(materialTypedId, out var multiblendAvailabilityForCurrentMaterial))
                        {
                            availability = CombineMaterialAvailabilities(availability, multiblendAvailabilityForCurrentMaterial);
                            CombineMaterialAvailabilities(calculatedGlobalByDimension[siteId], materialTypedId, multiblendAvailabilityForCurrentMaterial);
                        }
                    }
                    // A material that no site of the dimension lists gets no entry rather than a
                    // null value.
                    if (availability != null)
                    {
                        calculatedGlobalAvailabilitiesByMaterialTypedIdBySiteIdByDimensionId.GetOrAddValueForKey(dimensionId, () => [])
                            .GetOrAddValueForKey(globalSiteKey, () => [])[materialTypedId] = availability;
                        // Folds the dimension's result into the global-site total of the global
                        // dimension.
                        CombineMaterialAvailabilities(calculatedGlobalAvailabilitiesByMaterialTypedId, materialTypedId, availability);
                    }
                }
            }
            // The indexers require every dimension and site key to already exist in the cache.
            // Values are overwritten, not merged with what was stored.
            foreach (var (dimensionId, sitesAvailability) in calculatedGlobalAvailabilitiesByMaterialTypedIdBySiteIdByDimensionId)
            {
                foreach (var (siteId, materialAvailabilities) in sitesAvailability)
                {
                    foreach (var (materialTypedId, availability) in materialAvailabilities)
                    {
                        availabilityByMaterialTypedIdBySiteIdByDimensionId[dimensionId][siteId][materialTypedId] = availability;
                    }
                }
            }
        }
        /// <summary>
        /// Collects distinct (site, mapped dimension) pairs for the relevant dimensions. Site -1
        /// expands to the site ids sharedState.Dimensions returns for each dimension; any other
        /// site is used as is for every dimension. Example: dimensions {1, 2} that both map to 5,
        /// with site 7, give the single pair (7, 5).
        /// </summary>
        public static MaterialAvailabilityOverlaySiteDimensionData GetSiteDimensionPairsData(Domain.DomainObjects.Multiblend.RecipeMultiblend entity, int siteId, int? dimensionId, RecipeMultiblendSharedState sharedState)
        {
            var dimensionHelper = new RecipeMultiblendDimensionHelper(entity);
            var relevantDimensions = GetDimensionIdsForAvailabilityCalculation(dimensionId, sharedState);
            var siteIdsByDimensionId = new Dictionary<int, HashSet<int>>();
            if (siteId == -1)
            {
                relevantDimensions.ForEach(x => siteIdsByDimensionId[x] = sharedState.Dimensions.GetSiteIds(entity, x, false, true));
            }
            else
            {
                relevantDimensions.ForEach(x => siteIdsByDimensionId[x] = [siteId]);
            }
            return new MaterialAvailabilityOverlaySiteDimensionData(
                siteIdsByDimensionId.SelectMany(kvp => kvp.Value.Select(s => (s, dimensionHelper.GetMappedDimensionId(kvp.Key)))).ToHashSet(),
                relevantDimensions
            );
        }
        /// <summary>
        /// Null means the current dimension, -1 means every known dimension except -1, and any
        /// other id means only itself. Example: known ids {-1, 4, 7} with -1 give {4, 7}.
        /// </summary>
        public static HashSet<int> GetDimensionIdsForAvailabilityCalculation(int? dimensionId, RecipeMultiblendSharedState sharedState)
        {
            if (dimensionId.HasValue)
            {
                if (dimensionId.Value == -1)
                {
                    return sharedState.Dimensions.GetDimensionIds.Where(x => x != -1).ToHashSet();
                }

                return [dimensionId.Value];
            }
            return [sharedState.CurrentDimensionId];
        }

        /// <summary>
        /// Lists every site/material pair stored for the chosen dimension whose material is in
        /// materialTypedIdsToUpdate. Each pair is returned with its availability name and overlay
        /// flag.
        /// </summary>
        public static List<(int siteId, NorrorelTypedId materialTypedId, string availability, bool isOverlay)> GetAffectedOverlaysResult(Domain.DomainObjects.Multiblend.RecipeMultiblend entity, RecipeMultiblendSharedState sharedState, Domain.NorrorelEnums.MultiblendAvailabilities multiblendAvailabilities, HashSet<NorrorelTypedId> materialTypedIdsToUpdate, int? dimensionId)
        {
            // A null dimensionId falls back to the shared current dimension.
            var currentDimensionId = dimensionId != null ? dimensionId.Value : sharedState.CurrentDimensionId;
            var dimensionHelper = new RecipeMultiblendDimensionHelper(entity);
            var mappedDimensionId = dimensionHelper.GetMappedDimensionId(currentDimensionId);
            // The null-forgiving use below means this slice must exist; a missing usage or
            // dimension entry throws NullReferenceException when the loop starts.
            var availabilityByByMaterialTypedIdBySiteId = sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.AvailabilityByMaterialTypedIdBySiteIdByDimensionIdByUsage.GetValueForKey((multiblendAvailabilities, true))?.GetValueForKey(currentDimensionId);

            var result = new List<(int siteId, NorrorelTypedId materialTypedId, string availability, bool isOverlay)>();
            var siteIdsWithOverlayByDimensionIdByMaterialTypedId = GetAvailabilityOverlaysDictionary(entity.MaterialAvailabilityOverlays, materialTypedIdsToUpdate, currentDimensionId, mappedDimensionId);

            // The pairs are materialized with ToList before the loop. Each lookup reads back the
            // same map being listed, so a value is found for every pair.
            foreach (var (siteId, materialTypedId, _) in availabilityByByMaterialTypedIdBySiteId!.SelectMany(x => x.Value.Select(y => (x.Key, y.Key, y.Value))).Where(x => materialTypedIdsToUpdate.Contains(x.Item2)).ToList())
            {
                Domain.NorrorelEnums.BestmixMaterialAvailability? availability;
                bool isOverlay;

                // Site -1 carries the aggregated value and uses the global overlay rule.
                if (siteId == -1)
                {
                    (availability, isOverlay) = GetGlobalMaterialAvailability(availabilityByByMaterialTypedIdBySiteId, siteIdsWithOverlayByDimensionIdByMaterialTypedId, currentDimensionId, mappedDimensionId, materialTypedId, true);
                }
                else
                {
                    (availability, isOverlay) = GetSiteMaterialAvailability(availabilityByByMaterialTypedIdBySiteId, siteIdsWithOverlayByDimensionIdByMaterialTypedId, siteId, currentDimensionId, mappedDimensionId, materialTypedId, true);
                }

                // Because includeIsFromOverlay is passed as true, the overlay flag reaches the
                // result unchanged.
                result.Add((siteId, materialTypedId, availability!.Name, isOverlay));
            }
            return result;
        }
        /// <summary>
        /// A missing entry yields no current value, so the incoming availability is stored as is.
        /// </summary>
        private static void CombineMaterialAvailabilities(Dictionary<NorrorelTypedId, Domain.NorrorelEnums.BestmixMaterialAvailability> availabilityByMaterialTypedId, NorrorelTypedId materialTypedId, Domain.NorrorelEnums.BestmixMaterialAvailability availabilityToCombine)
        {
            var currentAvailability = availabilityByMaterialTypedId.GetValueOrDefault(materialTypedId);
            availabilityByMaterialTypedId[materialTypedId] = CombineMaterialAvailabilities(currentAvailability, availabilityToCombine);
        }

        /// <summary>
        /// A missing value takes the new one, and PartiallyAvailable is sticky. Two differing
        /// values become PartiallyAvailable, and equal values stay. Folding a sequence therefore
        /// gives its common value when all agree and PartiallyAvailable otherwise, whatever the
        /// order.
        /// </summary>
        private static Domain.NorrorelEnums.BestmixMaterialAvailability CombineMaterialAvailabilities(Domain.NorrorelEnums.BestmixMaterialAvailability? currentAvailability, Domain.NorrorelEnums.BestmixMaterialAvailability availabilityToCombine)
        {
            if (currentAvailability == null) return availabilityToCombine;
            if (currentAvailability == Domain.NorrorelEnums.BestmixMaterialAvailability.PartiallyAvailable) return currentAvailability;
            if (currentAvailability != availabilityToCombine) return Domain.NorrorelEnums.BestmixMaterialAvailability.PartiallyAvailable;

            return currentAvailability;
        }
        /// <summary>
        /// When includeIsOverlay is false, the flag is forced to false whatever overlays exist.
        /// </summary>
        private static (Domain.NorrorelEnums.BestmixMaterialAvailability?, bool) GetResult(Domain.NorrorelEnums.BestmixMaterialAvailability? availability, bool isOverlay, bool includeIsOverlay)
        {
            return (availability, includeIsOverlay ? isOverlay : false);
        }
    }
}
