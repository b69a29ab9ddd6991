/*
 * A tab view model compares the consolidated composition of a source and a target recipe in a
 * banded grid. OnInitialized builds the grid context before it ensures a row collection exists.
 * RepopulateRowsForGrid gets the rows as JSON from a shared function and refills that collection
 * in place. The grid reads Rows and FixedFilter through delegates, so ApplyFilter and row
 * refreshes take effect without rebuilding the grid. The Is...Visible flags are read live from
 * Configuration.Settings, and they drive both column visibility and which fields ApplyFilter
 * tests.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe;

/// <summary>
/// Each value kind gets its own grid band: ingoing weight, percentage or batch, minimum, maximum,
/// lower limit and upper limit. Each band holds source, target, difference and
/// percentage-difference columns, and the four limit bands add a constraint-type column for each
/// side.
/// </summary>
public class CompareRecipeConsolidatedCompositionControlViewModel : CompareRecipeTabViewModelBase<CompareRecipeConsolidatedCompositionRowCollection, CompareRecipeConsolidatedCompositionRow>
{
    /// <summary>
    /// Key under which the grid's per-user layout settings are stored; passed in so the caller
    /// chooses the storage slot.
    /// </summary>
    private readonly NorrorelUserSettingKey _gridUserSettingKey;
    /// <summary>
    /// Decimal places for every numeric column except the percentage-difference columns, which
    /// always use 2.
    /// </summary>
    private readonly int _compositionDecimals;

    private readonly WorkingDataSet _wds;
    private readonly ApplicationSettings _applicationSettings;

    /// <summary>
    /// Only stores and reads values here; the grid is not built until OnInitialized calls
    /// RebuildGrid.
    /// </summary>
    public CompareRecipeConsolidatedCompositionControlViewModel(CompareRecipeViewModelHelper viewModelHelper, NorrorelUserSettingKey gridUserSettingKey) : base(viewModelHelper)
    {
        _gridUserSettingKey = gridUserSettingKey;
        // Falls back to 4 decimals when no user setting exists for the key. For example, a stored
        // "2" gives 2 decimals. The value is read once, so a later change to the setting is not
        // seen by this instance.
        _compositionDecimals = this.UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>() ?? 4;

        // Supplies the composition unit and display type that CreateConsolidatedCompositionContext
        // uses for band headers.
        _wds = new WorkingDataSet(this.ClientContext);
        // Supplies UseStatuses, which decides whether a Status column is added at all.
        _applicationSettings = new ApplicationSettings(this.ClientContext);
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_ConsolidatedComposition;

    /// <summary>
    /// Each flag is re-read on every access. Grid bands and columns use them through
    /// WithDynamicIsVisible delegates, so they follow setting changes, while ApplyFilter uses them
    /// only at the moment it is called.
    /// </summary>
    public bool IsIngoingWeightVisible => Configuration.Settings.ConsolidatedCompositionIngoingWeight;
    /// <summary>
    /// Controls the band whose header reads either Batch or Percentage; the header choice itself
    /// comes from the working data set, not from this flag.
    /// </summary>
    public bool IsPercentBatchVisible => Configuration.Settings.ConsolidatedCompositionValueType;
    /// <summary>
    /// Shows or hides the source and target constraint-type columns inside all four limit bands at
    /// once.
    /// </summary>
    public bool IsTypeVisible => Configuration.Settings.ConsolidatedCompositionType;

    public bool IsMinimumVisible => Configuration.Settings.ConsolidatedCompositionMinimum;
    public bool IsMaximumVisible => Configuration.Settings.ConsolidatedCompositionMaximum;
    public bool IsLowerLimitVisible => Configuration.Settings.ConsolidatedCompositionLower;
    public bool IsUpperlimitVisible => Configuration.Settings.ConsolidatedCompositionUpper;

    /// <summary>
    /// Replaces the whole grid context rather than editing it, so unit text, the status column and
    /// header choices are recomputed from current data.
    /// </summary>
    protected override void RebuildGrid()
    {
        GridContext = CreateConsolidatedCompositionContext();
    }

    /// <summary>
    /// Runs the shared function with the helper's shared state and deserializes its JSON result
    /// into a row collection.
    /// </summary>
    protected override async Task RepopulateRowsForGrid()
    {
        var result = (await ViewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.CompareFormulaGetRowsForConsolidatedCompositionTab)).Result;
        var rows = result.Json.FromJson<CompareRecipeConsolidatedCompositionRowCollection>();

        // Rows is refilled in place rather than reassigned, and the grid's DynamicItems delegate
        // returns this same collection.
        Rows.ReplaceAll(rows);
    }

    /// <summary>
    /// Base initialization runs first, then the grid is built, and only then is an empty row
    /// collection created if none exists yet.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // Create grid
        RebuildGrid();

        // This guarantees that DynamicItems and ReplaceAll have a collection to work on even
        // before any rows are fetched.
        Rows ??= new CompareRecipeConsolidatedCompositionRowCollection();
    }

    /// <summary>
    /// Adds nothing beyond the base behaviour.
    /// </summary>
    public override async Task OnActivated()
    {
        await base.OnActivated();
    }

    /// <summary>
    /// Column order matters here. Identity columns are added first and placed in a fixed band, and
    /// then each value band is added followed by its own columns.
    /// </summary>
    private NorrorelGridContext<CompareRecipeConsolidatedCompositionRow> CreateConsolidatedCompositionContext()
    {
        // Create a grid context
        var gridContext = new NorrorelGridContext<CompareRecipeConsolidatedCompositionRow>()
        {
            GridBands = []
        };

        gridContext.AddFieldLabel(fieldBindingPath: x => x.Code, headerToken: NorrorelTranslateToken.Field_Code);
        gridContext.AddFieldLabel(fieldBindingPath: x => x.Description, headerToken: NorrorelTranslateToken.Field_Description);
        // Extended description is available to the user but hidden by default.
        gridContext.AddFieldLabel(fieldBindingPath: x => x.ExtendedDescription, headerToken: NorrorelTranslateToken.Field_ExtendedDescription).WithIsVisible(false);
        gridContext.AddFieldLabel(fieldBindingPath: x => x.Customer, headerToken: BestmixToken.Field_Customer);
        if (_applicationSettings.UseStatuses)
        {
            // The Status column exists only when statuses are in use, and even then it starts
            // hidden.
            gridContext.AddFieldLabel(fieldBindingPath: x => x.Status, headerToken: BestmixToken.Field_Status).WithIsVisible(false);
        }

        // A fixed, non-movable band with an empty caption that keeps the identity columns in
        // place.
        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.Empty).WithAllowMoving(false).WithIsFixed(true);
        // Only fields added so far get this band, so this step must stay before any value columns
        // are added, or those columns would land in it too.
        gridContext.GridFields.ForEach(x => x.Band = emptyBand);
        gridContext.GridBands.Add(emptyBand);


        // Uses an empty string when there is no unit system or no composition unit, so the header
        // is built with an empty unit parameter instead of failing.
        var ingoingWeightUnit = _wds.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;
        // The band header takes the unit as a parameter, so a composition unit of kg gives an
        // ingoing-weight header carrying kg.
        var ingoingWeightWeightBand = new NorrorelGridBand(BestmixToken.Field_IngoingWeight_Unit.WithParams(ingoingWeightUnit))
            .WithAllowMoving(true).WithIsDynamic(true);
        // Band visibility is a delegate, so toggling the setting hides or shows the band without
        // rebuilding the grid.
        ingoingWeightWeightBand
            .WithDynamicIsVisible(() => IsIngoingWeightVisible);
        gridContext.GridBands.Add(ingoingWeightWeightBand);
        // Source and target columns follow the band's flag, while the two difference columns
        // follow IsDifferenceAbsoluteVisible and IsDifferencePercentualVisible on their own. Only
        // the target column carries the compare image.
        gridContext.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, numberOfDecimals: _compositionDecimals, fieldBindingPath: x => x.SourceVisualAmountAbsoluteMain, isSorting: false).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsIngoingWeightVisible).WithBand(ingoingWeightWeightBand);
        gridContext.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, numberOfDecimals: _compositionDecimals, fieldBindingPath: x => x.TargetVisualAmountAbsoluteMain, isSorting: false).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsIngoingWeightVisible).WithHeaderImage(BestmixImage.CompareReport).WithBand(ingoingWeightWeightBand);
        gridContext.AddFieldNumeric(BestmixToken.Field_Difference, numberOfDecimals: _compositionDecimals, fieldBindingPath: x => x.VisualAmountAbsoluteMainDifference, isSorting: false).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible).WithBand(ingoingWeightWeightBand);
        // Percentage differences are always shown with 2 decimals, whatever the composition
        // decimals setting is.
        gridContext.AddFieldNumeric(BestmixToken.Field_DifferencePerc, numberOfDecimals: 2, fieldBindingPath: x => x.VisualAmountAbsoluteMainDifferencePerc, isSorting: false).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferencePercentualVisible).WithBand(ingoingWeightWeightBand);


        // The override display type wins when it is not null. If the chosen name equals
        // OnBatchWeight, the header is Batch, and any other name gives Percentage. For example, an
        // override of null with a default of OnBatchWeight gives Batch.
        var weightUnit = (_wds.CompositionDisplayTypeNameOverride ?? _wds.CompositionDisplayTypeName) == BestmixCompositionDisplayType.OnBatchWeight.Name ? BestmixToken.Field_Batch : BestmixToken.Field_Percentage;
        var percentBatchBand = new NorrorelGridBand(weightUnit)
            .WithAllowMoving(true).WithIsDynamic(true);
        percentBatchBand
            .WithDynamicIsVisible(() => IsPercentBatchVisible);
        gridContext.GridBands.Add(percentBatchBand);
        gridContext.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, numberOfDecimals: _compositionDecimals, fieldBindingPath: x => x.SourceVisualAmountPercentageMain, isSorting: false).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsPercentBatchVisible).WithBand(percentBatchBand);
        gridContext.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, numberOfDecimals: _compositionDecimals, fieldBindingPath: x => x.TargetVisualAmountPercentageMain, isSorting: false).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsPercentBatchVisible).WithHeaderImage(BestmixImage.CompareReport).WithBand(percentBatchBand);
        gridContext.AddFieldNumeric(BestmixToken.Field_Difference, numberOfDecimals: _compositionDecimals, fieldBindingPath: x => x.VisualAmountPercentageMainDifference, isSorting: false).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible).WithBand(percentBatchBand);
        gridContext.AddFieldNumeric(BestmixToken.Field_DifferencePerc, numberOfDecimals: 2, fieldBindingPath: x => x.VisualAmountPercentageMainDifferencePerc, isSorting: false).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferencePercentualVisible).WithBand(percentBatchBand);


        // The limit bands share one layout: source type, source value, target type, target value,
        // difference, and percentage difference.
        var minimumBand = new NorrorelGridBand(BestmixToken.Field_Minimum)
            .WithAllowMoving(true).WithIsDynamic(true);
        minimumBand
            .WithDynamicIsVisible(() => IsMinimumVisible);
        gridContext.GridBands.Add(minimumBand);
        // The type columns follow IsTypeVisible, but they still disappear when the whole band is
        // hidden.
        gridContext.AddFieldLabel(fieldBindingPath: x => x.SourceTranslatedConstraintType, headerToken: NorrorelTranslateToken.Field_Type).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsTypeVisible).WithBand(minimumBand);
        gridContext.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, numberOfDecimals: _compositionDecimals, fieldBindingPath: x => x.SourceVisualMinimum, isSorting: false).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsMinimumVisible).WithBand(minimumBand);
        gridContext.AddFieldLabel(fieldBindingPath: x => x.TargetTranslatedConstraintType, headerToken: NorrorelTranslateToken.Field_Type).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsTypeVisible).WithHeaderImage(BestmixImage.CompareReport).WithBand(minimumBand);
        gridContext.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, numberOfDecimals: _compositionDecimals, fieldBindingPath: x => x.TargetVisualMinimum, isSorting: false).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsMinimumVisible).WithBand(minimumBand);
        gridContext.AddFieldNumeric(BestmixToken.Field_Difference, numberOfDecimals: _compositionDecimals, fieldBindingPath: x => x.VisualMinimumDifference, isSorting: false).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible).WithBand(minimumBand);
        gridContext.AddFieldNumeric(BestmixToken.Field_DifferencePerc, numberOfDecimals: 2, fieldBindingPath: x => x.VisualMinimumDifferencePerc, isSorting: false).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferencePercentualVisible).WithBand(minimumBand);


        // Same layout as the minimum band, bound to the maximum fields.
        var maximumBand = new NorrorelGridBand(BestmixToken.Field_Maximum)
            .WithAllowMoving(true).WithIsDynamic(true);
        maximumBand
            .WithDynamicIsVisible(() => IsMaximumVisible);
        gridContext.GridBands.Add(maximumBand);
        gridContext.AddFieldLabel(fieldBindingPath: x => x.SourceTranslatedConstraintType, headerToken: NorrorelTranslateToken.Field_Type).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsTypeVisible).WithBand(maximumBand);
        gridContext.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, numberOfDecimals: _compositionDecimals, fieldBindingPath: x => x.SourceVisualMaximum, isSorting: false).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsMaximumVisible).WithBand(maximumBand);
        gridContext.AddFieldLabel(fieldBindingPath: x => x.TargetTranslatedConstraintType, headerToken: NorrorelTranslateToken.Field_Type).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsTypeVisible).WithHeaderImage(BestmixImage.CompareReport).WithBand(maximumBand);
        gridContext.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, numberOfDecimals: _compositionDecimals, fieldBindingPath: x => x.TargetVisualMaximum, isSorting: false).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsMaximumVisible).WithBand(maximumBand);
        gridContext.AddFieldNumeric(BestmixToken.Field_Difference, numberOfDecimals: _compositionDecimals, fieldBindingPath: x => x.VisualMaximumDifference, isSorting: false).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible).WithBand(maximumBand);
        gridContext.AddFieldNumeric(BestmixToken.Field_DifferencePerc, numberOfDecimals: 2, fieldBindingPath: x => x.VisualMaximumDifferencePerc, isSorting: false).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferencePercentualVisible).WithBand(maximumBand);


        // Same layout, bound to the lower-limit fields.
        var lowerLimitBand = new NorrorelGridBand(BestmixToken.Field_LowerLimit)
            .WithAllowMoving(true).WithIsDynamic(true);
        lowerLimitBand
            .WithDynamicIsVisible(() => IsLowerLimitVisible);
        gridContext.GridBands.Add(lowerLimitBand);
        gridContext.AddFieldLabel(fieldBindingPath: x => x.SourceTranslatedConstraintType, headerToken: NorrorelTranslateToken.Field_Type).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsTypeVisible).WithBand(lowerLimitBand);
        gridContext.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, numberOfDecimals: _compositionDecimals, fieldBindingPath: x => x.SourceVisualLowerLimit, isSorting: false).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsLowerLimitVisible).WithBand(lowerLimitBand);
        gridContext.AddFieldLabel(fieldBindingPath: x => x.TargetTranslatedConstraintType, headerToken: NorrorelTranslateToken.Field_Type).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsTypeVisible).WithHeaderImage(BestmixImage.CompareReport).WithBand(lowerLimitBand);
        gridContext.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, numberOfDecimals: _compositionDecimals, fieldBindingPath: x => x.TargetVisualLowerLimit, isSorting: false).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsLowerLimitVisible).WithBand(lowerLimitBand);
        gridContext.AddFieldNumeric(BestmixToken.Field_Difference, numberOfDecimals: _compositionDecimals, fieldBindingPath: x => x.VisualLowerLimitDifference, isSorting: false).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible).WithBand(lowerLimitBand);
        gridContext.AddFieldNumeric(BestmixToken.Field_DifferencePerc, numberOfDecimals: 2, fieldBindingPath: x => x.VisualLowerLimitDifferencePerc, isSorting: false).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferencePercentualVisible).WithBand(lowerLimitBand);


        // Same layout, bound to the upper-limit fields.
        var upperLimitBand = new NorrorelGridBand(BestmixToken.Field_UpperLimit)
            .WithAllowMoving(true).WithIsDynamic(true);
        upperLimitBand
            .WithDynamicIsVisible(() => IsUpperlimitVisible);
        gridContext.GridBands.Add(upperLimitBand);
        gridContext.AddFieldLabel(fieldBindingPath: x => x.SourceTranslatedConstraintType, headerToken: NorrorelTranslateToken.Field_Type).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsTypeVisible).WithBand(upperLimitBand);
        gridContext.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, numberOfDecimals: _compositionDecimals, fieldBindingPath: x => x.SourceVisualUpperLimit, isSorting: false).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsUpperlimitVisible).WithBand(upperLimitBand);
        gridContext.AddFieldLabel(fieldBindingPath: x => x.TargetTranslatedConstraintType, headerToken: NorrorelTranslateToken.Field_Type).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsTypeVisible).WithHeaderImage(BestmixImage.CompareReport).WithBand(upperLimitBand);
        gridContext.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, numberOfDecimals: _compositionDecimals, fieldBindingPath: x => x.TargetVisualUpperLimit, isSorting: false).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsUpperlimitVisible).WithBand(upperLimitBand);
        gridContext.AddFieldNumeric(BestmixToken.Field_Difference, numberOfDecimals: _compositionDecimals, fieldBindingPath: x => x.VisualUpperLimitDifference, isSorting: false).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible).WithBand(upperLimitBand);
        gridContext.AddFieldNumeric(BestmixToken.Field_DifferencePerc, numberOfDecimals: 2, fieldBindingPath: x => x.VisualUpperLimitDifferencePerc, isSorting: false).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferencePercentualVisible).WithBand(upperLimitBand);


        // The delegate returns whatever Rows holds when the grid asks, which is why
        // RepopulateRowsForGrid can refill it in place.
        gridContext.DynamicItems = () => Rows;
        // No per-column filter row is shown; row filtering goes only through ApplyFilter and
        // FixedFilter.
        gridContext.ShowAutoFilterRow = false;

        // Loads the stored layout for the key, or creates a new entry if none exists.
        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_gridUserSettingKey);
        // FixedFilter is read when the grid evaluates it, so a new filter assigned by ApplyFilter
        // is picked up without rebuilding.
        gridContext.DynamicFixedFilter = () => FixedFilter;

        return gridContext;
    }

    /// <summary>
    /// A new filter is built on every call and replaces the previous one, so filters never add up
    /// across calls. Any option other than WithValues or WithDifference leaves the filter empty,
    /// which clears earlier filtering.
    /// </summary>
    public override void ApplyFilter(string compareRecipeFilterOption)
    {
        var filter = new NorrorelFilter<CompareRecipeConsolidatedCompositionRow>();
        // WithValues tests both the source and the target value of each visible band for zero or
        // null.
        if (compareRecipeFilterOption == BestmixCompareRecipeFilter.WithValues.Name)
        {
            // Hidden bands add no conditions. If the Minimum band is hidden when WithValues is
            // applied, minimum values are not tested, and showing the band later does not add them
            // until ApplyFilter runs again.
            if (IsIngoingWeightVisible)
            {
                FilterOutZeroAndNullValues(filter, valueField: x => x.SourceVisualAmountAbsoluteMain);
                FilterOutZeroAndNullValues(filter, valueField: x => x.TargetVisualAmountAbsoluteMain);
            }
            if (IsPercentBatchVisible)
            {
                FilterOutZeroAndNullValues(filter, valueField: x => x.SourceVisualAmountPercentageMain);
                FilterOutZeroAndNullValues(filter, valueField: x => x.TargetVisualAmountPercentageMain);
            }
            if (IsMinimumVisible)
            {
                FilterOutZeroAndNullValues(filter, valueField: x => x.SourceVisualMinimum);
                FilterOutZeroAndNullValues(filter, valueField: x => x.TargetVisualMinimum);
            }
            if (IsMaximumVisible)
            {
                FilterOutZeroAndNullValues(filter, valueField: x => x.SourceVisualMaximum);
                FilterOutZeroAndNullValues(filter, valueField: x => x.TargetVisualMaximum);
            }
            if (IsLowerLimitVisible)
            {
                FilterOutZeroAndNullValues(filter, valueField: x => x.SourceVisualLowerLimit);
                FilterOutZeroAndNullValues(filter, valueField: x => x.TargetVisualLowerLimit);
            }
            if (IsUpperlimitVisible)
            {
                FilterOutZeroAndNullValues(filter, valueField: x => x.SourceVisualUpperLimit);
                FilterOutZeroAndNullValues(filter, valueField: x => x.TargetVisualUpperLimit);
            }
        }
        else if (compareRecipeFilterOption == BestmixCompareRecipeFilter.WithDifference.Name)
        {
            // WithDifference tests only the absolute difference column of each visible band,
            // chosen by the band's own flag and not by IsDifferenceAbsoluteVisible, so it applies
            // even when that difference column is hidden.
            if (IsIngoingWeightVisible)
            {
                FilterOutZeroAndNullValues(filter, valueField: x => x.VisualAmountAbsoluteMainDifference);
            }
            if (IsPercentBatchVisible)
            {
                FilterOutZeroAndNullValues(filter, valueField: x => x.VisualAmountPercentageMainDifference);
            }
            if (IsMinimumVisible)
            {
                FilterOutZeroAndNullValues(filter, valueField: x => x.VisualMinimumDifference);
            }
            if (IsMaximumVisible)
            {
                FilterOutZeroAndNullValues(filter, valueField: x => x.VisualMaximumDifference);
            }
            if (IsLowerLimitVisible)
            {
                FilterOutZeroAndNullValues(filter, valueField: x => x.VisualLowerLimitDifference);
            }
            if (IsUpperlimitVisible)
            {
                FilterOutZeroAndNullValues(filter, valueField: x => x.VisualUpperLimitDifference);
            }
        }

        // Assigned once at the end, so an empty filter from an unmatched option also replaces
        // whatever filter was there before.
        FixedFilter = filter;
    }
}
