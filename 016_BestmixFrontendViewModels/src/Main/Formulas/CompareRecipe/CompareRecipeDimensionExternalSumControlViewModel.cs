/*
 * Builds and feeds the external-sum tab of a recipe comparison: a banded grid that puts each
 * constraint row's source external-sum values beside every target dimension's values and their
 * absolute and percentage differences. RepopulateRowsForGrid fetches the rows through a shared
 * function called with the Sum constraint type and swaps them into Rows. RebuildGrid calls
 * CreateExternalSumContext, which links the grid to Rows and FixedFilter through delegates, so new
 * rows or a new filter show without a rebuild. The Is...Visible properties read configuration
 * settings on every access and control both column visibility and which conditions ApplyFilter
 * adds. Swing bands, columns and filter conditions exist only when the working data set reports
 * swing as enabled.
 */
using Norrorel.Framework.NorrorelEnums;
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
using Newtonsoft.Json;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.Core;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe;

/// <summary>
/// Grid view model for the external-sum comparison tab; rows are
/// CompareRecipeDimensionExternalConstraintRow items held in the inherited Rows collection, and the
/// base class calls the overrides below.
/// </summary>
public class CompareRecipeDimensionExternalSumControlViewModel : CompareRecipeTabViewModelBase<CompareRecipeDimensionExternalConstraintRowCollection, CompareRecipeDimensionExternalConstraintRow>
{
    /// <summary>
    /// Key under which the grid's saved layout is fetched or created when the grid context is
    /// built.
    /// </summary>
    private readonly NorrorelUserSettingKey _gridUserSettingKey;
    /// <summary>
    /// Decimal places for composition value and absolute-difference columns; percentage-difference
    /// columns always use 2 instead.
    /// </summary>
    private readonly int _compositionDecimals;
    /// <summary>
    /// Working data set built once in the constructor; the grid build and ApplyFilter read its unit
    /// system, composition display type and swing flag.
    /// </summary>
    private readonly WorkingDataSet _wds;

    public CompareRecipeDimensionExternalSumControlViewModel(
        CompareRecipeViewModelHelper viewModelHelper,
        NorrorelUserSettingKey gridUserSettingKey
    ) : base(viewModelHelper)
    {
        _gridUserSettingKey = gridUserSettingKey;
        // Looks up the composition-decimals user setting by name and parses its JSON as an int;
        // when the lookup gives null the value falls back to 4. A stored "2" gives two decimals in
        // every composition column.
        _compositionDecimals = (UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>()) ?? 4;
        // Created from ClientContext after the base constructor has run, so the inherited context
        // is already set.
        _wds = new WorkingDataSet(ClientContext);
    }

    /// <summary>
    /// Token used as this tab's caption.
    /// </summary>
    public override NorrorelTranslateToken DisplayToken => BestmixToken.Field_ExternalSum;

    /// <summary>
    /// Replaces the whole grid context. Band titles, the swing check and the per-dimension columns
    /// are fixed at this call, so a change in dimensions or swing setting needs another rebuild;
    /// only visibility is re-checked afterwards.
    /// </summary>
    protected override void RebuildGrid()
    {
        GridContext = CreateExternalSumContext();
    }
    protected async override Task RepopulateRowsForGrid()
    {
        // Passes the Sum constraint type's name as the only string argument so the shared function
        // returns external-sum rows, then deserializes the JSON result into a row collection.
        var extSumRows = (await ViewModelHelper.ExecuteFunctionPassingSharedState(
            SharedFunction.CompareFormulaDimensionGetRowsForExternalConstraintTabs,
            new FunctionArgument().WithString(BestmixExternalMaterialConstraintType.Sum.Name)
        )).Result.Json.FromJson<CompareRecipeDimensionExternalConstraintRowCollection>();

        // Replaces the contents of the existing Rows; the grid reads Rows through its DynamicItems
        // delegate, so it picks up the new rows without a rebuild.
        Rows.ReplaceAll(extSumRows);
    }
    /// <summary>
    /// Each visibility flag maps to exactly one configuration setting and is re-read on every
    /// access, so the lambdas that call these flags follow configuration changes.
    /// </summary>
    public bool IsIngoingWeightVisible => Configuration.Settings.ExternalSumIngoingWeight;
    /// <summary>
    /// Controls the percentage/batch band even though it reads the ExternalSumValueType setting.
    /// </summary>
    public bool IsPercentBatchVisible => Configuration.Settings.ExternalSumValueType;
    /// <summary>
    /// One flag drives every Type label column, so hiding it removes the constraint-type label from
    /// all constraint bands at once.
    /// </summary>
    public bool IsTypeVisible => Configuration.Settings.ExternalSumConstraintType;
    public bool IsMinimumVisible => Configuration.Settings.ExternalSumMinimum;
    public bool IsMaximumVisible => Configuration.Settings.ExternalSumMaximum;
    public bool IsLowerLimitVisible => Configuration.Settings.ExternalSumLower;
    public bool IsUpperlimitVisible => Configuration.Settings.ExternalSumUpper;
    public bool IsSwingMinVisible => Configuration.Settings.ExternalSumSwingMinimum;
    public bool IsSwingMaxVisible => Configuration.Settings.ExternalSumSwingMaximum;

    /// <summary>
    /// Runs base initialization first, then makes sure Rows exists; ??= keeps any collection the
    /// base already set and only creates an empty one when Rows is still null.
    /// </summary>
    public async override Task OnInitialized()
    {
        await base.OnInitialized();

        Rows ??= new CompareRecipeDimensionExternalConstraintRowCollection();
    }

    /// <summary>
    /// Builds the grid: a fixed band of code and description labels, then bands for ingoing weight,
    /// percentage or batch, minimum, maximum, lower limit, upper limit and, when swing is on, swing
    /// minimum and maximum. Each band first gets its source column (constraint bands also get a
    /// Type label), and the dimension loop then adds target columns to the same bands.
    /// </summary>
    private NorrorelGridContext<CompareRecipeDimensionExternalConstraintRow> CreateExternalSumContext()
    {
        // Starts with no bands; each band is appended to GridBands before its fields are added.
        var item = new NorrorelGridContext<CompareRecipeDimensionExternalConstraintRow>
        {
            GridBands = [
            ]
        };

        item.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
        item.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
        // Extended description is present but starts hidden.
        item.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);

        // Untitled band that is fixed in place and cannot be moved; it holds the identifying
        // columns.
        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.Empty)
            .WithAllowMoving(false)
            .WithIsFixed(true);

        // Assigns the fixed band to every field added so far, which at this point is only the
        // three label fields; moving this line below later AddField calls would pull those columns
        // into the fixed band too.
        item.GridFields.ForEach(x => x.Band = emptyBand);

        item.GridBands.Add(emptyBand);

        // Unit text for the ingoing-weight header; falls back to an empty string when there is no
        // unit system, no composition unit or no description.
        string ingredientUnit = _wds.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;

        // Header token is parameterized with the unit text; the band can be moved and is shown
        // only while IsIngoingWeightVisible is true.
        var ingoingWeightBand = new NorrorelGridBand(BestmixToken.Field_IngoingWeight_Unit.WithParams(ingredientUnit))
            .WithAllowMoving(true)
            .WithIsDynamic(true)
            .WithDynamicIsVisible(() => IsIngoingWeightVisible);

        item.GridBands.Add(ingoingWeightBand);

        // Source-recipe column, captioned with the helper's source header token and bound to the
        // source value's absolute amount.
        item.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken, x => x.SourceExternalConstraintValue.VisualAmountAbsolute, false, _compositionDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsIngoingWeightVisible)
            .WithBand(ingoingWeightBand);

        // Uses the display type override when set, otherwise the working data set's own display
        // type name; when that equals OnBatchWeight the band is titled Batch, otherwise
        // Percentage. With no override and the display type OnBatchWeight, the title is Batch.
        var percentBatchBand = new NorrorelGridBand((_wds.CompositionDisplayTypeNameOverride ?? _wds.CompositionDisplayTypeName) == BestmixCompositionDisplayType.OnBatchWeight.Name
            ? BestmixToken.Field_Batch : BestmixToken.Field_Percentage)
           .WithAllowMoving(true)
           .WithIsDynamic(true)
           .WithDynamicIsVisible(() => IsPercentBatchVisible);

        item.GridBands.Add(percentBatchBand);

        item.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken, x => x.SourceExternalConstraintValue.VisualAmountPercentage, false, _compositionDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsPercentBatchVisible)
            .WithBand(percentBatchBand);

        // Minimum band: a Type label for the constraint type, then the source minimum value.
        var minimumBand = new NorrorelGridBand(BestmixToken.Field_Minimum)
            .WithAllowMoving(true)
            .WithIsDynamic(true)
            .WithDynamicIsVisible(() => IsMinimumVisible);

        item.GridBands.Add(minimumBand);

        // Same Type label binding as in the maximum and limit bands, so each constraint band shows
        // the source constraint type beside its value.
        item.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceExternalConstraintValue.TranslatedConstraintType)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsTypeVisible)
            .WithBand(minimumBand);

        item.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken, x => x.SourceExternalConstraintValue.VisualMinimum, false, _compositionDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsMinimumVisible)
            .WithBand(minimumBand);

        // Maximum band follows the same layout as the minimum band: Type label, then the source
        // value.
        var maximumBand = new NorrorelGridBand(BestmixToken.Field_Maximum)
            .WithAllowMoving(true)
            .WithIsDynamic(true)
            .WithDynamicIsVisible(() => IsMaximumVisible);

        item.GridBands.Add(maximumBand);

        item.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceExternalConstraintValue.TranslatedConstraintType)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsTypeVisible)
            .WithBand(maximumBand);

        item.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken, x => x.SourceExternalConstraintValue.VisualMaximum, false, _compositionDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsMaximumVisible)
            .WithBand(maximumBand);

        // Lower-limit band, same layout as the minimum and maximum bands.
        var lowerLimitBand = new NorrorelGridBand(BestmixToken.Field_LowerLimit)
            .WithAllowMoving(true)
            .WithIsDynamic(true)
            .WithDynamicIsVisible(() => IsLowerLimitVisible);

        item.GridBands.Add(lowerLimitBand);

        item.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceExternalConstraintValue.TranslatedConstraintType)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsTypeVisible)
            .WithBand(lowerLimitBand);

        item.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken, x => x.SourceExternalConstraintValue.VisualLowerLimit, false, _compositionDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsLowerLimitVisible)
            .WithBand(lowerLimitBand);

        // Upper-limit band, same layout as the bands above.
        var upperLimitBand = new NorrorelGridBand(BestmixToken.Field_UpperLimit)
            .WithAllowMoving(true)
            .WithIsDynamic(true)
            .WithDynamicIsVisible(() => IsUpperlimitVisible);

        item.GridBands.Add(upperLimitBand);

        item.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceExternalConstraintValue.TranslatedConstraintType)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsTypeVisible)
            .WithBand(upperLimitBand);

        item.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken, x => x.SourceExternalConstraintValue.VisualUpperLimit, false, _compositionDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsUpperlimitVisible)
            .WithBand(upperLimitBand);

        // Both swing bands are created every time but added and filled only when swing is enabled;
        // the dimension loop below uses the same two instances.
        var swingMinimumBand = new NorrorelGridBand(BestmixToken.Field_SwingMin)
            .WithAllowMoving(true)
            .WithIsDynamic(true)
            .WithDynamicIsVisible(() => IsSwingMinVisible);

        var swingMaximumBand = new NorrorelGridBand(BestmixToken.Field_SwingMax)
            .WithAllowMoving(true)
            .WithIsDynamic(true)
            .WithDynamicIsVisible(() => IsSwingMaxVisible);

        // When this check is false, the swing bands never enter GridBands and no source swing
        // columns are added.
        if (_wds.SwingEnabled() == true)
        {
            item.GridBands.Add(swingMinimumBand);

            item.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceExternalConstraintValue.TranslatedConstraintType)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsTypeVisible)
                .WithBand(swingMinimumBand);

            item.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken, x => x.SourceExternalConstraintValue.VisualSwingMinimum, false, _compositionDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsSwingMinVisible)
                .WithBand(swingMinimumBand);

            item.GridBands.Add(swingMaximumBand);

            item.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceExternalConstraintValue.TranslatedConstraintType)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsTypeVisible)
                .WithBand(swingMaximumBand);

            item.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken, x => x.SourceExternalConstraintValue.VisualSwingMaximum, false, _compositionDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsSwingMaxVisible)
                .WithBand(swingMaximumBand);
        }

        // Adds one group of target columns per comparison dimension into the existing bands. A
        // foreach loop variable is fresh on each pass, so every column's lambda reads the Id of
        // its own dimension, not the last one.
        foreach (var dimension in ViewModelHelper.Dimensions)
        {
            // Header text is the dimension code, " - " and its description; code D1 with
            // description Winter gives "D1 - Winter".
            NorrorelTranslateToken dimensionHeaderToken = (dimension.Code + " - " + dimension.DescriptionText).AsToken();

            // Target values are indexed by dimension Id, so each row's
            // TargetExternalConstraintValues needs an entry under every dimension's Id for these
            // columns to read a value.
            item.AddFieldNumeric(dimensionHeaderToken, x => x.TargetExternalConstraintValues[dimension.Id].VisualAmountAbsolute, false, _compositionDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithHeaderImage(BestmixImage.CompareReport)
                .WithDynamicIsVisible(() => IsIngoingWeightVisible)
                .WithBand(ingoingWeightBand);

            // Difference columns are captioned with the shared Difference token and hidden or
            // shown by the inherited IsDifferenceAbsoluteVisible flag, not by this band's flag.
            item.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetExternalConstraintValues[dimension.Id].VisualAmountAbsoluteDifference, false, _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                    .WithBand(ingoingWeightBand);

            // Percentage differences always show 2 decimals, whatever the composition-decimals
            // setting, and follow IsDifferencePercentualVisible.
            item.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetExternalConstraintValues[dimension.Id].VisualAmountAbsoluteDifferencePerc, false, 2)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                    .WithBand(ingoingWeightBand);

            // Percentage or batch group for this dimension, with the same value, difference and
            // difference-percentage pattern as the ingoing-weight group.
            item.AddFieldNumeric(dimensionHeaderToken, x => x.TargetExternalConstraintValues[dimension.Id].VisualAmountPercentage, false, _compositionDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsPercentBatchVisible)
                .WithHeaderImage(BestmixImage.CompareReport)
                .WithBand(percentBatchBand);

            item.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetExternalConstraintValues[dimension.Id].VisualAmountPercentageDifference, false, _compositionDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                .WithBand(percentBatchBand);

            item.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetExternalConstraintValues[dimension.Id].VisualAmountPercentageDifferencePerc, false, 2)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                .WithBand(percentBatchBand);

            // Each constraint band gets four columns per dimension: the target Type label, the
            // target value, its difference and its percentage difference.
            item.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TargetExternalConstraintValues[dimension.Id].TranslatedConstraintType)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsTypeVisible)
                .WithHeaderImage(BestmixImage.CompareReport)
                .WithBand(minimumBand);

            item.AddFieldNumeric(dimensionHeaderToken, x => x.TargetExternalConstraintValues[dimension.Id].VisualMinimum, false, _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsMinimumVisible)
                    .WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(minimumBand);

            item.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetExternalConstraintValues[dimension.Id].VisualMinimumDifference, false, _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                    .WithBand(minimumBand);

            item.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetExternalConstraintValues[dimension.Id].VisualMinimumDifferencePerc, false, 2)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                    .WithBand(minimumBand);

            // Maximum group for this dimension, in the same order as the minimum group.
            item.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TargetExternalConstraintValues[dimension.Id].TranslatedConstraintType)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsTypeVisible)
                .WithHeaderImage(BestmixImage.CompareReport)
                .WithBand(maximumBand);

            item.AddFieldNumeric(dimensionHeaderToken, x => x.TargetExternalConstraintValues[dimension.Id].VisualMaximum, false, _compositionDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsMaximumVisible)
                .WithHeaderImage(BestmixImage.CompareReport)
                .WithBand(maximumBand);

            item.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetExternalConstraintValues[dimension.Id].VisualMaximumDifference, false, _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                    .WithBand(maximumBand);

            item.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetExternalConstraintValues[dimension.Id].VisualMaximumDifferencePerc, false, 2)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                    .WithBand(maximumBand);

            // Lower-limit group for this dimension, same four-column pattern.
            item.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TargetExternalConstraintValues[dimension.Id].TranslatedConstraintType)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsTypeVisible)
                .WithHeaderImage(BestmixImage.CompareReport)
                .WithBand(lowerLimitBand);

            item.AddFieldNumeric(dimensionHeaderToken, x => x.TargetExternalConstraintValues[dimension.Id].VisualLowerLimit, false, _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsLowerLimitVisible)
                    .WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(lowerLimitBand);

            item.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetExternalConstraintValues[dimension.Id].VisualLowerLimitDifference, false, _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                    .WithBand(lowerLimitBand);

            item.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetExternalConstraintValues[dimension.Id].VisualLowerLimitDifferencePerc, false, 2)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                    .WithBand(lowerLimitBand);

            // Upper-limit group for this dimension, same four-column pattern.
            item.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TargetExternalConstraintValues[dimension.Id].TranslatedConstraintType)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsTypeVisible)
                .WithHeaderImage(BestmixImage.CompareReport)
                .WithBand(upperLimitBand);

            item.AddFieldNumeric(dimensionHeaderToken, x => x.TargetExternalConstraintValues[dimension.Id].VisualUpperLimit, false, _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsUpperlimitVisible)
                    .WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(upperLimitBand);

            item.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetExternalConstraintValues[dimension.Id].VisualUpperLimitDifference, false, _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                    .WithBand(upperLimitBand);

            item.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetExternalConstraintValues[dimension.Id].VisualUpperLimitDifferencePerc, false, 2)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                    .WithBand(upperLimitBand);

            // Swing target columns are added only under the same condition that added the swing
            // bands to GridBands above, so these fields never point at a band the grid lacks.
            if (_wds.SwingEnabled() == true)
            {
                // Swing-minimum group: Type label, value, difference and percentage difference,
                // like the other constraint bands.
                item.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TargetExternalConstraintValues[dimension.Id].TranslatedConstraintType)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsTypeVisible)
                .WithHeaderImage(BestmixImage.CompareReport)
                .WithBand(swingMinimumBand);

                item.AddFieldNumeric(dimensionHeaderToken, x => x.TargetExternalConstraintValues[dimension.Id].VisualSwingMinimum, false, _compositionDecimals)
                        .WithIsSortable(false)
                        .WithAllowMoving(false)
                        .WithDynamicIsVisible(() => IsSwingMinVisible)
                        .WithHeaderImage(BestmixImage.CompareReport)
                        .WithBand(swingMinimumBand);

                item.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetExternalConstraintValues[dimension.Id].VisualSwingMinimumDifference, false, _compositionDecimals)
                        .WithIsSortable(false)
                        .WithAllowMoving(false)
                        .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                        .WithBand(swingMinimumBand);

                item.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetExternalConstraintValues[dimension.Id].VisualSwingMinimumDifferencePerc, false, 2)
                        .WithIsSortable(false)
                        .WithAllowMoving(false)
                        .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                        .WithBand(swingMinimumBand);

                // Swing-maximum group, same four-column pattern.
                item.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TargetExternalConstraintValues[dimension.Id].TranslatedConstraintType)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsTypeVisible)
                .WithHeaderImage(BestmixImage.CompareReport)
                .WithBand(swingMaximumBand);

                item.AddFieldNumeric(dimensionHeaderToken, x => x.TargetExternalConstraintValues[dimension.Id].VisualSwingMaximum, false, _compositionDecimals)
                        .WithIsSortable(false)
                        .WithAllowMoving(false)
                        .WithDynamicIsVisible(() => IsSwingMaxVisible)
                        .WithHeaderImage(BestmixImage.CompareReport)
                        .WithBand(swingMaximumBand);

                item.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetExternalConstraintValues[dimension.Id].VisualSwingMaximumDifference, false, _compositionDecimals)
                        .WithIsSortable(false)
                        .WithAllowMoving(false)
                        .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                        .WithBand(swingMaximumBand);

                item.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetExternalConstraintValues[dimension.Id].VisualSwingMaximumDifferencePerc, false, 2)
                        .WithIsSortable(false)
                        .WithAllowMoving(false)
                        .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                        .WithBand(swingMaximumBand);
            }
        }

        // Delegate returns the current Rows on each call, so rows replaced later by
        // RepopulateRowsForGrid appear without a new grid context.
        item.DynamicItems = () => Rows;
        // The grid shows no auto-filter row; row filtering here comes from the fixed filter.
        item.ShowAutoFilterRow = false;
        // Gets or creates the saved settings for this grid under the key passed to the
        // constructor.
        item.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_gridUserSettingKey);
        // Reads FixedFilter when the grid evaluates it, so a filter assigned later by ApplyFilter
        // takes effect without a rebuild.
        item.DynamicFixedFilter = () => FixedFilter;

        return item;
    }

    /// <summary>
    /// Builds a new filter on every call and replaces FixedFilter. WithValues and WithDifference
    /// add Or-joined conditions only for bands whose visibility flag is on. Any other option, or a
    /// case where no flag is on, leaves the new filter without conditions and drops the previous
    /// one.
    /// </summary>
    public override void ApplyFilter(string compareRecipeFilterOption)
    {
        // A fresh filter each time, so conditions from an earlier call never carry over.
        NorrorelFilter<CompareRecipeDimensionExternalConstraintRow> fixedFilter = new();

        // WithValues keeps rows that have a value in any visible band, judged on the source value
        // through FilterOutZeroAndNullValues and on the targets through the row's HasAnyTarget
        // flags.
        if (compareRecipeFilterOption == BestmixCompareRecipeFilter.WithValues.Name)
        {
            if (IsIngoingWeightVisible == true)
            {
                // Adds the inherited zero-or-null check for the source absolute amount to this
                // filter.
                FilterOutZeroAndNullValues(fixedFilter, x => x.SourceExternalConstraintValue.VisualAmountAbsolute);
                // Every condition uses Or, so one visible band with a source or target value is
                // enough to keep the row. With only ingoing weight visible, a row with a zero
                // source amount but HasAnyTargetAbsoluteMain true is kept.
                fixedFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyTargetAbsoluteMain, NorrorelFilterOperator.IsEqual, true);
            }

            if (IsPercentBatchVisible == true)
            {
                // Same pair of checks for the percentage or batch values.
                FilterOutZeroAndNullValues(fixedFilter, x => x.SourceExternalConstraintValue.VisualAmountPercentage);
                fixedFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyTargetPercentageMain, NorrorelFilterOperator.IsEqual, true);
            }

            if (IsMinimumVisible == true)
            {
                // Minimum values: source check plus any-target flag.
                FilterOutZeroAndNullValues(fixedFilter, x => x.SourceExternalConstraintValue.VisualMinimum);
                fixedFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyTargetMinimum, NorrorelFilterOperator.IsEqual, true);
            }

            if (IsMaximumVisible == true)
            {
                // Maximum values: source check plus any-target flag.
                FilterOutZeroAndNullValues(fixedFilter, x => x.SourceExternalConstraintValue.VisualMaximum);
                fixedFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyTargetMaximum, NorrorelFilterOperator.IsEqual, true);
            }

            if (IsLowerLimitVisible == true)
            {
                // Lower-limit values, same pair of checks.
                FilterOutZeroAndNullValues(fixedFilter, x => x.SourceExternalConstraintValue.VisualLowerLimit);
                fixedFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyTargetLowerLimit, NorrorelFilterOperator.IsEqual, true);
            }

            if (IsUpperlimitVisible == true)
            {
                // Upper-limit values, same pair of checks.
                FilterOutZeroAndNullValues(fixedFilter, x => x.SourceExternalConstraintValue.VisualUpperLimit);
                fixedFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyTargetUpperLimit, NorrorelFilterOperator.IsEqual, true);
            }

            // These checks apply only when swing is enabled for the working data set, as the swing
            // bands are built only then.
            if (IsSwingMinVisible == true && _wds.SwingEnabled())
            {
                // Source swing minimum, then the any-target flag for swing minimum.
                FilterOutZeroAndNullValues(fixedFilter, x => x.SourceExternalConstraintValue.VisualSwingMinimum);
                fixedFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyTargetSwingMinimum, NorrorelFilterOperator.IsEqual, true);
            }

            if (IsSwingMaxVisible == true && _wds.SwingEnabled())
            {
                // Source swing maximum, then the any-target flag for swing maximum.
                FilterOutZeroAndNullValues(fixedFilter, x => x.SourceExternalConstraintValue.VisualSwingMaximum);
                fixedFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyTargetSwingMaximum, NorrorelFilterOperator.IsEqual, true);
            }
        }
        else if (compareRecipeFilterOption == BestmixCompareRecipeFilter.WithDifference.Name)
        {
            // WithDifference looks only at the row-level difference flags, one per visible band
            // and joined with Or, so a row is kept when any visible band reports a difference for
            // any dimension.
            if (IsIngoingWeightVisible == true)
                fixedFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyDifferenceAbsoluteMain, NorrorelFilterOperator.IsEqual, true);

            if (IsPercentBatchVisible == true)
                fixedFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyDifferencePercentageMain, NorrorelFilterOperator.IsEqual, true);

            if (IsMinimumVisible == true)
                fixedFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyDifferenceMinimum, NorrorelFilterOperator.IsEqual, true);

            if (IsMaximumVisible == true)
                fixedFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyDifferenceMaximum, NorrorelFilterOperator.IsEqual, true);

            if (IsLowerLimitVisible == true)
                fixedFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyDifferenceLowerLimit, NorrorelFilterOperator.IsEqual, true);

            if (IsUpperlimitVisible == true)
                fixedFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyDifferenceUpperLimit, NorrorelFilterOperator.IsEqual, true);

            // Swing difference conditions also need swing enabled, matching the bands that exist
            // in the grid.
            if (IsSwingMinVisible == true && _wds.SwingEnabled())
                fixedFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyDifferenceSwingMinimum, NorrorelFilterOperator.IsEqual, true);

            if (IsSwingMaxVisible == true && _wds.SwingEnabled())
                fixedFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyDifferenceSwingMaximum, NorrorelFilterOperator.IsEqual, true);
        }

        // Assigned after all conditions are added; the grid reads it through DynamicFixedFilter.
        FixedFilter = fixedFilter;
    }
}
