/*
 * Keeps a recipe multiblend's material-level constraint lists in line with the site and material
 * pairs that GetAllUsedSitesAndMaterials returns. EnsureGlobalConstraints prunes every list of
 * pairs no longer returned, restricted to the mapped dimension when there is one. It then adds
 * default constraints for missing pairs in the material and market lists. It calls
 * GetAllUsedSitesAndMaterials twice, once with false and once with true, and each call drives a
 * different group of lists. The two stock methods only add missing stock or contract constraints
 * to the helper's _entity, which is a different object from the entity argument taken by
 * EnsureGlobalConstraints.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Multiblend;

public partial class RecipeMultiblendMaterialsHelper
{
    /// <summary>
    /// Ensures that all MaterialConstraints (which are not on the globalSite level), are up to date
    /// (i.e. those that are required are added and those which are not used any longer, are removed.
    /// </summary>
    /// <param name="entity">Current analysis</param>
    /// <param name="globalSiteId">globalSiteId</param>
    /// <param name="dimensionId">current dimension id</param>
    /// <param name="dimensionHelper">dimension helper for getting mapping of dimensions</param>
    public async Task EnsureGlobalConstraints(RecipeMultiblend entity, int globalSiteId, int dimensionId, RecipeMultiblendDimensionHelper dimensionHelper)
    {
        HashSet<(int SiteId, NorrorelTypedId MaterialTypedId)> allUsedSitesAndMaterialsOnMainLevel = await GetAllUsedSitesAndMaterials(globalSiteId, dimensionId, false);

        // When the mapped id is null, every dimension filter below passes for all items. Removals
        // then ignore DimensionId, and new constraints are created with a null dimension.
        var mappedDimensionId = dimensionHelper.GetMappedDimensionId(dimensionId);
        var dimensionSpecific = mappedDimensionId != null;

        // The list is materialised before RemoveRange so that the collection is not changed while
        // it is being enumerated.
        var constraintsToRemove = entity.MaterialConstraints.Where(x =>
            (!dimensionSpecific || x.DimensionId == mappedDimensionId) && !allUsedSitesAndMaterialsOnMainLevel.Contains((x.SiteId, x.MaterialTypedId))).ToList();

        entity.MaterialConstraints.RemoveRange(constraintsToRemove);

        // The hash is built after the removal, so it holds only surviving pairs in the current
        // dimension scope. Each used pair missing from it gets exactly one new constraint.
        var materialConstraintsHash = entity.MaterialConstraints
            .Where(x => !dimensionSpecific || x.DimensionId == mappedDimensionId)
            .Select(x => (SiteId: x.SiteId, TypedId: x.MaterialTypedId)).ToHashSet();

        // New constraints start enabled with zero consumption and visual consumption. The same
        // defaults are used for market and stock constraints.
        entity.MaterialConstraints.AddRange(allUsedSitesAndMaterialsOnMainLevel.Where(x => !materialConstraintsHash.Contains(x)).Select(x => new FormulaProjectMaterialConstraint(x.MaterialTypedId.DomainTypeName, x.MaterialTypedId.Id, x.SiteId, mappedDimensionId) {Use = true, Consumption = 0, VisualConsumption = 0}));

        var materialMarketConstraintsToRemove = entity.MaterialMarketConstraints.Where(x =>
            (!dimensionSpecific || x.DimensionId == mappedDimensionId) && !allUsedSitesAndMaterialsOnMainLevel.Contains((x.SiteId, x.MaterialTypedId))).ToList();

        entity.MaterialMarketConstraints.RemoveRange(materialMarketConstraintsToRemove);

        var materialMarketConstraintsHash = entity.MaterialMarketConstraints
            .Where(x => !dimensionSpecific || x.DimensionId == mappedDimensionId)
            .Select(x => (SiteId: x.SiteId, TypedId: x.MaterialTypedId)).ToHashSet();

        entity.MaterialMarketConstraints.AddRange(allUsedSitesAndMaterialsOnMainLevel.Where(x => !materialMarketConstraintsHash.Contains(x)).Select(x => new FormulaProjectMaterialMarketConstraint(x.MaterialTypedId.DomainTypeName, x.MaterialTypedId.Id, x.SiteId, mappedDimensionId) { Use = true, Consumption = 0, VisualConsumption = 0 }));

        // Stock constraints and availability overlays are only pruned here, and nothing is
        // re-added for them. EnsureMaterialStockConstraints and
        // EnsureMaterialContractStockConstraints add the missing stock entries.
        var materialStockConstraintsToRemove = entity.MaterialStockConstraints.Where(x =>
            (!dimensionSpecific || x.DimensionId == mappedDimensionId) && !allUsedSitesAndMaterialsOnMainLevel.Contains((x.SiteId, x.MaterialTypedId))).ToList();

        entity.MaterialStockConstraints.RemoveRange(materialStockConstraintsToRemove);

        var materialAvailabilityOverlaysToRemove = entity.MaterialAvailabilityOverlays.Where(x =>
            (!dimensionSpecific || x.DimensionId == mappedDimensionId) && !allUsedSitesAndMaterialsOnMainLevel.Contains((x.SiteId, x.MaterialTypedId))).ToList();

        entity.MaterialAvailabilityOverlays.RemoveRange(materialAvailabilityOverlaysToRemove);

        //removed unused internal constrained sites and materials
        if (entity.InternalMaterialConstraints.Any())
        {
            // The kept sites are those of the used pairs. Internal constraints on any other site
            // are dropped below, and they ignore the dimension.
            var siteIds = allUsedSitesAndMaterialsOnMainLevel.Select(x => x.SiteId).ToHashSet();

            // The global site is kept only when more than one site is in use. With used sites {3,
            // 5} and global site 1 the set becomes {1, 3, 5}. With only {3}, an internal
            // constraint on site 1 is removed.
            if (siteIds.Count > 1)
            {
                siteIds.Add(globalSiteId);
            }

            entity.InternalMaterialConstraints.RemoveAll(x => !siteIds.Contains(x.SiteId));

            // Each surviving internal constraint is joined to the used materials of its own site,
            // and numerator constraints on other materials are removed. A constraint on a site
            // with no used pairs, such as the added global site, finds no group and keeps all its
            // numerators.
            allUsedSitesAndMaterialsOnMainLevel.GroupBy(x => x.SiteId)
                .Join(entity.InternalMaterialConstraints, grp => grp.Key, FormulaProjectInternalMaterialConstraint => FormulaProjectInternalMaterialConstraint.SiteId, (grp, FormulaProjectInternalMaterialConstraint) => new { materialTypedIds = grp.Select(x=>x.MaterialTypedId).ToHashSet(), FormulaProjectInternalMaterialConstraint})
                .ForEach(x => x.FormulaProjectInternalMaterialConstraint.Constraints.NumeratorConstraints.RemoveAll(y=>!x.materialTypedIds.Contains(y.MaterialTypedId)));
        }

        // The variable is reassigned with the result of the call that passes true. The
        // consolidated and external pruning below checks against this second set, not the first.
        allUsedSitesAndMaterialsOnMainLevel = await GetAllUsedSitesAndMaterials(globalSiteId, dimensionId, true);


        var consolidatedMaterialConstraintsToRemove = entity.ConsolidatedMaterialConstraints.Where(x =>
            (!dimensionSpecific || x.DimensionId == mappedDimensionId) && !allUsedSitesAndMaterialsOnMainLevel.Contains((x.SiteId, x.MaterialTypedId))).ToList();

        entity.ConsolidatedMaterialConstraints.RemoveRange(consolidatedMaterialConstraintsToRemove);

        // External constraints are pruned only by site, regardless of material or dimension.
        var allSitesOnAllLevels = allUsedSitesAndMaterialsOnMainLevel.Select(x => x.SiteId).ToHashSet();

        entity.ExternalMaterialConstraints.RemoveAll(x => !allSitesOnAllLevels.Contains(x.SiteId));
    }

    /// <summary>
    /// Ensures that a MaterialStockConstraint of subtype Stock exists for every used site and material.
    /// </summary>
    /// <param name="dimensionId">id of current dimension</param>
    /// <param name="dimensionHelper">dimension helper for getting mapping of dimensions</param>
    public async Task EnsureMaterialStockConstraints(int dimensionId, RecipeMultiblendDimensionHelper dimensionHelper)
    {
        // Passes -1 as the global site id, unlike EnsureGlobalConstraints, which passes its
        // caller's value.
        HashSet<(int SiteId, NorrorelTypedId MaterialTypedId)> allUsedSitesAndMaterialsOnMainLevel = await GetAllUsedSitesAndMaterials(-1, dimensionId, false);

        var mappedDimensionId = dimensionHelper.GetMappedDimensionId(dimensionId);
        var dimensionSpecific = mappedDimensionId != null;

        // Only Stock-subtype constraints count as existing, so a Contract constraint for the same
        // pair does not stop a Stock one from being added.
        var materialStockConstraintsHash = _entity.MaterialStockConstraints
            .Where(x => (!dimensionSpecific || x.DimensionId == mappedDimensionId) && x.DomainSubTypeName == BestmixStockSubType.Stock.Name)
            .Select(x => (SiteId: x.SiteId, TypedId: x.MaterialTypedId)).ToHashSet();

        _entity.MaterialStockConstraints.AddRange(allUsedSitesAndMaterialsOnMainLevel.Where(x => !materialStockConstraintsHash.Contains(x)).Select(x => new FormulaProjectMaterialStockConstraint(x.MaterialTypedId.DomainTypeName, x.MaterialTypedId.Id, x.SiteId, BestmixStockSubType.Stock, mappedDimensionId) { Use = true, Consumption = 0, VisualConsumption = 0 }));
    }

    /// <summary>
    /// Ensures that a MaterialStockConstraint of subtype Contract exists for every used site and material.
    /// </summary>
    /// <param name="dimensionId">id of current dimension</param>
    /// <param name="dimensionHelper">dimension helper for getting mapping of dimensions</param>
    public async Task EnsureMaterialContractStockConstraints(int dimensionId, RecipeMultiblendDimensionHelper dimensionHelper)
    {
        HashSet<(int SiteId, NorrorelTypedId MaterialTypedId)> allUsedSitesAndMaterialsOnMainLevel = await GetAllUsedSitesAndMaterials(-1, dimensionId, false);

        var mappedDimensionId = dimensionHelper.GetMappedDimensionId(dimensionId);
        var dimensionSpecific = mappedDimensionId != null;

        // Mirrors EnsureMaterialStockConstraints but filters on the Contract subtype. A site and
        // material pair can therefore end up with both a Stock and a Contract constraint in the
        // same list.
        var materialStockConstraintsHash = _entity
            .MaterialStockConstraints.Where(x => (!dimensionSpecific || x.DimensionId == mappedDimensionId) && x.DomainSubTypeName == BestmixStockSubType.Contract.Name)
            .Select(x => (SiteId: x.SiteId, TypedId: x.MaterialTypedId))
            .ToHashSet();

        _entity.MaterialStockConstraints.AddRange(allUsedSitesAndMaterialsOnMainLevel
            .Where(x => !materialStockConstraintsHash.Contains(x))
            .Select(x => new FormulaProjectMaterialStockConstraint(x.MaterialTypedId.DomainTypeName, x.MaterialTypedId.Id, x.SiteId, BestmixStockSubType.Contract, mappedDimensionId) { Use = true, Consumption = 0, VisualConsumption = 0 }));
    }
}
