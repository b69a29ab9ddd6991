/*
 * Builds the rows of a snapshot comparison grid for a production order: a status row, an optional
 * price row, and one row per ingredient that shows a chosen composition value for each snapshot.
 * Execute checks that it runs client side with the shared state as its pass-through object and a
 * JSON argument. It then reads the snapshot context list and the snapshot data list from that
 * state, and both are read by the same index, so they must line up one to one. For each snapshot,
 * composition nodes are grouped by material, only ingredients are kept and the selected value is
 * summed. Each row then walks the snapshots in order and sets every value against the value of the
 * snapshot before it.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;

[ExecutesSharedFunction(FunctionNameUsedInSource, false)]
public class ProductionOrderBuildSnapshotComparisonConsolidatedCompositionRows : BestmixSharedFunctionExecutor<ProductionOrder>
{
    private const string FunctionNameUsedInSource = nameof(ProductionOrderBuildSnapshotComparisonConsolidatedCompositionRows);
    /// <summary>
    /// DisplaySequence given to the price row built in BuildPriceRow.
    /// </summary>
    private const int _priceRowDisplayOrderInGrid = -2;

    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The shared state travels only as PassThroughObject, which the message says is not
        // serialized, so this function can only run in a client context; anywhere else Ensure
        // stops it.
        Ensure.That(
            BusinessServices.Context is INorrorelClientContext,
            "ProductionOrderSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(
            args.PassThroughObject,
            $"SharedFunction {FunctionNameUsedInSource} requires ProductionOrderSharedState");

        var sharedState = (ProductionOrderSharedState)args.PassThroughObject;

        // The argument carries the display options used below: ShowPrices, the price and
        // composition decimals, the composition value type name and the value option name.
        var buildSnapshotRowsArg = args.Json.FromJson<ProductionOrderBuildSnapshotComparisonCompositionRowsArg>();
        Ensure.That(
            buildSnapshotRowsArg != null,
            $"SharedFunction {FunctionNameUsedInSource} requires ProductionOrderBuildSnapshotComparisonCompositionRowsArg");

        var result = new ProductionOrderSnapshotComparisonConsolidatedCompositionRowCollection();

        var snapshotContexts = sharedState.Snapshots.SnapshotContexts;
        var snapshotData = sharedState.Snapshots.SnapshotData;

        // With no snapshots the response is an empty collection, without even a status row.
        if (snapshotContexts.Any() == false)
        {
            return FunctionResponse.Ok(result);
        }

        // Build status row
        var statusRow = ProductionOrderSnapshotHelper.BuildStatusRow<ProductionOrderSnapshotComparisonConsolidatedCompositionRow>(snapshotContexts);
        result.Add(statusRow);

        // Build price row if enabled
        if (buildSnapshotRowsArg.ShowPrices)
        {
            var priceRow = BuildPriceRow(snapshotContexts, snapshotData, buildSnapshotRowsArg.PriceDecimals);
            result.Add(priceRow);
        }

        // Build composition rows
        var compositionRows = BuildConsolidatedCompositionRows(sharedState, snapshotContexts, snapshotData, buildSnapshotRowsArg);
        // Only the composition rows are sorted, by their first snapshot's value, highest first;
        // the status and price rows were added before them and stay on top. Contexts are non-empty
        // here, and each row has one value per context, so First() has an element.
        result.AddRange(compositionRows.OrderByDescending(x => x.SnapshotValues.First().Value));

        return FunctionResponse.Ok(result);
    }

    private static ProductionOrderSnapshotComparisonConsolidatedCompositionRow BuildPriceRow(
        List<ProductionOrderSnapshotContext> snapshotContexts,
        List<ProductionOrderSnapshotData> snapshotData,
        int numberOfDecimals)
    {
        var snapshotValues = new List<ProductionOrderSnapshotValue>();

        // Holds the price of the previous snapshot so that SetVisualValue can compare against it;
        // the first snapshot is compared against null. For prices 10 then 12, the calls get (10,
        // null) and then (12, 10).
        double? previousValue = null;

        for (int i = 0; i < snapshotContexts.Count; i++)
        {
            var context = snapshotContexts[i];
            var data = snapshotData[i];

            double? currentValue = data.Price;
            var snapshotValue = new ProductionOrderSnapshotValue(context.SnapshotTime, numberOfDecimals)
                .SetVisualValue(currentValue, previousValue);

            snapshotValues.Add(snapshotValue);
            previousValue = currentValue;
        }

        // The price row is a top row with a translated price description and an empty CustomColors
        // set, and it has no material behind it.
        return new ProductionOrderSnapshotComparisonConsolidatedCompositionRow
        {
            Description = BestmixToken.Field_Price.TokenTranslatedValue,
            DisplaySequence = _priceRowDisplayOrderInGrid,
            IsTopRow = true,
            SnapshotValues = snapshotValues,
            CustomColors = new()
        };
    }

    private List<ProductionOrderSnapshotComparisonConsolidatedCompositionRow> BuildConsolidatedCompositionRows(
        ProductionOrderSharedState sharedState,
        List<ProductionOrderSnapshotContext> snapshotContexts,
        List<ProductionOrderSnapshotData> snapshotData,
        ProductionOrderBuildSnapshotComparisonCompositionRowsArg buildSnapshotRowsArg)
    {
        var result = new List<ProductionOrderSnapshotComparisonConsolidatedCompositionRow>();

        var materialTree = sharedState.MaterialTree;

        // Group snapshot data by material ID across all snapshots, summing duplicates
        // Key: snapshot index, Value: dictionary of summed values by material
        var materialValuesBySnapshot = new Dictionary<int, Dictionary<NorrorelTypedId, double?>>();

        for (int snapshotIndex = 0; snapshotIndex < snapshotData.Count; snapshotIndex++)
        {
            // Each snapshot gets its own dictionary of summed ingredient values. For example, two
            // nodes of one ingredient at 20 and 5 percent become a single entry of 25.
            var snapshotCompositionData = snapshotData[snapshotIndex].SnapshotCompositionData;

            // Group composition data by material and sum the values (handles duplicates)
            var materialGroupedValues = snapshotCompositionData
                .SnapshotCompositionDataByNodeId
                .GroupBy(x => NorrorelTypedId.Create(x.Value.DomainTypeName, x.Value.MaterialId))
                .Where(g => g.Key.DomainTypeName == BestmixDomainType.Ingredient.Name)
                .ToDictionary(g => g.Key, g => CalculateCompositionSum(g, buildSnapshotRowsArg.CompositionValueTypeName));


            // Every snapshot index is stored, even one with no ingredients, so the lookup by index
            // in the row loop finds an entry.
            materialValuesBySnapshot[snapshotIndex] = materialGroupedValues;
        }

        // Get all unique material IDs
        var allMaterialIds = materialValuesBySnapshot.Values
            .SelectMany(x => x.Keys)
            .DistinctBy(x => x.Id)
            .ToList();

        // Load ingredients
        var ingredientsById =
            BusinessServices.ListObjectCache.Get<ListIngredient>(allMaterialIds.Select(x => x.Id))
            .ToDictionary(x => x.Id, x => (IMaterial)x);

        // Build rows for each material
        foreach (var materialTypedId in allMaterialIds)
        {
            // The cache must return every ingredient id, because the indexer throws for one that
            // is missing.
            var material = ingredientsById[materialTypedId.Id];

            var snapshotValues = new List<ProductionOrderSnapshotValue>();
            double? previousValue = null;

            for (int snapshotIndex = 0; snapshotIndex < snapshotContexts.Count; snapshotIndex++)
            {
                var context = snapshotContexts[snapshotIndex];
                var values = materialValuesBySnapshot[snapshotIndex];

                // An ingredient that is absent from a snapshot gets null. For example, 30 in the
                // first snapshot and absent in the second gives 30, then null compared against 30.
                double? currentValue = values.GetValueOrDefault(materialTypedId);

                var snapshotValue = new ProductionOrderSnapshotValue(context.SnapshotTime, buildSnapshotRowsArg.CompositionDecimals)
                    .SetVisualValue(currentValue, previousValue, buildSnapshotRowsArg.ValueOptionName);

                snapshotValues.Add(snapshotValue);
                // A missing value makes the previous value null, so the next snapshot is compared
                // against nothing rather than an older value.
                previousValue = currentValue;
            }

            var row = new ProductionOrderSnapshotComparisonConsolidatedCompositionRow(material, snapshotValues);
            result.Add(row);
        }

        return result;
    }

    /// <summary>
    /// Picks one value field from every node of the material in a snapshot and sums them through
    /// CalculateSum.
    /// </summary>
    private static double? CalculateCompositionSum(
        IGrouping<NorrorelTypedId, KeyValuePair<int, SnapshotCompositionNodeData>> materialData,
        string compositionValueTypeName)
    {
        // The name must match a ProductionOrderMaterialCompositionGridFieldKey member name exactly. Any other name yields an
        // empty list, and the sum is then null.
        var values = compositionValueTypeName switch
        {
            nameof(ProductionOrderMaterialCompositionGridFieldKey.Percentage) => materialData.Select(x => x.Value.PercentagePOValue).ToList(),
            nameof(ProductionOrderMaterialCompositionGridFieldKey.AllocatedQuantity) => materialData.Select(x => x.Value.AllocatedQuantityValue).ToList(),
            nameof(ProductionOrderMaterialCompositionGridFieldKey.QuantityPerBatch) => materialData.Select(x => x.Value.QuantityPerBatchValue).ToList(),
            _ => []
        };

        return CalculateSum(values);
    }

    /// <summary>
    /// Returns null only when every value is null, an empty list included, because All is true on
    /// an empty sequence. Otherwise nulls count as zero: [null, 4, 6] gives 10, and [null, null]
    /// gives null.
    /// </summary>
    private static double? CalculateSum(List<double?> values)
    {
        if (values.All(x => x.HasValue == false))
        {
            return null;
        }

        return values.Sum(x => x.GetValueOrDefault());
    }
}
