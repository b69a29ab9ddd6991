using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.FunctionArguments.Multiblend;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

/// <summary>
/// Builds the MultiblendSnapshotComparisonInfoOnTopRow and MultiblendSnapshotComparisonInfoOnTopRowCollection for <see cref="RecipeMultiblend.SnapshotComparisonInfoOnTopRows"/>
/// </summary>
[ExecutesSharedFunction("RecipeMultiblendBuildSnapshotComparisonInfoOnTopRows")]
public class RecipeMultiblendBuildSnapshotComparisonInfoOnTopRows : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    #region Overridden Methods
    
    /// <summary>
    /// Builds the header information comparison table: the status row, then one row per property in
    /// list order, unsorted. Client context only, because the shared state is not serialized.
    /// </summary>
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // shared state NOT send over the line, client side only
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(RecipeMultiblendBuildSnapshotComparisonInfoOnTopRows)} requires {nameof(RecipeMultiblendSharedState)}");

        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;
        // The parsed argument supplies dimension, site, decimals and value option; a null result
        // fails the check below.
        var buildRowsArgObject = args.Json.FromJson<RecipeMultiblendBuildSnapshotComparisonInfoOnTopRowsArg>();
        Ensure.That(buildRowsArgObject != null, $"SharedFunction {nameof(RecipeMultiblendBuildSnapshotComparisonInfoOnTopRows)} requires {nameof(RecipeMultiblendBuildSnapshotComparisonInfoOnTopRowsArg)}");
        // The null-forgiving operator is needed because Ensure does not inform the compiler.
        var buildRowsArg = buildRowsArgObject!; // compiler not understanding Ensure

        // multiblend info on top rows to return
        var resultRows = new MultiblendSnapshotComparisonInfoOnTopRowCollection();

        // Contexts and snapshots are paired by index, so Snapshots must cover every context in the
        // same order.
        var snapshotContexts = sharedState.Snapshots.SnapshotContexts;
        var snapshotsForDimensionAndSite = sharedState.Snapshots.GetSnapshotsDataForDimensionAndSite(buildRowsArg.SelectedDimensionId, buildRowsArg.SelectedSiteId);

        // status row with snapshot name and time
        var statusRow = 
            RecipeMultiblendSnapshotHelper.BuildStatusRow<MultiblendSnapshotComparisonInfoOnTopRow>(snapshotContexts);
        resultRows.Add(statusRow);

        // one info on top row per property (some same across time, some changed over time)
        var comparisonInfoRows = BuildComparisonInfoOnTopRows(buildRowsArg, snapshotContexts, snapshotsForDimensionAndSite);
        // No sorting here; rows keep the order of PropertyNamesForInfoOnTop.
        resultRows.AddRange(comparisonInfoRows);

        return FunctionResponse.OkTask(resultRows);
    }
    
    #endregion
    
    #region Methods

    /// <summary>
    /// Produces one row per property that exists in the first snapshot. Name, type and unit come
    /// from that first snapshot, and the values come from every snapshot.
    /// </summary>
    private MultiblendSnapshotComparisonInfoOnTopRowCollection BuildComparisonInfoOnTopRows(
        RecipeMultiblendBuildSnapshotComparisonInfoOnTopRowsArg buildRowsArg,
        System.Collections.Generic.List<RecipeMultiblendSnapshotContext> snapshotContexts,
        RecipeMultiblendSnapshotsForDimensionAndSite snapshotsForDimensionAndSite)
    {
        // result rows to return
        var resultRows = new MultiblendSnapshotComparisonInfoOnTopRowCollection();

        // Reads Snapshots[0], so at least one snapshot must exist for any property to be
        // processed.
        foreach (var propertyName in snapshotsForDimensionAndSite.PropertyNamesForInfoOnTop)
        {
            // property must exist in first snapshot, if not skip
            var testSnapshotInfo = snapshotsForDimensionAndSite.Snapshots[0].InfoOnTopValuesByPropertyName.GetValueForKey(propertyName);
            // Properties missing from the first snapshot get no row, even if later snapshots hold
            // them.
            if (testSnapshotInfo == null)
                continue;

            var resultRow = new MultiblendSnapshotComparisonInfoOnTopRow();

            // name of parameter
            var property = BestmixInformationOnTopProperty.GetByName(propertyName);
            // The display name comes from the property registry, while type and unit come from the
            // first snapshot only.
            resultRow.ParameterName = property.DisplayValue;

            // type
            resultRow.TypeName = testSnapshotInfo.DataTypeName;

            // unit
            resultRow.UnitName = testSnapshotInfo.Unit?.DescriptionOrNoDescription ?? null;

            // Visual values are objects, so the comparison with the previous snapshot works on
            // mixed types.
            object? previousValue = null;

            // properties outside this list use the requested number of decimals, the others their own
            var isValueComparisonProperty =
                property.Name != FormulaTemplateInformationOnTopProperty.PriceList.Name
                && property.Name != FormulaTemplateInformationOnTopProperty.ForecastList.Name
                && property.Name != FormulaTemplateInformationOnTopProperty.BatchWeight.Name
                && property.Name != FormulaTemplateInformationOnTopProperty.OptimizationStatus.Name
                && property.Name != FormulaTemplateInformationOnTopProperty.TotalForecast.Name
                && property.Name != FormulaTemplateInformationOnTopProperty.TotalForecastFilter.Name;

            // build values (snapshot for each time a snapshot was taken), some should/could be the same
            var resultValues = new System.Collections.Generic.List<RecipeMultiblendSnapshotValue>();
            // Later snapshots are dereferenced without a null check, so each must hold every
            // property present in the first snapshot.
            for (int i = 0; i < snapshotContexts.Count; i++)
            {
                // current snapshot context to get time of current snapshot
                var snapshotContext = snapshotContexts[i];

                // info on top value for property in this snapshot
                var extraInformationValue = snapshotsForDimensionAndSite.Snapshots[i].InfoOnTopValuesByPropertyName.GetValueForKey(propertyName);

                // Properties in the exclusion list above keep their own stored decimals; all
                // others use the decimals requested by the caller.
                resultValues.Add(
                    new RecipeMultiblendSnapshotValue(snapshotContext.SnapshotTime,
                            isValueComparisonProperty ? buildRowsArg.NumberOfDecimals : extraInformationValue.NumberOfDecimals)
                        .SetVisualValue(extraInformationValue.VisualValue, previousValue, buildRowsArg.ValueOptionName, i)
                );

                // Tracks the visual value, so the next snapshot is compared with what was shown.
                previousValue = extraInformationValue.VisualValue;
            }

            // Replaces the row's values as a whole, with one entry per snapshot context in time
            // order.
            resultRow.SnapshotValues = resultValues;

            resultRows.Add(resultRow);
        }

        return resultRows;
    }
    
    #endregion
}
