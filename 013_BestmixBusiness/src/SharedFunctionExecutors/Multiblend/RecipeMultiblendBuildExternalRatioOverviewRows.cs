/*
 * Returns an overview row for each external constraint in the client-side shared state whose
 * subtype is Ratio. It first syncs that state and recalculates the min/max consumption and
 * sensitivity visual values of the entity's external material constraints.
 */
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Helpers;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction(nameof(RecipeMultiblendBuildExternalRatioOverviewRows))]
public class RecipeMultiblendBuildExternalRatioOverviewRows : BestmixSharedFunctionExecutor<RecipeMultiblend> {
	public override async Task<FunctionResponse> Execute(FunctionArgument args) {
		Ensure.That(BusinessServices.Context is INorrorelClientContext, $"RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
		Ensure.NotNull(args.PassThroughObject, "SharedFunction " + nameof(RecipeMultiblendBuildExternalRatioOverviewRows) + " requires RecipeMultiblendSharedState");
		RecipeMultiblendSharedState sharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;
		// The sync runs before the materials helper recalculates values from the shared state.
		await sharedState.SyncDataForOptimization();
		RecipeMultiblendMaterialsHelper hlp = new(BusinessServices, sharedState, Entity);
		await hlp.CalculateMinMaxConsumptionAndSensitivityVisualValues(Entity.ExternalMaterialConstraints);
		RecipeMultiblendDimensionHelper dimensionHelper = new(Entity);
		int dimensionId = sharedState.CurrentDimensionId;
		int? mappedDimensionId = dimensionHelper.GetMappedDimensionId(dimensionId);
		// Constraints are filtered by comparing subtype names with the Ratio type name, and each
		// remaining one becomes a single overview row.
		return FunctionResponse.Ok(new RecipeMultiblendExternalRatioOverviewRowCollection(sharedState.ExternalConstraintsById.Values.Where(constraint => constraint.DomainSubTypeName == BestmixExternalMaterialConstraintType.Ratio.Name).ToList().Select(x => new RecipeMultiblendExternalRatioOverviewRow(x))));
	}
}
