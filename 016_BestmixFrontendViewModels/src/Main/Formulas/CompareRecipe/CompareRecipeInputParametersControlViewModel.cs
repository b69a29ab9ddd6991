/*
 * Shows a read-only grid that compares the input parameters of a source recipe with those of a
 * target recipe, and filters that grid. Rows come from a shared function run against shared state,
 * and they replace the contents of Rows. The grid has one fixed descriptive band and four movable
 * bands for value, target, minimum and maximum. Each of those four bands has a source column, a
 * target column, an absolute difference and a percentage difference. Band and column visibility is
 * read through lambdas, so current settings take effect without rebuilding the grid. ApplyFilter
 * stores a filter in FixedFilter, and the grid reads that filter lazily.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;
using Bestmix.Domain.SharedFunctions;
using static Bestmix.Domain.TranslateTokens.BestmixToken;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe;

public class CompareRecipeInputParametersControlViewModel(CompareRecipeViewModelHelper viewModelHelper, NorrorelUserSettingKey gridUserSettingKey) : CompareRecipeParametersBase<CompareRecipeInputParametersRowCollection, CompareRecipeInputParametersRow>(viewModelHelper)
{
    /// <summary>
    /// Kept so that CreateInputParametersContext can fetch or create the grid's persisted user
    /// settings under this key.
    /// </summary>
    private readonly NorrorelUserSettingKey _gridUserSettingKey = gridUserSettingKey;

    public override NorrorelTranslateToken DisplayToken => UiLabel_InputParameters;

    /// <summary>
    /// Builds a completely new context on each call, so no column or band setup from an earlier
    /// context is reused.
    /// </summary>
    protected override void RebuildGrid()
    {
        GridContext = CreateInputParametersContext();
    }

    protected override async Task RepopulateRowsForGrid()
    {
        // The cast is explicit, so a pass-through object of another type throws
        // InvalidCastException here rather than failing silently later.
        var rows = (CompareRecipeInputParametersRowCollection?)(await ViewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.CompareFormulaGetRowsForInputParameterTab)).Result.PassThroughObject!;

        // The grid does not need to be rebuilt afterwards, because its DynamicItems lambda reads
        // Rows again on each access.
        Rows.ReplaceAll(rows);
    }

    /// <summary>
    /// These four flags read Configuration.Settings on every access rather than caching it. The
    /// band visibility lambdas, the column visibility lambdas and ApplyFilter therefore all see the
    /// current settings.
    /// </summary>
    public bool IsValueVisible => Configuration.Settings.InputParameterValue;
    public bool IsTargetVisible => Configuration.Settings.InputParameterTarget;
    public bool IsMinimumVisible => Configuration.Settings.InputParameterMinimum;
    public bool IsMaximumVisible => Configuration.Settings.InputParameterMaximum;

    #region Event handlers

    /// <summary>
    /// Base initialization runs first, then the grid is built. Rows is defaulted to an empty
    /// collection only if it is still null. Doing that after RebuildGrid is fine because the grid
    /// reads Rows through a lambda.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        RebuildGrid();

        Rows ??= [];
    }

    /// <summary>
    /// Adds nothing beyond the base activation; it only forwards the call.
    /// </summary>
    public override async Task OnActivated()
    {
        await base.OnActivated();
    }

    #endregion

    /// <summary>
    /// Columns are added in five groups, and each group is attached to its band through WithBand.
    /// Every column is read-only and unsortable, and none can be moved on its own; only the four
    /// data bands can be moved.
    /// </summary>
    private NorrorelGridContext<CompareRecipeInputParametersRow> CreateInputParametersContext()
    {
        var context = new NorrorelGridContext<CompareRecipeInputParametersRow>
        {
            GridBands = []
        };

        // 1st band
        context.AddFieldLabel(NorrorelTranslateToken.Field_Code, row => row.ParameterCode);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Description, row => row.ParameterDescription);
        context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, row => row.ParameterExtendedDescription).WithIsVisible(false);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Type, row => row.ParameterType);
        context.AddFieldLabel(Field_Unit, row => row.ParameterUnit);
        // The ForEach assigns every field added so far to this fixed band. It must therefore run
        // after the five descriptive fields and before any other field is added, or later columns
        // would also be pulled into the fixed band.
        var middleBand = new NorrorelGridBand(NorrorelTranslateToken.Empty).WithAllowMoving(false).WithIsFixed(true);
        context.GridFields.ForEach(x => x.Band = middleBand);
        context.GridBands.Add(middleBand);

        // 2nd band
        var leftGridBand = new NorrorelGridBand(NorrorelTranslateToken.Value).WithAllowMoving(true).WithIsDynamic(true);
        leftGridBand.WithDynamicIsVisible(() => IsValueVisible);
        context.GridBands.Add(leftGridBand);

        // The string key identifies the column. The row's DataType, ListValues and
        // NumberOfDecimals decide how each cell's variable-typed value is shown, so one column can
        // hold values of different types row by row.
        context.AddFieldVariableType("sourceparamvalue", ViewModelHelper.SourceHeaderToken, row => row.SourceParameterValue, row => row.DataType, row => row.ListValues, row => row.NumberOfDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithIsEditable(false)
            .WithDynamicIsVisible(() => IsValueVisible)
            .WithBand(leftGridBand);

        // The target column differs from the source column only by its header token and the
        // compare image in the header.
        context.AddFieldVariableType("targetparamvalue", ViewModelHelper.TargetHeaderToken, row => row.TargetParameterValue, row => row.DataType, row => row.ListValues, row => row.NumberOfDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithIsEditable(false)
            .WithDynamicIsVisible(() => IsValueVisible)
            .WithHeaderImage(BestmixImage.CompareReport)
            .WithBand(leftGridBand);

        // The difference columns follow the base-class flags for absolute and percentage
        // differences. They show only when both those flags and their band's visibility allow it.
        context.AddFieldNumeric(Field_Difference, row => row.ParameterValueDifference, false, row => row.NumberOfDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
            .WithBand(leftGridBand);

        context.AddFieldNumeric(Field_DifferencePerc, row => row.ParameterValueDifferencePerc, false, row => row.NumberOfDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
            .WithBand(leftGridBand);

        // 3rd band
        var middleGridBand = new NorrorelGridBand(NorrorelTranslateToken.Target).WithAllowMoving(true).WithIsDynamic(true);
        middleGridBand.WithDynamicIsVisible(() => IsTargetVisible);
        context.GridBands.Add(middleGridBand);

        context.AddFieldVariableType("sourceparamtargetvalue", ViewModelHelper.SourceHeaderToken, row => row.SourceParameterTarget, row => row.DataType, row => row.ListValues, row => row.NumberOfDecimals, 2000)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithIsEditable(false)
            .WithDynamicIsVisible(() => IsTargetVisible)
            .WithBand(middleGridBand);

        context.AddFieldVariableType("targetparamtargetvalue", ViewModelHelper.TargetHeaderToken, row => row.TargetParameterTarget, row => row.DataType, row => row.ListValues, row => row.NumberOfDecimals, 2000)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithIsEditable(false)
            .WithDynamicIsVisible(() => IsTargetVisible)
            .WithHeaderImage(BestmixImage.CompareReport)
            .WithBand(middleGridBand);

        context.AddFieldNumeric(Field_Difference, row => row.ParameterTargetDifference, false, row => row.NumberOfDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
            .WithBand(middleGridBand);

        context.AddFieldNumeric(Field_DifferencePerc, row => row.ParameterTargetDifferencePerc, false, row => row.NumberOfDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
            .WithBand(middleGridBand);

        // 4th band
        var rightGridBand = new NorrorelGridBand(NorrorelTranslateToken.Minimum).WithAllowMoving(true).WithIsDynamic(true);
        rightGridBand.WithDynamicIsVisible(() => IsMinimumVisible);
        context.GridBands.Add(rightGridBand);

        context.AddFieldVariableType("sourceparamminvalue", ViewModelHelper.SourceHeaderToken, row => row.SourceParameterMinimum, row => row.DataType, row => row.ListValues, row => row.NumberOfDecimals, 2000)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithIsEditable(false)
            .WithDynamicIsVisible(() => IsMinimumVisible)
            .WithBand(rightGridBand);

        context.AddFieldVariableType("targetparamminvalue", ViewModelHelper.TargetHeaderToken, row => row.TargetParameterMinimum, row => row.DataType, row => row.ListValues, row => row.NumberOfDecimals, 2000)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithIsEditable(false)
            .WithDynamicIsVisible(() => IsMinimumVisible)
            .WithHeaderImage(BestmixImage.CompareReport)
            .WithBand(rightGridBand);

        context.AddFieldNumeric(Field_Difference, row => row.ParameterMinimumDifference, false, row => row.NumberOfDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
            .WithBand(rightGridBand);

        context.AddFieldNumeric(Field_DifferencePerc, row => row.ParameterMinimumDifferencePerc, false, row => row.NumberOfDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
            .WithBand(rightGridBand);

        // 5th band
        var rightGridBand2 = new NorrorelGridBand(NorrorelTranslateToken.Maximum).WithAllowMoving(true).WithIsDynamic(true);
        rightGridBand2.WithDynamicIsVisible(() => IsMaximumVisible);
        context.GridBands.Add(rightGridBand2);

        context.AddFieldVariableType("sourceparammaxvalue", ViewModelHelper.SourceHeaderToken, row => row.SourceParameterMaximum, row => row.DataType, row => row.ListValues, row => row.NumberOfDecimals, 2000)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithIsEditable(false)
            .WithDynamicIsVisible(() => IsMaximumVisible)
            .WithBand(rightGridBand2);

        context.AddFieldVariableType("targetparammaxvalue", ViewModelHelper.TargetHeaderToken, row => row.TargetParameterMaximum, row => row.DataType, row => row.ListValues, row => row.NumberOfDecimals, 2000)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithIsEditable(false)
            .WithDynamicIsVisible(() => IsMaximumVisible)
            .WithHeaderImage(BestmixImage.CompareReport)
            .WithBand(rightGridBand2);

        context.AddFieldNumeric(Field_Difference, row => row.ParameterMaximumDifference, false, row => row.NumberOfDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
            .WithBand(rightGridBand2);

        context.AddFieldNumeric(Field_DifferencePerc, row => row.ParameterMaximumDifferencePerc, false, row => row.NumberOfDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
            .WithBand(rightGridBand2);

        // DynamicItems and DynamicFixedFilter are lambdas, so later changes to Rows or FixedFilter
        // reach the grid without building a new context.
        context.DynamicItems = () => Rows;
        context.ShowAutoFilterRow = true;
        // The grid layout is stored under the key passed to the constructor, so separate instances
        // with different keys keep separate layouts.
        context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_gridUserSettingKey);
        context.DynamicFixedFilter = () => FixedFilter;

        return context;
    }

    /// <summary>
    /// Builds a new filter each time, so any option other than WithValues or WithDifference leaves
    /// it empty and replaces the previous filter. Bands that are hidden add no condition. For
    /// example, WithDifference with only Value and Maximum visible adds conditions on
    /// ParameterValueDifference and ParameterMaximumDifference only.
    /// </summary>
    public override void ApplyFilter(string compareRecipeFilterOption)
    {
        var filter = new NorrorelFilter<CompareRecipeInputParametersRow>();

        if (compareRecipeFilterOption == BestmixCompareRecipeFilter.WithValues.Name)
        {
            if (IsValueVisible)
            {
                // Each value condition passes the row's data type name along with the value. The
                // difference branch passes the numeric difference alone.
                FilterOutZeroAndNullValues(filter, x => x.DataType.Name, x => x.SourceParameterValue);
                FilterOutZeroAndNullValues(filter, x => x.DataType.Name, x => x.TargetParameterValue);
            }
            if (IsTargetVisible)
            {
                FilterOutZeroAndNullValues(filter, x => x.DataType.Name, x => x.SourceParameterTarget);
                FilterOutZeroAndNullValues(filter, x => x.DataType.Name, x => x.TargetParameterTarget);
            }
            if (IsMinimumVisible)
            {
                FilterOutZeroAndNullValues(filter, x => x.DataType.Name, x => x.SourceParameterMinimum);
                FilterOutZeroAndNullValues(filter, x => x.DataType.Name, x => x.TargetParameterMinimum);
            }
            if (IsMaximumVisible)
            {
                FilterOutZeroAndNullValues(filter, x => x.DataType.Name, x => x.SourceParameterMaximum);
                FilterOutZeroAndNullValues(filter, x => x.DataType.Name, x => x.TargetParameterMaximum);
            }
        }
        else if (compareRecipeFilterOption == BestmixCompareRecipeFilter.WithDifference.Name)
        {
            if (IsValueVisible)
            {
                // Only the absolute differences are checked here; the percentage differences are
                // never used for filtering.
                FilterOutZeroAndNullValues(filter, x => x.ParameterValueDifference);
            }
            if (IsTargetVisible)
            {
                FilterOutZeroAndNullValues(filter, x => x.ParameterTargetDifference);
            }
            if (IsMinimumVisible)
            {
                FilterOutZeroAndNullValues(filter, x => x.ParameterMinimumDifference);
            }
            if (IsMaximumVisible)
            {
                FilterOutZeroAndNullValues(filter, x => x.ParameterMaximumDifference);
            }
        }

        // Assigning here is enough to update the grid, because the context reads FixedFilter
        // through DynamicFixedFilter.
        FixedFilter = filter;
    }
}
