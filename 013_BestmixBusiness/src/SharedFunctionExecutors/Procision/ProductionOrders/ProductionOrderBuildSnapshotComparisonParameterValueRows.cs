/*
 * Builds the rows of a snapshot comparison grid for a production order's parameter values: a
 * status row, then one row for each extra parameter information entry of the template. Execute
 * makes the same client-side checks on the shared state and the JSON argument as the composition
 * rows do. The parameter ids found in every snapshot are loaded from the list object cache.
 * Template entries are walked in Sequence order, and for each one the snapshots are walked in
 * order. Each snapshot's value of the entry's value type is set against the previous snapshot's
 * parameter value.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;

[ExecutesSharedFunction(FunctionNameUsedInSource, false)]
public class ProductionOrderBuildSnapshotComparisonParameterValueRows : BestmixSharedFunctionExecutor<ProductionOrder>
{
    private const string FunctionNameUsedInSource = nameof(ProductionOrderBuildSnapshotComparisonParameterValueRows);

    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(
            BusinessServices.Context is INorrorelClientContext,
            "ProductionOrderSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(
            args.PassThroughObject,
            $"SharedFunction {FunctionNameUsedInSource} requires ProductionOrderSharedState");

        var sharedState = (ProductionOrderSharedState)args.PassThroughObject;

        var buildSnapshotRowsArg = args.Json.FromJson<ProductionOrderBuildSnapshotComparisonParameterValueRowsArg>();
        Ensure.That(
            buildSnapshotRowsArg != null,
            $"SharedFunction {FunctionNameUsedInSource} requires ProductionOrderBuildSnapshotComparisonParameterValueRowsArg");

        var result = new ProductionOrderSnapshotComparisonParameterValueRowCollection();

        var snapshotContexts = sharedState.Snapshots.SnapshotContexts;
        var snapshotData = sharedState.Snapshots.SnapshotData;

        // With no snapshots an empty collection is returned, without a status row.
        if (snapshotContexts.Any() == false)
        {
            return FunctionResponse.Ok(result);
        }

        // Build status row
        var statusRow = ProductionOrderSnapshotHelper.BuildStatusRow<ProductionOrderSnapshotComparisonParameterValueRow>(snapshotContexts);
        result.Add(statusRow);

        // Build parameter value rows
        var parameterRows = BuildParametersRows(sharedState, snapshotContexts, snapshotData, buildSnapshotRowsArg);
        // Parameter rows are not sorted; they keep the order of the template entries.
        result.AddRange(parameterRows);

        return FunctionResponse.Ok(result);
    }

    private List<ProductionOrderSnapshotComparisonParameterValueRow> BuildParametersRows(
        ProductionOrderSharedState sharedState,
        List<ProductionOrderSnapshotContext> snapshotContexts,
        List<ProductionOrderSnapshotData> snapshotData,
        ProductionOrderBuildSnapshotComparisonParameterValueRowsArg buildSnapshotRowsArg)
    {
        var result = new List<ProductionOrderSnapshotComparisonParameterValueRow>();

        // The set removes parameter ids that occur in more than one snapshot before the cache is
        // asked for them.
        var parameterIds = snapshotData.SelectMany(x => x.SnapshotParametersData.SnapshotParametersValuesByTypeByParameterId.Keys).ToHashSet();
        var parametersById = BusinessServices.ListObjectCache.Get<ListParameter>(parameterIds).ToDictionary(x => x.Id, x => x);

        // Sequence decides the row order. Each entry yields its own row, so two entries for one
        // parameter with different value types give two rows.
        var extraParameterInformations = sharedState.Template.ExtraParameterInformationValues.OrderBy(x => x.Sequence);
        foreach (var extraParameterInformation in extraParameterInformations)
        {
            // An entry whose parameter occurs in no snapshot, or that the cache did not return,
            // produces no row.
            if (parametersById.TryGetValue(extraParameterInformation.ParameterId, out var parameter) == false)
            {
                continue;
            }

            var snapshotValues = new List<ProductionOrderSnapshotValue>(snapshotContexts.Count);
            // Holds the previous snapshot's ParameterValue for comparison; it is null for the
            // first snapshot.
            ParameterValue parameterValue = null;

            for (int i = 0; i < snapshotContexts.Count; i++)
            {
                var context = snapshotContexts[i];
                var data = snapshotData[i];
                // A parameter missing from this snapshot gives null here, and the null-conditional
                // call then leaves snapshotValue null.
                var snapshotParameterData =
                    data
                    .SnapshotParametersData
                    .SnapshotParametersValuesByTypeByParameterId.GetValueOrDefault(parameter.Id);
                var snapshotValue =
                    snapshotParameterData?.GetValueOrDefault(extraParameterInformation.ParameterValueType);

                // Decimals come from the parameter itself, not from the argument.
                var value = new ProductionOrderSnapshotValue(context.SnapshotTime, parameter.NumberOfDecimals).SetVisualValue(snapshotValue, parameterValue, buildSnapshotRowsArg.ValueOptionName);

                snapshotValues.Add(value);

                // When this snapshot lacks the value, the next snapshot is compared against null.
                // For values A, missing, B, the value B is set against null, not against A.
                parameterValue = snapshotValue?.ParameterValue;
            }

            var row = new ProductionOrderSnapshotComparisonParameterValueRow(parameter, snapshotValues);
            result.Add(row);
        }

        return result;
    }
}
