/*
 * Builds the consumption overview rows for a multiblend recipe's consolidated material
 * constraints, one row per constraint per dimension and site. Execute checks that it runs client
 * side with the shared state passed through, syncs that state, and lets the materials helper
 * compute min/max consumption and sensitivity values on the constraints before any row copies
 * them. It then collects the dimension ids to show and calls AddGlobalConstraints once per id.
 * Rows are finally sorted by dimension sequence and then by site.
 */
#region

using System.Linq;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Helpers;

#endregion

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction(nameof(RecipeMultiblendBuildConsolidatedMaterialConsumptionOverviewRows), false)]
public class RecipeMultiblendBuildConsolidatedMaterialConsumptionOverviewRows : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The shared state only travels as an in-memory pass-through object, so on a non-client
        // context the cast below would have nothing to work on.
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(RecipeMultiblendBuildConsolidatedMaterialConsumptionOverviewRows)} requires {nameof(RecipeMultiblendSharedState)}");

        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;

        var isMultiDimension = Entity.IsMultiDimension;
        // A null or false Bool argument selects Market, so callers must pass true explicitly to
        // get Consumption.
        var constraintType = args.Bool is true ? MultiblendGlobalConstraintType.Consumption : MultiblendGlobalConstraintType.Market;

        await sharedState.SyncDataForOptimization();
        var result = new RecipeMultiblendConsolidatedMaterialConsumptionOverviewRowCollection();

        var materialsHelper = new RecipeMultiblendMaterialsHelper(BusinessServices, sharedState, Entity);
        // This runs before rows are built, so the computed visual values are on the constraint
        // objects that SetGlobalMaterialConstraint later reads.
        await materialsHelper.CalculateMinMaxConsumptionAndSensitivityVisualValues(Entity.ConsolidatedMaterialConstraints);

        var dimensionHelper = new RecipeMultiblendDimensionHelper(Entity);
        // A set, so an id returned by the dimension helper that is already present is only
        // processed once.
        var dimensionIdsToProcess = new HashSet<int>();

        if (isMultiDimension)
        {
            // Column 1: recipe-level constraints are site-agnostic. DimensionId == -1 is used
            // as the magic id marking this rule group as recipe-level at the answer layer.
            dimensionIdsToProcess.Add(-1);

            dimensionIdsToProcess.AddRange(dimensionHelper.GetOrderedListOfCurrentAndFutureDimensionIds(sharedState.FirstDimensionId));
        }
        else
        {
            dimensionIdsToProcess.Add(sharedState.CurrentDimensionId);
        }

        // No overlay dictionary is looked up without a positive customer id; null is then passed
        // to the overlay step for every material.
        var customerOverlayByIngredientId = Entity.CustomerId > 0
            ? sharedState.GlobalFormulaRelatedData.MultiblendFormulaCache.CustomerOverlayByCustomerId.GetValueForKey(Entity.CustomerId)
            : null;

        var dimensionSequence = 0;
        // The sequence number follows the set's enumeration order, so -1 gets sequence 1 in
        // multi-dimension mode and later ids get 2, 3 and so on.
        foreach (var currentDimensionId in dimensionIdsToProcess)
        {
            dimensionSequence++;
            var mappedDimensionId = dimensionHelper.GetMappedDimensionId(currentDimensionId);
            AddGlobalConstraints(result, constraintType, Entity.ConsolidatedMaterialConstraints, dimensionSequence, mappedDimensionId, customerOverlayByIngredientId);
        }

        // An empty result is returned as is; sorting makes rows group by dimension column first,
        // then by site within it.
        if (result.IsNotNullOrEmpty())
        {
            var orderedRows = result.OrderBy(row => row.DimensionSequence).ThenBy(row => row.Site).ToList();
            result = new RecipeMultiblendConsolidatedMaterialConsumptionOverviewRowCollection(orderedRows);
        }

        return FunctionResponse.Ok(result);
    }

    /// <summary>
    /// Appends one row per constraint that has a value and belongs to the given mapped dimension,
    /// walking sites in ascending SiteId order.
    /// </summary>
    private static void AddGlobalConstraints(RecipeMultiblendConsolidatedMaterialConsumptionOverviewRowCollection result, MultiblendGlobalConstraintType constraintType, FormulaProjectConsolidatedMaterialConstraintCollection consolidatedConstraints, int dimensionSequence, int? mappedDimensionId, Dictionary<int, IngredientCustomerOverlay> customerOverlayByIngredientId)
    {
        var constraintsForDimension = consolidatedConstraints
            .Where(x => (x.HasValue && x.DimensionId == mappedDimensionId))
            .GroupBy(x => x.SiteId)
            .OrderBy(x => x.Key);

        foreach (var constraints in constraintsForDimension)
        {
            foreach (var constraint in constraints)
            {
                // Each row gets its own material object, so the customer overlay description
                // applied next only affects that row.
                var material = new FormulaProjectMaterial(constraint.MaterialTypedId, false, constraint.DimensionId);
                RecipeMultiblendMaterialsHelper.ApplyIngredientOverlayDescription(customerOverlayByIngredientId, material);
                result.Add(new RecipeMultiblendConsolidatedMaterialConsumptionOverviewRow(material, mappedDimensionId, dimensionSequence)
                    .SetGlobalMaterialConstraint(constraintType, constraint));
            }
        }
    }
}
