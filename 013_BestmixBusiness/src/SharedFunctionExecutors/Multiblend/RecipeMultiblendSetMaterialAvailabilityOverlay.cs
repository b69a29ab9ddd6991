/*
 * Marks a set of materials as Available or NotAvailable at each site/dimension pair supplied by
 * the overlay helper. This runs client side only. Overlays already on the entity are flipped in
 * place when their flag differs. Missing overlays are added only when the material appears in the
 * shared state's availability cache under usage false for that dimension and site. Each change
 * also writes the availability into the cache under usage true. Materials that changed drive a
 * recalculation of global availabilities and the affected-overlay result. When nothing changed,
 * the result is empty.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction(nameof(RecipeMultiblendSetMaterialAvailabilityOverlay))]
public class RecipeMultiblendSetMaterialAvailabilityOverlay : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The shared state arrives only as the pass-through object, which is not serialized, so a
        // server-side context is refused.
        Ensure.That(BusinessServices.Context is INorrorelClientContext, $"{nameof(RecipeMultiblendSharedState)} needs to remain client side and {nameof(FunctionArgument.PassThroughObject)} is NOT serialized over the wire");
        Ensure.NotNull(args.Json, $"SharedFunction {nameof(RecipeMultiblendSetMaterialAvailabilityOverlay)} requires {nameof(RecipeMultiblendSetMaterialAvailabilityOverlayArg)}");

        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;
        var recipeMultiblendSetMaterialAvailabilityOverlayArg = args.Json.FromJson<RecipeMultiblendSetMaterialAvailabilityOverlayArg>();

        // Only allow Available or NotAvailable as the affected  overlay
        Ensure.That(recipeMultiblendSetMaterialAvailabilityOverlayArg.MaterialAvailabilityName == BestmixMaterialAvailability.Available.Name || recipeMultiblendSetMaterialAvailabilityOverlayArg.MaterialAvailabilityName == BestmixMaterialAvailability.NotAvailable.Name, $"SharedFunction {nameof(RecipeMultiblendSetMaterialAvailabilityOverlay)} cannot set availability overlay as {BestmixMaterialAvailability.PartiallyAvailable.Name}");

        var availability = MultiblendAvailabilities.GetByName(recipeMultiblendSetMaterialAvailabilityOverlayArg.AvailabilitiesName);
        var materialAvailability = BestmixMaterialAvailability.GetByName(recipeMultiblendSetMaterialAvailabilityOverlayArg.MaterialAvailabilityName);
        var isAvailable = recipeMultiblendSetMaterialAvailabilityOverlayArg.MaterialAvailabilityName == BestmixMaterialAvailability.Available.Name;

        // Groups the entity's overlays by material once, so each affected material finds its own
        // overlays without rescanning the list.
        var materialAvailabilityOverlaysByMaterialTypedIdLookup = Entity.MaterialAvailabilityOverlays
            .GroupBy(x => x.MaterialTypedId)
            .ToDictionary(x => x.Key, x => x.ToList());

        var siteDimensionData = RecipeMultiblendMaterialAvailabilityOverlayHelper.GetSiteDimensionPairsData(Entity, recipeMultiblendSetMaterialAvailabilityOverlayArg.SiteId, recipeMultiblendSetMaterialAvailabilityOverlayArg.DimensionId, sharedState);

        // Only ingredients, recipes and products are kept. The HashSet makes a material listed
        // twice get processed once.
        var affectedMaterialTypedIds = recipeMultiblendSetMaterialAvailabilityOverlayArg.MaterialTypedIds.Where(x => x.IsIngredient() || x.IsRecipe() || x.IsProduct()).ToHashSet();
        HashSet<NorrorelTypedId> materialsWithChangedAvailability = [];
        foreach (var affectedMaterialTypedId in affectedMaterialTypedIds)
        {
            // Keyed by (site, dimension); if two overlays share a key, the later one replaces the
            // earlier in this dictionary.
            Dictionary<(int SiteId, int? DimensionId), FormulaProjectMaterialAvailabilityOverlay> existingOverlaysBySiteDimension = [];
            if (materialAvailabilityOverlaysByMaterialTypedIdLookup.TryGetValue(affectedMaterialTypedId, out var availabilityOverlay))
            {
                availabilityOverlay.ForEach(x => existingOverlaysBySiteDimension[(x.SiteId, x.DimensionId)] = x);
            }

            foreach (var (siteId, dimensionId) in siteDimensionData.SiteDimensionPairs)
            {
                if (existingOverlaysBySiteDimension.TryGetValue((siteId, dimensionId), out var overlayToChange))
                {
                    // An overlay that already holds the requested state is left alone, and its
                    // material is not counted as changed.
                    if (overlayToChange.IsAvailable != isAvailable)
                    {
                        // Don't add/remove an overlayToChange if it is already in the state. Only change its availability. That triggers property setters etc.
                        overlayToChange.IsAvailable = isAvailable;
                        SetSharedStateMaterialAvailabilityOverlay(availability, sharedState, affectedMaterialTypedId, siteId, dimensionId, materialAvailability);
                        materialsWithChangedAvailability.Add(affectedMaterialTypedId);
                    }
                }
                else
                {
                    // Without an existing overlay, one is created only if the cache lists the
                    // material for this site and dimension. Otherwise the pair is skipped without
                    // any error.
                    if (CanSetMaterialAvailabilityOverlay(availability, sharedState, affectedMaterialTypedId, siteId, dimensionId))
                    {
                        // Update Entity only. the computed (NotMapped) properties can be updated later with one call if they will be affected.
                        Entity.MaterialAvailabilityOverlays.Add(new(affectedMaterialTypedId, siteId, dimensionId, isAvailable));
                        SetSharedStateMaterialAvailabilityOverlay(availability, sharedState, affectedMaterialTypedId, siteId, dimensionId, materialAvailability);
                        materialsWithChangedAvailability.Add(affectedMaterialTypedId);
                    }
                }
            }
        }

        // Recalculation and result building run only when at least one overlay changed or was
        // added.
        var anyMaterialAffected = materialsWithChangedAvailability.Count != 0;
        RecipeMultiblendMaterialAvailabilityOverlayResult result = new();
        if (anyMaterialAffected)
        {
            // Recalculation is limited to the changed materials and uses the entity's
            // multi-dimension flag.
            RecipeMultiblendMaterialAvailabilityOverlayHelper.CalculateSharedStateGlobalAvailabilities(availability, sharedState, materialsWithChangedAvailability, Entity.IsMultiDimension);
            // The affected-overlay result is built for the argument's dimension, not for every
            // pair that was visited.
            result.AffectedOverlays = RecipeMultiblendMaterialAvailabilityOverlayHelper.GetAffectedOverlaysResult(Entity, sharedState, availability, materialsWithChangedAvailability, recipeMultiblendSetMaterialAvailabilityOverlayArg.DimensionId);
        }
        return FunctionResponse.OkTask(result);
    }

    private static bool CanSetMaterialAvailabilityOverlay(MultiblendAvailabilities multiblendAvailabilities, RecipeMultiblendSharedState sharedState, NorrorelTypedId materialTypedId, int siteId, int? dimensionId)
    {
        // Walks the cache in three steps: (availabilities, usage false), then dimension, then
        // site. A null dimension falls back to CurrentDimensionId. A missing level at any step
        // gives null, so the method returns false.
        var globalAvailabilityBySiteId = sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.AvailabilityByMaterialTypedIdBySiteIdByDimensionIdByUsage.GetValueOrDefault((multiblendAvailabilities, false))?.GetValueOrDefault(dimensionId ?? sharedState.CurrentDimensionId)?.GetValueOrDefault(siteId);
        return globalAvailabilityBySiteId != null && globalAvailabilityBySiteId.ContainsKey(materialTypedId);
    }

    private static void SetSharedStateMaterialAvailabilityOverlay(MultiblendAvailabilities multiblendAvailabilities, RecipeMultiblendSharedState sharedState, NorrorelTypedId materialTypedId, int siteId, int? dimensionId, BestmixMaterialAvailability availability)
    {
        // Uses the same path but with usage true. If any level is missing, the write is skipped.
        // Otherwise the material's entry is inserted or overwritten.
        var globalAvailabilityBySiteId = sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.AvailabilityByMaterialTypedIdBySiteIdByDimensionIdByUsage.GetValueOrDefault((multiblendAvailabilities, true))?.GetValueOrDefault(dimensionId ?? sharedState.CurrentDimensionId)?.GetValueOrDefault(siteId);
        if (globalAvailabilityBySiteId != null)
            globalAvailabilityBySiteId[materialTypedId] = availability;
    }
}
