/*
 * Builds the transfer detail rows for one material on the client. It takes the entity's material
 * market transfer constraints whose source dimension is in scope and that pass validation for the
 * requested material and concentrate flag. It makes one row per constraint, carrying the
 * constraint's site and its source and target dimensions, and returns the rows ordered by
 * dimension sequence, then site. The shared state passed through the argument is synced before its
 * dimension ids are read.
 */
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction(nameof(RecipeMultiblendBuildMaterialMarketDetailTransferRows))]
public class RecipeMultiblendBuildMaterialMarketDetailTransferRows : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The pass-through state is not serialized, so this executor only works in a client
        // context; the cast below relies on both of these checks.
        Norrorel.Framework.Exceptions.Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Norrorel.Framework.Exceptions.Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(RecipeMultiblendBuildMaterialMarketDetailTransferRows)} requires RecipeMultiblendSharedState");

        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
        var buildRowsArg = args.Json.FromJson<RecipeMultiblendBuildMaterialMarketDetailTransferRowsArg>();
        Norrorel.Framework.Exceptions.Ensure.That(buildRowsArg != null, $"SharedFunction {nameof(RecipeMultiblendBuildMaterialMarketDetailTransferRows)} requires {nameof(RecipeMultiblendBuildMaterialMarketDetailTransferRowsArg)}");

        var rows = new RecipeMultiblendMaterialMarketDetailTransferRowCollection();

        // Synced before CurrentDimensionId and FirstDimensionId are read from the state.
        await sharedState.SyncDataForOptimization();
        var selectedDimensionId = sharedState.CurrentDimensionId;
        var dimensionHelper = new RecipeMultiblendDimensionHelper(Entity);
        // A value of -1 means no single dimension is selected, so constraints from every dimension
        // id the helper returns, starting at FirstDimensionId, are taken.
        var fromDimensionIds = selectedDimensionId != -1
            ? [selectedDimensionId]
            : dimensionHelper.GetOrderedListOfCurrentAndFutureDimensionIds(sharedState.FirstDimensionId).ToHashSet();

        var transferConstraints = Entity.MaterialMarketTransferConstraints
            .Where(constraint => fromDimensionIds.Contains(constraint.FromDimensionId))
            .Where(constraint => Bestmix.Business.Helpers.Multiblend.RecipeMultiblendMaterialsHelper.ValidateConstraint(Entity, constraint, buildRowsArg.MaterialTypedId, buildRowsArg.IsConcentrate))
            .ToList();

        var toDimensionIdsInRowOrder = transferConstraints
            .Select(constraint => constraint.ToDimensionId)
            .Distinct()
            .Order()
            .ToList();

        // Maps each target dimension id to its position in the ascending list. For example,
        // targets 7, 3, 7, 5 give [3, 5, 7] and map 3→0, 5→1, 7→2; that index, not the raw id, is
        // given to each row.
        var toDimensionIdToRowDimensionId = toDimensionIdsInRowOrder
            .ToDictionary(dimenionId => dimenionId, toDimensionIdsInRowOrder.IndexOf);

        foreach (var constraint in transferConstraints)
        {
            var site = BusinessServices.ListObjectCache.Get<ListSite>(constraint.SiteId);
            var dimensionId = toDimensionIdToRowDimensionId[constraint.ToDimensionId];
            rows.Add(
                new RecipeMultiblendMaterialMarketDetailTransferRow(
                    site,
                    constraint.FromDimension,
                    constraint.ToDimension,
                    dimensionId)
                .SetMaterialMarketConstraint(constraint)
            );
        }

        // An empty collection is returned as it is; otherwise the rows are rebuilt in dimension
        // sequence order, then site order.
        if (rows.IsNotNullOrEmpty())
        {
            var sortedRows = rows
                .OrderBy(row => row.DimensionSequence)
                .ThenBy(row => row.Site)
                .ToList();
            rows = new RecipeMultiblendMaterialMarketDetailTransferRowCollection(sortedRows);
        }

        return FunctionResponse.Ok(rows);
    }
}
