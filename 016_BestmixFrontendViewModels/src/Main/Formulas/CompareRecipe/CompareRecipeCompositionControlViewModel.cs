/*
 * Builds and drives a hierarchical grid that compares the composition of a source recipe and a
 * target recipe, with one fixed band of identifying columns and one movable band per compared
 * quantity. Rows come from a shared server function as JSON. They are then walked so that
 * ancestors of rows with values or differences get flags, and the "with values" and "with
 * difference" filters rely on those flags. Column and band visibility, the row collection and the
 * active filter are all read through lambdas that the grid evaluates later. Because of that,
 * settings changes, Rows replacement and ApplyFilter take effect without rebuilding the grid. Only
 * RebuildGrid builds the band and column layout.
 */
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe;

/// <summary>
/// The base class is given the row collection type and the row type. It supplies Rows, FixedFilter,
/// GridContext, Configuration, ViewModelHelper and the two difference-visibility flags used
/// throughout.
/// </summary>
public class CompareRecipeCompositionControlViewModel : CompareRecipeTabViewModelBase<CompareRecipeCompositionRowCollection, CompareRecipeCompositionRow>
{
    /// <summary>
    /// Key under which the grid's layout settings are fetched or created when the context is built;
    /// each instance stores the key it was constructed with.
    /// </summary>
    private readonly NorrorelUserSettingKey            _gridUserSettingKey;
    /// <summary>
    /// Number of decimals for every source, target and absolute-difference column.
    /// Percentage-difference columns ignore it and always use 2. It is also handed to
    /// HasAnyDifference.
    /// </summary>
    private readonly int                            _compositionDecimals;
    /// <summary>
    /// Supplies the composition unit name for the ingoing-weight header, the batch/percentage
    /// display type and the swing switch that decides whether swing bands exist.
    /// </summary>
    private readonly WorkingDataSet                 _wds;
    /// <summary>
    /// Only consulted when building the grid, to decide whether the Status column is created at
    /// all.
    /// </summary>
    private readonly ApplicationSettings            _applicationSettings;

    public CompareRecipeCompositionControlViewModel(CompareRecipeViewModelHelper viewModelHelper, NorrorelUserSettingKey gridUserSettingKey) : base(viewModelHelper)
    {
        _gridUserSettingKey  = gridUserSettingKey;
        // If no value is stored under the key, the null-conditional chain yields null and the
        // default of 4 applies. A stored JSON value of 6 gives 6 decimals.
        _compositionDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>() ?? 4;
        // Each view model instance creates its own working data set from the client context.
        _wds                 = new WorkingDataSet(ClientContext);
        _applicationSettings = new ApplicationSettings(ClientContext);
    }

    /// <summary>
    /// Token used to label this tab.
    /// </summary>
    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Composition;

    // Column visibility — delegate to Configuration.Settings
    public bool IsIngoingWeightVisible  => Configuration.Settings.CompositionIngoingWeight;
    /// <summary>
    /// Each visibility property dereferences Configuration.Settings on every read and caches
    /// nothing. The dynamic-visibility lambdas, ApplyFilter and SetParentsToShow therefore all see
    /// the current setting. The percentage/batch band is tied to the CompositionValueType setting.
    /// </summary>
    public bool IsPercentBatchVisible   => Configuration.Settings.CompositionValueType;
    /// <summary>
    /// Governs the source and target Type label columns in every constraint band, independently of
    /// whether that band itself is visible.
    /// </summary>
    public bool IsTypeVisible           => Configuration.Settings.CompositionType;
    public bool IsMinimumVisible        => Configuration.Settings.CompositionMinimum;
    public bool IsMaximumVisible        => Configuration.Settings.CompositionMaximum;
    public bool IsLowerLimitVisible     => Configuration.Settings.CompositionLower;
    public bool IsUpperlimitVisible     => Configuration.Settings.CompositionUpper;
    /// <summary>
    /// The swing flags only matter when swing is enabled in the working data set. Otherwise the
    /// swing columns are never created and ApplyFilter skips them.
    /// </summary>
    public bool IsSwingMinVisible       => Configuration.Settings.CompositionSwingMinimum;
    public bool IsSwingMaxVisible       => Configuration.Settings.CompositionSwingMaximum;

    /// <summary>
    /// Replaces the whole grid context, including bands, fields and context menu, with a freshly
    /// built one. Layout-level decisions such as the Status column, the unit in the header and the
    /// swing bands are re-evaluated only here.
    /// </summary>
    protected override void RebuildGrid()
    {
        GridContext = CreateCompositionContext();
    }

    protected override async Task RepopulateRowsForGrid()
    {
        // MatchOnCode is passed as a nullable bool, so it becomes null when Configuration or
        // Settings is null. The call goes through the helper that passes the shared comparison
        // state.
        var result = await ViewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.CompareFormulaGetRowsForCompositionTab, new FunctionArgument().WithBool(Configuration?.Settings?.MatchOnCode));
        // The returned JSON is deserialized into a new row collection whose contents replace those
        // of Rows.
        Rows.ReplaceAll(result.Result.Json.FromJson<CompareRecipeCompositionRowCollection>());
        // Must run after ReplaceAll because it walks the new rows. The parent flags reflect the
        // visibility settings at this moment and are not recomputed when settings change later.
        SetParentsToShow();
    }

    public override async Task OnInitialized()
    {
        // Base initialization runs first, so that state it sets up is available when the grid is
        // built.
        await base.OnInitialized();
        
        // The context's DynamicItems is a lambda that reads Rows when the grid asks for it.
        // Building the grid before Rows is guaranteed non-null therefore does no harm.
        RebuildGrid();

        // Gives the grid and SetParentsToShow an empty collection instead of null when nothing has
        // filled Rows yet.
        if (Rows == null)
        {
            Rows = new CompareRecipeCompositionRowCollection();
        }
    }

    /// <summary>
    /// Adds no behaviour of its own beyond the base activation.
    /// </summary>
    public override async Task OnActivated()
    {
        await base.OnActivated();
    }

    // ─────────────────────────────────────────────────────────────────────────
    // Build grid context
    //
    // Bands structure:
    //   (empty band)       → Code, Description, ExtendedDesc, Site, Customer,
    //                         Version, Status, TargetVersion
    //   IngoingWeight      → SourceAbs, TargetAbs, DiffAbs, DiffPerc
    //   PercentBatch       → SourcePerc, TargetPerc, DiffAbs, DiffPerc
    //   Minimum            → Type, SourceMin, Type, TargetMin, DiffAbs, DiffPerc
    //   Maximum            → Type, SourceMax, Type, TargetMax, DiffAbs, DiffPerc
    //   LowerLimit         → Type, SourceLow, Type, TargetLow, DiffAbs, DiffPerc
    //   UpperLimit         → Type, SourceUp, Type, TargetUp, DiffAbs, DiffPerc
    //   SwingMin           → Type, SourceSwingMin, Type, TargetSwingMin, DiffAbs, DiffPerc
    //   SwingMax           → Type, SourceSwingMax, Type, TargetSwingMax, DiffAbs, DiffPerc
    // ─────────────────────────────────────────────────────────────────────────
    private NorrorelGridContext<CompareRecipeCompositionRow> CreateCompositionContext()
    {
        // Starts with an empty band collection; bands are appended in display order below.
        var ctx = new NorrorelGridContext<CompareRecipeCompositionRow>
        {
            GridBands = new NorrorelObservableCollection<NorrorelGridBand>(),
        };

        // ── Empty band: Code, Description, ExtendedDesc, Site, Customer, Version,
        //    Status, TargetVersion ──────────────────────────────────────────
        ctx.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Code, x => x.Image, forcePosition: null);
        // The Code column with its row image is added just above, followed here by the remaining
        // identifying columns of the fixed band.
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
        // Extended description exists but starts hidden, and the user can show it.
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
        ctx.AddFieldLabel(BestmixToken.Field_Site, x => x.Site);
        ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => x.Version);
        
        // When neither status setting is on, the Status column is not created at all, rather than
        // merely hidden.
        if (_applicationSettings.UseRecipeStatuses || _applicationSettings.UseStatuses)
        {
            ctx.AddFieldLabel(BestmixToken.Field_Status, x => x.Status).WithIsVisible(false);
        }
        
        // Reuses the Version token for the target's version and tells it apart with the
        // compare-report header image. The same image marks every target column in the bands
        // below.
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => x.TargetVersion).WithHeaderImage(BestmixImage.CompareReport);

        // The identifying band is pinned and cannot be moved, so it stays at the left while the
        // value bands scroll or get reordered.
        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.Empty)
            .WithAllowMoving(false)
            .WithIsFixed(true);

        // This assigns every field created so far to the fixed band. It must run before any
        // band-specific field is added, otherwise those fields would also be pulled into the fixed
        // band.
        ctx.GridFields.ForEach(x => x.Band = emptyBand);
        ctx.GridBands.Add(emptyBand);

        // ── IngoingWeight band ────────────────────────────────────────────
        var unitToken = _wds.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;
        // Header shows the composition unit description as a parameter. It falls back to an empty
        // string when the unit system or its composition unit is null.
        var ingoingWeightBand = new NorrorelGridBand(BestmixToken.Field_IngoingWeight_Unit.WithParams(unitToken))
            .WithAllowMoving(true)
            .WithIsDynamic(true);
        // Band-level visibility is evaluated lazily through the property. Each field in the band
        // repeats the same condition for its own visibility.
        ingoingWeightBand.WithDynamicIsVisible(() => IsIngoingWeightVisible);
        ctx.GridBands.Add(ingoingWeightBand);

        // Value columns in every band are neither sortable nor movable within the band. Their
        // order stays source, target, difference, difference percentage.
        ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceVisualAmountAbsoluteMain, false, _compositionDecimals)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsIngoingWeightVisible)
            .WithBand(ingoingWeightBand);

        ctx.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => x.TargetVisualAmountAbsoluteMain, false, _compositionDecimals)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsIngoingWeightVisible)
            .WithHeaderImage(BestmixImage.CompareReport)
            .WithBand(ingoingWeightBand);

        // Absolute-difference columns follow the base class's difference switch rather than the
        // band setting, so they can be hidden while the band is shown.
        ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.VisualAmountAbsoluteMainDifference, false, _compositionDecimals)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
            .WithBand(ingoingWeightBand);

        // Percentage differences are always shown with 2 decimals, whatever the user's composition
        // decimals setting is.
        ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.VisualAmountAbsoluteMainDifferencePerc, false, 2)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
            .WithBand(ingoingWeightBand);

        // ── PercentBatch band ─────────────────────────────────────────────
        var isOnBatch   = _wds.CompositionDisplayTypeNameOverride ?? _wds.CompositionDisplayTypeName;
        // A non-null override display type wins over the working data set's own type. If the
        // chosen name equals the on-batch-weight name, the header reads Batch; any other value,
        // including null, gives Percentage.
        var percentBand = new NorrorelGridBand(isOnBatch == BestmixCompositionDisplayType.OnBatchWeight.Name ? BestmixToken.Field_Batch : BestmixToken.Field_Percentage)
            .WithAllowMoving(true)
            .WithIsDynamic(true);
        percentBand.WithDynamicIsVisible(() => IsPercentBatchVisible);
        ctx.GridBands.Add(percentBand);

        // Same four-column pattern as the ingoing-weight band, bound to the percentage amounts.
        ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceVisualAmountPercentageMain, false, _compositionDecimals)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsPercentBatchVisible)
            .WithBand(percentBand);

        ctx.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => x.TargetVisualAmountPercentageMain, false, _compositionDecimals)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsPercentBatchVisible)
            .WithHeaderImage(BestmixImage.CompareReport)
            .WithBand(percentBand);

        // Uses the composition decimals like the source and target columns, unlike the percentage
        // difference that follows.
        ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.VisualAmountPercentageMainDifference, false, _compositionDecimals)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
            .WithBand(percentBand);

        ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.VisualAmountPercentageMainDifferencePerc, false, 2)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
            .WithBand(percentBand);

        // ── Minimum band ──────────────────────────────────────────────────
        var minBand = new NorrorelGridBand(BestmixToken.Field_Minimum)
            .WithAllowMoving(true)
            .WithIsDynamic(true);
        // This band and the three after it share one layout: source type, source value, target
        // type, target value, difference, difference percentage.
        minBand.WithDynamicIsVisible(() => IsMinimumVisible);
        ctx.GridBands.Add(minBand);

        // The same source constraint type property feeds the Type column in the minimum, maximum,
        // lower, upper and swing bands.
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceTranslatedConstraintType)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsTypeVisible)
            .WithBand(minBand);

        ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceVisualMinimum, false, _compositionDecimals)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsMinimumVisible)
            .WithBand(minBand);

        // Target constraint type column, marked with the compare-report image like the other
        // target columns.
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TargetTranslatedConstraintType)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsTypeVisible)
            .WithHeaderImage(BestmixImage.CompareReport)
            .WithBand(minBand);

        ctx.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => x.TargetVisualMinimum, false, _compositionDecimals)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsMinimumVisible)
            .WithHeaderImage(BestmixImage.CompareReport)
            .WithBand(minBand);

        // Difference columns in constraint bands depend only on the global difference switches,
        // not on IsMinimumVisible.
        ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.VisualMinimumDifference, false, _compositionDecimals)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
            .WithBand(minBand);

        ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.VisualMinimumDifferencePerc, false, 2)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
            .WithBand(minBand);

        // ── Maximum band ──────────────────────────────────────────────────
        var maxBand = new NorrorelGridBand(BestmixToken.Field_Maximum)
            .WithAllowMoving(true)
            .WithIsDynamic(true);
        // The maximum band repeats the minimum band's layout over the maximum properties.
        maxBand.WithDynamicIsVisible(() => IsMaximumVisible);
        ctx.GridBands.Add(maxBand);

        // Type columns appear once per constraint band, so with all bands shown each row displays
        // its constraint type several times.
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceTranslatedConstraintType)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsTypeVisible)
            .WithBand(maxBand);

        ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceVisualMaximum, false, _compositionDecimals)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsMaximumVisible)
            .WithBand(maxBand);

        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TargetTranslatedConstraintType)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsTypeVisible)
            .WithHeaderImage(BestmixImage.CompareReport)
            .WithBand(maxBand);

        ctx.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => x.TargetVisualMaximum, false, _compositionDecimals)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsMaximumVisible)
            .WithHeaderImage(BestmixImage.CompareReport)
            .WithBand(maxBand);

        // Absolute difference of the maximum, formatted with the composition decimals.
        ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.VisualMaximumDifference, false, _compositionDecimals)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
            .WithBand(maxBand);

        ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.VisualMaximumDifferencePerc, false, 2)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
            .WithBand(maxBand);

        // ── LowerLimit band ───────────────────────────────────────────────
        var lowerBand = new NorrorelGridBand(BestmixToken.Field_LowerLimit)
            .WithAllowMoving(true)
            .WithIsDynamic(true);
        // Lower-limit band, the same six-column layout as the minimum band.
        lowerBand.WithDynamicIsVisible(() => IsLowerLimitVisible);
        ctx.GridBands.Add(lowerBand);

        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceTranslatedConstraintType)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsTypeVisible)
            .WithBand(lowerBand);

        // Source lower limit, visible only while the lower-limit band setting is on.
        ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceVisualLowerLimit, false, _compositionDecimals)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsLowerLimitVisible)
            .WithBand(lowerBand);

        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TargetTranslatedConstraintType)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsTypeVisible)
            .WithHeaderImage(BestmixImage.CompareReport)
            .WithBand(lowerBand);

        ctx.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => x.TargetVisualLowerLimit, false, _compositionDecimals)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsLowerLimitVisible)
            .WithHeaderImage(BestmixImage.CompareReport)
            .WithBand(lowerBand);

        // Lower-limit difference columns follow the shared difference switches.
        ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.VisualLowerLimitDifference, false, _compositionDecimals)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
            .WithBand(lowerBand);

        ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.VisualLowerLimitDifferencePerc, false, 2)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
            .WithBand(lowerBand);

        // ── UpperLimit band ───────────────────────────────────────────────
        var upperBand = new NorrorelGridBand(BestmixToken.Field_UpperLimit)
            .WithAllowMoving(true)
            .WithIsDynamic(true);
        // The property name's casing differs from the band name. Visibility comes from the
        // CompositionUpper setting.
        upperBand.WithDynamicIsVisible(() => IsUpperlimitVisible);
        ctx.GridBands.Add(upperBand);

        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceTranslatedConstraintType)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsTypeVisible)
            .WithBand(upperBand);

        // Source upper limit, visible only while the upper-limit band setting is on.
        ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceVisualUpperLimit, false, _compositionDecimals)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsUpperlimitVisible)
            .WithBand(upperBand);

        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TargetTranslatedConstraintType)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsTypeVisible)
            .WithHeaderImage(BestmixImage.CompareReport)
            .WithBand(upperBand);

        ctx.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => x.TargetVisualUpperLimit, false, _compositionDecimals)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsUpperlimitVisible)
            .WithHeaderImage(BestmixImage.CompareReport)
            .WithBand(upperBand);

        // Upper-limit difference in composition decimals; the percentage variant below uses 2.
        ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.VisualUpperLimitDifference, false, _compositionDecimals)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
            .WithBand(upperBand);

        ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.VisualUpperLimitDifferencePerc, false, 2)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
            .WithBand(upperBand);

        // ── SwingMin band ─────────────────────────────────────────────────
        if (_wds.SwingEnabled())
        {
            // Swing bands are created only when swing is enabled at build time. Turning swing on
            // later has no visible effect until RebuildGrid runs again.
            var swingMinBand = new NorrorelGridBand(BestmixToken.Field_SwingMin)
                .WithAllowMoving(true)
                .WithIsDynamic(true);
            swingMinBand.WithDynamicIsVisible(() => IsSwingMinVisible);
            ctx.GridBands.Add(swingMinBand);

            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceTranslatedConstraintType)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsTypeVisible)
                .WithBand(swingMinBand);

            // Source swing minimum, governed by the swing-minimum setting.
            ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceVisualSwingMinimum, false, _compositionDecimals)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsSwingMinVisible)
                .WithBand(swingMinBand);

            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TargetTranslatedConstraintType)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsTypeVisible)
                .WithHeaderImage(BestmixImage.CompareReport)
                .WithBand(swingMinBand);

            ctx.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => x.TargetVisualSwingMinimum, false, _compositionDecimals)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsSwingMinVisible)
                .WithHeaderImage(BestmixImage.CompareReport)
                .WithBand(swingMinBand);

            // Difference columns in the swing bands follow the same global difference switches as
            // the other bands.
            ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.VisualSwingMinimumDifference, false, _compositionDecimals)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                .WithBand(swingMinBand);

            ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.VisualSwingMinimumDifferencePerc, false, 2)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                .WithBand(swingMinBand);
            
            // ── SwingMax band ─────────────────────────────────────────────────
            var swingMaxBand = new NorrorelGridBand(BestmixToken.Field_SwingMax)
                .WithAllowMoving(true)
                .WithIsDynamic(true);
            // Built inside the same swing check as the swing-minimum band, so both swing bands are
            // present together or both absent.
            swingMaxBand.WithDynamicIsVisible(() => IsSwingMaxVisible);
            ctx.GridBands.Add(swingMaxBand);

            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceTranslatedConstraintType)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsTypeVisible)
                .WithBand(swingMaxBand);

            // Source swing maximum, governed by the swing-maximum setting.
            ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceVisualSwingMaximum, false, _compositionDecimals)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsSwingMaxVisible)
                .WithBand(swingMaxBand);

            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TargetTranslatedConstraintType)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsTypeVisible)
                .WithHeaderImage(BestmixImage.CompareReport)
                .WithBand(swingMaxBand);

            ctx.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => x.TargetVisualSwingMaximum, false, _compositionDecimals)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsSwingMaxVisible)
                .WithHeaderImage(BestmixImage.CompareReport)
                .WithBand(swingMaxBand);

            // Swing-maximum difference in composition decimals.
            ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.VisualSwingMaximumDifference, false, _compositionDecimals)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                .WithBand(swingMaxBand);

            ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.VisualSwingMaximumDifferencePerc, false, 2)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                .WithBand(swingMaxBand);
        }

        // Both menu commands capture this particular context instance. Their can-execute functions
        // return true unconditionally.
        ctx.ContextMenuItems = new NorrorelMenuItemCollection
        {
            new NorrorelMenuButton(BestmixToken.Button_Expand, BestmixImage.ExpandAll,      CommandBuilder.CreateAsync(() => ExpandAll(ctx)),      () => true),
            new NorrorelMenuButton(BestmixToken.Button_Collapse, BestmixImage.CollapseAll, CommandBuilder.CreateAsync(() => CollapseAll(ctx)), () => true),
        };

        // Reads Rows on each evaluation, so assigning a new collection to Rows later is picked up
        // by the grid.
        ctx.DynamicItems                 = () => Rows;
        // Rows form a tree, which is what the expand and collapse commands and the parent flags
        // set in SetParentsToShow operate on.
        ctx.IsHierarchical               = true;
        ctx.ShowAutoFilterRow            = false;
        // Fetches the stored layout for this grid's key, or creates one if none exists yet.
        ctx.UserSettings                 = UserSettingsService.Controls.GetOrCreateUserSetting(_gridUserSettingKey);
        // Evaluated lazily, so the filter that ApplyFilter assigns to FixedFilter applies to this
        // context without rebuilding it.
        ctx.DynamicFixedFilter           = () => FixedFilter;

        return ctx;
    }

    /// <summary>
    /// The work is synchronous and returns a completed task so that it fits the asynchronous
    /// command factory.
    /// </summary>
    private Task ExpandAll(NorrorelGridContext<CompareRecipeCompositionRow> context)
    {
        context.ExpandAllNodes();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Synchronous counterpart of ExpandAll for collapsing every node.
    /// </summary>
    private Task CollapseAll(NorrorelGridContext<CompareRecipeCompositionRow> context)
    {
        context.CollapseAllNodes();
        return Task.CompletedTask;
    }

    // ─────────────────────────────────────────────────────────────────────────
    // Filter — handles both filter options
    // ─────────────────────────────────────────────────────────────────────────
    public override void ApplyFilter(string compareRecipeFilterOption)
    {
        // A fresh filter is built on every call. If the option matches neither known name, no
        // fields are added, and the empty filter still replaces the previous FixedFilter.
        var actualFilter = new NorrorelFilter<CompareRecipeCompositionRow>();

        // For each visible band, an OR clause on the values-parent flag is added first, followed
        // by the zero/null conditions for that band's source and target columns. The flag clause
        // lets ancestors marked by SetParentsToShow match even when their own values do not.
        if (compareRecipeFilterOption == BestmixCompareRecipeFilter.WithValues.Name)
        {
            // The parent-flag clause is added once per visible band. With three bands visible, the
            // same clause appears three times in the filter.
            if (IsIngoingWeightVisible)
            {
                actualFilter.AddFilterField(NorrorelBooleanOperator.OR, x => x.IsValuesParentShown, NorrorelFilterOperator.EqualTo, true);
                FilterOutZeroAndNullValues(actualFilter, x => x.SourceVisualAmountAbsoluteMain);
                FilterOutZeroAndNullValues(actualFilter, x => x.TargetVisualAmountAbsoluteMain);
            }

            // Percentage/batch band: source and target percentage amounts.
            if (IsPercentBatchVisible)
            {
                actualFilter.AddFilterField(NorrorelBooleanOperator.OR, x => x.IsValuesParentShown, NorrorelFilterOperator.EqualTo, true);
                FilterOutZeroAndNullValues(actualFilter, x => x.SourceVisualAmountPercentageMain);
                FilterOutZeroAndNullValues(actualFilter, x => x.TargetVisualAmountPercentageMain);
            }

            // Minimum band: source and target minimums.
            if (IsMinimumVisible)
            {
                actualFilter.AddFilterField(NorrorelBooleanOperator.OR, x => x.IsValuesParentShown, NorrorelFilterOperator.EqualTo, true);
                FilterOutZeroAndNullValues(actualFilter, x => x.SourceVisualMinimum);
                FilterOutZeroAndNullValues(actualFilter, x => x.TargetVisualMinimum);
            }

            // Maximum band: source and target maximums.
            if (IsMaximumVisible)
            {
                actualFilter.AddFilterField(NorrorelBooleanOperator.OR, x => x.IsValuesParentShown, NorrorelFilterOperator.EqualTo, true);
                FilterOutZeroAndNullValues(actualFilter, x => x.SourceVisualMaximum);
                FilterOutZeroAndNullValues(actualFilter, x => x.TargetVisualMaximum);
            }

            // Lower-limit band: source and target lower limits.
            if (IsLowerLimitVisible)
            {
                actualFilter.AddFilterField(NorrorelBooleanOperator.OR, x => x.IsValuesParentShown, NorrorelFilterOperator.EqualTo, true);
                FilterOutZeroAndNullValues(actualFilter, x => x.SourceVisualLowerLimit);
                FilterOutZeroAndNullValues(actualFilter, x => x.TargetVisualLowerLimit);
            }

            // Upper-limit band: source and target upper limits.
            if (IsUpperlimitVisible)
            {
                actualFilter.AddFilterField(NorrorelBooleanOperator.OR, x => x.IsValuesParentShown, NorrorelFilterOperator.EqualTo, true);
                FilterOutZeroAndNullValues(actualFilter, x => x.SourceVisualUpperLimit);
                FilterOutZeroAndNullValues(actualFilter, x => x.TargetVisualUpperLimit);
            }

            // Swing columns only exist when swing is enabled, so the visibility setting alone is
            // not enough to include them.
            if (IsSwingMinVisible && _wds.SwingEnabled())
            {
                actualFilter.AddFilterField(NorrorelBooleanOperator.OR, x => x.IsValuesParentShown, NorrorelFilterOperator.EqualTo, true);
                FilterOutZeroAndNullValues(actualFilter, x => x.SourceVisualSwingMinimum);
                FilterOutZeroAndNullValues(actualFilter, x => x.TargetVisualSwingMinimum);
            }

            // Swing maximum, under the same dual condition as swing minimum.
            if (IsSwingMaxVisible && _wds.SwingEnabled())
            {
                actualFilter.AddFilterField(NorrorelBooleanOperator.OR, x => x.IsValuesParentShown, NorrorelFilterOperator.EqualTo, true);
                FilterOutZeroAndNullValues(actualFilter, x => x.SourceVisualSwingMaximum);
                FilterOutZeroAndNullValues(actualFilter, x => x.TargetVisualSwingMaximum);
            }
        }
        else if (compareRecipeFilterOption == BestmixCompareRecipeFilter.WithDifference.Name)
        {
            // The difference option tests only each band's absolute-difference property, never the
            // source, target or percentage-difference columns. It pairs each test with the
            // difference-parent flag instead of the values-parent flag.
            if (IsIngoingWeightVisible)
            {
                actualFilter.AddFilterField(NorrorelBooleanOperator.OR, x => x.IsDifferenceParentShown, NorrorelFilterOperator.EqualTo, true);
                FilterOutZeroAndNullValues(actualFilter, x => x.VisualAmountAbsoluteMainDifference);
            }

            // Percentage/batch band difference.
            if (IsPercentBatchVisible)
            {
                actualFilter.AddFilterField(NorrorelBooleanOperator.OR, x => x.IsDifferenceParentShown, NorrorelFilterOperator.EqualTo, true);
                FilterOutZeroAndNullValues(actualFilter, x => x.VisualAmountPercentageMainDifference);
            }

            // Minimum difference.
            if (IsMinimumVisible)
            {
                actualFilter.AddFilterField(NorrorelBooleanOperator.OR, x => x.IsDifferenceParentShown, NorrorelFilterOperator.EqualTo, true);
                FilterOutZeroAndNullValues(actualFilter, x => x.VisualMinimumDifference);
            }

            // Maximum difference.
            if (IsMaximumVisible)
            {
                actualFilter.AddFilterField(NorrorelBooleanOperator.OR, x => x.IsDifferenceParentShown, NorrorelFilterOperator.EqualTo, true);
                FilterOutZeroAndNullValues(actualFilter, x => x.VisualMaximumDifference);
            }

            // Lower-limit difference.
            if (IsLowerLimitVisible)
            {
                actualFilter.AddFilterField(NorrorelBooleanOperator.OR, x => x.IsDifferenceParentShown, NorrorelFilterOperator.EqualTo, true);
                FilterOutZeroAndNullValues(actualFilter, x => x.VisualLowerLimitDifference);
            }

            // Upper-limit difference.
            if (IsUpperlimitVisible)
            {
                actualFilter.AddFilterField(NorrorelBooleanOperator.OR, x => x.IsDifferenceParentShown, NorrorelFilterOperator.EqualTo, true);
                FilterOutZeroAndNullValues(actualFilter, x => x.VisualUpperLimitDifference);
            }

            // Swing minimum difference, again requiring swing to be enabled.
            if (IsSwingMinVisible && _wds.SwingEnabled())
            {
                actualFilter.AddFilterField(NorrorelBooleanOperator.OR, x => x.IsDifferenceParentShown, NorrorelFilterOperator.EqualTo, true);
                FilterOutZeroAndNullValues(actualFilter, x => x.VisualSwingMinimumDifference);
            }

            // Swing maximum difference, again requiring swing to be enabled.
            if (IsSwingMaxVisible && _wds.SwingEnabled())
            {
                actualFilter.AddFilterField(NorrorelBooleanOperator.OR, x => x.IsDifferenceParentShown, NorrorelFilterOperator.EqualTo, true);
                FilterOutZeroAndNullValues(actualFilter, x => x.VisualSwingMaximumDifference);
            }
        }

        // Assigning the property is all it takes, because the grid context reads FixedFilter
        // through its DynamicFixedFilter lambda.
        FixedFilter = actualFilter;
    }

    /// <summary>
    /// For every row, checks whether it has values or differences in any visible band and, if so,
    /// flags all of its ancestors. Rows are flagged only as ancestors, never for their own content.
    /// The flags are only ever set to true here, never cleared.
    /// </summary>
    private void SetParentsToShow()
    {
        foreach (var row in Rows)
        {
            // Ancestors are looked up in the whole collection separately for each row.
            var parents = row.FindAllParents(Rows);

            // Each check receives its band's visibility flag, and the chain stops at the first
            // true result. The swing checks receive only their visibility settings and no
            // swing-enabled test.
            bool valuesShown = row.HasSourceOrTargetAbsoluteValue(IsIngoingWeightVisible)
                            || row.HasSourceOrTargetPercentageValue(IsPercentBatchVisible)
                            || row.HasSourceOrTargetMinimum(IsMinimumVisible)
                            || row.HasSourceOrTargetMaximum(IsMaximumVisible)
                            || row.HasSourceOrTargetLowerLimit(IsLowerLimitVisible)
                            || row.HasSourceOrTargetUpperLimit(IsUpperlimitVisible)
                            || row.HasSourceOrTargetSwingMin(IsSwingMinVisible)
                            || row.HasSourceOrTargetSwingMax(IsSwingMaxVisible);

            // The composition decimals passed here are the same count used to format the
            // difference columns.
            bool differenceShown = row.HasAnyDifference(
                IsIngoingWeightVisible, IsPercentBatchVisible,
                IsMinimumVisible, IsMaximumVisible,
                IsLowerLimitVisible, IsUpperlimitVisible,
                IsSwingMinVisible, IsSwingMaxVisible,
                _compositionDecimals);

            // Example: a leaf with a source minimum while the Minimum band is visible sets
            // IsValuesParentShown on every ancestor found for it. Ancestors already flagged by an
            // earlier row simply stay true.
            if (valuesShown)     parents.ForEach(x => x.IsValuesParentShown     = true);
            if (differenceShown) parents.ForEach(x => x.IsDifferenceParentShown = true);
        }
    }
}
