/*
 * Builds the rows of a formula's nutrient snapshot analysis for the Analysis tab expansion. It
 * works only on the client, using the snapshot contexts and snapshot data held in the shared state
 * for the chosen dimension and site. When snapshots exist and list the formula, it returns a
 * status row followed by one row per nutrient and constraint type. Each of those rows carries one
 * value per snapshot in context order. Otherwise it returns an empty collection.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Dtos.Multiblend.Snapshot;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.ListObjects;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    // EDIT-ONLY: Build formula nutrient snapshot analysis rows for Analysis tab expansion.
    [ExecutesSharedFunction("RecipeMultiblendBuildFormulaSnapshotAnalysisRows")]
    public class RecipeMultiblendBuildFormulaSnapshotAnalysisRows :
        BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        /// <summary>
        /// Nothing here awaits, so each result is wrapped with Task.FromResult.
        /// </summary>
        public override Task<FunctionResponse> Execute(FunctionArgument args)
        {
            Ensure.That(
                this.BusinessServices.Context is INorrorelClientContext,
                $"{nameof(RecipeMultiblendSharedState)} needs to remain client side and {nameof(args.PassThroughObject)} is NOT serialized over the wire");

            Ensure.NotNull(
                args.PassThroughObject,
                $"SharedFunction {nameof(RecipeMultiblendBuildFormulaSnapshotAnalysisRows)} requires {nameof(RecipeMultiblendSharedState)}");

            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;

            var buildRowsArg = args.Json.FromJson<RecipeMultiblendBuildFormulaSnapshotAnalysisRowsArg>();
            Ensure.That(
                buildRowsArg != null,
                $"SharedFunction {nameof(RecipeMultiblendBuildFormulaSnapshotAnalysisRows)} requires {nameof(RecipeMultiblendBuildFormulaSnapshotAnalysisRowsArg)}");

            var pdPropData = new RecipeMultiblendFormulaSnapshotAnalysisRowCollection();

            var formulaTypedId = buildRowsArg!.FormulaTypedId;

            int dimensionId = buildRowsArg.SelectedDimensionId;
            int siteId = buildRowsArg.FormulaSiteId;

            var nutrientsById = sharedState.ListNutrientsById;
            var snapshotContexts = sharedState.Snapshots.SnapshotContexts;
            var data = sharedState.Snapshots.GetSnapshotsDataForDimensionAndSite(dimensionId, siteId);

            var recipesInSnapshots = data.FormulasForRecipesTab;
            // No snapshot contexts, or a formula absent from the recipes tab snapshots, yields an
            // empty collection with no status row.
            if (!snapshotContexts.Any() || !recipesInSnapshots.Contains(formulaTypedId))
            {
                return Task.FromResult(FunctionResponse.Ok(pdPropData));
            }

            // Add snapshot status row
            var statusRow = RecipeMultiblendSnapshotHelper.BuildStatusRow<RecipeMultiblendFormulaSnapshotAnalysisRow>(snapshotContexts);

            // The status row is added first so it sits above the nutrient rows.
            pdPropData.Add(statusRow);

            // Add snapshot analysis rows
            var snapshotAnalysisRows = BuildAnalysisSnapshotRows(
                formulaTypedId,
                buildRowsArg,
                snapshotContexts,
                data,
                nutrientsById);
            pdPropData.AddRange(snapshotAnalysisRows);
            return Task.FromResult(FunctionResponse.Ok(pdPropData));
        }

        /// <summary>
        /// Groups each snapshot's analysis nodes for the formula by nutrient id and constraint type
        /// name, keyed by snapshot index. It then emits one row per group whose values follow the
        /// snapshot contexts in order, each value paired with its predecessor.
        /// </summary>
        private List<RecipeMultiblendFormulaSnapshotAnalysisRow> BuildAnalysisSnapshotRows(
            NorrorelTypedId formulaTypedId,
            RecipeMultiblendBuildFormulaSnapshotAnalysisRowsArg buildRowsArg,
            List<RecipeMultiblendSnapshotContext> snapshotContexts,
            RecipeMultiblendSnapshotsForDimensionAndSite snapshotsForDimensionAndSite,
            Dictionary<int, ListNutrient> nutrientsById)
        {
            var analysisRows = new List<RecipeMultiblendFormulaSnapshotAnalysisRow>();

            // Collect the nutrients of the formula in the snapshots
            var commonNutrientIdsInAllSnapshots = snapshotsForDimensionAndSite.Snapshots
                .SelectMany(x => x.RecipeAnalysisByFormulaTypedId[formulaTypedId])
                .Select(x => x.NutrientId)
                .ToHashSet();

            // Prepare snapshot nutrients in snapshots
            var nutrientDataByContextIndexByNutrientIdAndConstraintType = new Dictionary<(int NutrientId, string NutrientConstraintTypeName), Dictionary<int, SnapshotAnalysisNodeData>>();
            // The loop index pairs Snapshots[index] with snapshotContexts[index], so Snapshots
            // needs at least as many entries, in the same order, each holding analysis for this
            // formula, or the indexers throw.
            for (int index = 0; index < snapshotContexts.Count; index++)
            {
                // Dictionary.Add throws if one snapshot holds the same nutrient and constraint
                // type twice, so each key may appear once per snapshot.
                snapshotsForDimensionAndSite.Snapshots[index].RecipeAnalysisByFormulaTypedId[formulaTypedId].ForEach(nutrientData =>
                {
                    var key = (nutrientData.NutrientId, nutrientData.NutrientConstraintType.Name);

                    nutrientDataByContextIndexByNutrientIdAndConstraintType
                        .GetOrAddValueForKey(key, () => new Dictionary<int, SnapshotAnalysisNodeData>())
                        .Add(index, nutrientData);
                });
            }
                
            // Build snapshot analysis rows
            foreach (var nutrientKeyValue in nutrientDataByContextIndexByNutrientIdAndConstraintType)
            {
                var nutrientKey = nutrientKeyValue.Key;
                var nutrientId = nutrientKey.NutrientId;
                
                // The constraint type name kept in the key is turned back into its value type
                // here.
                var nutrientValueType = BestmixFormulaNutrientValueType.GetByName(nutrientKey.NutrientConstraintTypeName);
                // The indexer throws if a nutrient in the snapshots is missing from the shared
                // nutrient list.
                var listNutrient = nutrientsById[nutrientId];

                // Prepare snapshot nutrient values
                var snapshotDataByContextIndex = nutrientKeyValue.Value;

                var snapshotDataItems = new List<RecipeMultiblendSnapshotValue>();
                // The first snapshot has no predecessor, so it is given null as its previous
                // value.
                double? previousValue = null;
                for (int snapshotIndex = 0; snapshotIndex < snapshotContexts.Count; snapshotIndex++)
                {
                    var snapshotContext = snapshotContexts[snapshotIndex];

                    // The result is dereferenced unchecked, so every snapshot is expected to hold
                    // data for this key.
                    var nutrientData = snapshotDataByContextIndex.GetValueForKey(snapshotIndex);
                    double? value = nutrientData.Value;
                    int numberOfDecimals = nutrientData.NumberOfDecimals;

                    snapshotDataItems.Add(new RecipeMultiblendSnapshotValue(snapshotContext.SnapshotTime, numberOfDecimals)
                        .SetVisualValue(value, previousValue, buildRowsArg.ValueOptionName, snapshotIndex));

                    // The value passes on even when null, so snapshots with 2.0 then 2.5 give the
                    // second item a previous value of 2.0.
                    previousValue = value;
                }

                // Create snapshot nutrient analysis row
                var analysisRow = new RecipeMultiblendFormulaSnapshotAnalysisRow(
                    listNutrient,
                    nutrientValueType,
                    snapshotDataItems,
                    listNutrient.WeightBaseUnit,
                    buildRowsArg.SelectedDimensionId);
                // The row takes its unit from the list nutrient's weight base unit.
                analysisRows.Add(analysisRow);
            }
            // One row per key, in the dictionary's enumeration order.
            return analysisRows;
        }
    }
}
