/*
 * Builds, on the client, the transfer rows for one material of a Multiblend recipe. It refreshes
 * the shared optimization state and picks the dimensions in scope. It then keeps the recipe's
 * market and stock transfer constraints that target those dimensions and fit the requested
 * material, and turns each one into a row. Each row carries the position of its source dimension
 * among the distinct source dimensions. The finished list is sorted by dimension sequence, then by
 * site.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    /// <summary>
    /// Represents a shared function that builds Material Consumption Detail Transfer rows for a Multiblend recipe.
    /// </summary>
    [ExecutesSharedFunction(nameof(RecipeMultiblendBuildMaterialConsumptionDetailTransferRows))]
    public class RecipeMultiblendBuildMaterialConsumptionDetailTransferRows : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        /// <summary>
        /// Executes the function to generate a sequence of Multiblend material consumption transfer rows.
        /// </summary>
        /// <param name="args">Function arguments that are serialized over the wire as JSON.</param>
        /// <returns>Task of FunctionResponse.</returns>
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // The shared state comes in as an in-memory pass-through object that is not
            // serialized, so this function can only run in a client context.
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(RecipeMultiblendBuildMaterialConsumptionDetailTransferRows)} requires {nameof(RecipeMultiblendSharedState)}");
            var sharedState = (RecipeMultiblendSharedState) args.PassThroughObject;

            var buildRowsArg = args.Json.FromJson<RecipeMultiblendBuildMaterialConsumptionDetailTransferRowsArg>();
            Ensure.That(buildRowsArg != null, $"SharedFunction {nameof(RecipeMultiblendBuildMaterialConsumptionDetailTransferRows)} requires {nameof(RecipeMultiblendBuildMaterialConsumptionDetailTransferRowsArg)}");

            var results = new RecipeMultiblendMaterialConsumptionDetailTransferRowCollection();
            // The sync is awaited before the current and first dimension ids are read from the
            // shared state.
            await sharedState.SyncDataForOptimization();
            var currentId = sharedState.CurrentDimensionId;

            var dimensionHelper = new RecipeMultiblendDimensionHelper(Entity);
            // A current id of -1 means no single dimension is selected, so the current and future
            // dimensions starting from FirstDimensionId are used instead.
            var validDimensions = currentId != -1
                ? new List<int> {currentId}
                : dimensionHelper.GetOrderedListOfCurrentAndFutureDimensionIds(sharedState.FirstDimensionId);

            // Market and stock constraints are joined through IHasTransfer. A constraint is kept
            // only if its destination dimension is in scope and the materials helper accepts it
            // for the requested material id and concentrate flag.
            var validConstraints = Entity.MaterialMarketTransferConstraints
                .Concat<IHasTransfer>(Entity.MaterialStockTransferConstraints)
                .Where(constraint => validDimensions.Contains(constraint.ToDimensionId))
                .Where(constraint => RecipeMultiblendMaterialsHelper.ValidateConstraint(Entity, constraint, buildRowsArg.MaterialTypedId, buildRowsArg.IsConcentrate))
                .ToList();

            // Source dimension ids are de-duplicated and sorted ascending, so they can be used as
            // dictionary keys without a duplicate-key failure.
            var fromDimensionIds = validConstraints.Select(constraint => constraint.FromDimensionId).Distinct().Order().ToList();
            // Each source id maps to its position in the sorted list. For example, source ids 7,
            // 3, 7, 9 give 3→0, 7→1, 9→2.
            var dimensionIdsToIndex = fromDimensionIds.ToDictionary(dimenionId => dimenionId, fromDimensionIds.IndexOf);

            foreach (var constraint in validConstraints)
            {
                // The site is looked up in the list-object cache by the constraint's SiteId.
                var site = BusinessServices.ListObjectCache.Get<ListSite>(constraint.SiteId);
                var fromDimensionIndex = dimensionIdsToIndex[constraint.FromDimensionId];
                var type = GetTransferType(constraint);
                results.Add(new RecipeMultiblendMaterialConsumptionDetailTransferRow(type, site, constraint.FromDimension, constraint.ToDimension, fromDimensionIndex).SetMaterialTransferConstraint(constraint));
            }

            // Sorting only happens when rows exist; an empty collection is returned unchanged.
            if (results.IsNotNullOrEmpty())
            {
                // Rows are ordered by DimensionSequence, then Site, and the list is built before
                // it is wrapped in a new collection.
                var sortedByTransfer = results.OrderBy(row => row.DimensionSequence).ThenBy(row => row.Site).ToList();
                results = new RecipeMultiblendMaterialConsumptionDetailTransferRowCollection(sortedByTransfer);
            }

            return FunctionResponse.Ok(results);
        }

        /// <summary>
        /// A constraint that implements IHasDomainSubType&lt;BestmixStockSubType&gt; maps to Stock
        /// when its sub-type name equals Stock's name, and to ContractStock otherwise. Any other
        /// constraint counts as a market transfer.
        /// </summary>
        private static MultiblendTransferType GetTransferType(IHasTransfer constraint)
        {
            if (constraint is IHasDomainSubType<BestmixStockSubType> hasSubType)
            {
                return hasSubType.DomainSubTypeName == BestmixStockSubType.Stock.Name
                    ? MultiblendTransferType.Stock
                    : MultiblendTransferType.ContractStock;
            }

            return MultiblendTransferType.Market;
        }
    }
}
