/*
 * Builds a table that compares nutrient analysis values across the production order's saved
 * snapshots. Snapshot contexts and data come from the client-side shared state, nutrient
 * definitions from the list cache, and the value display option from the JSON argument. With no
 * snapshots it returns an empty collection. Otherwise the result is a status row followed by one
 * analysis row for each distinct nutrient and constraint type pair. Each analysis row holds one
 * value per snapshot, in context order, and each value is set against the value of the snapshot
 * before it.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.ListObjects;
using System.Threading.Tasks;
using Norrorel.Framework.Exceptions;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;

[ExecutesSharedFunction(nameof(ProductionOrderBuildSnapshotComparisonAnalysisRows))]
public class ProductionOrderBuildSnapshotComparisonAnalysisRows : BestmixSharedFunctionExecutor<ProductionOrder>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderBuildSnapshotComparisonAnalysisRows requires ProductionOrderSharedState");
        var sharedState = (ProductionOrderSharedState)args.PassThroughObject;
        var buildSnapshotRowsArg = args.Json.FromJson<ProductionOrderBuildSnapshotComparisonAnalysisRowsArg>();
        // This check is what makes the null-forgiving use of the argument below valid.
        Ensure.That(buildSnapshotRowsArg != null, "SharedFunction ProductionOrderBuildSnapshotComparisonAnalysisRows requires ProductionOrderBuildSnapshotComparisonAnalysisRowsArg");

        ProductionOrderSnapshotComparisonAnalysisRowCollection result = new ProductionOrderSnapshotComparisonAnalysisRowCollection();
        var snapshotContexts = sharedState.Snapshots.SnapshotContexts;
        var snapshotData = sharedState.Snapshots.SnapshotData;
        // Every nutrient id found in the snapshot data must be in this list. The indexer lookup
        // later throws KeyNotFoundException otherwise.
        var nutrientsById = BusinessServices.ListObjectCache.Get<ListNutrient>().ToDictionary(x=>x.Id);

        // With no snapshots, even the status row is left out.
        if (!snapshotContexts.Any())
        {
            return FunctionResponse.Ok(result);
        }
        
        var statusRow = Helpers.Procision.ProductionOrders.ProductionOrderSnapshotHelper.BuildStatusRow<ProductionOrderSnapshotComparisonAnalysisRow>(snapshotContexts);
        result.Add(statusRow);
        
        var analysisRows = BuildAnalysisRows(sharedState, snapshotContexts, snapshotData, nutrientsById, buildSnapshotRowsArg!);
        result.AddRange(analysisRows);

        return FunctionResponse.Ok(result);
    }
    
    /// <summary>
    /// snapshotData is read by the same index as snapshotContexts, so entry i of the data must
    /// belong to context i, and the data list must be at least as long.
    /// </summary>
    private static List<ProductionOrderSnapshotComparisonAnalysisRow> BuildAnalysisRows(ProductionOrderSharedState sharedState, List<ProductionOrderSnapshotContext> snapshotContexts, List<ProductionOrderSnapshotData> snapshotData, Dictionary<int, ListNutrient> nutrientsById, ProductionOrderBuildSnapshotComparisonAnalysisRowsArg buildSnapshotRowsArg)
    {
        List<ProductionOrderSnapshotComparisonAnalysisRow> result = new();
        
        HashSet<int> nutrientIds = snapshotData.SelectMany(x => x.SnapshotAnalysisData.SnapshotAnalysisData.Select(y=>y.NutrientId)).ToHashSet();

        // The map groups entries by (nutrient id, constraint type name), then by snapshot index.
        // For example, nutrient 5 present in snapshots 0 and 2 gives one key mapping to {0: d0, 2:
        // d2}.
        Dictionary<(int nutrientId, string constraintTypeName), Dictionary<int, SnapshotAnalysisData>> nutrientDataByContextIndexByNutrientIdWithConstraintType = new Dictionary<(int nutrientId, string constraintTypeName), Dictionary<int, SnapshotAnalysisData>>();
        for (var snapshotIndex = 0; snapshotIndex < snapshotContexts.Count; snapshotIndex++)
        {
            snapshotData[snapshotIndex].SnapshotAnalysisData.SnapshotAnalysisData.ForEach(data =>
            {
                (int nutrientId, string constraintTypeName) key = (data.NutrientId, data.NutrientConstraintType.Name);
                // Dictionary.Add throws if one snapshot holds two entries with the same nutrient
                // and constraint type.
                nutrientDataByContextIndexByNutrientIdWithConstraintType.GetOrAddValueForKey(key, () => new Dictionary<int, SnapshotAnalysisData>()).Add(snapshotIndex, data);
            });
        }

        // One row is built per key, in the dictionary's enumeration order.
        foreach (var (key, value) in nutrientDataByContextIndexByNutrientIdWithConstraintType)
        {
            var (nutrientId, constraintTypeName) = key;
            // The constraint type name used in the key is turned back into its value type here.
            BestmixFormulaNutrientValueType nutrientValueType = BestmixFormulaNutrientValueType.GetByName(constraintTypeName);
            ListNutrient nutrient = nutrientsById[nutrientId];
            
            var dataByContextIndex = value;
            List<ProductionOrderSnapshotValue> analysisRowValues = new();
            // The previous value starts as null, so the first snapshot is compared with nothing.
            double? previousValue = null;
            
            for (int snapshotIndex = 0; snapshotIndex < snapshotContexts.Count; snapshotIndex++)
            {
                ProductionOrderSnapshotContext snapshotContext = snapshotContexts[snapshotIndex];
                // A snapshot that lacks this nutrient and constraint type gets a blank value,
                // shown with the decimals of another snapshot's entry.
                SnapshotAnalysisData dataPerSnapshot = dataByContextIndex.GetValueForKey(snapshotIndex);
                double? value1 = dataPerSnapshot?.Value;
                // For values 10, missing and 12 in snapshots 0 to 2, snapshot 1 gets null against
                // 10. Snapshot 2 then gets 12 against null, because a missing value also resets
                // the previous value.
                analysisRowValues.Add(new ProductionOrderSnapshotValue(snapshotContext.SnapshotTime, (dataPerSnapshot ?? dataByContextIndex.Values.First()).NumberOfDecimals).SetVisualValue(value1, previousValue, buildSnapshotRowsArg.ValueOptionName));
                previousValue = value1;
            }

            // Each row is measured in the nutrient's WeightBaseUnit.
            ProductionOrderSnapshotComparisonAnalysisRow analysisRow = new ProductionOrderSnapshotComparisonAnalysisRow(nutrient, nutrientValueType, analysisRowValues, nutrient.WeightBaseUnit);
            result.Add(analysisRow);
        }

        return result;
    }
}
