/*
 * Shows the recipe comparison dialog's section tabs in one hierarchical grid. Rows from the
 * parent's composition, analysis, parameter, price, external-constraint and declaration view
 * models are wrapped in CompareRecipeOverviewRow and laid out in bands of source, target and
 * difference columns. SetVisibleColumns turns Configuration.Settings and the parent's tab flags
 * into the Is...Visible properties. Those properties decide which bands CreateOverviewContext
 * adds, which sections BuildOverviewRows loads and which conditions ApplyFilter builds. The flags
 * are set only while the grid is built, and priority columns are added to the current GridContext,
 * so RebuildGrid must run before RepopulateRowsForGrid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe;

public class CompareRecipeOverviewControlViewModel : CompareRecipeTabViewModelBase<CompareRecipeOverviewRowCollection, CompareRecipeOverviewRow>
{
    #region Fields

    /// <summary>
    /// Key under which the grid's control user setting is fetched or created through
    /// UserSettingsService.Controls when the grid context is built.
    /// </summary>
    private readonly NorrorelUserSettingKey _gridUserSettingKey;
    /// <summary>
    /// Decimal places for composition-based numbers. They are used by the ingoing weight,
    /// percentage/batch and ratio columns, by the constructors of composition, consolidated,
    /// external and declaration overview rows, and by the HasAnyDifference check. The value
    /// defaults to 4 when the user has no stored setting.
    /// </summary>
    private readonly int _compositionDecimals;
    /// <summary>
    /// Decimal places for the price source, target and absolute difference columns, defaulting to
    /// 2. The price percentage difference column uses a fixed 2 instead.
    /// </summary>
    private readonly int _priceDecimals;
    /// <summary>
    /// Working data set for the current client context. The grid build reads its composition
    /// display type name, its unit system and SwingEnabled, and ApplyFilter checks SwingEnabled
    /// again.
    /// </summary>
    private readonly WorkingDataSet _wds;
    /// <summary>
    /// Owning dialog. It supplies each section tab's view model, the tab visibility flags combined
    /// in SetVisibleColumns, and the FilterViewName applied after every row rebuild.
    /// </summary>
    private readonly CompareRecipeDialogViewModel _parentViewModel;
    /// <summary>
    /// Field name given to every priority column, source and target alike. All of them share this
    /// one identifier and differ only in their header parameter and getter.
    /// </summary>
    private const string PriorityColumnNameIdentifier = "Priority";
    /// <summary>
    /// Band that holds the priority columns, left unset until AddPriorityColumns creates it.
    /// CreatePriorityColumn reads it, so columns can only be created after the band is assigned.
    /// Each AddPriorityColumns call replaces it with a new band.
    /// </summary>
    private NorrorelGridBand _priorityGridBand = null!;
    /// <summary>
    /// Read while building the grid to decide whether the status column is added.
    /// </summary>
    private ApplicationSettings _appSettings;

    #endregion

    #region Constructor

    /// <summary>
    /// The two decimal settings are read once here, so later changes to those user settings do not
    /// reach this instance. The grid key and parent are kept for the grid build and for row
    /// loading.
    /// </summary>
    public CompareRecipeOverviewControlViewModel(CompareRecipeDialogViewModel parentViewModel, CompareRecipeViewModelHelper viewModelHelper, NorrorelUserSettingKey gridUserSettingKey) : base(viewModelHelper)
    {
        _gridUserSettingKey = gridUserSettingKey;
        // Settings are stored as JSON text. A missing value (null) falls back to 4 decimals. A
        // stored value such as 3 is deserialized to the int 3 and used as is, with no range check.
        var value = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name);
        _compositionDecimals = value == null ? 4 : value.FromJson<int>();
        // Same lookup for price decimals, falling back to 2 when the user has never stored the
        // setting.
        var valuePriceDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name);
        _priceDecimals = valuePriceDecimals == null ? 2 : valuePriceDecimals.FromJson<int>();
        // This instance creates its own WorkingDataSet and ApplicationSettings from the client
        // context rather than taking them from the parent.
        _wds = new WorkingDataSet(ClientContext);
        _parentViewModel = parentViewModel;
        _appSettings = new ApplicationSettings(ClientContext);
    }

    #endregion

    #region Properties

    /// <summary>
    /// Header text of this tab in the dialog.
    /// </summary>
    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_Overview;

    /// <summary>
    /// The section flags, composition through declaration, record which sections of the comparison
    /// are shown here. Every setter goes through SetAndNotify, so bound views and the dynamic
    /// visibility lambdas see each change. All setters are private: SetVisibleColumns assigns every
    /// flag, and BuildOverviewRows may later clear some of them.
    /// </summary>
    public bool IsCompositionVisible { get; private set => SetAndNotify(ref field, value); }

    public bool IsConsolidatedCompositionVisible { get; private set => SetAndNotify(ref field, value); }

    public bool IsAnalysisVisible { get; private set => SetAndNotify(ref field, value); }

    public bool IsInputParametersVisible { get; private set => SetAndNotify(ref field, value); }

    public bool IsResultParametersVisible { get; private set => SetAndNotify(ref field, value); }

    public bool IsPriceVisible { get; private set => SetAndNotify(ref field, value); }

    public bool IsExternalSumVisible { get; private set => SetAndNotify(ref field, value); }

    public bool IsExternalRatioVisible { get; private set => SetAndNotify(ref field, value); }

    public bool IsExternalCombinationVisible { get; private set => SetAndNotify(ref field, value); }

    public bool IsDeclarationVisible { get; private set => SetAndNotify(ref field, value); }

    /// <summary>
    /// Band flags decide three things: whether CreateOverviewContext adds a band, whether
    /// ApplyFilter adds conditions for it, and which values SetParentsToShow passes to HasAnyValues
    /// and HasAnyDifference.
    /// </summary>
    public bool IsIngoingWeightGridBandVisible { get; private set => SetAndNotify(ref field, value); }

    public bool IsIngoingWeightRatioGridBandVisible { get; private set => SetAndNotify(ref field, value); }

    public bool IsPercentBatchGridBandVisible { get; private set => SetAndNotify(ref field, value); }

    public bool IsValueGridBandVisible { get; private set => SetAndNotify(ref field, value); }

    public bool IsTargetGridBandVisible { get; private set => SetAndNotify(ref field, value); }

    public bool IsIngredientsUsedGridBandVisible { get; private set => SetAndNotify(ref field, value); }

    public bool IsMinimumGridBandVisible { get; private set => SetAndNotify(ref field, value); }

    public bool IsMaximumGridBandVisible { get; private set => SetAndNotify(ref field, value); }

    public bool IsLowerLimitGridBandVisible { get; private set => SetAndNotify(ref field, value); }

    public bool IsUpperLimitGridBandVisible { get; private set => SetAndNotify(ref field, value); }

    public bool IsSwingMinGridBandVisible { get; private set => SetAndNotify(ref field, value); }

    public bool IsSwingMaxGridBandVisible { get; private set => SetAndNotify(ref field, value); }

    public bool IsPriceGridBandVisible { get; private set => SetAndNotify(ref field, value); }

    /// <summary>
    /// The declaration bands from here on are added with a dynamic visibility bound to their own
    /// flag. BuildOverviewRows can therefore hide a band that is already built by setting its flag
    /// to false.
    /// </summary>
    public bool IsPercentRehydratedGridBandVisible { get; private set => SetAndNotify(ref field, value); }

    public bool IsPercentNonWaterGridBandVisible { get; private set => SetAndNotify(ref field, value); }

    public bool IsPercentNonWaterValueGridBandVisible { get; private set => SetAndNotify(ref field, value); }

    public bool IsNonWaterRehydratedMinimumVisible { get; private set => SetAndNotify(ref field, value); }

    public bool IsNonWaterRehydratedMaximumVisible { get; private set => SetAndNotify(ref field, value); }

    public bool IsNonWaterValueMinimumVisible { get; private set => SetAndNotify(ref field, value); }

    public bool IsNonWaterValueMaximumVisible { get; private set => SetAndNotify(ref field, value); }

    /// <summary>
    /// Read lazily by the priority band's visibility lambda; BuildOverviewRows clears it when no
    /// row has priorities.
    /// </summary>
    public bool IsPriorityVisible { get; private set => SetAndNotify(ref field, value); }

    /// <summary>
    /// Shows or hides every constraint Type label column inside the minimum, maximum, limit and
    /// swing bands without rebuilding the grid.
    /// </summary>
    public bool IsTypeVisible { get; private set => SetAndNotify(ref field, value); }

    #endregion

    #region Management

    /// <summary>
    /// Builds a brand-new grid context each time. As a side effect this recomputes all visibility
    /// flags. Any priority band added to the previous context is gone until the rows are rebuilt.
    /// </summary>
    protected override void RebuildGrid()
    {
        GridContext = CreateOverviewContext();
    }

    /// <summary>
    /// Clears the current rows first, so the grid is empty while the sections reload.
    /// BuildOverviewRows then awaits each visible tab in turn and replaces the collection contents.
    /// </summary>
    protected override async Task RepopulateRowsForGrid()
    {
        Rows.Clear();
        await BuildOverviewRows();
    }

    /// <summary>
    /// Base initialization runs first. Rows is then set to an empty collection, which
    /// RepopulateRowsForGrid later clears and refills, so it must be non-null by then.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        Rows = new CompareRecipeOverviewRowCollection();
    }

    /// <summary>
    /// Each section flag is the configuration switch ANDed with the parent tab's visibility.
    /// Analysis and the three external sections are the exception: they follow configuration alone.
    /// Input and result parameters both depend on the parent's single IsParametersVisible. Band
    /// flags are then ORs, over the visible sections, of each section's own setting for that band.
    /// Example: composition is on in both configuration and parent, and CompositionMinimum is the
    /// only minimum switch set. IsMinimumGridBandVisible is then true and the minimum band is
    /// built.
    /// </summary>
    private void SetVisibleColumns()
    {
        IsCompositionVisible = Configuration.Settings.Composition && _parentViewModel.IsCompositionVisible;
        IsConsolidatedCompositionVisible = Configuration.Settings.ConsolidatedComposition && _parentViewModel.IsConsolidatedCompositionVisible;
        IsAnalysisVisible = Configuration.Settings.Analysis;
        IsResultParametersVisible = Configuration.Settings.ResultParameters && _parentViewModel.IsParametersVisible;
        IsInputParametersVisible = Configuration.Settings.InputParameters && _parentViewModel.IsParametersVisible;
        IsPriceVisible = Configuration.Settings.Price && _parentViewModel.IsPriceVisible;
        IsExternalSumVisible = Configuration.Settings.ExternalSum;
        IsExternalRatioVisible = Configuration.Settings.ExternalRatio;
        IsExternalCombinationVisible = Configuration.Settings.ExternalCombination;
        IsDeclarationVisible = Configuration.Settings.Declaration && _parentViewModel.IsDeclarationVisible;

        // Only composition, consolidated composition, external sum and external ratio can turn on
        // the Type columns. Analysis, parameter and declaration sections never do.
        IsTypeVisible = (IsCompositionVisible && Configuration.Settings.CompositionType) ||
                        (IsConsolidatedCompositionVisible && Configuration.Settings.ConsolidatedCompositionType) ||
                        (IsExternalSumVisible && Configuration.Settings.ExternalSumConstraintType) ||
                        (IsExternalRatioVisible && Configuration.Settings.ExternalRatioConstraintType);

        // Ingoing weight comes only from composition, consolidated composition and external sum.
        // External ratio has its own ratio band below.
        IsIngoingWeightGridBandVisible = (IsCompositionVisible && Configuration.Settings.CompositionIngoingWeight) ||
                                         (IsConsolidatedCompositionVisible && Configuration.Settings.ConsolidatedCompositionIngoingWeight) ||
                                         (IsExternalSumVisible && Configuration.Settings.ExternalSumIngoingWeight);

        // The same three sections decide the percentage/batch band. Its header is chosen later
        // from the composition display type.
        IsPercentBatchGridBandVisible = (IsCompositionVisible && Configuration.Settings.CompositionValueType) ||
                                        (IsConsolidatedCompositionVisible && Configuration.Settings.ConsolidatedCompositionValueType) ||
                                        (IsExternalSumVisible && Configuration.Settings.ExternalSumValueType);

        // Value and Target bands are fed by analysis, both parameter sections and declaration,
        // never by composition or the external sections.
        IsValueGridBandVisible = (IsAnalysisVisible && Configuration.Settings.AnalysisValue) ||
                                 (IsInputParametersVisible && Configuration.Settings.InputParameterValue) ||
                                 (IsResultParametersVisible && Configuration.Settings.ResultParameterValue) ||
                                 (IsDeclarationVisible && Configuration.Settings.DeclarationValue);

        IsTargetGridBandVisible = (IsAnalysisVisible && Configuration.Settings.AnalysisTarget) ||
                                  (IsInputParametersVisible && Configuration.Settings.InputParameterTarget) ||
                                  (IsResultParametersVisible && Configuration.Settings.ResultParameterTarget) ||
                                  (IsDeclarationVisible && Configuration.Settings.DeclarationTarget);

        // These three bands each depend on a single section: external ratio, external combination
        // and price.
        IsIngoingWeightRatioGridBandVisible = IsExternalRatioVisible && Configuration.Settings.ExternalRatioIngoingWeight;
        IsIngredientsUsedGridBandVisible = IsExternalCombinationVisible;
        IsPriceGridBandVisible = IsPriceVisible;

        // Minimum and maximum are the only bands that every section can switch on, nine in all.
        IsMinimumGridBandVisible = (IsCompositionVisible && Configuration.Settings.CompositionMinimum) ||
                                   (IsConsolidatedCompositionVisible && Configuration.Settings.ConsolidatedCompositionMinimum) ||
                                   (IsAnalysisVisible && Configuration.Settings.AnalysisMinimum) ||
                                   (IsInputParametersVisible && Configuration.Settings.InputParameterMinimum) ||
                                   (IsResultParametersVisible && Configuration.Settings.ResultParameterMinimum) ||
                                   (IsExternalSumVisible && Configuration.Settings.ExternalSumMinimum) ||
                                   (IsExternalRatioVisible && Configuration.Settings.ExternalRatioMinimum) ||
                                   (IsExternalCombinationVisible && Configuration.Settings.ExternalCombinationMinimum) ||
                                   (IsDeclarationVisible && Configuration.Settings.DeclarationMinimum);

        IsMaximumGridBandVisible = (IsCompositionVisible && Configuration.Settings.CompositionMaximum) ||
                                   (IsConsolidatedCompositionVisible && Configuration.Settings.ConsolidatedCompositionMaximum) ||
                                   (IsAnalysisVisible && Configuration.Settings.AnalysisMaximum) ||
                                   (IsInputParametersVisible && Configuration.Settings.InputParameterMaximum) ||
                                   (IsResultParametersVisible && Configuration.Settings.ResultParameterMaximum) ||
                                   (IsExternalSumVisible && Configuration.Settings.ExternalSumMaximum) ||
                                   (IsExternalRatioVisible && Configuration.Settings.ExternalRatioMaximum) ||
                                   (IsExternalCombinationVisible && Configuration.Settings.ExternalCombinationMaximum) ||
                                   (IsDeclarationVisible && Configuration.Settings.DeclarationMaximum);

        // Lower and upper limits come from five sections. The parameter sections, external
        // combination and declaration cannot show them.
        IsLowerLimitGridBandVisible = (IsCompositionVisible && Configuration.Settings.CompositionLower) ||
                                      (IsConsolidatedCompositionVisible && Configuration.Settings.ConsolidatedCompositionLower) ||
                                      (IsAnalysisVisible && Configuration.Settings.AnalysisLower) ||
                                      (IsExternalSumVisible && Configuration.Settings.ExternalSumLower) ||
                                      (IsExternalRatioVisible && Configuration.Settings.ExternalRatioLower);

        IsUpperLimitGridBandVisible = (IsCompositionVisible && Configuration.Settings.CompositionUpper) ||
                                      (IsConsolidatedCompositionVisible && Configuration.Settings.ConsolidatedCompositionUpper) ||
                                      (IsAnalysisVisible && Configuration.Settings.AnalysisUpper) ||
                                      (IsExternalSumVisible && Configuration.Settings.ExternalSumUpper) ||
                                      (IsExternalRatioVisible && Configuration.Settings.ExternalRatioUpper);

        // Swing bands have three sources. Even when this flag is true, the band is built and
        // filtered only while the working data set reports swing enabled.
        IsSwingMinGridBandVisible = (IsCompositionVisible && Configuration.Settings.CompositionSwingMinimum) ||
                                     (IsAnalysisVisible && Configuration.Settings.AnalysisSwingMinimum) ||
                                     (IsExternalSumVisible && Configuration.Settings.ExternalSumSwingMinimum);

        IsSwingMaxGridBandVisible = (IsCompositionVisible && Configuration.Settings.CompositionSwingMaximum) ||
                                     (IsAnalysisVisible && Configuration.Settings.AnalysisSwingMaximum) ||
                                     (IsExternalSumVisible && Configuration.Settings.ExternalSumSwingMaximum);

        // Three declaration bands share DeclarationValue, and four share DeclarationMinimum or
        // DeclarationMaximum, so each switch toggles its bands together. BuildOverviewRows may
        // still force all seven to false.
        IsPercentRehydratedGridBandVisible = IsDeclarationVisible && Configuration.Settings.DeclarationValue;
        IsPercentNonWaterGridBandVisible = IsDeclarationVisible && Configuration.Settings.DeclarationValue;
        IsPercentNonWaterValueGridBandVisible = IsDeclarationVisible && Configuration.Settings.DeclarationValue;
        IsNonWaterRehydratedMinimumVisible = IsDeclarationVisible && Configuration.Settings.DeclarationMinimum;
        IsNonWaterRehydratedMaximumVisible = IsDeclarationVisible && Configuration.Settings.DeclarationMaximum;
        IsNonWaterValueMinimumVisible = IsDeclarationVisible && Configuration.Settings.DeclarationMinimum;
        IsNonWaterValueMaximumVisible = IsDeclarationVisible && Configuration.Settings.DeclarationMaximum;
        // This is only the starting value for priority visibility. BuildOverviewRows turns it off
        // when no row has priorities, and priority columns exist only after AddPriorityColumns
        // runs.
        IsPriorityVisible = IsDeclarationVisible && Configuration.Settings.DeclarationPriority;
    }

    #endregion

    #region Grid

    /// <summary>
    /// Produces the grid definition in this order: descriptive columns, then one band per visible
    /// flag in a fixed sequence, then the context menu and data bindings. SetVisibleColumns is
    /// called first so every check below uses the current settings.
    /// </summary>
    private NorrorelGridContext<CompareRecipeOverviewRow> CreateOverviewContext()
    {
        SetVisibleColumns();

        // An override of the composition display type name wins over the default one. The result
        // picks the header of the percentage/batch band.
        var compositionTypeName = _wds.CompositionDisplayTypeNameOverride ?? _wds.CompositionDisplayTypeName;
        // Starts with an empty band list; fields added through the helper methods collect in
        // ctx.GridFields.
        var ctx = new NorrorelGridContext<CompareRecipeOverviewRow>
        {
            GridBands = []
        };

        // The source tab label shows which section a row came from. It is marked fixed, while the
        // code column below is explicitly marked not fixed.
        ctx.AddFieldLabel(BestmixToken.Field_SourceTab, u => u.SourceTab.TranslateToken.TokenTranslatedValue).WithIsFixed(true);
        if (IsDeclarationVisible)
        {
            // Layout component column is added only when declaration rows can be present.
            ctx.AddFieldLabel(BestmixDomainType.LayoutComponent.TranslateToken, x => x.LayoutComponentToken.TokenTranslatedValue);
        }
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, u => u.Code).WithIsFixed(false);
        // Description is rendered bold as rich text and highlighted for rows whose
        // FullAllergenHighlight is true. It is bound one way, so the grid does not write back into
        // the row.
        ctx.AddFieldLabelRichText(NorrorelTranslateToken.Field_Description, u => u.Description, NorrorelTextStyle.Bold).WithApplyRichTextStyle(NorrorelTextStyle.Bold)
            .WithIsHighlighted<CompareRecipeOverviewRow>(x => x.FullAllergenHighlight).WithIsOneWayBinding(true);
        // Extended description is added hidden from the start.
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);

        if (IsCompositionVisible)
        {
            // Site is added only for composition.
            ctx.AddFieldLabel(BestmixToken.Field_Site, u => u.Site);
        }

        if (IsCompositionVisible || IsConsolidatedCompositionVisible)
        {
            // Customer is shared by composition and consolidated composition. Status is added only
            // when either status setting is on, and even then it starts hidden.
            ctx.AddFieldLabel(BestmixToken.Field_Customer, u => u.Customer);

            if (_appSettings.UseStatuses || _appSettings.UseRecipeStatuses)
            {
                ctx.AddFieldLabel(BestmixToken.Field_Status, u => u.Status).WithIsVisible(false);
            }
        }

        if (IsCompositionVisible)
        {
            // Both version columns use the same header token. The CompareReport header image marks
            // the second as the target side, the same marker used on every target column in this
            // grid.
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => (IComparable)x.Version);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => (IComparable)x.TargetVersion)
                .WithHeaderImage(BestmixImage.CompareReport);
        }

        if (IsAnalysisVisible || IsInputParametersVisible || IsResultParametersVisible)
        {
            // Unit and constraint type labels are added once for analysis and parameter rows.
            // Composition-style sections show their type inside the constraint bands instead.
            ctx.AddFieldLabel(BestmixToken.Field_Unit, x => x.UnitDescription);

            //Headers that are not shown for Composition and Consolidated Composition
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.ConstraintTypeDisplayValue);
        }

        // None of the fields added so far has a band yet. This step puts them all into one fixed,
        // unmovable band with an empty title. It must run before any band below is filled, or
        // those fields would be moved into the empty band as well.
        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.Empty).WithAllowMoving(false).WithIsFixed(true);
        ctx.GridFields.ForEach(x => { x.Band = emptyBand; });
        ctx.GridBands.Add(emptyBand);

        //Ingoing Weight
        if (IsIngoingWeightGridBandVisible)
        {
            // The unit text falls back to an empty string when there is no unit system or
            // composition unit. It is inserted into the band header as a parameter.
            var ingoingWeightUnit = _wds.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;
            var ingoingWeightGridBand =
                new NorrorelGridBand(BestmixToken.Field_IngoingWeight_Unit.WithParams(ingoingWeightUnit))
                    .WithAllowMoving(true).WithIsDynamic(true);
            ctx.GridBands.Add(ingoingWeightGridBand);
            // Every band follows this layout: source, then target marked with the CompareReport
            // image, then the absolute difference, then the percentage difference with a fixed 2
            // decimals. The absolute difference shows while IsDifferenceAbsoluteVisible is true,
            // and the percentage difference while IsDifferencePercentualVisible is true. Columns
            // are not sortable and cannot be moved, but the band itself can.
            ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceIngoingWeight, false, _compositionDecimals)
                .WithIsSortable(false).WithAllowMoving(false).WithBand(ingoingWeightGridBand);
            ctx.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => x.TargetIngoingWeight, false, _compositionDecimals)
                .WithIsSortable(false).WithAllowMoving(false).WithHeaderImage(BestmixImage.CompareReport).WithBand(ingoingWeightGridBand);
            ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.IngoingWeightDifference, false,
                    _compositionDecimals).WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                .WithBand(ingoingWeightGridBand);
            ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.IngoingWeightDifferencePerc, false, 2)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                .WithBand(ingoingWeightGridBand);
        }

        //Percentage or batch
        if (IsPercentBatchGridBandVisible)
        {
            // The band is titled Batch only when the display type name equals the OnBatchWeight
            // type's name. Any other name gives Percentage.
            var batchGridBand =
                new NorrorelGridBand(compositionTypeName == BestmixCompositionDisplayType.OnBatchWeight.Name
                        ? BestmixToken.Field_Batch
                        : BestmixToken.Field_Percentage).WithAllowMoving(true)
                    .WithIsDynamic(true);
            ctx.GridBands.Add(batchGridBand);
            ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceVisualAmountPercentageMain, false,
                    _compositionDecimals).WithIsSortable(false).WithAllowMoving(false)
                .WithBand(batchGridBand);
            ctx.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => x.TargetVisualAmountPercentageMain, false,
                    _compositionDecimals).WithIsSortable(false).WithAllowMoving(false)
                .WithHeaderImage(BestmixImage.CompareReport).WithBand(batchGridBand);
            ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.VisualAmountPercentageMainDifference, false,
                    _compositionDecimals).WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                .WithBand(batchGridBand);
            ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.VisualAmountPercentageMainDifferencePerc, false, 2)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                .WithBand(batchGridBand);
        }

        //Value
        if (IsValueGridBandVisible)
        {
            // Value cells use variable-type fields. Each row supplies its own data type, list
            // values and decimals, so the cell format follows the row rather than the column.
            // Editing is switched off.
            var valueGridBand = new NorrorelGridBand(NorrorelTranslateToken.Value).WithAllowMoving(true).WithIsDynamic(true);
            ctx.GridBands.Add(valueGridBand);
            ctx.AddFieldVariableType("SourceValue", ViewModelHelper.SourceHeaderToken, x => (object)x.SourceValue,
                    x => x.DataType, x => x.ListValues, x => x.NumberOfDecimals).WithIsSortable(false)
                .WithAllowMoving(false).WithIsEditable(false)
                .WithBand(valueGridBand);
            ctx.AddFieldVariableType("TargetTarget", ViewModelHelper.TargetHeaderToken, x => (object)x.TargetValue,
                    x => x.DataType, x => x.ListValues, x => x.NumberOfDecimals).WithIsSortable(false)
                .WithAllowMoving(false).WithIsEditable(false).WithHeaderImage(BestmixImage.CompareReport)
                .WithBand(valueGridBand);
            // Differences here use each row's NumberOfDecimals instead of the composition
            // decimals; only the percentage difference is fixed at 2.
            ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => (object)x.ValueDifference, false,
                    x => x.NumberOfDecimals).WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                .WithBand(valueGridBand);
            ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => (object)x.ValueDifferencePerc, false, 2)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                .WithBand(valueGridBand);
        }

        //Target
        if (IsTargetGridBandVisible)
        {
            // Target band mirrors the value band, using the rows' target values with the same
            // per-row type and decimals.
            var targetGridBand = new NorrorelGridBand(NorrorelTranslateToken.Target).WithAllowMoving(true).WithIsDynamic(true);
            ctx.GridBands.Add(targetGridBand);
            ctx.AddFieldVariableType("SourceTarget", ViewModelHelper.SourceHeaderToken, x => (object)x.SourceTarget,
                    x => x.DataType, x => x.ListValues, x => x.NumberOfDecimals).WithIsSortable(false)
                .WithAllowMoving(false).WithIsEditable(false)
                .WithBand(targetGridBand);
            ctx.AddFieldVariableType("TargetTarget", ViewModelHelper.TargetHeaderToken, x => (object)x.TargetTarget,
                    x => x.DataType, x => x.ListValues, x => x.NumberOfDecimals).WithIsSortable(false)
                .WithAllowMoving(false).WithIsEditable(false).WithHeaderImage(BestmixImage.CompareReport)
                .WithBand(targetGridBand);
            ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => (object)x.TargetDifference, false,
                    x => x.NumberOfDecimals).WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                .WithBand(targetGridBand);
            ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => (object)x.TargetDifferencePerc, false, 2)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                .WithBand(targetGridBand);
        }

        //Ingoing Weight Ratio
        if (IsIngoingWeightRatioGridBandVisible)
        {
            // Ratio values use the composition decimals, like the ingoing weight band.
            var field = BestmixToken.Field_IngoingWeight_Ratio;
            var ingoingWeightRatioGridBand = new NorrorelGridBand(field).WithAllowMoving(true).WithIsDynamic(true);
            ctx.GridBands.Add(ingoingWeightRatioGridBand);
            ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceIngoingWeightRatio, false, _compositionDecimals)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithBand(ingoingWeightRatioGridBand);
            ctx.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => x.TargetIngoingWeightRatio, false, _compositionDecimals)
                .WithIsSortable(false).WithAllowMoving(false).WithHeaderImage(BestmixImage.CompareReport)
                .WithBand(ingoingWeightRatioGridBand);
            ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.IngoingWeightRatioDifference, false,
                    _compositionDecimals).WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                .WithBand(ingoingWeightRatioGridBand);
            ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.IngoingWeightRatioDifferencePerc, false, 2)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                .WithBand(ingoingWeightRatioGridBand);
        }

        //Ingredients Used
        if (IsIngredientsUsedGridBandVisible)
        {
            var field = BestmixToken.Field_IngredientsUsed;
            var ingredientsUsedGridBand = new NorrorelGridBand(field)
                .WithAllowMoving(true).WithIsDynamic(true);
            ctx.GridBands.Add(ingredientsUsedGridBand);
            // Ingredients used columns pass no decimal count for source, target and difference.
            // Only the percentage difference fixes 2 decimals.
            ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceIngredientsUsed, false)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithBand(ingredientsUsedGridBand);
            ctx.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => x.TargetIngredientsUsed, false)
                .WithIsSortable(false).WithAllowMoving(false).WithHeaderImage(BestmixImage.CompareReport)
                .WithBand(ingredientsUsedGridBand);
            ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.IngredientsUsedDifference, false)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                .WithBand(ingredientsUsedGridBand);
            ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.IngredientsUsedDifferencePerc, false, 2)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                .WithBand(ingredientsUsedGridBand);
        }

        //Minimum
        if (IsMinimumGridBandVisible)
        {
            // Constraint bands (minimum, maximum, lower and upper limit, swing) have six columns:
            // source type, source value, target type, target value and the two differences. The
            // type columns follow IsTypeVisible, and the values use each row's NumberOfDecimals.
            var minimumGridBand =
                new NorrorelGridBand(NorrorelTranslateToken.Minimum).WithAllowMoving(true).WithIsDynamic(true);
            ctx.GridBands.Add(minimumGridBand);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceTranslatedConstraintType)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsTypeVisible).WithBand(minimumGridBand);
            ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => (object)x.SourceMinimum, false,
                    x => x.NumberOfDecimals)
                .WithIsSortable(false).WithAllowMoving(false).WithBand(minimumGridBand);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TargetTranslatedConstraintType)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsTypeVisible).WithHeaderImage(BestmixImage.CompareReport)
                .WithBand(minimumGridBand);
            ctx.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => (object)x.TargetMinimum, false,
                    x => x.NumberOfDecimals)
                .WithIsSortable(false).WithAllowMoving(false).WithHeaderImage(BestmixImage.CompareReport)
                .WithBand(minimumGridBand);
            ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => (object)x.MinimumDifference, false,
                    x => x.NumberOfDecimals)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                .WithBand(minimumGridBand);
            ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => (object)x.MinimumDifferencePerc, false,
                    2).WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                .WithBand(minimumGridBand);
        }

        //Maximum
        if (IsMaximumGridBandVisible)
        {
            // Same six-column layout as the minimum band, for maximums.
            var maximumGridBand =
                new NorrorelGridBand(NorrorelTranslateToken.Maximum).WithAllowMoving(true).WithIsDynamic(true);
            ctx.GridBands.Add(maximumGridBand);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceTranslatedConstraintType)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsTypeVisible).WithBand(maximumGridBand);
            ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => (object)x.SourceMaximum, false,
                    x => x.NumberOfDecimals)
                .WithIsSortable(false).WithAllowMoving(false).WithBand(maximumGridBand);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TargetTranslatedConstraintType)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsTypeVisible).WithHeaderImage(BestmixImage.CompareReport)
                .WithBand(maximumGridBand);
            ctx.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => (object)x.TargetMaximum, false,
                    x => x.NumberOfDecimals)
                .WithIsSortable(false).WithAllowMoving(false).WithHeaderImage(BestmixImage.CompareReport)
                .WithBand(maximumGridBand);
            ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => (object)x.MaximumDifference, false,
                    x => x.NumberOfDecimals)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                .WithBand(maximumGridBand);
            ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => (object)x.MaximumDifferencePerc, false, 2)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                .WithBand(maximumGridBand);
        }

        //LLWL
        if (IsLowerLimitGridBandVisible)
        {
            // Lower limit band, same six-column layout.
            var lowerLimitGridBand =
                new NorrorelGridBand(BestmixToken.Field_LowerLimit).WithAllowMoving(true).WithIsDynamic(true);
            ctx.GridBands.Add(lowerLimitGridBand);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceTranslatedConstraintType)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsTypeVisible).WithBand(lowerLimitGridBand);
            ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => (object)x.SourceLowerLimit, false,
                    x => x.NumberOfDecimals)
                .WithIsSortable(false).WithAllowMoving(false).WithBand(lowerLimitGridBand);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TargetTranslatedConstraintType)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsTypeVisible).WithHeaderImage(BestmixImage.CompareReport)
                .WithBand(lowerLimitGridBand);
            ctx.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => (object)x.TargetLowerLimit, false,
                    x => x.NumberOfDecimals)
                .WithIsSortable(false).WithAllowMoving(false).WithHeaderImage(BestmixImage.CompareReport)
                .WithBand(lowerLimitGridBand);
            ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => (object)x.LowerLimitDifference, false,
                    x => x.NumberOfDecimals)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                .WithBand(lowerLimitGridBand);
            ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => (object)x.LowerLimitDifferencePerc, false, 2)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                .WithBand(lowerLimitGridBand);
        }

        //ULWL
        if (IsUpperLimitGridBandVisible)
        {
            // Upper limit band, same six-column layout.
            var upperLimitGridBand =
                new NorrorelGridBand(BestmixToken.Field_UpperLimit).WithAllowMoving(true).WithIsDynamic(true);
            ctx.GridBands.Add(upperLimitGridBand);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceTranslatedConstraintType)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsTypeVisible).WithBand(upperLimitGridBand);
            ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => (object)x.SourceUpperLimit, false,
                    x => x.NumberOfDecimals)
                .WithIsSortable(false).WithAllowMoving(false).WithBand(upperLimitGridBand);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TargetTranslatedConstraintType)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsTypeVisible).WithHeaderImage(BestmixImage.CompareReport)
                .WithBand(upperLimitGridBand);
            ctx.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => (object)x.TargetUpperLimit, false,
                    x => x.NumberOfDecimals)
                .WithIsSortable(false).WithAllowMoving(false).WithHeaderImage(BestmixImage.CompareReport)
                .WithBand(upperLimitGridBand);
            ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => (object)x.UpperLimitDifference, false,
                    x => x.NumberOfDecimals)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                .WithBand(upperLimitGridBand);
            ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => (object)x.UpperLimitDifferencePerc, false, 2)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                .WithBand(upperLimitGridBand);
        }

        //SwingMin
        if (_wds.SwingEnabled())
        {
            // Swing bands are built only while swing is enabled in the working data set.
            // ApplyFilter repeats this check, so it never filters on swing fields that have no
            // columns.
            if (IsSwingMinGridBandVisible)
            {
                var swingMinimumGridBand = new NorrorelGridBand(BestmixToken.Field_SwingMin).WithAllowMoving(true).WithIsDynamic(true);
                ctx.GridBands.Add(swingMinimumGridBand);
                ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceTranslatedConstraintType).WithIsSortable(false).WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsTypeVisible).WithBand(swingMinimumGridBand);
                ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => (object)x.SourceSwingMinimum, false, x => x.NumberOfDecimals)
                    .WithIsSortable(false).WithAllowMoving(false).WithBand(swingMinimumGridBand);
                ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TargetTranslatedConstraintType).WithIsSortable(false).WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsTypeVisible).WithHeaderImage(BestmixImage.CompareReport).WithBand(swingMinimumGridBand);
                ctx.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => (object)x.TargetSwingMinimum, false, x => x.NumberOfDecimals)
                    .WithIsSortable(false).WithAllowMoving(false).WithHeaderImage(BestmixImage.CompareReport).WithBand(swingMinimumGridBand);
                ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => (object)x.SwingMinimumDifference, false, x => x.NumberOfDecimals)
                    .WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible).WithBand(swingMinimumGridBand);
                ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => (object)x.SwingMinimumDifferencePerc, false, 2)
                    .WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferencePercentualVisible).WithBand(swingMinimumGridBand);
            }

            //SwingMax
            if (IsSwingMaxGridBandVisible)
            {
                // Swing maximum band, same layout as swing minimum.
                var swingMaximumGridBand = new NorrorelGridBand(BestmixToken.Field_SwingMax).WithAllowMoving(true).WithIsDynamic(true);
                ctx.GridBands.Add(swingMaximumGridBand);
                ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceTranslatedConstraintType)
                    .WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsTypeVisible).WithBand(swingMaximumGridBand);
                ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => (object)x.SourceSwingMaximum, false, x => x.NumberOfDecimals)
                    .WithIsSortable(false).WithAllowMoving(false).WithBand(swingMaximumGridBand);
                ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TargetTranslatedConstraintType)
                    .WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsTypeVisible).WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(swingMaximumGridBand);
                ctx.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => (object)x.TargetSwingMaximum, false, x => x.NumberOfDecimals)
                    .WithIsSortable(false).WithAllowMoving(false).WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(swingMaximumGridBand);
                ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => (object)x.SwingMaximumDifference,
                        false, x => x.NumberOfDecimals)
                    .WithIsSortable(false).WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible).WithBand(swingMaximumGridBand);
                ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => (object)x.SwingMaximumDifferencePerc, false,
                        2)
                    .WithIsSortable(false).WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferencePercentualVisible).WithBand(swingMaximumGridBand);
            }
        }

        //Price
        if (IsPriceGridBandVisible)
        {
            // Price columns use the user's price decimals for source, target and absolute
            // difference.
            var priceGridBand = new NorrorelGridBand(BestmixToken.Field_Price).WithAllowMoving(true).WithIsDynamic(true);
            ctx.GridBands.Add(priceGridBand);
            ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceTotalPrice, false, _priceDecimals)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithBand(priceGridBand);
            ctx.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => x.TargetTotalPrice, false, _priceDecimals)
                .WithIsSortable(false).WithAllowMoving(false).WithBand(priceGridBand).WithHeaderImage(BestmixImage.CompareReport);
            ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TotalPriceDifference, false, _priceDecimals)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                .WithBand(priceGridBand);
            ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TotalPriceDifferencePerc, false,
                    2).WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                .WithBand(priceGridBand);
        }

        //Rehydrated %
        if (IsPercentRehydratedGridBandVisible)
        {
            // Unlike the bands above, each declaration band also binds its own visibility to its
            // flag. BuildOverviewRows runs after this context is built and may clear the flag,
            // which hides the band without a rebuild.
            var percRehydratedGridBand = new NorrorelGridBand(BestmixToken.Field_PercentRehydrated).WithAllowMoving(true).WithIsDynamic(true).WithDynamicIsVisible(() => IsPercentRehydratedGridBandVisible);
            ctx.GridBands.Add(percRehydratedGridBand);
            ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => (object)x.SourcePercentRehydrated, false, x => x.NumberOfDecimals)
                .WithIsSortable(false).WithAllowMoving(false).WithBand(percRehydratedGridBand);
            ctx.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => (object)x.TargetPercentRehydrated, false, x => x.NumberOfDecimals)
                .WithIsSortable(false).WithAllowMoving(false).WithBand(percRehydratedGridBand).WithHeaderImage(BestmixImage.CompareReport);
            ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => (object)x.PercentRehydratedDifference, false, x => x.NumberOfDecimals)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                .WithBand(percRehydratedGridBand);
            ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => (object)x.PercentRehydratedDifferencePerc, false, 2)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                .WithBand(percRehydratedGridBand);
        }

        //% NonWater
        if (IsPercentNonWaterGridBandVisible)
        {
            // Percent non-water band follows the same pattern and is also driven by
            // DeclarationValue.
            var percNonWaterGridBand = new NorrorelGridBand(BestmixToken.Field_PercentNonWater).WithAllowMoving(true).WithIsDynamic(true).WithDynamicIsVisible(() => IsPercentNonWaterGridBandVisible);
            ctx.GridBands.Add(percNonWaterGridBand);
            ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => (object)x.SourcePercentNonWater, false, x => x.NumberOfDecimals)
                .WithIsSortable(false).WithAllowMoving(false).WithBand(percNonWaterGridBand);
            ctx.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => (object)x.TargetPercentNonWater, false, x => x.NumberOfDecimals)
                .WithIsSortable(false).WithAllowMoving(false).WithBand(percNonWaterGridBand).WithHeaderImage(BestmixImage.CompareReport);
            ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => (object)x.PercentNonWaterDifference, false, x => x.NumberOfDecimals)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                .WithBand(percNonWaterGridBand);
            ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => (object)x.PercentNonWaterDifferencePerc, false, 2)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                .WithBand(percNonWaterGridBand);
        }

        //Non %Water rehyd. minimum
        if (IsNonWaterRehydratedMinimumVisible)
        {
            // Rehydrated minimum band, driven by DeclarationMinimum.
            var nonWaterRehydratedMinima = new NorrorelGridBand(BestmixToken.Field_NonWaterRehydratedMinimum).WithAllowMoving(true).WithIsDynamic(true).WithDynamicIsVisible(() => IsNonWaterRehydratedMinimumVisible);
            ctx.GridBands.Add(nonWaterRehydratedMinima);
            ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => (object)x.SourceNonWaterRehydratedMinimum, false, x => x.NumberOfDecimals)
                .WithIsSortable(false).WithAllowMoving(false).WithBand(nonWaterRehydratedMinima);
            ctx.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => (object)x.TargetNonWaterRehydratedMinimum, false, x => x.NumberOfDecimals)
                .WithIsSortable(false).WithAllowMoving(false).WithBand(nonWaterRehydratedMinima).WithHeaderImage(BestmixImage.CompareReport);
            ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => (object)x.NonWaterRehydratedMinimumDifference, false, x => x.NumberOfDecimals)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                .WithBand(nonWaterRehydratedMinima);
            ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => (object)x.NonWaterRehydratedMinimumDifferencePerc, false, 2)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                .WithBand(nonWaterRehydratedMinima);
        }

        //Non %Water rehyd. maximum
        if (IsNonWaterRehydratedMaximumVisible)
        {
            // Rehydrated maximum band, driven by DeclarationMaximum.
            var nonWaterRehydratedMaxima = new NorrorelGridBand(BestmixToken.Field_NonWaterRehydratedMaximum).WithAllowMoving(true).WithIsDynamic(true).WithDynamicIsVisible(() => IsNonWaterRehydratedMaximumVisible);
            ctx.GridBands.Add(nonWaterRehydratedMaxima);
            ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => (object)x.SourceNonWaterRehydratedMaximum, false, x => x.NumberOfDecimals)
                .WithIsSortable(false).WithAllowMoving(false).WithBand(nonWaterRehydratedMaxima);
            ctx.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => (object)x.TargetNonWaterRehydratedMaximum, false, x => x.NumberOfDecimals)
                .WithIsSortable(false).WithAllowMoving(false).WithBand(nonWaterRehydratedMaxima).WithHeaderImage(BestmixImage.CompareReport);
            ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => (object)x.NonWaterRehydratedMaximumDifference, false, x => x.NumberOfDecimals)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                .WithBand(nonWaterRehydratedMaxima);
            ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => (object)x.NonWaterRehydratedMaximumDifferencePerc, false, 2)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                .WithBand(nonWaterRehydratedMaxima);
        }

        //% NonWater value
        if (IsPercentNonWaterValueGridBandVisible)
        {
            // Percent non-water value band, the third band driven by DeclarationValue.
            var percNonWaterValueGridBand = new NorrorelGridBand(BestmixToken.Field_PercentNonWaterValue).WithAllowMoving(true).WithIsDynamic(true).WithDynamicIsVisible(() => IsPercentNonWaterValueGridBandVisible);
            ctx.GridBands.Add(percNonWaterValueGridBand);
            ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => (object)x.SourcePercentNonWaterValue, false, x => x.NumberOfDecimals)
                .WithIsSortable(false).WithAllowMoving(false).WithBand(percNonWaterValueGridBand);
            ctx.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => (object)x.TargetPercentNonWaterValue, false, x => x.NumberOfDecimals)
                .WithIsSortable(false).WithAllowMoving(false).WithBand(percNonWaterValueGridBand).WithHeaderImage(BestmixImage.CompareReport);
            ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => (object)x.PercentNonWaterValueDifference, false, x => x.NumberOfDecimals)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                .WithBand(percNonWaterValueGridBand);
            ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => (object)x.PercentNonWaterValueDifferencePerc, false, 2)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                .WithBand(percNonWaterValueGridBand);
        }

        // % non-water value minimum
        if (IsNonWaterValueMinimumVisible)
        {
            // Non-water value minimum band, driven by DeclarationMinimum.
            var nonWaterValueMinima = new NorrorelGridBand(BestmixToken.Field_NonWaterValueMinimum).WithAllowMoving(true).WithIsDynamic(true).WithDynamicIsVisible(() => IsNonWaterValueMinimumVisible);
            ctx.GridBands.Add(nonWaterValueMinima);
            ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => (object)x.SourceNonWaterValueMinimum, false, x => x.NumberOfDecimals)
                .WithIsSortable(false).WithAllowMoving(false).WithBand(nonWaterValueMinima);
            ctx.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => (object)x.TargetNonWaterValueMinimum, false, x => x.NumberOfDecimals)
                .WithIsSortable(false).WithAllowMoving(false).WithBand(nonWaterValueMinima).WithHeaderImage(BestmixImage.CompareReport);
            ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => (object)x.NonWaterValueMinimumDifference, false, x => x.NumberOfDecimals)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                .WithBand(nonWaterValueMinima);
            ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => (object)x.NonWaterValueMinimumDifferencePerc, false, 2)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                .WithBand(nonWaterValueMinima);
        }

        //Non %Water value maximum
        if (IsNonWaterValueMaximumVisible)
        {
            // Non-water value maximum band, driven by DeclarationMaximum.
            var nonWaterValueMaxima = new NorrorelGridBand(BestmixToken.Field_NonWaterValueMaximum).WithAllowMoving(true).WithIsDynamic(true).WithDynamicIsVisible(() => IsNonWaterValueMaximumVisible);
            ctx.GridBands.Add(nonWaterValueMaxima);
            ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => (object)x.SourceNonWaterValueMaximum, false, x => x.NumberOfDecimals)
                .WithIsSortable(false).WithAllowMoving(false).WithBand(nonWaterValueMaxima);
            ctx.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => (object)x.TargetNonWaterValueMaximum, false, x => x.NumberOfDecimals)
                .WithIsSortable(false).WithAllowMoving(false).WithBand(nonWaterValueMaxima).WithHeaderImage(BestmixImage.CompareReport);
            ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => (object)x.NonWaterValueMaximumDifference, false, x => x.NumberOfDecimals)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                .WithBand(nonWaterValueMaxima);
            ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => (object)x.NonWaterValueMaximumDifferencePerc, false, 2)
                .WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                .WithBand(nonWaterValueMaxima);
        }

        // The context menu offers expand and collapse of all hierarchy nodes; both commands can
        // always execute.
        ctx.ContextMenuItems = new NorrorelMenuItemCollection
        {
            new NorrorelMenuButton(BestmixToken.Button_Expand, BestmixImage.ExpandAll, CommandBuilder.CreateAsync(() => ExpandAll(ctx)), () => true, false),
            new NorrorelMenuButton(BestmixToken.Button_Collapse, BestmixImage.CollapseAll
                , CommandBuilder.CreateAsync(() => CollapseAll(ctx)), () => true, false)
        };

        #region dynamic data binding
        // Rows is read through a lambda each time, so the grid follows later ReplaceAll calls on
        // the collection. Rows form a tree, and no auto-filter row is shown.
        ctx.DynamicItems = () => Rows;
        ctx.IsHierarchical = true;
        ctx.ShowAutoFilterRow = false;
        // The control setting for the stored key is cast explicitly to IControlUserSetting; the
        // cast throws if another type comes back.
        ctx.UserSettings =
            (IControlUserSetting)UserSettingsService.Controls
                .GetOrCreateUserSetting(_gridUserSettingKey);
        // The fixed filter is also read lazily. Each ApplyFilter call that replaces FixedFilter
        // reaches the grid without rebuilding the context.
        ctx.DynamicFixedFilter = () => FixedFilter;

        #endregion

        return ctx;
    }

    /// <summary>
    /// Expanding is synchronous; the completed task only satisfies the async command built by
    /// CommandBuilder.CreateAsync.
    /// </summary>
    private Task ExpandAll(NorrorelGridContext<CompareRecipeOverviewRow> context)
    {
        context.ExpandAllNodes();

        return Task.CompletedTask;
    }

    /// <summary>
    /// Collapse counterpart of ExpandAll, also returning an already completed task.
    /// </summary>
    private Task CollapseAll(NorrorelGridContext<CompareRecipeOverviewRow> context)
    {
        context.CollapseAllNodes();

        return Task.CompletedTask;
    }

    #endregion

    #region Rows

    /// <summary>
    /// Loads the visible sections strictly one after another in a fixed order, which is also the
    /// row order: composition, consolidated composition, analysis, input and result parameters,
    /// price, external sum, ratio and combination, declaration. Each tab view model is initialized
    /// for the overview before its rows are wrapped in new overview rows. Rows is touched only at
    /// the end, so an exception in any section leaves Rows as it was when this method began.
    /// </summary>
    private async Task BuildOverviewRows()
    {
        var overviewRowCollection = new CompareRecipeOverviewRowCollection();

        //Composition
        if (IsCompositionVisible)
        {
            var compositionViewModel = _parentViewModel.CompositionControlViewModel;

            // InitializeForOverview is awaited before the tab's Rows are read, so the rows reflect
            // that initialization.
            await compositionViewModel.InitializeForOverview();

            // Cast throws InvalidCastException if the tab's collection holds a row of another
            // type. Composition rows get the composition decimals.
            overviewRowCollection.AddRange(compositionViewModel.Rows.Cast<CompareRecipeCompositionRow>()
                .Select(row =>
                    new CompareRecipeOverviewRow(row, _compositionDecimals)));

            // Links each composition child to its parent's HierarchicalKey by matching ParentId to
            // NodeId. At this point the collection holds only composition rows, so the search
            // stays within them. A child whose parent is missing keeps its key, and with duplicate
            // node ids the first match wins.
            foreach (var row in overviewRowCollection.Where(x => x.ParentId.HasValue))
            {
                var parentRow = overviewRowCollection.FirstOrDefault(x => x.NodeId == row.ParentId);
                if (parentRow != null)
                {
                    row.ParentHierarchicalKey = parentRow.HierarchicalKey;
                }
            }
        }

        //Consolidated composition
        if (IsConsolidatedCompositionVisible)
        {
            var compositionViewModel = _parentViewModel.ConsolidatedCompositionControlViewModel;

            await compositionViewModel.InitializeForOverview();

            // Consolidated rows are added without any parent linking.
            overviewRowCollection.AddRange(compositionViewModel.Rows.Cast<CompareRecipeConsolidatedCompositionRow>()
                .Select(row =>
                    new CompareRecipeOverviewRow(row, _compositionDecimals)));
        }

        //Analysis
        if (IsAnalysisVisible)
        {
            var analysisViewModel = _parentViewModel.AnalysisControlViewModel;

            await analysisViewModel.InitializeForOverview();

            // Analysis, parameter and price rows use constructors without a decimal count.
            overviewRowCollection.AddRange(analysisViewModel.Rows.Cast<CompareRecipeAnalysisRow>().Select(row =>
                new CompareRecipeOverviewRow(row)));
        }

        //Input Parameters
        if (IsInputParametersVisible)
        {
            var inputParametersViewModel = _parentViewModel.InputParametersControlViewModel;

            await inputParametersViewModel.InitializeForOverview();

            overviewRowCollection.AddRange(inputParametersViewModel.Rows.Cast<CompareRecipeInputParametersRow>().Select(row =>
                new CompareRecipeOverviewRow(row)));
        }

        //Result Parameters
        if (IsResultParametersVisible)
        {
            var resultParametersViewModel = _parentViewModel.ResultParametersControlViewModel;

            await resultParametersViewModel.InitializeForOverview();

            overviewRowCollection.AddRange(resultParametersViewModel.Rows.Cast<CompareRecipeResultParametersRow>().Select(row =>
                new CompareRecipeOverviewRow(row)));
        }

        //Price
        if (IsPriceVisible)
        {
            var priceViewModel = _parentViewModel.PriceControlViewModel;

            await priceViewModel.InitializeForOverview();

            overviewRowCollection.AddRange(priceViewModel.Rows.Cast<CompareRecipePriceRow>().Select(row =>
                new CompareRecipeOverviewRow(row)));
        }

        //External Sum
        if (IsExternalSumVisible)
        {
            var externalConstraintViewModel = _parentViewModel.ExternalSumControlViewModel;

            await externalConstraintViewModel.InitializeForOverview();

            // The three external sections share one row type, so the source tab name is passed to
            // tell them apart.
            overviewRowCollection.AddRange(externalConstraintViewModel.Rows.Cast<CompareRecipeExternalConstraintRow>()
                .Select(row => new CompareRecipeOverviewRow(row,
                    CompareRecipeOverviewSourceTab.ExternalSum.Name, _compositionDecimals)));
        }

        //External Ratio
        if (IsExternalRatioVisible)
        {
            var externalConstraintViewModel = _parentViewModel.ExternalRatioControlViewModel;

            await externalConstraintViewModel.InitializeForOverview();

            overviewRowCollection.AddRange(externalConstraintViewModel.Rows.Cast<CompareRecipeExternalConstraintRow>()
                .Select(row => new CompareRecipeOverviewRow(row,
                    CompareRecipeOverviewSourceTab.ExternalRatio.Name, _compositionDecimals)));
        }

        //External Combination
        if (IsExternalCombinationVisible)
        {
            var externalConstraintViewModel = _parentViewModel.ExternalCombinationControlViewModel;

            await externalConstraintViewModel.InitializeForOverview();

            overviewRowCollection.AddRange(externalConstraintViewModel.Rows.Cast<CompareRecipeExternalConstraintRow>()
                .Select(row => new CompareRecipeOverviewRow(row,
                    CompareRecipeOverviewSourceTab.ExternalCombination.Name, _compositionDecimals)));
        }

        //Declaration
        if (IsDeclarationVisible)
        {
            var declarationViewModel = _parentViewModel.DeclarationControlViewModel;

            await declarationViewModel.InitializeForOverview();

            // Declaration rows get the composition decimals too.
            overviewRowCollection.AddRange(declarationViewModel.Rows.Cast<CompareRecipeDeclarationRow>().Select(row =>
                new CompareRecipeOverviewRow(row, _compositionDecimals)));


            #region No priorities found
            // Checks the whole collection, not only declaration rows, for a QuidRuleName equal to
            // the RehydratedWeightOverTotalRehydratedWeight rule's name. If no row has it, the
            // seven declaration-specific bands are hidden. Their visibility lambdas pick this up
            // in the existing grid, and ApplyFilter, called below, then skips their conditions.
            if (!overviewRowCollection.Any(x => x.QuidRuleName == BestmixQuidRule.RehydratedWeightOverTotalRehydratedWeight.Name))
            {
                IsPercentRehydratedGridBandVisible = false;
                IsPercentNonWaterGridBandVisible = false;
                IsPercentNonWaterValueGridBandVisible = false;
                IsNonWaterRehydratedMinimumVisible = false;
                IsNonWaterRehydratedMaximumVisible = false;
                IsNonWaterValueMinimumVisible = false;
                IsNonWaterValueMaximumVisible = false;
            }

            // Priority columns are added only when some row has priorities; otherwise the priority
            // flag is cleared.
            if (!overviewRowCollection.Any(x => x.HasPriorities))
            {
                IsPriorityVisible = false;
            }
            else
            {
                AddPriorityColumns(overviewRowCollection);
            }
            #endregion
        }

        // Order matters here. Rows must hold the new rows before SetParentsToShow sets the parent
        // flags. Those flags must be set before ApplyFilter, whose conditions test
        // IsValuesParentShown and IsDifferenceParentShown.
        Rows.ReplaceAll(overviewRowCollection);
        NotifyOfPropertyChange(nameof(Rows));
        SetParentsToShow();
        ApplyFilter(_parentViewModel.FilterViewName);
    }

    /// <summary>
    /// Adds a priority band to the current grid context, plus a source and a target column for each
    /// distinct priority id. Example: source keys {3, 1} and target keys {1, 5} give ids [1, 3, 5],
    /// so six columns in ascending id order. Rows are then padded so every row has an entry for
    /// every id, because the column getters index the dictionaries by id.
    /// </summary>
    private void AddPriorityColumns(CompareRecipeOverviewRowCollection rows)
    {
        // Works on whatever context RebuildGrid last produced; columns added here last only until
        // the next rebuild.
        var ctx = GridContext as NorrorelGridContext<CompareRecipeOverviewRow>;

        _priorityGridBand = new NorrorelGridBand(BestmixToken.Field_Priority).WithAllowMoving(true).WithIsDynamic(true).WithDynamicIsVisible(() => IsPriorityVisible);
        ctx.GridBands.Add(_priorityGridBand);

        // Rows without a priority dictionary add no keys to the id list.
        var sourceKeys = rows.SelectMany(x => x.SourcePriorities?.Keys ?? Enumerable.Empty<int>());
        var targetKeys = rows.SelectMany(x => x.TargetPriorities?.Keys ?? Enumerable.Empty<int>());
        var priorityIds = sourceKeys.Concat(targetKeys)
            .Distinct()
            .OrderBy(x => x)
            .ToList();

        foreach (var priorityId in priorityIds)
        {
            CreatePriorityColumn(ctx, priorityId);
        }

        foreach (var row in rows)
        {
            // Except is materialized with ToList before anything is added. Adding to the
            // dictionary while its Keys are still being enumerated would throw. Each missing id
            // gets a null entry.
            foreach (var missingKey in priorityIds.Except(row.SourcePriorities.Keys).ToList())
            {
                row.SourcePriorities.Add(missingKey, null);
            }

            foreach (var missingKey in priorityIds.Except(row.TargetPriorities.Keys).ToList())
            {
                row.TargetPriorities.Add(missingKey, null);
            }
        }
    }

    /// <summary>
    /// Creates the source and target columns for one priority id. Both share the header token with
    /// the id as parameter, and the target is marked with the CompareReport image. Column
    /// properties are set directly instead of through the With... helpers.
    /// </summary>
    private void CreatePriorityColumn(NorrorelGridContext<CompareRecipeOverviewRow> ctx, int priorityId)
    {
        var sourceColumn = ctx.AddFieldVariableType(PriorityColumnNameIdentifier,
            BestmixToken.Field_PriorityWithId.WithParams(priorityId),
            x => x.SourcePriorities[priorityId].Value,
            x => x.SourcePriorities[priorityId].DataType,
            null,
            x => x.SourcePriorities[priorityId].NumberOfDecimals,
            null,
            false);
        sourceColumn.IsSortable = false;
        sourceColumn.AllowMoving = false;
        sourceColumn.Band = _priorityGridBand;

        var targetColumn = ctx.AddFieldVariableType(PriorityColumnNameIdentifier, BestmixToken.Field_PriorityWithId.WithParams(priorityId),
            x => x.TargetPriorities[priorityId].Value,
            x => x.TargetPriorities[priorityId].DataType,
            null,
            x => x.TargetPriorities[priorityId].NumberOfDecimals,
            null,
            false);
        targetColumn.IsSortable = false;
        targetColumn.AllowMoving = false;
        targetColumn.HeaderImage = BestmixImage.CompareReport;
        targetColumn.Band = _priorityGridBand;

        // These fields are added after the grid already exists, so the context is told that its
        // field list changed.
        ctx?.ForceGridFieldChange();
    }
    #endregion

    #region Filtering
    /// <summary>
    /// Replaces FixedFilter with a new filter for the chosen option. With WithValues, each visible
    /// band adds an AND condition that IsValuesParentShown is true, plus zero-and-null checks on
    /// its source and target fields. With WithDifference, each visible band adds
    /// IsDifferenceParentShown plus a check on its absolute difference. Any other option leaves the
    /// filter without conditions. The parent-shown condition is repeated once for every visible
    /// band.
    /// </summary>
    public override void ApplyFilter(string compareRecipeFilterOption)
    {
        var dynamicFilter = new NorrorelFilter<CompareRecipeOverviewRow>();
        if (compareRecipeFilterOption == BestmixCompareRecipeFilter.WithValues.Name)
        {
            if (IsIngoingWeightGridBandVisible)
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.OpAnd, x => x.IsValuesParentShown, NorrorelFilterOperator.EqualTo,
                    true, NorrorelFilterFieldParenthesisMode.Neutral);
                // Source and target each go through FilterOutZeroAndNullValues, the helper every
                // band below uses as well.
                FilterOutZeroAndNullValues(dynamicFilter, x => x.SourceIngoingWeight);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.TargetIngoingWeight);
            }
            if (IsPercentBatchGridBandVisible)
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.OpAnd, x => x.IsValuesParentShown, NorrorelFilterOperator.EqualTo,
                    true, NorrorelFilterFieldParenthesisMode.Neutral);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.SourceVisualAmountPercentageMain);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.TargetVisualAmountPercentageMain);
            }
            if (IsValueGridBandVisible)
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.OpAnd, x => x.IsValuesParentShown, NorrorelFilterOperator.EqualTo,
                    true, NorrorelFilterFieldParenthesisMode.Neutral);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.SourceValue);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.TargetValue);
            }
            if (IsTargetGridBandVisible)
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.OpAnd, x => x.IsValuesParentShown, NorrorelFilterOperator.EqualTo,
                    true, NorrorelFilterFieldParenthesisMode.Neutral);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.SourceTarget);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.TargetTarget);
            }
            if (IsIngoingWeightRatioGridBandVisible)
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.OpAnd, x => x.IsValuesParentShown, NorrorelFilterOperator.EqualTo,
                    true, NorrorelFilterFieldParenthesisMode.Neutral);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.SourceIngoingWeightRatio);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.TargetIngoingWeightRatio);
            }
            if (IsIngredientsUsedGridBandVisible)
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.OpAnd, x => x.IsValuesParentShown, NorrorelFilterOperator.EqualTo,
                    true, NorrorelFilterFieldParenthesisMode.Neutral);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.SourceIngredientsUsed);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.TargetIngredientsUsed);
            }
            // Constraint bands filter on their source and target values, never on the type label
            // columns.
            if (IsMinimumGridBandVisible)
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.OpAnd, x => x.IsValuesParentShown, NorrorelFilterOperator.EqualTo,
                    true, NorrorelFilterFieldParenthesisMode.Neutral);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.SourceMinimum);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.TargetMinimum);
            }
            if (IsMaximumGridBandVisible)
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.OpAnd, x => x.IsValuesParentShown, NorrorelFilterOperator.EqualTo,
                    true, NorrorelFilterFieldParenthesisMode.Neutral);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.SourceMaximum);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.TargetMaximum);
            }
            if (IsLowerLimitGridBandVisible)
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.OpAnd, x => x.IsValuesParentShown, NorrorelFilterOperator.EqualTo,
                    true, NorrorelFilterFieldParenthesisMode.Neutral);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.SourceLowerLimit);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.TargetLowerLimit);
            }
            if (IsUpperLimitGridBandVisible)
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.OpAnd, x => x.IsValuesParentShown, NorrorelFilterOperator.EqualTo,
                    true, NorrorelFilterFieldParenthesisMode.Neutral);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.SourceUpperLimit);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.TargetUpperLimit);
            }
            // Swing conditions also require swing enabled, matching the grid build, because
            // otherwise the swing bands were never added.
            if (IsSwingMinGridBandVisible && _wds.SwingEnabled())
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.OpAnd, x => x.IsValuesParentShown, NorrorelFilterOperator.EqualTo,
                    true, NorrorelFilterFieldParenthesisMode.Neutral);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.SourceSwingMinimum);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.TargetSwingMinimum);
            }
            if (IsSwingMaxGridBandVisible && _wds.SwingEnabled())
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.OpAnd, x => x.IsValuesParentShown, NorrorelFilterOperator.EqualTo,
                    true, NorrorelFilterFieldParenthesisMode.Neutral);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.SourceSwingMaximum);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.TargetSwingMaximum);
            }
            if (IsPriceGridBandVisible)
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.OpAnd, x => x.IsValuesParentShown, NorrorelFilterOperator.EqualTo,
                    true, NorrorelFilterFieldParenthesisMode.Neutral);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.SourceTotalPrice);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.TargetTotalPrice);
            }
            // BuildOverviewRows may have cleared the declaration band flags before this runs;
            // cleared bands contribute no conditions.
            if (IsPercentRehydratedGridBandVisible)
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.OpAnd, x => x.IsValuesParentShown, NorrorelFilterOperator.EqualTo,
                    true, NorrorelFilterFieldParenthesisMode.Neutral);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.SourcePercentRehydrated);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.TargetPercentRehydrated);
            }
            if (IsPercentNonWaterGridBandVisible)
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.OpAnd, x => x.IsValuesParentShown, NorrorelFilterOperator.EqualTo,
                   true, NorrorelFilterFieldParenthesisMode.Neutral);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.SourcePercentNonWater);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.TargetPercentNonWater);
            }
            if (IsNonWaterRehydratedMinimumVisible)
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.OpAnd, x => x.IsValuesParentShown, NorrorelFilterOperator.EqualTo,
                    true, NorrorelFilterFieldParenthesisMode.Neutral);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.SourceNonWaterRehydratedMinimum);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.TargetNonWaterRehydratedMinimum);
            }
            if (IsNonWaterRehydratedMaximumVisible)
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.OpAnd, x => x.IsValuesParentShown, NorrorelFilterOperator.EqualTo,
                    true, NorrorelFilterFieldParenthesisMode.Neutral);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.SourceNonWaterRehydratedMaximum);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.TargetNonWaterRehydratedMaximum);
            }
            if (IsPercentNonWaterValueGridBandVisible)
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.OpAnd, x => x.IsValuesParentShown, NorrorelFilterOperator.EqualTo,
                    true, NorrorelFilterFieldParenthesisMode.Neutral);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.SourcePercentNonWaterValue);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.TargetPercentNonWaterValue);
            }
            if (IsNonWaterValueMinimumVisible)
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.OpAnd, x => x.IsValuesParentShown, NorrorelFilterOperator.EqualTo,
                    true, NorrorelFilterFieldParenthesisMode.Neutral);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.SourceNonWaterValueMinimum);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.TargetNonWaterValueMinimum);
            }
            if (IsNonWaterValueMaximumVisible)
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.OpAnd, x => x.IsValuesParentShown, NorrorelFilterOperator.EqualTo,
                    true, NorrorelFilterFieldParenthesisMode.Neutral);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.SourceNonWaterValueMaximum);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.TargetNonWaterValueMaximum);
            }
        }
        else if (compareRecipeFilterOption == BestmixCompareRecipeFilter.WithDifference.Name)
        {
            // Difference mode checks only the absolute difference fields, never the percentage
            // ones.
            if (IsIngoingWeightGridBandVisible)
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.OpAnd, x => x.IsDifferenceParentShown, NorrorelFilterOperator.EqualTo,
                    true, NorrorelFilterFieldParenthesisMode.Neutral);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.IngoingWeightDifference);
            }
            if (IsPercentBatchGridBandVisible)
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.OpAnd, x => x.IsDifferenceParentShown, NorrorelFilterOperator.EqualTo,
                    true, NorrorelFilterFieldParenthesisMode.Neutral);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.VisualAmountPercentageMainDifference);
            }
            if (IsValueGridBandVisible)
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.OpAnd, x => x.IsDifferenceParentShown, NorrorelFilterOperator.EqualTo,
                    true, NorrorelFilterFieldParenthesisMode.Neutral);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.ValueDifference);
            }
            if (IsTargetGridBandVisible)
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.OpAnd, x => x.IsDifferenceParentShown, NorrorelFilterOperator.EqualTo,
                    true, NorrorelFilterFieldParenthesisMode.Neutral);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.TargetDifference);
            }
            if (IsIngoingWeightRatioGridBandVisible)
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.OpAnd, x => x.IsDifferenceParentShown, NorrorelFilterOperator.EqualTo,
                    true, NorrorelFilterFieldParenthesisMode.Neutral);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.IngoingWeightRatioDifference);
            }
            if (IsIngredientsUsedGridBandVisible)
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.OpAnd, x => x.IsDifferenceParentShown, NorrorelFilterOperator.EqualTo,
                    true, NorrorelFilterFieldParenthesisMode.Neutral);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.IngredientsUsedDifference);
            }
            if (IsMinimumGridBandVisible)
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.OpAnd, x => x.IsDifferenceParentShown, NorrorelFilterOperator.EqualTo,
                    true, NorrorelFilterFieldParenthesisMode.Neutral);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.MinimumDifference);
            }
            if (IsMaximumGridBandVisible)
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.OpAnd, x => x.IsDifferenceParentShown, NorrorelFilterOperator.EqualTo,
                    true, NorrorelFilterFieldParenthesisMode.Neutral);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.MaximumDifference);
            }
            if (IsLowerLimitGridBandVisible)
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.OpAnd, x => x.IsDifferenceParentShown, NorrorelFilterOperator.EqualTo,
                    true, NorrorelFilterFieldParenthesisMode.Neutral);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.LowerLimitDifference);
            }
            if (IsUpperLimitGridBandVisible)
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.OpAnd, x => x.IsDifferenceParentShown, NorrorelFilterOperator.EqualTo,
                    true, NorrorelFilterFieldParenthesisMode.Neutral);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.UpperLimitDifference);
            }
            if (IsSwingMinGridBandVisible && _wds.SwingEnabled())
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.OpAnd, x => x.IsDifferenceParentShown, NorrorelFilterOperator.EqualTo,
                    true, NorrorelFilterFieldParenthesisMode.Neutral);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.SwingMinimumDifference);
            }
            if (IsSwingMaxGridBandVisible && _wds.SwingEnabled())
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.OpAnd, x => x.IsDifferenceParentShown, NorrorelFilterOperator.EqualTo,
                    true, NorrorelFilterFieldParenthesisMode.Neutral);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.SwingMaximumDifference);
            }
            if (IsPriceGridBandVisible)
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.OpAnd, x => x.IsDifferenceParentShown, NorrorelFilterOperator.EqualTo,
                    true, NorrorelFilterFieldParenthesisMode.Neutral);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.TotalPriceDifference);
            }
            if (IsPercentRehydratedGridBandVisible)
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.OpAnd, x => x.IsDifferenceParentShown, NorrorelFilterOperator.EqualTo,
                    true, NorrorelFilterFieldParenthesisMode.Neutral);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.PercentRehydratedDifference);
            }
            if (IsPercentNonWaterGridBandVisible)
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.OpAnd, x => x.IsDifferenceParentShown, NorrorelFilterOperator.EqualTo,
                    true, NorrorelFilterFieldParenthesisMode.Neutral);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.PercentNonWaterDifference);
            }
            if (IsNonWaterRehydratedMinimumVisible)
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.OpAnd, x => x.IsDifferenceParentShown, NorrorelFilterOperator.EqualTo,
                    true, NorrorelFilterFieldParenthesisMode.Neutral);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.NonWaterRehydratedMinimumDifference);
            }
            if (IsNonWaterRehydratedMaximumVisible)
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.OpAnd, x => x.IsDifferenceParentShown, NorrorelFilterOperator.EqualTo,
                    true, NorrorelFilterFieldParenthesisMode.Neutral);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.NonWaterRehydratedMaximumDifference);
            }
            if (IsPercentNonWaterValueGridBandVisible)
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.OpAnd, x => x.IsDifferenceParentShown, NorrorelFilterOperator.EqualTo,
                    true, NorrorelFilterFieldParenthesisMode.Neutral);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.PercentNonWaterValueDifference);
            }
            if (IsNonWaterValueMinimumVisible)
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.OpAnd, x => x.IsDifferenceParentShown, NorrorelFilterOperator.EqualTo,
                    true, NorrorelFilterFieldParenthesisMode.Neutral);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.NonWaterValueMinimumDifference);
            }
            if (IsNonWaterValueMaximumVisible)
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.OpAnd, x => x.IsDifferenceParentShown, NorrorelFilterOperator.EqualTo,
                    true, NorrorelFilterFieldParenthesisMode.Neutral);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.NonWaterValueMaximumDifference);
            }
        }

        // Assigning FixedFilter is enough, because the grid reads it through DynamicFixedFilter.
        FixedFilter = dynamicFilter;
    }

    /// <summary>
    /// For each hierarchical row, follows ParentId to NodeId among hierarchical rows to collect its
    /// ancestors, stopping at the first id with no match. If the row has values in a visible band,
    /// every ancestor gets IsValuesParentShown; if it has a difference, every ancestor gets
    /// IsDifferenceParentShown. Flags are only ever set to true here. Example: C has parent 2, B
    /// has NodeId 2 and parent 1, A has NodeId 1. If C has values, B and A are marked, but C itself
    /// is not.
    /// </summary>
    private void SetParentsToShow()
    {
        // Rows that are not hierarchical are neither checked nor usable as ancestors.
        var nodes = Rows.Where(x => x.IsHierarchical).ToList();

        foreach (var row in nodes)
        {
            var allParentNodes = new List<CompareRecipeOverviewRow>();
            // The walk starts from the first row with this row's node id, which is the row itself
            // unless ids repeat.
            var currentNode = nodes.FirstOrDefault(r => r.NodeId == row.NodeId);

            while (currentNode is { ParentId: not null })
            {
                var parentNode = nodes.FirstOrDefault(r => r.NodeId == currentNode.ParentId.Value);
                if (parentNode == null)
                {
                    break;
                }

                allParentNodes.Add(parentNode);
                currentNode = parentNode;
            }

            // Only the thirteen general band flags are passed, so values in the
            // declaration-specific bands do not mark parents.
            if (row.HasAnyValues(
                    IsIngoingWeightGridBandVisible,
                    IsPercentBatchGridBandVisible,
                    IsValueGridBandVisible,
                    IsTargetGridBandVisible,
                    IsIngoingWeightRatioGridBandVisible,
                    IsIngredientsUsedGridBandVisible,
                    IsMinimumGridBandVisible,
                    IsMaximumGridBandVisible,
                    IsLowerLimitGridBandVisible,
                    IsUpperLimitGridBandVisible,
                    IsSwingMinGridBandVisible,
                    IsSwingMaxGridBandVisible,
                    IsPriceGridBandVisible))
                allParentNodes.ForEach(x => x.IsValuesParentShown = true);
            // The difference check receives the same flags plus the composition decimals.
            if (row.HasAnyDifference(
                    IsIngoingWeightGridBandVisible,
                    IsPercentBatchGridBandVisible,
                    IsValueGridBandVisible,
                    IsTargetGridBandVisible,
                    IsIngoingWeightRatioGridBandVisible,
                    IsIngredientsUsedGridBandVisible,
                    IsMinimumGridBandVisible,
                    IsMaximumGridBandVisible,
                    IsLowerLimitGridBandVisible,
                    IsUpperLimitGridBandVisible,
                    IsSwingMinGridBandVisible,
                    IsSwingMaxGridBandVisible,
                    IsPriceGridBandVisible,
                    _compositionDecimals))
                allParentNodes.ForEach(x => x.IsDifferenceParentShown = true);
        }
    }
    #endregion
}
