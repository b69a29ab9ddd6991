/*
 * Builds and fills the comparison grid for external ratio constraints. Rows come from a shared
 * function that is asked only for the Ratio constraint type. The grid has a fixed identity band,
 * then bands for ingoing weight, minimum, maximum, lower limit and upper limit. Each of those
 * bands holds a source column first, then target, difference and percentage columns for each
 * dimension. Rows, the fixed filter and most visibility flags reach the grid through delegates
 * that are evaluated when the grid calls them. That is why RepopulateRowsForGrid and ApplyFilter
 * only change Rows or FixedFilter and do not rebuild the context.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe;

public partial class CompareRecipeDimensionExternalRatioControlViewModel
{
    /// <summary>
    /// Replaces the whole grid context. Target columns are created from ViewModelHelper.Dimensions
    /// at build time, so a changed dimension list only appears after this runs again.
    /// </summary>
    protected override void RebuildGrid()
    {
        GridContext = CreateExternalRatioContext();
    }

    protected override async Task RepopulateRowsForGrid()
    {
        // Passes the Ratio constraint type name as the only string argument, together with the
        // shared state, then deserializes the JSON result into a row collection.
        var compositionRowsJson = (
                await ViewModelHelper.ExecuteFunctionPassingSharedState(Domain.SharedFunctions.SharedFunction.CompareFormulaDimensionGetRowsForExternalConstraintTabs,
                  new FunctionArgument().
                  WithString(BestmixExternalMaterialConstraintType.Ratio.Name)))
            .Result.Json
            .FromJson<CompareRecipeDimensionExternalConstraintRowCollection>();

        // Replaces the contents of the existing collection, which OnInitialized guarantees is not
        // null. DynamicItems reads Rows, so the grid sees the new rows without a new context.
        Rows.ReplaceAll(compositionRowsJson);
    }

    /// <summary>
    /// Each flag reads configuration settings on every access. Both the visibility delegates in
    /// CreateExternalRatioContext and the checks in ApplyFilter depend on these flags.
    /// </summary>
    public bool IsIngoingWeightVisible => Configuration.Settings.ExternalRatioIngoingWeight;

    /// <summary>
    /// Drives the Type label columns in the minimum, maximum, lower limit and upper limit bands,
    /// source and target alike; there is no Type band of its own.
    /// </summary>
    public bool IsTypeVisible => Configuration.Settings.ExternalRatioConstraintType;
    public bool IsMinimumVisible => Configuration.Settings.ExternalRatioMinimum;
    public bool IsMaximumVisible => Configuration.Settings.ExternalRatioMaximum;
    public bool IsLowerLimitVisible => Configuration.Settings.ExternalRatioLower;
    public bool IsUpperlimitVisible => Configuration.Settings.ExternalRatioUpper;

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // Creates an empty collection only if base initialization left Rows null, so an existing
        // instance is kept.
        Rows ??= new CompareRecipeDimensionExternalConstraintRowCollection();
    }

    /// <summary>
    /// Order matters: the three identity fields must be added before the ForEach over GridFields,
    /// because that loop moves every field present at that moment into the empty band. Fields added
    /// later get their band from WithBand.
    /// </summary>
    private NorrorelGridContext<CompareRecipeDimensionExternalConstraintRow> CreateExternalRatioContext()
    {
        var resultContext = new NorrorelGridContext<CompareRecipeDimensionExternalConstraintRow>
        {
            GridBands = new()
        };

        resultContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
        resultContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
        // The extended description column exists but starts hidden.
        resultContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);

        // The identity band is fixed and cannot be moved, so code and description stay in place
        // while the dynamic bands scroll or move.
        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.Empty).WithAllowMoving(false).WithIsFixed(true);
        resultContext.GridFields.ForEach(x => x.Band = emptyBand);
        resultContext.GridBands.Add(emptyBand);

        // Marked dynamic, with a visibility delegate, so the band shows or hides as
        // IsIngoingWeightVisible changes.
        var ingoingBand = new NorrorelGridBand(BestmixToken.Field_IngoingWeight_Ratio)
            .WithAllowMoving(true)
            .WithIsDynamic(true)
            .WithDynamicIsVisible(() => IsIngoingWeightVisible);

        resultContext.GridBands.Add(ingoingBand);

        // Source-side ingoing weight column. It uses the shared source header token and the user's
        // composition decimals.
        resultContext.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken, x => x.SourceExternalConstraintValue.VisualAmountAbsolute, false,
                numberOfDecimals: _compositionDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsIngoingWeightVisible)
            .WithBand(ingoingBand);

        // Minimum band. Its Type column follows IsTypeVisible, while the value column follows
        // IsMinimumVisible. The maximum, lower limit and upper limit bands below repeat this
        // pattern.
        var minimumBand = new NorrorelGridBand(BestmixToken.Field_Minimum)
            .WithAllowMoving(true)
            .WithIsDynamic(true)
            .WithDynamicIsVisible(() => IsMinimumVisible);

        resultContext.GridBands.Add(minimumBand);

        // Source constraint type label for the minimum band. Each of the four limit bands gets its
        // own copy.
        resultContext.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceExternalConstraintValue.TranslatedConstraintType)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsTypeVisible)
            .WithBand(minimumBand);

        resultContext.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken, x => x.SourceExternalConstraintValue.VisualMinimum, false,
                numberOfDecimals: _compositionDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsMinimumVisible)
            .WithBand(minimumBand);

        var maximumBand = new NorrorelGridBand(BestmixToken.Field_Maximum)
            .WithAllowMoving(true)
            .WithIsDynamic(true)
            .WithDynamicIsVisible(() => IsMaximumVisible);

        resultContext.GridBands.Add(maximumBand);

        resultContext.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceExternalConstraintValue.TranslatedConstraintType)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsTypeVisible)
            .WithBand(maximumBand);

        resultContext.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken, x => x.SourceExternalConstraintValue.VisualMaximum, false,
                numberOfDecimals: _compositionDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsMaximumVisible)
            .WithBand(maximumBand);


        // Lower limit band, built in the same shape as the minimum and maximum bands.
        var lowerLimitBand = new NorrorelGridBand(BestmixToken.Field_LowerLimit)
            .WithAllowMoving(true)
            .WithIsDynamic(true)
            .WithDynamicIsVisible(() => IsLowerLimitVisible);

        resultContext.GridBands.Add(lowerLimitBand);

        resultContext.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceExternalConstraintValue.TranslatedConstraintType)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsTypeVisible)
            .WithBand(lowerLimitBand);

        resultContext.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken, x => x.SourceExternalConstraintValue.VisualLowerLimit, false,
                numberOfDecimals: _compositionDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsLowerLimitVisible)
            .WithBand(lowerLimitBand);

        var upperlimitBand = new NorrorelGridBand(BestmixToken.Field_UpperLimit)
            .WithAllowMoving(true)
            .WithIsDynamic(true)
            .WithDynamicIsVisible(() => IsUpperlimitVisible);

        resultContext.GridBands.Add(upperlimitBand);

        resultContext.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceExternalConstraintValue.TranslatedConstraintType)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsTypeVisible)
            .WithBand(upperlimitBand);


        resultContext.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken, x => x.SourceExternalConstraintValue.VisualUpperLimit, false,
                numberOfDecimals: _compositionDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsUpperlimitVisible)
            .WithBand(upperlimitBand);


        // Adds 19 target columns per dimension: 3 in the ingoing band (value, difference,
        // percentage) and 4 in each limit band (type, value, difference, percentage). With 2
        // dimensions the grid has 3 identity fields + 9 source columns + 38 target columns = 50
        // fields.
        foreach (var dimension in ViewModelHelper.Dimensions)
        {
            // Each dimension's value column is headed by its code and description joined with " -
            // ". For example, code "A" and description "Base" give "A - Base".
            var bandToken = (dimension.Code + " - " + dimension.DescriptionText).AsToken();

            // The lambda captures this iteration's dimension, so each column reads its own entry.
            // Every row's TargetExternalConstraintValues must contain a key for each dimension Id,
            // or the indexer lookup fails for that row.
            resultContext.AddFieldNumeric(bandToken,
                    x => x.TargetExternalConstraintValues[dimension.Id].VisualAmountAbsolute,
                    false,
                    numberOfDecimals: _compositionDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithHeaderImage(BestmixImage.CompareReport)
                .WithDynamicIsVisible(() => IsIngoingWeightVisible)
                .WithBand(ingoingBand);
            // Difference columns follow IsDifferenceAbsoluteVisible rather than the band's flag,
            // so the user can hide them independently of the values they compare.
            resultContext.AddFieldNumeric(BestmixToken.Field_Difference,
                    x => x.TargetExternalConstraintValues[dimension.Id].VisualAmountAbsoluteDifference,
                    false,
                    numberOfDecimals: _compositionDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                .WithBand(ingoingBand);

            // Percentage differences always use 2 decimals, whatever composition decimal setting
            // is in force, and they follow IsDifferencePercentualVisible.
            resultContext.AddFieldNumeric(BestmixToken.Field_DifferencePerc,
                    x => x.TargetExternalConstraintValues[dimension.Id].VisualAmountAbsoluteDifferencePerc,
                    false,
                    numberOfDecimals: 2)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                .WithBand(ingoingBand);

            // Target Type and value columns carry the compare-report header image, which sets them
            // apart from the source columns; difference columns carry no image.
            resultContext.AddFieldLabel(NorrorelTranslateToken.Field_Type,
                    x => x.TargetExternalConstraintValues[dimension.Id].TranslatedConstraintType)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsTypeVisible)
                .WithHeaderImage(BestmixImage.CompareReport)
                .WithBand(minimumBand);

            resultContext.AddFieldNumeric(bandToken,
                    x => x.TargetExternalConstraintValues[dimension.Id].VisualMinimum,
                    false,
                    numberOfDecimals: _compositionDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsMinimumVisible)
                .WithHeaderImage(BestmixImage.CompareReport)
                .WithBand(minimumBand);

            resultContext.AddFieldNumeric(BestmixToken.Field_Difference,
                    x => x.TargetExternalConstraintValues[dimension.Id].VisualMinimumDifference,
                    false,
                    numberOfDecimals: _compositionDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                .WithBand(minimumBand);

            resultContext.AddFieldNumeric(BestmixToken.Field_DifferencePerc,
                    x => x.TargetExternalConstraintValues[dimension.Id].VisualMinimumDifferencePerc,
                    false,
                    numberOfDecimals: 2)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                .WithBand(minimumBand);

            // Maximum band target columns, in the same order as the minimum band: type, value,
            // difference, percentage.
            resultContext.AddFieldLabel(NorrorelTranslateToken.Field_Type,
                    x => x.TargetExternalConstraintValues[dimension.Id].TranslatedConstraintType)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsTypeVisible)
                .WithHeaderImage(BestmixImage.CompareReport)
                .WithBand(maximumBand);

            resultContext.AddFieldNumeric(bandToken,
                    x => x.TargetExternalConstraintValues[dimension.Id].VisualMaximum,
                    false,
                    numberOfDecimals: _compositionDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsMaximumVisible)
                .WithHeaderImage(BestmixImage.CompareReport)
                .WithBand(maximumBand);

            resultContext.AddFieldNumeric(BestmixToken.Field_Difference,
                    x => x.TargetExternalConstraintValues[dimension.Id].VisualMaximumDifference,
                    false,
                    numberOfDecimals: _compositionDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                .WithBand(maximumBand);

            resultContext.AddFieldNumeric(BestmixToken.Field_DifferencePerc,
                    x => x.TargetExternalConstraintValues[dimension.Id].VisualMaximumDifferencePerc,
                    false,
                    numberOfDecimals: 2)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                .WithBand(maximumBand);

            // Lower limit band target columns, in the same type, value, difference, percentage
            // order.
            resultContext.AddFieldLabel(NorrorelTranslateToken.Field_Type,
                    x => x.TargetExternalConstraintValues[dimension.Id].TranslatedConstraintType)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsTypeVisible)
                .WithHeaderImage(BestmixImage.CompareReport)
                .WithBand(lowerLimitBand);

            resultContext.AddFieldNumeric(bandToken,
                    x => x.TargetExternalConstraintValues[dimension.Id].VisualLowerLimit,
                    false,
                    numberOfDecimals: _compositionDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsLowerLimitVisible)
                .WithHeaderImage(BestmixImage.CompareReport)
                .WithBand(lowerLimitBand);

            resultContext.AddFieldNumeric(BestmixToken.Field_Difference,
                    x => x.TargetExternalConstraintValues[dimension.Id].VisualLowerLimitDifference,
                    false,
                    numberOfDecimals: _compositionDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                .WithBand(lowerLimitBand);

            resultContext.AddFieldNumeric(BestmixToken.Field_DifferencePerc,
                    x => x.TargetExternalConstraintValues[dimension.Id].VisualLowerLimitDifferencePerc,
                    false,
                    numberOfDecimals: 2)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                .WithBand(lowerLimitBand);

            // Upper limit band target columns, which close the per-dimension block.
            resultContext.AddFieldLabel(NorrorelTranslateToken.Field_Type,
                    x => x.TargetExternalConstraintValues[dimension.Id].TranslatedConstraintType)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsTypeVisible)
                .WithHeaderImage(BestmixImage.CompareReport)
                .WithBand(upperlimitBand);

            resultContext.AddFieldNumeric(bandToken,
                    x => x.TargetExternalConstraintValues[dimension.Id].VisualUpperLimit,
                    false,
                    numberOfDecimals: _compositionDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsUpperlimitVisible)
                .WithHeaderImage(BestmixImage.CompareReport)
                .WithBand(upperlimitBand);

            resultContext.AddFieldNumeric(BestmixToken.Field_Difference,
                    x => x.TargetExternalConstraintValues[dimension.Id].VisualUpperLimitDifference,
                    false,
                    numberOfDecimals: _compositionDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                .WithBand(upperlimitBand);

            resultContext.AddFieldNumeric(BestmixToken.Field_DifferencePerc,
                    x => x.TargetExternalConstraintValues[dimension.Id].VisualUpperLimitDifferencePerc,
                    false,
                    numberOfDecimals: 2)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                .WithBand(upperlimitBand);
        }

        // Both delegates are read when the grid needs them, so later changes to Rows or
        // FixedFilter take effect without rebuilding.
        resultContext.DynamicItems = () => Rows;
        resultContext.ShowAutoFilterRow = false;
        // Layout settings are stored under the key passed to the constructor, so each instance
        // with a different key keeps its own layout.
        resultContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_gridUserSettingKey);
        resultContext.DynamicFixedFilter = () => FixedFilter;

        return resultContext;
    }


    /// <summary>
    /// Any option other than WithValues or WithDifference leaves the filter empty, which clears
    /// earlier filtering. Only bands that are currently visible add conditions.
    /// </summary>
    public override void ApplyFilter(string compareRecipeFilterOption)
    {
        var filter = new NorrorelFilter<CompareRecipeDimensionExternalConstraintRow>();

        if (compareRecipeFilterOption == BestmixCompareRecipeFilter.WithValues.Name)
        {
            // WithValues checks only source-side values, never target values, and only for visible
            // bands. For example, with just Minimum and Maximum visible, the conditions cover the
            // source minimum and maximum only.
            if (IsIngoingWeightVisible)
                FilterOutZeroAndNullValues(filter, x => x.SourceExternalConstraintValue.VisualAmountAbsolute);
            if (IsMinimumVisible)
                FilterOutZeroAndNullValues(filter, x => x.SourceExternalConstraintValue.VisualMinimum);
            if (IsMaximumVisible)
                FilterOutZeroAndNullValues(filter, x => x.SourceExternalConstraintValue.VisualMaximum);
            if (IsLowerLimitVisible)
                FilterOutZeroAndNullValues(filter, x => x.SourceExternalConstraintValue.VisualLowerLimit);
            if (IsUpperlimitVisible)
                FilterOutZeroAndNullValues(filter, x => x.SourceExternalConstraintValue.VisualUpperLimit);
        }
        else if (compareRecipeFilterOption == BestmixCompareRecipeFilter.WithDifference.Name)
        {
            // Conditions are joined with Or, so a row passes if any visible band reports a
            // difference. For example, with Ingoing and Maximum visible, a row where only
            // HasAnyDifferenceMaximum is true still passes.
            if (IsIngoingWeightVisible)
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyDifferenceAbsoluteMain, NorrorelFilterOperator.IsEqualTo, true);
            if (IsMinimumVisible)
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyDifferenceMinimum, NorrorelFilterOperator.IsEqualTo, true);
            if (IsMaximumVisible)
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyDifferenceMaximum, NorrorelFilterOperator.IsEqualTo, true);
            if (IsLowerLimitVisible)
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyDifferenceLowerLimit, NorrorelFilterOperator.IsEqualTo, true);
            if (IsUpperlimitVisible)
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyDifferenceUpperLimit, NorrorelFilterOperator.IsEqualTo, true);
        }

        // Replaces any previous filter outright. The grid reads this new value through
        // DynamicFixedFilter.
        FixedFilter = filter;
    }
}
