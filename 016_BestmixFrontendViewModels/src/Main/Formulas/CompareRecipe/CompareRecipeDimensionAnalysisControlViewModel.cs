/*
 * Builds and fills the analysis tab of a recipe comparison. The tab is a banded grid with one
 * fixed band of nutrient labels and one band per constraint kind: value, target, minimum, maximum,
 * lower limit and upper limit, plus swing minimum and swing maximum when swing is enabled. Each
 * constraint band holds one column for the source dimension, then a value, absolute difference and
 * percent difference column for each compared dimension. OnInitialized awaits the base, builds the
 * grid through RebuildGrid and makes sure Rows is not null. RepopulateRowsForGrid loads rows from
 * a shared function, and ApplyFilter replaces FixedFilter. The grid reads rows, the fixed filter
 * and every visibility flag through delegates, so changes to those reach it without a rebuild.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using System.Linq.Expressions;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe;

public class CompareRecipeDimensionAnalysisControlViewModel : CompareRecipeTabViewModelBase<CompareRecipeDimensionAnalysisRowCollection, CompareRecipeDimensionAnalysisRow>
{
    /// <summary>
    /// Key under which the grid's per-user layout is fetched or created when the grid context is
    /// built. It is passed in, so separate instances can keep separate layouts.
    /// </summary>
    private readonly NorrorelUserSettingKey _gridUserSettingKey;
    /// <summary>
    /// Used only to ask SwingEnabled, both when columns are built and when a filter is applied.
    /// </summary>
    private readonly WorkingDataSet _wds;

    public CompareRecipeDimensionAnalysisControlViewModel(CompareRecipeViewModelHelper viewModelHelper, NorrorelUserSettingKey gridUserSettingKey)
        : base(viewModelHelper)
    {
        _gridUserSettingKey = gridUserSettingKey;
        // SwingEnabled is asked on this instance while the grid is built and the filter applied. A change to
        // the swing setting shows in the columns only after the next RebuildGrid.
        _wds = new WorkingDataSet(ClientContext);
    }

    /// <summary>
    /// Token used as the caption of this tab.
    /// </summary>
    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Analysis;

    /// <summary>
    /// These eight flags read Configuration.Settings on every access and are not cached. The grid's
    /// visibility delegates therefore follow a settings change at once. ApplyFilter reads them only
    /// when it runs, so a filter keeps the flags it was built with until ApplyFilter is called
    /// again.
    /// </summary>
    public bool IsValueVisible => Configuration.Settings.AnalysisValue;

    public bool IsTargetVisible => Configuration.Settings.AnalysisTarget;

    public bool IsMinimumVisible => Configuration.Settings.AnalysisMinimum;

    public bool IsMaximumVisible => Configuration.Settings.AnalysisMaximum;

    public bool IsLowerLimitVisible => Configuration.Settings.AnalysisLower;

    public bool IsUpperlimitVisible => Configuration.Settings.AnalysisUpper;

    /// <summary>
    /// The two swing flags matter only while SwingEnabled is true. Otherwise the swing bands and
    /// columns are never created, and ApplyFilter skips both flags.
    /// </summary>
    public bool IsSwingMinimumVisible => Configuration.Settings.AnalysisSwingMinimum;

    public bool IsSwingMaximumVisible => Configuration.Settings.AnalysisSwingMaximum;

    /// <summary>
    /// Replaces the whole grid context instead of changing the current one. The dimension list, the
    /// SwingEnabled answer and the user setting are therefore all read fresh. A change to
    /// ViewModelHelper.Dimensions shows up only after this runs.
    /// </summary>
    protected override void RebuildGrid()
    {
        GridContext = CreateAnalysisContext();
    }

    /// <summary>
    /// Asks the shared function for the tab's rows, passing the shared comparison state, and swaps
    /// the new rows into Rows.
    /// </summary>
    protected override async Task RepopulateRowsForGrid()
    {
        // ConfigureAwait(true) resumes on the captured synchronization context, so the update to
        // Rows that follows runs there rather than on a pool thread.
        var function = await ViewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.CompareRecipeDimensionGetRowsForAnalysisTab).ConfigureAwait(true);
        // The rows arrive as a JSON string in function.Result.Json and are deserialized into the
        // tab's row collection type.
        var collection = function.Result.Json.FromJson<CompareRecipeDimensionAnalysisRowCollection>();
        // ReplaceAll changes the existing collection in place. The grid's DynamicItems delegate
        // reads Rows, so the new rows show without rebuilding the grid.
        Rows.ReplaceAll(collection);
    }

    /// <summary>
    /// RebuildGrid runs only after the awaited base initialization, so it sees the helper state and
    /// settings present at that point.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        RebuildGrid();
        // If Rows has not been set yet, it gets an empty collection, so the DynamicItems delegate
        // never gives the grid null.
        Rows ??= new CompareRecipeDimensionAnalysisRowCollection();
    }

    /// <summary>
    /// Field order decides column order. The five label fields come first, then the source column
    /// of each band in band order, then, for each dimension, a value, difference and percent triple
    /// for every band. For example, two dimensions with swing disabled give 5 + 6 + 2 × 6 × 3 = 47
    /// fields. With swing enabled the count is 5 + 8 + 2 × 8 × 3 = 61.
    /// </summary>
    private NorrorelGridContext<CompareRecipeDimensionAnalysisRow> CreateAnalysisContext()
    {
        var result = new NorrorelGridContext<CompareRecipeDimensionAnalysisRow>
        {
            GridBands = new NorrorelObservableCollection<NorrorelGridBand>()
        };

        // Label columns come from the row's nutrient code, description, extended description, unit
        // name and constraint type text. The extended description starts hidden.
        result.AddFieldLabel(GridFieldKeys.FormulaAnalysisGridFieldKey.Code, x => x.NutrientCode);
        result.AddFieldLabel(GridFieldKeys.FormulaAnalysisGridFieldKey.Descr, x => x.NutrientDescription);
        result.AddFieldLabel(GridFieldKeys.FormulaAnalysisGridFieldKey.ExtDescr, x => x.NutrientExtendedDescription).WithIsVisible(false);
        result.AddFieldLabel(GridFieldKeys.FormulaAnalysisGridFieldKey.Unit, x => x.NutrientUnitName);
        result.AddFieldLabel(GridFieldKeys.FormulaAnalysisGridFieldKey.Type, x => x.ConstraintTypeDisplayValue);

        // The label band has an empty title and is fixed and cannot be moved, so the label columns
        // stay pinned.
        NorrorelGridBand emptyBand = new NorrorelGridBand(NorrorelTranslateToken.Empty).WithAllowMoving(false).WithIsFixed(true);
        // At this point GridFields holds only the five label fields, so only they get the empty
        // band. Moving this line below any numeric field would put that field in the label band
        // too.
        result.GridFields.ForEach(x => x.Band = emptyBand);
        result.GridBands.Add(emptyBand);

        // Each constraint band is movable and dynamic, and its visibility follows the matching
        // flag through a delegate. Each band's first column shows the source dimension under
        // SourceDimensionHeaderToken.
        NorrorelGridBand valueBand = new NorrorelGridBand(NorrorelTranslateToken.Value)
            .WithAllowMoving(true)
            .WithIsDynamic(true)
            .WithDynamicIsVisible(() => IsValueVisible);
        result.GridBands.Add(valueBand);
        // Decimals come from each row's NumberOfDecimals. Columns are not sortable and cannot be
        // moved inside their band.
        result.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken, x => x.SourceAnalysisValue.ConstraintValue, false, x => x.NumberOfDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsValueVisible)
            .WithBand(valueBand);


        NorrorelGridBand targetBand = new NorrorelGridBand(NorrorelTranslateToken.Target)
            .WithAllowMoving(true)
            .WithIsDynamic(true)
            .WithDynamicIsVisible(() => IsTargetVisible);
        result.GridBands.Add(targetBand);
        result.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken, x => x.SourceAnalysisValue.ConstraintTarget, false, x => x.NumberOfDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsTargetVisible)
            .WithBand(targetBand);

        NorrorelGridBand minimumBand = new NorrorelGridBand(NorrorelTranslateToken.Minimum)
            .WithAllowMoving(true)
            .WithIsDynamic(true)
            .WithDynamicIsVisible(() => IsMinimumVisible);
        result.GridBands.Add(minimumBand);
        result.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken, x => x.SourceAnalysisValue.ConstraintMinimum, false, x => x.NumberOfDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsMinimumVisible)
            .WithBand(minimumBand);

        NorrorelGridBand maximumBand = new NorrorelGridBand(NorrorelTranslateToken.Maximum)
            .WithAllowMoving(true)
            .WithIsDynamic(true)
            .WithDynamicIsVisible(() => IsMaximumVisible);
        result.GridBands.Add(maximumBand);
        result.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken, x => x.SourceAnalysisValue.ConstraintMaximum, false, x => x.NumberOfDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsMaximumVisible)
            .WithBand(maximumBand);

        NorrorelGridBand lowerLimitBand = new NorrorelGridBand(BestmixToken.Field_LowerLimit)
            .WithAllowMoving(true)
            .WithIsDynamic(true)
            .WithDynamicIsVisible(() => IsLowerLimitVisible);
        result.GridBands.Add(lowerLimitBand);
        result.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken, x => x.SourceAnalysisValue.ConstraintLowerLimit, false, x => x.NumberOfDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsLowerLimitVisible)
            .WithBand(lowerLimitBand);

        NorrorelGridBand upperLimitBand = new NorrorelGridBand(BestmixToken.Field_UpperLimit)
            .WithAllowMoving(true)
            .WithIsDynamic(true)
            .WithDynamicIsVisible(() => IsUpperlimitVisible);
        result.GridBands.Add(upperLimitBand);
        result.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken, x => x.SourceAnalysisValue.ConstraintUpperLimit, false, x => x.NumberOfDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsUpperlimitVisible)
            .WithBand(upperLimitBand);

        // Both swing bands are always created, but they are added to GridBands only inside the
        // SwingEnabled branch below. The loop uses them under the same check, so any field placed
        // in a swing band has that band in GridBands.
        NorrorelGridBand swingMinimumBand = new NorrorelGridBand(BestmixToken.Field_SwingMin)
            .WithAllowMoving(true)
            .WithIsDynamic(true)
            .WithDynamicIsVisible(() => IsSwingMinimumVisible);

        NorrorelGridBand swingMaximumBand = new NorrorelGridBand(BestmixToken.Field_SwingMax)
            .WithAllowMoving(true)
            .WithIsDynamic(true)
            .WithDynamicIsVisible(() => IsSwingMaximumVisible);

        // This answer and the one inside the dimension loop decide together whether swing columns
        // exist. The existing comment above explains when a changed setting takes effect.
        if (_wds.SwingEnabled())
        {
            result.GridBands.Add(swingMinimumBand);
            result.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken, x => x.SourceAnalysisValue.ConstraintSwingMinimum, false, x => x.NumberOfDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsSwingMinimumVisible)
                .WithBand(swingMinimumBand);

            result.GridBands.Add(swingMaximumBand);
            result.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken, x => x.SourceAnalysisValue.ConstraintSwingMaximum, false, x => x.NumberOfDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsSwingMaximumVisible)
                .WithBand(swingMaximumBand);
        }

        // One title per dimension is shared by all of its value columns. The lambdas capture the
        // foreach variable, which is a fresh variable on each pass in C#, so each column reads
        // TargetAnalysisValues for its own dimension.Id.
        foreach (ListDimension dimension in ViewModelHelper.Dimensions)
        {
            // A dimension with Code "D1" and DescriptionText "Base" gives the title "D1 - Base".
            // AsToken turns it into a token so it fits where translated headers are expected.
            NorrorelTranslateToken title = (dimension.Code + " - " + dimension.DescriptionText).AsToken();

            // The value column for a dimension shows the CompareReport image in its header, which
            // sets it apart from the source column in the same band.
            result.AddFieldNumeric(title, x => x.TargetAnalysisValues[dimension.Id].ConstraintValue, false, x => x.NumberOfDecimals)
                 .WithIsSortable(false)
                 .WithAllowMoving(false)
                 .WithDynamicIsVisible(() => IsValueVisible)
                 .WithHeaderImage(BestmixImage.CompareReport)
                 .WithBand(valueBand);

            // Difference columns follow IsDifferenceAbsoluteVisible as well as the band's own
            // visibility, so they can be hidden while the values stay shown.
            result.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetAnalysisValues[dimension.Id].ConstraintValueDifference, false, x => x.NumberOfDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                .WithBand(valueBand);

            // Percent differences always use 2 decimals, whatever the row's NumberOfDecimals is.
            // Their visibility follows IsDifferencePercentualVisible.
            result.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetAnalysisValues[dimension.Id].ConstraintValueDifferencePerc, false, 2)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                .WithBand(valueBand);


            // The same triple pattern repeats for each remaining band. Each triple goes into the
            // band of the matching source column and uses that band's flag for its value column.
            result.AddFieldNumeric(title, x => x.TargetAnalysisValues[dimension.Id].ConstraintTarget, false, x => x.NumberOfDecimals)
                 .WithIsSortable(false)
                 .WithAllowMoving(false)
                 .WithDynamicIsVisible(() => IsTargetVisible)
                 .WithHeaderImage(BestmixImage.CompareReport)
                 .WithBand(targetBand);

            result.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetAnalysisValues[dimension.Id].ConstraintTargetDifference, false, x => x.NumberOfDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                .WithBand(targetBand);

            result.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetAnalysisValues[dimension.Id].ConstraintTargetDifferencePerc, false, 2)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                .WithBand(targetBand);



            result.AddFieldNumeric(title, x => x.TargetAnalysisValues[dimension.Id].ConstraintMinimum, false, x => x.NumberOfDecimals)
                 .WithIsSortable(false)
                 .WithAllowMoving(false)
                 .WithDynamicIsVisible(() => IsMinimumVisible)
                 .WithHeaderImage(BestmixImage.CompareReport)
                 .WithBand(minimumBand);

            result.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetAnalysisValues[dimension.Id].ConstraintMinimumDifference, false, x => x.NumberOfDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                .WithBand(minimumBand);

            result.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetAnalysisValues[dimension.Id].ConstraintMinimumDifferencePerc, false, 2)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                .WithBand(minimumBand);

            result.AddFieldNumeric(title, x => x.TargetAnalysisValues[dimension.Id].ConstraintMaximum, false, x => x.NumberOfDecimals)
                 .WithIsSortable(false)
                 .WithAllowMoving(false)
                 .WithDynamicIsVisible(() => IsMaximumVisible)
                 .WithHeaderImage(BestmixImage.CompareReport)
                 .WithBand(maximumBand);

            result.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetAnalysisValues[dimension.Id].ConstraintMaximumDifference, false, x => x.NumberOfDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                .WithBand(maximumBand);

            result.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetAnalysisValues[dimension.Id].ConstraintMaximumDifferencePerc, false, 2)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                .WithBand(maximumBand);

            result.AddFieldNumeric(title, x => x.TargetAnalysisValues[dimension.Id].ConstraintLowerLimit, false, x => x.NumberOfDecimals)
                 .WithIsSortable(false)
                 .WithAllowMoving(false)
                 .WithDynamicIsVisible(() => IsLowerLimitVisible)
                 .WithHeaderImage(BestmixImage.CompareReport)
                 .WithBand(lowerLimitBand);

            result.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetAnalysisValues[dimension.Id].ConstraintLowerLimitDifference, false, x => x.NumberOfDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                .WithBand(lowerLimitBand);

            result.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetAnalysisValues[dimension.Id].ConstraintLowerLimitDifferencePerc, false, 2)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                .WithBand(lowerLimitBand);

            result.AddFieldNumeric(title, x => x.TargetAnalysisValues[dimension.Id].ConstraintUpperLimit, false, x => x.NumberOfDecimals)
                 .WithIsSortable(false)
                 .WithAllowMoving(false)
                 .WithDynamicIsVisible(() => IsUpperlimitVisible)
                 .WithHeaderImage(BestmixImage.CompareReport)
                 .WithBand(upperLimitBand);

            result.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetAnalysisValues[dimension.Id].ConstraintUpperLimitDifference, false, x => x.NumberOfDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                .WithBand(upperLimitBand);

            result.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetAnalysisValues[dimension.Id].ConstraintUpperLimitDifferencePerc, false, 2)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                .WithBand(upperLimitBand);

            // Dimension swing columns are added under the same SwingEnabled check used for the
            // swing bands, so they never point at a band the grid does not have.
            if (_wds.SwingEnabled())
            {
                result.AddFieldNumeric(title, x => x.TargetAnalysisValues[dimension.Id].ConstraintSwingMinimum, false, x => x.NumberOfDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsSwingMinimumVisible)
                    .WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(swingMinimumBand);

                result.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetAnalysisValues[dimension.Id].ConstraintSwingMinimumDifference, false, x => x.NumberOfDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                    .WithBand(swingMinimumBand);

                result.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetAnalysisValues[dimension.Id].ConstraintSwingMinimumDifferencePerc, false, 2)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                    .WithBand(swingMinimumBand);

                result.AddFieldNumeric(title, x => x.TargetAnalysisValues[dimension.Id].ConstraintSwingMaximum, false, x => x.NumberOfDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsSwingMaximumVisible)
                    .WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(swingMaximumBand);

                result.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetAnalysisValues[dimension.Id].ConstraintSwingMaximumDifference, false, x => x.NumberOfDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                    .WithBand(swingMaximumBand);

                result.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetAnalysisValues[dimension.Id].ConstraintSwingMaximumDifferencePerc, false, 2)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                    .WithBand(swingMaximumBand);
            }
        }

        // The delegate reads Rows each time it is called, so both ReplaceAll and a new Rows
        // instance reach the grid.
        result.DynamicItems = () => Rows;

        // Shows the grid's auto-filter row for filtering by the user. This is separate from the
        // fixed filter below.
        result.ShowAutoFilterRow = true;

        // Loads the stored layout for the key given to the constructor, creating one if none
        // exists.
        result.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_gridUserSettingKey);

        // FixedFilter is read through this delegate, so ApplyFilter needs only to set the
        // property. No rebuild is needed.
        result.DynamicFixedFilter = () => FixedFilter;

        return result;
    }

    /// <summary>
    /// Builds a fresh filter from the option name and the current visibility flags, then stores it
    /// in FixedFilter. An option that matches neither WithValues nor WithDifference, including
    /// null, stores a filter with no fields. Conditions are added only for visible bands. For
    /// example, WithDifference with only Value and Minimum visible adds HasAnyDifferenceValue and
    /// HasAnyDifferenceMinimum, joined with Or.
    /// </summary>
    public override void ApplyFilter(string compareRecipeFilterOption)
    {
        var filter = new NorrorelFilter<CompareRecipeDimensionAnalysisRow>();

        // For each visible band, the source column goes through FilterOutZeroAndNullValues, then
        // the row's HasAnyTarget flag for that band is added with Or.
        if (compareRecipeFilterOption == BestmixCompareRecipeFilter.WithValues.Name)
        {
            if (IsValueVisible)
            {
                FilterOutZeroAndNullValues(filter, x => x.SourceAnalysisValue.ConstraintValue);
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyTargetValue, NorrorelFilterOperator.Equals, true);
            }

            if (IsTargetVisible)
            {
                FilterOutZeroAndNullValues(filter, x => x.SourceAnalysisValue.ConstraintTarget);
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyTargetTarget, NorrorelFilterOperator.Equals, true);
            }

            if (IsMinimumVisible)
            {
                FilterOutZeroAndNullValues(filter, x => x.SourceAnalysisValue.ConstraintMinimum);
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyTargetMinimum, NorrorelFilterOperator.Equals, true);
            }

            if (IsMaximumVisible)
            {
                FilterOutZeroAndNullValues(filter, x => x.SourceAnalysisValue.ConstraintMaximum);
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyTargetMaximum, NorrorelFilterOperator.Equals, true);
            }

            if (IsLowerLimitVisible)
            {
                FilterOutZeroAndNullValues(filter, x => x.SourceAnalysisValue.ConstraintLowerLimit);
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyTargetLowerLimit, NorrorelFilterOperator.Equals, true);
            }

            if (IsUpperlimitVisible)
            {
                FilterOutZeroAndNullValues(filter, x => x.SourceAnalysisValue.ConstraintUpperLimit);
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyTargetUpperLimit, NorrorelFilterOperator.Equals, true);
            }

            // Swing conditions need both the flag and SwingEnabled, which matches the grid having
            // swing columns only when swing is enabled.
            if (IsSwingMinimumVisible && _wds.SwingEnabled())
            {
                FilterOutZeroAndNullValues(filter, x => x.SourceAnalysisValue.ConstraintSwingMinimum);
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyTargetSwingMinimum, NorrorelFilterOperator.Equals, true);
            }

            if (IsSwingMaximumVisible && _wds.SwingEnabled())
            {
                FilterOutZeroAndNullValues(filter, x => x.SourceAnalysisValue.ConstraintSwingMaximum);
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyTargetSwingMaximum, NorrorelFilterOperator.Equals, true);
            }
        }
        else if (compareRecipeFilterOption == BestmixCompareRecipeFilter.WithDifference.Name)
        {
            // WithDifference adds only the row-level HasAnyDifference flags, one per visible band,
            // all joined with Or. No source-column check is added here.
            if (IsValueVisible)
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyDifferenceValue, NorrorelFilterOperator.Equals, true);

            if (IsTargetVisible)
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyDifferenceTarget, NorrorelFilterOperator.Equals, true);

            if (IsMinimumVisible)
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyDifferenceMinimum, NorrorelFilterOperator.Equals, true);

            if (IsMaximumVisible)
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyDifferenceMaximum, NorrorelFilterOperator.Equals, true);

            if (IsLowerLimitVisible)
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyDifferenceLowerLimit, NorrorelFilterOperator.Equals, true);

            if (IsUpperlimitVisible)
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyDifferenceUpperLimit, NorrorelFilterOperator.Equals, true);

            if (IsSwingMinimumVisible && _wds.SwingEnabled())
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyDifferenceSwingMinimum, NorrorelFilterOperator.Equals, true);

            if (IsSwingMaximumVisible && _wds.SwingEnabled())
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyDifferenceSwingMaximum, NorrorelFilterOperator.Equals, true);
        }

        // Each call replaces the previous filter with a new instance. Nothing from an earlier
        // filter is kept.
        FixedFilter = filter;
    }
}
