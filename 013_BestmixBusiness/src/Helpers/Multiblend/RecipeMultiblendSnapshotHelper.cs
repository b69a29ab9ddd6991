/*
 * Builds the optimization-status top row of a multiblend snapshot grid, with one display value and
 * one color per snapshot context, in the order of the given list. A status equal to Successful is
 * shown as an empty string, and any other status name is shown unchanged. The color for each cell
 * is looked up from that displayed name. One overload builds a composition row with a fixed tree
 * node and the selected dimension; the generic overload fills any row type that has a
 * parameterless constructor.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Scripting.Common.Enums;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.Helpers.Multiblend;

public class RecipeMultiblendSnapshotHelper
{
    public static RecipeMultiblendFormulaSnapshotCompositionRow BuildStatusRow(int selectedDimensionId, List<RecipeMultiblendSnapshotContext> snapshotContexts)
    {
        var statusValues = new List<RecipeMultiblendSnapshotValue>();
        var colors = new List<string>(); 
        // Values and colors are appended together, so index i of SnapshotValues always matches
        // index i of CustomColors. An empty context list gives a row with empty lists.
        for (int i = 0; i < snapshotContexts.Count; i++)
        {
            var context = snapshotContexts[i];
            // Only an exact match with the Successful name is blanked, so successful snapshots
            // show an empty cell.
            var optimizationStatus = context.OptimizationStatus != OptimizationStatus.Successful.ToString() ? context.OptimizationStatus : string.Empty;
            // CreatedOn ties each value to its snapshot time, so each cell can be matched to its
            // column.
            statusValues.Add(new RecipeMultiblendSnapshotValue() { CreatedOn = context.SnapshotTime }.SetVisualValue(optimizationStatus));
            // The color is looked up from the already-blanked name, so a successful snapshot gets
            // the color for the empty name.
            colors.Add(BestmixFormulaOptimizationStatus.GetColorByStatusName(optimizationStatus).Name);
        }

        return new RecipeMultiblendFormulaSnapshotCompositionRow(new NorrorelTreeNode(-3, -3, -1, -3))
        {
            Description = BestmixToken.Field_OptimizationStatus.TokenTranslatedValue,
            DisplaySequence = -1,
            DimensionId = selectedDimensionId,
            IsTopRow = true,
            SnapshotValues = statusValues,
            CustomColors = colors,
            ImageOverride = NorrorelImage.None.Name
        };
    }

    /// <summary>
    /// Same status row as above for any snapshot row type; it has no tree node and no dimension.
    /// </summary>
    public static TRow BuildStatusRow<TRow>(List<RecipeMultiblendSnapshotContext> snapshotContexts) where TRow : IMultiblendSnapshotRow, new()
    {
        var statusValues = new List<RecipeMultiblendSnapshotValue>();
        var colors = new List<string>();
        foreach (var context in snapshotContexts)
        {
            var optimizationStatus = context.OptimizationStatus != OptimizationStatus.Successful.ToString() ? context.OptimizationStatus : string.Empty;
            statusValues.Add(new RecipeMultiblendSnapshotValue() { CreatedOn = context.SnapshotTime }.SetVisualValue(optimizationStatus));
            colors.Add(BestmixFormulaOptimizationStatus.GetColorByStatusName(optimizationStatus).Name);
        }

        // Unlike the first overload, ImageOverride and DimensionId are not set here, so TRow keeps
        // its own defaults for them.
        return new TRow
        {
            Description = BestmixToken.Field_OptimizationStatus.TokenTranslatedValue,
            DisplaySequence = -1,
            IsTopRow = true,
            SnapshotValues = statusValues,
            CustomColors = colors,
        };
    }
}
