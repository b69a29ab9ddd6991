/*
 * Removes the recipe's material availability overlays for the requested materials, limited to the
 * site/dimension pairs that the helper resolves from the argument's site and dimension ids. The
 * argument comes as JSON, and the client-side RecipeMultiblendSharedState comes through
 * PassThroughObject. Only when at least one overlay was removed are the usage availabilities in
 * the shared cache rolled back to their global values and recalculated. The affected overlays are
 * then returned.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
	[ExecutesSharedFunction("RecipeMultiblendResetMaterialAvailabilityOverlay")]
	public class RecipeMultiblendResetMaterialAvailabilityOverlay : BestmixSharedFunctionExecutor<RecipeMultiblend>
	{
		public override Task<FunctionResponse> Execute(FunctionArgument args)
		{
			Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
			Ensure.NotNull(args.Json, "SharedFunction RecipeMultiblendResetMaterialAvailabilityOverlay requires RecipeMultiblendResetMaterialAvailabilityOverlayArg");
			var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
			var arg = args.Json.FromJson<RecipeMultiblendResetMaterialAvailabilityOverlayArg>();
			// The set drops duplicate ids and gives fast lookups, both in the overlay filter below
			// and in the later recalculation.
			HashSet<NorrorelTypedId> materialTypedIdsSet = arg.MaterialTypedIds.ToHashSet();
			MultiblendAvailabilities multiblendAvailabilities = MultiblendAvailabilities.GetByName(arg.AvailabilitiesName);
			var siteDimensionPairData = RecipeMultiblendMaterialAvailabilityOverlayHelper.GetSiteDimensionPairsData(Entity, arg.SiteId, arg.DimensionId, sharedState);
			// ToList collects the matches first, so RemoveRange does not change the overlay
			// collection while the filter is still reading it.
			var overlaysToRemove = Entity.MaterialAvailabilityOverlays
				.Where(x => materialTypedIdsSet.Contains(x.MaterialTypedId) && siteDimensionPairData.SiteDimensionPairs.Contains((x.SiteId, x.DimensionId)))
				.ToList();
			Entity.MaterialAvailabilityOverlays.RemoveRange(overlaysToRemove);
			bool anyOverlaysRemoved = overlaysToRemove.Count > 0;
			var result = new RecipeMultiblendMaterialAvailabilityOverlayResult();
			// If nothing matched, the shared state is left alone and the result goes back with
			// AffectedOverlays unset.
			if (anyOverlaysRemoved)
			{
				ResetSharedStateMaterialAvailabilityOverlay(multiblendAvailabilities, sharedState, materialTypedIdsSet, overlaysToRemove);
				result.AffectedOverlays = RecipeMultiblendMaterialAvailabilityOverlayHelper.GetAffectedOverlaysResult(Entity, sharedState, multiblendAvailabilities, materialTypedIdsSet, arg.DimensionId);
			}
			return FunctionResponse.OkTask(result);
		}
		
		/// <summary>
		/// For each removed overlay, copies the cached global availability back into the usage
		/// availability at the same dimension, site and material, then recalculates the
		/// shared-state global availabilities for the whole material set.
		/// </summary>
		private void ResetSharedStateMaterialAvailabilityOverlay(MultiblendAvailabilities multiblendAvailabilities, RecipeMultiblendSharedState sharedState, HashSet<NorrorelTypedId> materialTypedIdsSet, List<FormulaProjectMaterialAvailabilityOverlay> overlaysToRemove)
		{
			// The cache is keyed by (availabilities, bool), and the false entry is read here as
			// the global map. Each map nests dimension, then site, then material, and either entry
			// may be missing.
			var globalAvailabilities = sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.AvailabilityByMaterialTypedIdBySiteIdByDimensionIdByUsage.GetValueOrDefault((multiblendAvailabilities, false));
			var usageAvailabilities = sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.AvailabilityByMaterialTypedIdBySiteIdByDimensionIdByUsage.GetValueOrDefault((multiblendAvailabilities, true));
			foreach (var overlay in overlaysToRemove.ToHashSet())
			{
				var materialTypedId = overlay.MaterialTypedId;
				var siteId = overlay.SiteId;
				// An overlay with no dimension is treated as belonging to the shared state's
				// current dimension.
				var dimensionId = overlay.DimensionId ?? sharedState.CurrentDimensionId;
				if (globalAvailabilities is not null)
				{
					// The write happens only when both a global value and a non-null usage value
					// exist, so existing usage entries are overwritten and no new keys are ever
					// added.
					if (globalAvailabilities.GetValueOrDefault(dimensionId)?.GetValueOrDefault(siteId)?.TryGetValue(materialTypedId, out var originalGlobalAvailability) == true)
						if (usageAvailabilities?.GetValueOrDefault(dimensionId)?.GetValueOrDefault(siteId)?.GetValueOrDefault(materialTypedId) is not null)
							usageAvailabilities[dimensionId][siteId][materialTypedId] = originalGlobalAvailability;
				}
			}
			// The recalculation runs after every restore has been written, so it reads the
			// rolled-back usage values.
			RecipeMultiblendMaterialAvailabilityOverlayHelper.CalculateSharedStateGlobalAvailabilities(multiblendAvailabilities, sharedState, materialTypedIdsSet, Entity.IsMultiDimension);
		}
	}
}
