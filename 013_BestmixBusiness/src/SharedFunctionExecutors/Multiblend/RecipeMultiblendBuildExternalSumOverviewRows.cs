/*
 * Builds the overview rows for "Sum" external material constraints in the multiblend dimension
 * that is currently selected. Execute checks that it runs client side with a shared state passed
 * through, then syncs that state. It fills the constraints' min/max consumption and sensitivity
 * values and maps the current dimension id. It then wraps each matching constraint in one row. If
 * no constraint matches, the collection is returned empty and the response is still Ok.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    /// <summary>
    /// Registers the executor under the class name so callers can invoke it as a shared function.
    /// </summary>
    [ExecutesSharedFunction(nameof(RecipeMultiblendBuildExternalSumOverviewRows), false)]
    public class RecipeMultiblendBuildExternalSumOverviewRows : BestmixSharedFunctionExecutor<Domain.DomainObjects.Multiblend.RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // The shared state travels only as an in-memory object, so running in a server context
            // would leave it missing.
            Ensure.That(BusinessServices.Context is INorrorelClientContext, $"{nameof(RecipeMultiblendSharedState)} needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(RecipeMultiblendBuildExternalSumOverviewRows)} requires {nameof(RecipeMultiblendSharedState)}");
            // The JSON argument is deserialized here only to check that it is present. Its
            // contents are not read later.
            Ensure.That(args.Json.FromJson<RecipeMultiblendBuildExternalSumOverviewRowsArg>() != null, $"SharedFunction {nameof(RecipeMultiblendBuildExternalSumOverviewRows)} requires {nameof(RecipeMultiblendBuildExternalSumOverviewRowsArg)}");
            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
            var rowCollection = new RecipeMultiblendExternalSumOverviewRowCollection();
            // Syncing must come first, because the materials helper and the dimension lookup below
            // read the shared state.
            await sharedState.SyncDataForOptimization();
            var materialsHelper = new Helpers.Multiblend.RecipeMultiblendMaterialsHelper(BusinessServices, sharedState, Entity);
            // This runs before the rows are built, so the constraint objects that the rows wrap
            // already hold the calculated visual values.
            await materialsHelper.CalculateMinMaxConsumptionAndSensitivityVisualValues(Entity.ExternalMaterialConstraints);
            var dimensionHelper = new RecipeMultiblendDimensionHelper(Entity);
            var currentDimensionId = sharedState.CurrentDimensionId;
            // Constraints are matched against the mapped dimension id, not the raw current one.
            var mappedDimensionId = dimensionHelper.GetMappedDimensionId(currentDimensionId);
            var externalMaterialConstraints = Entity.ExternalMaterialConstraints
               .Where(constraint => constraint.DimensionId == mappedDimensionId && constraint.ExternalConstraint.DomainSubTypeName == BestmixExternalMaterialConstraintType.Sum.Name)
               .ToList();
            foreach (FormulaProjectExternalMaterialConstraint constraint in externalMaterialConstraints)
            {
                RecipeMultiblendExternalSumOverviewRow row = new RecipeMultiblendExternalSumOverviewRow(constraint);
                rowCollection.Add(row);
            }
            return FunctionResponse.Ok(rowCollection);
        }
    }
}
