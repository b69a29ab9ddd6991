/*
 * Drives the result-parameters tab of a recipe comparison: it builds a grid of parameter rows,
 * fills it from a shared function and narrows it with a fixed filter. The grid has a fixed band of
 * identifying columns and four movable bands (value, target, minimum, maximum), each holding
 * source, target, absolute-difference and percentage-difference columns. Band and column
 * visibility are lambdas over configuration flags, so they follow settings changes without
 * rebuilding. Rows and the filter are also read through delegates, so repopulating or calling
 * ApplyFilter updates the existing grid context. OnInitialized must run before the grid is used,
 * because it creates the context and guarantees a non-null row collection.
 */
using Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.DynamicQueries;
namespace Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe;

public class CompareRecipeResultParametersControlViewModel : CompareRecipeParametersBase<CompareRecipeResultParametersRowCollection, CompareRecipeResultParametersRow>
{
    /// <summary>
    /// Key under which this grid's user settings (layout and similar) are fetched or created when
    /// the context is built.
    /// </summary>
    private readonly NorrorelUserSettingKey _gridUserSettingKey;

    public CompareRecipeResultParametersControlViewModel(CompareRecipeViewModelHelper viewModelHelper, NorrorelUserSettingKey gridUserSettingKey) : base(viewModelHelper)
    {
        _gridUserSettingKey = gridUserSettingKey;
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_ResultParameters;

    /// <summary>
    /// Read from Configuration.Settings on every access rather than cached, so the visibility
    /// lambdas registered in the grid always see the current setting.
    /// </summary>
    public bool IsValueVisible => Configuration.Settings.ResultParameterValue;

    public bool IsTargetVisible => Configuration.Settings.ResultParameterTarget;

    public bool IsMinimumVisible => Configuration.Settings.ResultParameterMinimum;

    public bool IsMaximumVisible => Configuration.Settings.ResultParameterMaximum;

    /// <summary>
    /// Replaces the whole grid context with a freshly built one, discarding any column or band
    /// objects created earlier.
    /// </summary>
    protected override void RebuildGrid()
    {
        GridContext = CreateResultParametersContext();
    }

    /// <summary>
    /// Runs the shared row-building function with the comparison's shared state and copies its
    /// result into Rows. The cast assumes the function's PassThroughObject is a
    /// CompareRecipeResultParametersRowCollection and throws InvalidCastException otherwise.
    /// ReplaceAll keeps the existing collection instance and swaps its contents.
    /// </summary>
    protected override async Task RepopulateRowsForGrid()
    {
        var functionResult = await ViewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.CompareFormulaGetRowsForResultParameterTab);
        var rowToReplace = (CompareRecipeResultParametersRowCollection)functionResult.Result.PassThroughObject!;
        Rows.ReplaceAll(rowToReplace);
    }

    /// <summary>
    /// Base initialisation runs first, then the grid is built, then Rows is created only if still
    /// null. Building the grid before Rows exists works because the context reads Rows lazily
    /// through its DynamicItems delegate.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        RebuildGrid();

        Rows ??= new CompareRecipeResultParametersRowCollection();
    }

    /// <summary>
    /// Adds nothing to the base activation; rows are not reloaded here.
    /// </summary>
    public override async Task OnActivated()
    {
        await base.OnActivated();
    }

    /// <summary>
    /// Builds the grid layout: five label columns in a fixed band, then four dynamic bands that
    /// repeat the same four-column pattern, each bound to a different pair of row properties and
    /// difference properties.
    /// </summary>
    private NorrorelGridContext<CompareRecipeResultParametersRow> CreateResultParametersContext()
    {
        // GridBands starts as an empty collection so the bands below can be added to it in display
        // order.
        var context = new NorrorelGridContext<CompareRecipeResultParametersRow>
        {
            GridBands = []
        };

        context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.ParameterCode);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.ParameterDescription);
        // The extended description column exists but starts hidden, so the user can still show it
        // through the grid.
        context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ParameterExtendedDescription).WithIsVisible(false);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.ParameterType);
        context.AddFieldLabel(BestmixToken.Field_Unit, x => x.ParameterUnit);

        // Band without a caption that pins the identifying columns: fixed in place and not
        // movable.
        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.Empty)
            .WithAllowMoving(false)
            .WithIsFixed(true);

        // Assigns the band to every field added so far, which at this point is only the five label
        // columns. This must stay before the banded columns are added, or it would pull them into
        // the fixed band too.
        context.GridFields.ForEach(x => { x.Band = emptyBand; });

        context.GridBands.Add(emptyBand);

        // Movable dynamic band whose visibility is re-evaluated through the lambda, so switching
        // the value setting hides or shows the band and its columns together.
        var valueBand = new NorrorelGridBand(NorrorelTranslateToken.Value)
            .WithAllowMoving()
            .WithIsDynamic(true);
        valueBand.WithDynamicIsVisible(() => IsValueVisible);

        context.GridBands.Add(valueBand);

        // Source recipe's value, typed per row by DataType, ListValues and NumberOfDecimals so
        // numbers, list entries and other types render correctly. The column is read-only and
        // cannot be sorted or moved out of its band.
        context
            .AddFieldVariableType(name: "sourceparamvalue",
                                  ViewModelHelper.SourceHeaderToken,
                                  x => x.SourceParameterValue,
                                  x => x.DataType,
                                  x => x.ListValues,
                                  x => x.NumberOfDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithIsEditable(false)
            .WithDynamicIsVisible(() => IsValueVisible)
            .WithBand(valueBand);

        // Same as the source column but for the target recipe; only the target columns carry the
        // compare header image.
        context
            .AddFieldVariableType(name: "targetparamvalue",
                                  ViewModelHelper.TargetHeaderToken,
                                  x => x.TargetParameterValue,
                                  x => x.DataType,
                                  x => x.ListValues,
                                  x => x.NumberOfDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithIsEditable(false)
            .WithDynamicIsVisible(() => IsValueVisible)
            .WithHeaderImage(BestmixImage.CompareReport)
            .WithBand(valueBand);

        // Absolute and percentage difference columns use the base class's difference flags instead
        // of the band flag, so they can be hidden while the band stays visible.
        context
            .AddFieldNumeric(BestmixToken.Field_Difference, x => x.ParameterValueDifference, false, x => x.NumberOfDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
            .WithBand(valueBand);

        context
            .AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.ParameterValueDifferencePerc, false, x => x.NumberOfDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
            .WithBand(valueBand);

        // The target, minimum and maximum bands below follow the value band's layout exactly, each
        // with its own visibility flag and row properties.
        var targetBand = new NorrorelGridBand(NorrorelTranslateToken.Target)
            .WithAllowMoving()
            .WithIsDynamic(true);
        targetBand.WithDynamicIsVisible(() => IsTargetVisible);

        context.GridBands.Add(targetBand);

        // Column names such as "sourceparamtargetvalue" must stay unique across bands, since the
        // same header tokens are reused in all four bands.
        context
            .AddFieldVariableType(name: "sourceparamtargetvalue",
                                  ViewModelHelper.SourceHeaderToken,
                                  x => x.SourceParameterTarget,
                                  x => x.DataType,
                                  x => x.ListValues,
                                  x => x.NumberOfDecimals,
                                  2000,
                                  isEditable: true)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithIsEditable(false)
            .WithDynamicIsVisible(() => IsTargetVisible)
            .WithBand(targetBand);

        context
            .AddFieldVariableType(name: "targetparamtargetvalue",
                                  ViewModelHelper.TargetHeaderToken,
                                  x => x.TargetParameterTarget,
                                  x => x.DataType,
                                  x => x.ListValues,
                                  x => x.NumberOfDecimals,
                                  2000,
                                  isEditable: true)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithIsEditable(false)
            .WithDynamicIsVisible(() => IsTargetVisible)
            .WithHeaderImage(BestmixImage.CompareReport)
            .WithBand(targetBand);

        context
            .AddFieldNumeric(BestmixToken.Field_Difference, x => x.ParameterTargetDifference, false, x => x.NumberOfDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
            .WithBand(targetBand);

        context
            .AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.ParameterTargetDifferencePerc, false, x => x.NumberOfDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
            .WithBand(targetBand);

        var minBand = new NorrorelGridBand(NorrorelTranslateToken.Minimum)
            .WithAllowMoving()
            .WithIsDynamic(true);
        minBand.WithDynamicIsVisible(() => IsMinimumVisible);

        context.GridBands.Add(minBand);

        context
            .AddFieldVariableType(name: "sourceparamminvalue", 
                                  ViewModelHelper.SourceHeaderToken,
                                  x => x.SourceParameterMinimum,
                                  x => x.DataType,
                                  x => x.ListValues,
                                  x => x.NumberOfDecimals,
                                  2000,
                                  isEditable: true)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithIsEditable(false)
            .WithDynamicIsVisible(() => IsMinimumVisible)
            .WithBand(minBand);

        context
            .AddFieldVariableType(name: "targetparamminvalue", 
                                  ViewModelHelper.TargetHeaderToken,
                                  x => x.TargetParameterMinimum,
                                  x => x.DataType,
                                  x => x.ListValues,
                                  x => x.NumberOfDecimals,
                                  2000,
                                  isEditable: true)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithIsEditable(false)
            .WithDynamicIsVisible(() => IsMinimumVisible)
            .WithHeaderImage(BestmixImage.CompareReport)
            .WithBand(minBand);

        context
            .AddFieldNumeric(BestmixToken.Field_Difference, x => x.ParameterMinimumDifference, false, x => x.NumberOfDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
            .WithBand(minBand);

        context
            .AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.ParameterMinimumDifferencePerc, false, x => x.NumberOfDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
            .WithBand(minBand);

        var maxBand = new NorrorelGridBand(NorrorelTranslateToken.Maximum)
            .WithAllowMoving()
            .WithIsDynamic(true);
        maxBand.WithDynamicIsVisible(() => IsMaximumVisible);

        context.GridBands.Add(maxBand);

        context
            .AddFieldVariableType(name: "sourceparammaxvalue", 
                                  ViewModelHelper.SourceHeaderToken,
                                  x => x.SourceParameterMaximum,
                                  x => x.DataType,
                                  x => x.ListValues,
                                  x => x.NumberOfDecimals,
                                  2000,
                                  isEditable: true)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithIsEditable(false)
            .WithDynamicIsVisible(() => IsMaximumVisible)
            .WithBand(maxBand);

        context
            .AddFieldVariableType(name: "targetparammaxvalue", 
                                  ViewModelHelper.TargetHeaderToken,
                                  x => x.TargetParameterMaximum,
                                  x => x.DataType,
                                  x => x.ListValues,
                                  x => x.NumberOfDecimals,
                                  2000,
                                  isEditable: true)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithIsEditable(false)
            .WithDynamicIsVisible(() => IsMaximumVisible)
            .WithHeaderImage(BestmixImage.CompareReport)
            .WithBand(maxBand);

        context
            .AddFieldNumeric(BestmixToken.Field_Difference, x => x.ParameterMaximumDifference, false, x => x.NumberOfDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
            .WithBand(maxBand);

        context
            .AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.ParameterMaximumDifferencePerc, false, x => x.NumberOfDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
            .WithBand(maxBand);

        // Items and fixed filter are delegates, so reassigning Rows contents or FixedFilter is
        // picked up without rebuilding the context.
        context.DynamicItems = () => Rows;
        // The grid's own auto-filter row is switched off; filtering happens only through the fixed
        // filter set by ApplyFilter.
        context.ShowAutoFilterRow = false;

        // Uses the key passed to the constructor, so separate instances with different keys keep
        // separate saved layouts.
        context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_gridUserSettingKey);
        context.DynamicFixedFilter = () => FixedFilter;

        return context;
    }

    /// <summary>
    /// Builds a new filter on every call and stores it in FixedFilter. An option that matches
    /// neither known filter name leaves the filter empty, which clears any earlier filtering. Only
    /// bands that are currently visible add conditions, so hidden columns never cause rows to be
    /// dropped.
    /// </summary>
    public override void ApplyFilter(string compareRecipeFilterOption)
    {
        var filter = new NorrorelFilter<CompareRecipeResultParametersRow>();
        // "With values" checks both source and target columns of each visible band and passes the
        // row's data type name, so the zero-or-null test can depend on the parameter's type.
        if (compareRecipeFilterOption == BestmixCompareRecipeFilter.WithValues.Name)
        {
            if (IsValueVisible)
            {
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

        // The grid reads this through its DynamicFixedFilter delegate, so the new filter applies
        // to the existing context.
        FixedFilter = filter;
    }
}
