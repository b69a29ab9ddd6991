/*
 * Shows a grid that compares a recipe's nutrient analysis with a framework's values, and lets the
 * user filter it. OnInitialized runs the base setup, builds the grid context through RebuildGrid
 * and makes sure Rows exists. RepopulateRowsForGrid loads rows through a shared server function
 * and swaps them into Rows. The grid reads Rows, FixedFilter and the band visibility flags through
 * lambdas when it needs them, not when it is built. So ApplyFilter only has to replace
 * FixedFilter, and settings changes reach the grid without rebuilding it.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe;

public class CompareRecipeFrameworkAnalysisControlViewModel : CompareRecipeTabViewModelBase<CompareRecipeFrameworkAnalysisRowCollection, CompareRecipeFrameworkAnalysisRow>
{
    /// <summary>
    /// Passed to GetOrCreateUserSetting in CreateAnalysisContext to load or create this grid's
    /// stored user settings.
    /// </summary>
    private readonly NorrorelUserSettingKey _gridUserSettingKey;

    public CompareRecipeFrameworkAnalysisControlViewModel(CompareRecipeViewModelHelper viewModelHelper, NorrorelUserSettingKey gridUserSettingKey)
        : base(viewModelHelper)
    {
        _gridUserSettingKey = gridUserSettingKey;
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Field_Analysis;
    /// <summary>
    /// These flags are read from Configuration.Settings on every access and never cached, so each
    /// grid visibility lambda and each ApplyFilter call sees the current setting.
    /// </summary>
    public Boolean IsMinimumVisible => Configuration.Settings.AnalysisMinimum;
    public Boolean IsMaximumVisible => Configuration.Settings.AnalysisMaximum;
    public Boolean IsLowerLimitVisible => Configuration.Settings.AnalysisLower;
    public Boolean IsUpperlimitVisible => Configuration.Settings.AnalysisUpper;

    /// <summary>
    /// Controls only the single Framework label column in the fixed band, not the framework value
    /// columns inside the limit bands.
    /// </summary>
    public Boolean IsFrameworkVisible => Configuration.Settings.AnalysisFramework;


    protected override void RebuildGrid()
    {
        GridContext = CreateAnalysisContext();
    }

    protected override async Task RepopulateRowsForGrid()
    {
        // No extra argument is passed (null); the shared function gets its input from the shared
        // state that the helper supplies, and its result comes back as JSON.
        var rowsFromServer = await ViewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.CompareRecipeFrameworkGetRowsForAnalysisTab, null);
        var rows = rowsFromServer.Result.Json.FromJson<CompareRecipeFrameworkAnalysisRowCollection>();
        // Fills the existing collection in place, so Rows must already be non-null, which
        // OnInitialized ensures.
        Rows.ReplaceAll(rows);
    }


    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        // Building the grid before Rows is guaranteed to exist is fine, because the grid reads
        // Rows only later through its DynamicItems lambda.
        RebuildGrid();

        // Creates an empty collection only when base initialization left Rows null, so a grid
        // shown before any server load sees zero rows instead of null.
        Rows ??= new CompareRecipeFrameworkAnalysisRowCollection();
    }

    private NorrorelGridContext<CompareRecipeFrameworkAnalysisRow> CreateAnalysisContext()
    {
        var gridContext = new NorrorelGridContext<CompareRecipeFrameworkAnalysisRow>();
        // The descriptive columns come first, and the extended description starts hidden.
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.NutrientCode);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.NutrientDescription);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.NutrientExtendedDescription)
            .WithIsVisible(false);
        gridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.NutrientUnitName);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.ConstraintTypeDisplayValue);
        // Value columns round to each row's own NumberOfDecimals, so two rows can show different
        // precision in the same column.
        gridContext.AddFieldNumeric(FormulaAnalysisGridFieldKey.Value, x => x.SourceValue, false, x => x.NumberOfDecimals);
        gridContext.AddFieldNumeric(FormulaAnalysisGridFieldKey.ProductValue, x => x.SourceProductValue, false, x => x.NumberOfDecimals);
        // Visibility is re-evaluated through the lambda, so toggling AnalysisFramework shows or
        // hides this column without rebuilding the context.
        gridContext.AddFieldLabel(BestmixToken.Navigation_Framework, x => x.FrameworkDisplayValue)
            .WithDynamicIsVisible(() => IsFrameworkVisible);

        //Adding emty band with all non dynamic fields.
        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.Empty).WithAllowMoving(false).WithIsFixed(true);
        // This has to run before any band field is added: at this point the list holds exactly the
        // eight fields added above, and they all go into the fixed, non-movable untitled band.
        // Moving this line further down would also pull the band fields into the untitled band.
        gridContext.GridFields.ForEach(x => x.Band = emptyBand);
        gridContext.GridBands.Add(emptyBand);

        // minimum band
        var minimumBand = new NorrorelGridBand(BestmixToken.Field_Minimum).WithAllowMoving(true).WithIsDynamic(true);
        // The band and the source and framework columns below all use the same minimum setting.
        // The two difference columns instead follow IsDifferenceAbsoluteVisible and
        // IsDifferencePercentualVisible.
        minimumBand.WithDynamicIsVisible(() => IsMinimumVisible);
        gridContext.GridBands.Add(minimumBand);
        // The header comes from the helper's SourceHeaderToken, so the source column's caption is
        // set by the helper rather than by a fixed token here.
        gridContext.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceVisualMinimum, false, x => x.NumberOfDecimals)
            .WithDynamicIsVisible(() => IsMinimumVisible)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithBand(minimumBand);
        gridContext.AddFieldNumeric(BestmixToken.Field_FrameworkValue, x => x.FrameworkVisualMinimum, false, x => x.NumberOfDecimals)
            .WithDynamicIsVisible(() => IsMinimumVisible)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithBand(minimumBand)
            .WithHeaderImage(BestmixImage.FrameworkValue);
        gridContext.AddFieldNumeric(BestmixToken.Field_Difference, x => x.VisualMinimumDifference, false, x => x.NumberOfDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
            .WithBand(minimumBand);
        // Percentage differences always show 2 decimals; they do not use the row's
        // NumberOfDecimals the way the absolute difference does.
        gridContext.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.VisualMinimumDifferencePerc, false, 2)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
            .WithBand(minimumBand);

        // Maximum band
        var maximumband = new NorrorelGridBand(BestmixToken.Field_Maximum).WithAllowMoving(true).WithIsDynamic(true);
        maximumband.WithDynamicIsVisible(() => IsMaximumVisible);
        gridContext.GridBands.Add(maximumband);
        gridContext.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceVisualMaximum, false, x => x.NumberOfDecimals)
            .WithDynamicIsVisible(() => IsMaximumVisible)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithBand(maximumband);
        gridContext.AddFieldNumeric(BestmixToken.Field_FrameworkValue, x => x.FrameworkVisualMaximum, false, x => x.NumberOfDecimals)
            .WithDynamicIsVisible(() => IsMaximumVisible)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithBand(maximumband)
            .WithHeaderImage(BestmixImage.FrameworkValue);
        gridContext.AddFieldNumeric(BestmixToken.Field_Difference, x => x.VisualMaximumDifference, false, x => x.NumberOfDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
            .WithBand(maximumband);
        gridContext.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.VisualMaximumDifferencePerc, false, 2)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
            .WithBand(maximumband);

        // LowerLimit band
        var lowerLimitBand = new NorrorelGridBand(BestmixToken.Field_LowerLimit).WithAllowMoving(true).WithIsDynamic(true);
        lowerLimitBand.WithDynamicIsVisible(() => IsLowerLimitVisible);
        gridContext.GridBands.Add(lowerLimitBand);
        gridContext.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceVisualLowerLimit, false, x => x.NumberOfDecimals)
            .WithDynamicIsVisible(() => IsLowerLimitVisible)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithBand(lowerLimitBand);
        // Same columns as in the other bands; only the order of the fluent calls differs here.
        gridContext.AddFieldNumeric(BestmixToken.Field_FrameworkValue, x => x.FrameworkVisualLowerLimit, false, x => x.NumberOfDecimals)
            .WithDynamicIsVisible(() => IsLowerLimitVisible)
            .WithHeaderImage(BestmixImage.FrameworkValue)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithBand(lowerLimitBand);
        gridContext.AddFieldNumeric(BestmixToken.Field_Difference, x => x.VisualLowerLimitDifference, false, x => x.NumberOfDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
            .WithBand(lowerLimitBand);
        gridContext.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.VisualLowerLimitDifferencePerc, false, 2)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
            .WithBand(lowerLimitBand);

        // UpperLimit band
        var upperLimitBand = new NorrorelGridBand(BestmixToken.Field_UpperLimit).WithAllowMoving(true).WithIsDynamic(true);
        upperLimitBand.WithDynamicIsVisible(() => IsUpperlimitVisible);
        gridContext.GridBands.Add(upperLimitBand);
        gridContext.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceVisualUpperLimit, false, x => x.NumberOfDecimals)
            .WithDynamicIsVisible(() => IsUpperlimitVisible)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithBand(upperLimitBand);
        gridContext.AddFieldNumeric(BestmixToken.Field_FrameworkValue, x => x.FrameworkVisualUpperLimit, false, x => x.NumberOfDecimals)
            .WithDynamicIsVisible(() => IsUpperlimitVisible)
            .WithHeaderImage(BestmixImage.FrameworkValue)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithBand(upperLimitBand);
        gridContext.AddFieldNumeric(BestmixToken.Field_Difference, x => x.VisualUpperLimitDifference, false, x => x.NumberOfDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
            .WithBand(upperLimitBand);
        gridContext.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.VisualUpperLimitDifferencePerc, false, 2)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
            .WithBand(upperLimitBand);

        // A lambda rather than the current collection, so the grid always reads whatever Rows
        // holds at the time.
        gridContext.DynamicItems = () => Rows;
        gridContext.ShowAutoFilterRow = false;

        // Column layout and similar preferences persist under the key given to the constructor.
        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_gridUserSettingKey);
        // Deferred like DynamicItems, so the filter that ApplyFilter assigns later is picked up
        // without rebuilding the grid.
        gridContext.DynamicFixedFilter = () => FixedFilter;

        return gridContext;
    }


    /// <summary>
    /// Builds a fresh filter from scratch and then replaces FixedFilter with it, so earlier filter
    /// conditions never carry over. An option that matches neither name adds no condition, which
    /// leaves an empty filter and clears filtering. Only bands whose setting is on add conditions.
    /// </summary>
    public override void ApplyFilter(String compareRecipeFilterOption)
    {
        var newFixedFilter = new NorrorelFilter<CompareRecipeFrameworkAnalysisRow>();

        // The option is compared to the filter names with string equality, which is ordinal and
        // case-sensitive.
        if (compareRecipeFilterOption == BestmixCompareRecipeFilter.WithValues.Name)
        {
            // WithValues adds a zero-and-null exclusion on both the source value and the framework
            // value of each visible band. For example, with only the minimum and maximum bands on,
            // it adds four exclusions.
            if (IsMinimumVisible)
            {
                FilterOutZeroAndNullValues(newFixedFilter, x => x.SourceVisualMinimum);
                FilterOutZeroAndNullValues(newFixedFilter, x => x.FrameworkVisualMinimum);
            }

            if (IsMaximumVisible)
            {
                FilterOutZeroAndNullValues(newFixedFilter, x => x.SourceVisualMaximum);
                FilterOutZeroAndNullValues(newFixedFilter, x => x.FrameworkVisualMaximum);
            }

            if (IsLowerLimitVisible)
            {
                FilterOutZeroAndNullValues(newFixedFilter, x => x.SourceVisualLowerLimit);
                FilterOutZeroAndNullValues(newFixedFilter, x => x.FrameworkVisualLowerLimit);
            }

            if (IsUpperlimitVisible)
            {
                FilterOutZeroAndNullValues(newFixedFilter, x => x.SourceVisualUpperLimit);
                FilterOutZeroAndNullValues(newFixedFilter, x => x.FrameworkVisualUpperLimit);
            }
        }
        else if (compareRecipeFilterOption == BestmixCompareRecipeFilter.WithDifference.Name)
        {
            // WithDifference checks only the absolute difference of each visible band. The
            // percentage difference columns never take part in filtering, even when they are
            // shown.
            if (IsMinimumVisible)
                FilterOutZeroAndNullValues(newFixedFilter, x => x.VisualMinimumDifference);

            if (IsMaximumVisible)
                FilterOutZeroAndNullValues(newFixedFilter, x => x.VisualMaximumDifference);

            if (IsLowerLimitVisible)
                FilterOutZeroAndNullValues(newFixedFilter, x => x.VisualLowerLimitDifference);

            if (IsUpperlimitVisible)
                FilterOutZeroAndNullValues(newFixedFilter, x => x.VisualUpperLimitDifference);
        }

        // The grid reads this new instance through DynamicFixedFilter.
        FixedFilter = newFixedFilter;
    }
}
