/*
 * Builds and drives the analysis tab of a deviation report. Each grid row pairs one formula's
 * analysis value with another formula's constraint for one nutrient and constraint type, and the
 * grid groups min/max, limit and swing columns into bands. The static Build creates the view model
 * and runs InitializeGridAndFilters, which builds the grid definition first (fixing column
 * visibility from the shared configuration), then the rows, then the nutrient selection table
 * picker, and finally applies the stored table. Rows are built only while the collection is empty.
 * The chosen nutrient selection table orders rows through a sequencer, and ApplyFilter narrows
 * rows through a fixed filter that the grid reads on demand.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Formulas.PushPull;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas.Deviation;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.CommonEventArgs.Projects;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.Report.DeviationReport;
/// <summary>
/// The source formula supplies the analysis values and the target formula supplies the constraints
/// and the allowed constraint types. Swing or push/pull framework constraints are added depending
/// on the shared configuration.
/// </summary>
public class DeviationReportAnalysisControlViewModel : Main.Formulas.CompareRecipe.DeviationReportTabViewModelBase, IHasNutrientSelectionTable
{
    private readonly ISharedConfiguration _sharedState;
    /// <summary>
    /// Supplies the analysis values and the animal type used for row sequencing; when it is a
    /// Product, rows may be told to recalculate values.
    /// </summary>
    private Formula SourceFormula;
    /// <summary>
    /// Decides which constraint types get rows, supplies the constraint for every row, and is the
    /// formula the swing helper calculates against.
    /// </summary>
    private Formula TargetFormula;
    /// <summary>
    /// Table id whose values sit in _nutrientSelectionValueCollection; together the two fields form
    /// a one-entry cache, so applying the same table again skips the DomainObjectCache fetch.
    /// </summary>
    private int? _nutrientSelectionTableId;
    /// <summary>
    /// Supplies the unit system, the composition display type, the swing switch and a table id that
    /// the grid and row building read.
    /// </summary>
    private readonly WorkingDataSet _wds;
    private NutrientSelectionValueCollection _nutrientSelectionValueCollection;
    /// <summary>
    /// Swing constraints are only computed through this helper when the swing band is visible.
    /// </summary>
    private readonly RecipeSwingHelper _recipeSwingHelper;
    private readonly int _compositionDecimals;
    /// <summary>
    /// Template-specific key under which the chosen nutrient selection table is stored;
    /// SetInitialNutrientSelectionTable reads the choice back through it.
    /// </summary>
    private NorrorelUserSettingKey _recipeNutrientSelectionTableUnserSetting;
    private FormulaEditController _recipeController;
    private ApplicationSettings _applicationSettings;
    /// <summary>
    /// Null or empty means BuildAnalysisRows still has to run; RepopulateRowsForGrid checks exactly
    /// that condition.
    /// </summary>
    private DeviationRecipeAnalysisRowCollection _analysisRows;
    private INorrorelFormContext _nutrientSelectionTableFormContext;
    /// <summary>
    /// Passed as the previous sequence to ApplyNutrientSelection; a non-empty value that matches
    /// the newly computed sequence makes it keep the current sequencer.
    /// </summary>
    private List<int> _nutrientWithConstraintsSequence;
    private List<int> _basisNutrientWithConstraintsSequence;
    private List<int> _concentrateNutrientWithConstraintsSequence;
    private ListNutrientSelectionTable _nutrientSelectionTable;
    /// <summary>
    /// Orders grid rows by SequenceId; the grid reads it through DynamicSequencer, so assigning a
    /// new one reorders rows without rebuilding the grid.
    /// </summary>
    private NorrorelSequencer<DeviationRecipeAnalysisRow, int> _analysisContextSequencer;
    private int? _dryMatterId;
    /// <summary>
    /// Read by the grid through DynamicFixedFilter; ApplyFilter replaces it as a whole.
    /// </summary>
    private NorrorelFilter<DeviationRecipeAnalysisRow> _fixedFilter;
    /// <summary>
    /// The first three band flags follow the shared configuration in SetVisibleColumns, and the two
    /// deviation-kind flags are set by SetDeviationType. Each combined column flag is the AND of
    /// one band flag and one kind flag.
    /// </summary>
    private bool _isMinimumMaximumVisible;
    private bool _isLowerUpperLimitVisible;
    private bool _isSwingMinMaxVisible;
    private bool _isTypeVisible;
    private bool _isAbsoluteDeviationVisible;
    private bool _isPercentualDeviationVisible;
    private bool _mandatoryNST;

    /// <summary>
    /// Composition decimals come from a user setting stored as JSON, with 4 when no value is
    /// stored. The swing helper gets a reference recipe id only when the source formula is a
    /// Recipe, and the template flag only when the controller's template is a RecipeTemplate;
    /// otherwise it gets null and false. No grid or rows exist yet, so InitializeGridAndFilters has
    /// to run before the view is used.
    /// </summary>
    public DeviationReportAnalysisControlViewModel(ISharedConfiguration sharedstate, Formula sourceRecipe, Formula targetFormula, FormulaEditController controller)
    {
        _sharedState = sharedstate;
        string compositionDecimals = UserSettingsService.Data.GetValueForKey(Bestmix.Domain.NorrorelEnums.UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name);
        _compositionDecimals = compositionDecimals == null ? 4 : compositionDecimals.FromJson<int>();
        _wds = new WorkingDataSet(ClientContext);
        SourceFormula = sourceRecipe;
        TargetFormula = targetFormula;
        int? referenceRecipeId = SourceFormula is Recipe recipe ? recipe.ReferenceRecipeId : null;
        RecipeTemplate recipeTemplate = controller.FormulaRelatedTemplate as RecipeTemplate;
        bool useProductFromReferenceRecipe = recipeTemplate?.UseProductFromReferenceRecipe ?? false;
        // The helper is keyed on the source formula's id, while BuildAnalysisRows later asks it
        // for constraints against the target formula.
        _recipeSwingHelper = new RecipeSwingHelper(SourceFormula.Id, referenceRecipeId, useProductFromReferenceRecipe, FormulaOpenedFrom.Formula, ViewModelBase.ApplicationServices.SharedBusinessServices.DomainObjectCache, ApiClient, _wds, EventAggregator);
        ApplicationSettings = new ApplicationSettings(ClientContext);
        DryMatterId = ApplicationSettings.SystemNutrientDryMatterId;
        _recipeNutrientSelectionTableUnserSetting = controller.GetOrCreateUserTemplateKey(Bestmix.Domain.NorrorelEnums.UserSettingKey.UserSettingsFormula_NutrientSelectionTable);
        _recipeController = controller;
        // Whether a nutrient selection table must be chosen comes from the controller's template;
        // it is exposed for binding only.
        MandatoryNST = _recipeController.GetTemplateMandatoryNST();
    }

    /// <summary>
    /// Initialization is asynchronous and the constructor cannot await, so this factory returns the
    /// view model only after the grid, rows, picker and nutrient sequencing are all in place.
    /// </summary>
    public static async Task<DeviationReportAnalysisControlViewModel> Build(ISharedConfiguration sharedstate, Formula sourceRecipe, Formula targetRecipe, FormulaEditController controller)
    {
        DeviationReportAnalysisControlViewModel deviationReportAnalysisViewModel = new(sharedstate, sourceRecipe, targetRecipe, controller);
        await deviationReportAnalysisViewModel.InitializeGridAndFilters();
        return deviationReportAnalysisViewModel;
    }
    protected ApplicationSettings ApplicationSettings
    {
        get => _applicationSettings;
        set
        {
            // This setter and the ones below return early on an equal value, so assigning the same
            // value raises no change notification.
            if (Equals(_applicationSettings, value)) return;
            _applicationSettings = value;
            OnPropertyChanged();
        }
    }
    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Analysis;

    public DeviationRecipeAnalysisRowCollection AnalysisRows
    {
        get => _analysisRows;
        private set
        {
            if (Equals(_analysisRows, value)) return;
            _analysisRows = value;
            OnPropertyChanged();
        }
    }

    public INorrorelFormContext NutrientSelectionTableFormContext
    {
        get => _nutrientSelectionTableFormContext;
        private set
        {
            if (Equals(_nutrientSelectionTableFormContext, value)) return;
            _nutrientSelectionTableFormContext = value;
            OnPropertyChanged();
        }
    }

    public List<int> NutrientWithConstraintsSequence
    {
        get => _nutrientWithConstraintsSequence;
        set
        {
            if (Equals(_nutrientWithConstraintsSequence, value)) return;
            _nutrientWithConstraintsSequence = value;
            OnPropertyChanged();
        }
    }

    public List<int> BasisNutrientWithConstraintsSequence
    {
        get => _basisNutrientWithConstraintsSequence;
        set
        {
            if (Equals(_basisNutrientWithConstraintsSequence, value)) return;
            _basisNutrientWithConstraintsSequence = value;
            OnPropertyChanged();
        }
    }

    public List<int> ConcentrateNutrientWithConstraintsSequence
    {
        get => _concentrateNutrientWithConstraintsSequence;
        set
        {
            if (Equals(_concentrateNutrientWithConstraintsSequence, value)) return;
            _concentrateNutrientWithConstraintsSequence = value;
            OnPropertyChanged();
        }
    }

    public ListNutrientSelectionTable NutrientSelectionTable
    {
        get => _nutrientSelectionTable;
        set
        {
            if (Equals(_nutrientSelectionTable, value)) return;
            _nutrientSelectionTable = value;
            OnPropertyChanged();
        }
    }

    public NorrorelSequencer<DeviationRecipeAnalysisRow, int> AnalysisContextSequencer
    {
        get => _analysisContextSequencer;
        set
        {
            if (Equals(_analysisContextSequencer, value)) return;
            _analysisContextSequencer = value;
            OnPropertyChanged();
        }
    }

    public int? DryMatterId
    {
        get => _dryMatterId;
        private set
        {
            // Compared with == on the nullable value, so null to null counts as unchanged.
            if (_dryMatterId == value) return;
            _dryMatterId = value;
            OnPropertyChanged();
        }
    }

    public NorrorelFilter<DeviationRecipeAnalysisRow> FixedFilter
    {
        get => _fixedFilter;
        private set
        {
            if (Equals(_fixedFilter, value)) return;
            _fixedFilter = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Also notifies the two combined min/max deviation flags, because they are computed from this
    /// value and would otherwise keep their old visible state in observers.
    /// </summary>
    public bool IsMinimumMaximumVisible
    {
        get => _isMinimumMaximumVisible;
        private set
        {
            if (_isMinimumMaximumVisible == value) return;
            _isMinimumMaximumVisible = value;
            OnPropertyChanged(nameof(IsAbsoluteDeviationMinMaxVisible));
            OnPropertyChanged(nameof(IsPercentualDeviationMinMaxVisible));
            OnPropertyChanged(nameof(IsMinimumMaximumVisible));
        }
    }

    public bool IsLowerUpperLimitVisible
    {
        get => _isLowerUpperLimitVisible;
        private set
        {
            if (_isLowerUpperLimitVisible == value) return;
            _isLowerUpperLimitVisible = value;
            OnPropertyChanged(nameof(IsAbsoluteDeviationLimitVisible));
            OnPropertyChanged(nameof(IsPercentualDeviationLimitVisible));
            OnPropertyChanged(nameof(IsLowerUpperLimitVisible));
        }
    }

    public bool IsSwingMinMaxVisible
    {
        get => _isSwingMinMaxVisible;
        private set
        {
            if (_isSwingMinMaxVisible == value) return;
            _isSwingMinMaxVisible = value;
            OnPropertyChanged(nameof(IsAbsoluteDeviationSwingVisible));
            OnPropertyChanged(nameof(IsPercentualDeviationSwingVisible));
            OnPropertyChanged(nameof(IsSwingMinMaxVisible));
        }
    }

    public bool IsTypeVisible
    {
        get => _isTypeVisible;
        private set
        {
            if (_isTypeVisible == value) return;
            _isTypeVisible = value;
            OnPropertyChanged(nameof(IsTypeVisible));
        }
    }

    /// <summary>
    /// Notifies all three absolute combined flags. For example, with the min/max band shown,
    /// turning this on makes IsAbsoluteDeviationMinMaxVisible true, and its column's dynamic
    /// visibility then shows it.
    /// </summary>
    public bool IsAbsoluteDeviationVisible
    {
        get => _isAbsoluteDeviationVisible;
        private set
        {
            if (_isAbsoluteDeviationVisible == value) return;
            _isAbsoluteDeviationVisible = value;
            OnPropertyChanged(nameof(IsAbsoluteDeviationMinMaxVisible));
            OnPropertyChanged(nameof(IsAbsoluteDeviationSwingVisible));
            OnPropertyChanged(nameof(IsAbsoluteDeviationLimitVisible));
            OnPropertyChanged(nameof(IsAbsoluteDeviationVisible));
        }
    }

    public bool IsPercentualDeviationVisible
    {
        get => _isPercentualDeviationVisible;
        private set
        {
            if (_isPercentualDeviationVisible == value) return;
            _isPercentualDeviationVisible = value;
            OnPropertyChanged(nameof(IsPercentualDeviationMinMaxVisible));
            OnPropertyChanged(nameof(IsPercentualDeviationSwingVisible));
            OnPropertyChanged(nameof(IsPercentualDeviationLimitVisible));
            OnPropertyChanged(nameof(IsPercentualDeviationVisible));
        }
    }

    /// <summary>
    /// Each combined flag is true only when both its band and its deviation kind are on. For
    /// example, band on and absolute off gives false, so the column stays hidden.
    /// </summary>
    public bool IsAbsoluteDeviationMinMaxVisible => IsMinimumMaximumVisible && IsAbsoluteDeviationVisible;

    public bool IsPercentualDeviationMinMaxVisible => IsMinimumMaximumVisible && IsPercentualDeviationVisible;

    public bool IsAbsoluteDeviationSwingVisible => IsSwingMinMaxVisible && IsAbsoluteDeviationVisible;

    public bool IsPercentualDeviationSwingVisible => IsSwingMinMaxVisible && IsPercentualDeviationVisible;

    public bool IsAbsoluteDeviationLimitVisible => IsLowerUpperLimitVisible && IsAbsoluteDeviationVisible;

    public bool IsPercentualDeviationLimitVisible => IsLowerUpperLimitVisible && IsPercentualDeviationVisible;

    public bool MandatoryNST
    {
        get => _mandatoryNST;
        set
        {
            if (_mandatoryNST == value) return;
            _mandatoryNST = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// CreateAnalysisContext rereads the shared configuration before defining columns, so this has
    /// to run before rows are built for IsSwingMinMaxVisible to hold its current value.
    /// </summary>
    protected override void RebuildGrid() => GridContext = CreateAnalysisContext();

    /// <summary>
    /// Rows are built only when none exist, so reactivating the tab keeps the existing rows and
    /// their computed deviations.
    /// </summary>
    protected override async Task RepopulateRowsForGrid()
    {
        if (AnalysisRows.IsNullOrEmpty()) AnalysisRows = await BuildAnalysisRows();
    }

    /// <summary>
    /// The order matters. RebuildGrid sets the visibility flags that row building reads, and
    /// resetting AnalysisRows to empty makes the repopulate step build for sure. The stored table
    /// is applied last because sequencing needs the rows.
    /// </summary>
    public async Task InitializeGridAndFilters()
    {
        RebuildGrid();
        AnalysisRows = new();
        await RepopulateRowsForGrid();
        await BuildAnalysisButtons();
        await SetInitialNutrientSelectionTable();
    }

    /// <summary>
    /// Refreshes visibility and the grid definition from the current configuration and recreates
    /// the table picker. Existing rows are not rebuilt here and the table is not reapplied, so rows
    /// stay as first computed unless the collection is empty.
    /// </summary>
    public override async Task OnActivated()
    {
        await base.OnActivated();
        RebuildGrid();
        await RepopulateRowsForGrid();
        await BuildAnalysisButtons();
    }

    /// <summary>
    /// Swing columns need three conditions at once: the configuration setting, swing enabled in the
    /// working data set, and validation against recipe constraints. With framework validation the
    /// swing band therefore stays off.
    /// </summary>
    private void SetVisibleColumns()
    {
        IsMinimumMaximumVisible = _sharedState.Configuration.Settings.AnalysisMinMax;
        IsLowerUpperLimitVisible = _sharedState.Configuration.Settings.AnalysisLowerLimitUpperLimit;
        IsSwingMinMaxVisible = _sharedState.Configuration.Settings.AnalysisSwingMinSwingMax && _wds.SwingEnabled()
                                                                                            && _sharedState.Configuration.Settings.ValidateWith == BestmixValidateWithConstraints.RecipeConstraints.Name;
        IsTypeVisible        = _sharedState.Configuration.Settings.CompositionType;
    }

    /// <summary>
    /// Defines a fixed, unmovable unnamed band for the identity columns and value, then movable
    /// bands for min/max, for limits and, only if swing is visible now, for swing. Each band holds
    /// its two bound values plus an absolute and a percentual deviation column. Their visibility,
    /// the items, the sequencer and the fixed filter are all lambdas, so later property changes
    /// take effect on this grid without rebuilding it.
    /// </summary>
    private NorrorelGridContext<DeviationRecipeAnalysisRow> CreateAnalysisContext()
    {
        SetVisibleColumns();
        NorrorelGridContext<DeviationRecipeAnalysisRow> context = new() { GridBands = new() };
        context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.NutrientCode);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.NutrientDescription);
        context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.NutrientExtendedDescription).WithIsVisible(false);
        context.AddFieldLabel(BestmixToken.Field_Unit, x => x.NutrientUnitDescription);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.NutrientValueType.DisplayValue);
        context.AddFieldNumeric(NorrorelTranslateToken.Field_Value, x => x.NutrientValue, false, x => x.NumberOfDecimals);

        NorrorelGridBand emptyBand = new(NorrorelTranslateToken.NullToken) { AllowMoving = false };

        // The fields added so far are the leading columns; all of them are put in the empty band
        // before any other band exists.
        context.GridFields.ForEach(x => x.Band = emptyBand);
        context.GridBands.Add(emptyBand);
        // Header suffix for the percentual deviation columns: percentage when the working data set
        // shows compositions in percent, otherwise batch.
        string compositionDisplayType = _wds.CompositionDisplayTypeName == BestmixCompositionDisplayType.InPercent.Name
                                            ? BestmixToken.Field_Percentage
                                            : BestmixToken.Field_Batch;
        NorrorelGridBand minMaxBand = new NorrorelGridBand(BestmixToken.Field_MinimumMaximum)
                                                     .WithAllowMoving()
                                                     .WithIsDynamic();
        minMaxBand.WithDynamicIsVisible(() => IsMinimumMaximumVisible);
        context.GridBands.Add(minMaxBand);
        context.AddFieldNumeric(NorrorelTranslateToken.Minimum, x => x.Minimum, false, x => x.NumberOfDecimals).WithIsSortable().WithAllowMoving().WithBand(minMaxBand).WithDynamicIsVisible(() => IsMinimumMaximumVisible);
        context.AddFieldNumeric(NorrorelTranslateToken.Maximum, x => x.Maximum, false, x => x.NumberOfDecimals).WithIsSortable().WithAllowMoving().WithBand(minMaxBand).WithDynamicIsVisible(() => IsMinimumMaximumVisible);
        context.AddFieldNumeric(BestmixToken.UiLabel_Deviation, x => x.AbsoluteDeviationMinMax, false, x => x.NumberOfDecimals).WithIsSortable().WithAllowMoving().WithBand(minMaxBand).WithDynamicIsVisible(() => IsAbsoluteDeviationMinMaxVisible);
        context.AddFieldNumeric(BestmixToken.Field_Deviation.WithParams(compositionDisplayType), x => x.PercentualDeviationMinMax, false, x => x.NumberOfDecimals).WithIsSortable().WithAllowMoving().WithBand(minMaxBand).WithDynamicIsVisible(() => IsPercentualDeviationMinMaxVisible);

        NorrorelGridBand upperLowerLimitBand = new NorrorelGridBand(BestmixToken.UiLabel_LowerLimitUpperLimit)
                                            .WithAllowMoving()
                                            .WithIsDynamic();
        upperLowerLimitBand.WithDynamicIsVisible(() => IsLowerUpperLimitVisible);
        context.GridBands.Add(upperLowerLimitBand);
        context.AddFieldNumeric(BestmixToken.Field_LowerLimit, x => x.LowerLimit, false, x => x.NumberOfDecimals).WithIsSortable().WithAllowMoving().WithBand(upperLowerLimitBand).WithDynamicIsVisible(() => IsLowerUpperLimitVisible);
        context.AddFieldNumeric(BestmixToken.Field_UpperLimit, x => x.UpperLimit, false, x => x.NumberOfDecimals).WithIsSortable().WithAllowMoving().WithBand(upperLowerLimitBand).WithDynamicIsVisible(() => IsLowerUpperLimitVisible);
        context.AddFieldNumeric(BestmixToken.UiLabel_Deviation, x => x.AbsoluteDeviationLowerUpper, false, x => x.NumberOfDecimals).WithIsSortable().WithAllowMoving().WithBand(upperLowerLimitBand).WithDynamicIsVisible(() => IsAbsoluteDeviationLimitVisible);
        context.AddFieldNumeric(BestmixToken.Field_Deviation.WithParams(compositionDisplayType), x => x.PercentualDeviationLowerUpper, false, x => x.NumberOfDecimals).WithIsSortable().WithAllowMoving().WithBand(upperLowerLimitBand).WithDynamicIsVisible(() => IsPercentualDeviationLimitVisible);

        // Unlike the other bands, swing columns are not created at all while hidden, so turning
        // swing on later needs RebuildGrid to add them.
        if (IsSwingMinMaxVisible)
        {
            NorrorelGridBand swingBand = new NorrorelGridBand(BestmixToken.UiLabel_SwingMinSwingMax)
                                      .WithAllowMoving()
                                      .WithIsDynamic();
            swingBand.WithDynamicIsVisible(() => IsSwingMinMaxVisible);
            context.GridBands.Add(swingBand);
            context.AddFieldNumeric(BestmixToken.Field_SwingMin, x => x.SwingMinimum, false, x => x.NumberOfDecimals).WithIsSortable().WithAllowMoving().WithBand(swingBand).WithDynamicIsVisible(() => IsSwingMinMaxVisible);
            context.AddFieldNumeric(BestmixToken.Field_SwingMax, x => x.SwingMaximum, false, x => x.NumberOfDecimals).WithIsSortable().WithAllowMoving().WithBand(swingBand).WithDynamicIsVisible(() => IsSwingMinMaxVisible);
            context.AddFieldNumeric(BestmixToken.UiLabel_Deviation, x => x.AbsoluteDeviationSwing, false, x => x.NumberOfDecimals).WithIsSortable().WithAllowMoving().WithBand(swingBand).WithDynamicIsVisible(() => IsAbsoluteDeviationSwingVisible);
            context.AddFieldNumeric(BestmixToken.Field_Deviation.WithParams(compositionDisplayType), x => x.PercentualDeviationSwing, false, x => x.NumberOfDecimals).WithIsSortable().WithAllowMoving().WithBand(swingBand).WithDynamicIsVisible(() => IsPercentualDeviationSwingVisible);
        }

        context.DynamicItems = () => AnalysisRows;
        context.DynamicSequencer = () => AnalysisContextSequencer;
        context.ShowAutoFilterRow = true;
        context.EnableCustomRowColoring = true;
        // Column layout is saved under a user setting for this grid, so it persists separately
        // from other grids.
        context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(Bestmix.Domain.NorrorelEnums.UserSettingKey.DeviationReport_Analysis_GridLayout);
        context.DynamicFixedFilter = () => FixedFilter;
        return context;
    }

    /// <summary>
    /// The setters notify only when a value actually changes; the explicit notifications after them
    /// raise all six combined flags on every call. No work is awaited, so the task is already
    /// complete when returned.
    /// </summary>
    public async Task SetDeviationType(bool absoluteDeviationVisible, bool percentualDeviationVisible)
    {
        IsPercentualDeviationVisible = percentualDeviationVisible;
        IsAbsoluteDeviationVisible = absoluteDeviationVisible;
        NotifyOfPropertyChange(nameof(IsAbsoluteDeviationMinMaxVisible));
        NotifyOfPropertyChange(nameof(IsPercentualDeviationMinMaxVisible));
        NotifyOfPropertyChange(nameof(IsAbsoluteDeviationLimitVisible));
        NotifyOfPropertyChange(nameof(IsPercentualDeviationLimitVisible));
        NotifyOfPropertyChange(nameof(IsAbsoluteDeviationSwingVisible));
        NotifyOfPropertyChange(nameof(IsPercentualDeviationSwingVisible));
        await Task.CompletedTask;
    }

    /// <summary>
    /// Cross product of every nutrient with read permission, ordered by code, with every constraint
    /// type allowed for the target formula. For example, nutrients A and B with types X and Y give
    /// (A,X), (A,Y), (B,X), (B,Y). These pairs are the row keys in BuildFormulaAnalysisRows, so
    /// their order is also the row order before sequencing.
    /// </summary>
    private List<(int nutrientId, string constraintType)> GetNutrientsWithConstraintTypes()
    {
        List<ListNutrient> nutrients =
            ApiClient.ListObjectCache.Get<ListNutrient>().Where(x => x.HasReadPermission).ToList();

        // Types come from the target formula only, so the source formula's own composition
        // settings do not affect which rows exist.
        List<BestmixFormulaNutrientValueType> nutrientValueTypes = GetNutrientValueTypes(TargetFormula);

        List<(int nutrientId, string constraintType)> result = (from nutrient in nutrients.OrderBy(nutrient => nutrient.Code)
                                                                from constraintType in nutrientValueTypes
                                                                select (nutrient.Id, constraintType.Name)).ToList();
        return result;
    }
    /// <summary>
    /// Keeps the types from GetAll in their order, but only those whose names
    /// GetNutrientValueTypeNamesForFormula allows. It then drops the reference-based type when the
    /// formula's reference nutrient and value are invalid, and the volume-based type when the
    /// formula has no density.
    /// </summary>
    private List<BestmixFormulaNutrientValueType> GetNutrientValueTypes(Formula formula)
    {
        List<BestmixFormulaNutrientValueType> nutrientValueTypes = new();

        List<string> nutrientValueTypeNames = GetNutrientValueTypeNamesForFormula(formula);

        foreach (BestmixFormulaNutrientValueType type in FormulaNutrientConstraintHelper.GetAll(formula.LiquidRecipe))
        {
            if (!nutrientValueTypeNames.Contains(type.Name))
                continue;

            nutrientValueTypes.Add(type);
        }

        if (formula.HasInvalidReferenceNutrientAndValue)
            nutrientValueTypes.Remove(BestmixFormulaNutrientValueType.OnRef);

        if (!formula.Density.HasValue)
            nutrientValueTypes.Remove(BestmixFormulaNutrientValueType.OnVolume);

        return nutrientValueTypes;
    }

    /// <summary>
    /// Two switches select the allowed set. Without absolute composition and without feeding rate
    /// only non-absolute types are allowed, and formulating as a concentrate widens either set. For
    /// example, a concentrate with feeding rate gives GetAll, and a non-concentrate with neither
    /// gives GetNonAbsolute. Only names are returned because the caller filters by name.
    /// </summary>
    private List<string> GetNutrientValueTypeNamesForFormula(Formula formula)
    {
        IEnumerable<BestmixFormulaNutrientValueType> types;

        if (!formula.HasAbsoluteComposition && !formula.HasFeedingRate)
        {
            types = formula.FormulateAsConcentrate
                        ? FormulaNutrientConstraintHelper.GetAllNonAbsolute(formula.LiquidRecipe)
                        : FormulaNutrientConstraintHelper.GetNonAbsolute(formula.LiquidRecipe);
        }
        else
        {
            types = formula.FormulateAsConcentrate
                        ? FormulaNutrientConstraintHelper.GetAll(formula.LiquidRecipe)
                        : FormulaNutrientConstraintHelper.GetAllNonConcentrate(formula.LiquidRecipe);
        }

        List<string> nutrientValueTypeNamesForFormula = types.Select(x => x.Name).ToList();
        return nutrientValueTypeNamesForFormula;
    }

    /// <summary>
    /// For every nutrient/type key, left-joins each formula's analysis values by nutrient and its
    /// constraints by nutrient and type. Gaps are filled with new placeholder objects carrying the
    /// nutrient id and type, so each key yields at least one row even when a formula lacks data.
    /// Every row is built from the source analysis value and the target constraint for the same
    /// key, then colored and appended to the supplied collection.
    /// </summary>
    private async Task BuildFormulaAnalysisRows(DeviationRecipeAnalysisRowCollection deviationAnalysisRows,
                                                List<(int nutrientId, string constraintType)> nutrientsWithConstraintTypes, int unitSystemId, SwingConstraints swingConstraints,
                                                UnitConverterNutrient unitConverterNutrient)
    {
        FormulaPushPullFrameworkCacheHelper pushPullCommandHelper = new(SharedBusinessServices);

        // True only when the setting is on and the source formula is a Product; for any other
        // formula kind every row is created with false.
        bool doRecalculateActionalValues = _sharedState.Configuration.Settings.DoRecalculateAnalysisValues &&
                                           SourceFormula is Product;

        // ToDictionary throws on a repeated key, so the target formula may hold at most one
        // analysis value per nutrient and one constraint per nutrient and type.
        Dictionary<(int nutrientId, string constraintType), (AnalysisValue AnalysisValue, NutrientConstraint NutrientConstraint, (int nutrientId, string constraintType) RowKey)>
            targetFormulaAnalysisValuesWithConstraint = (from nutrientWithConstraintType in nutrientsWithConstraintTypes

                                                         join analysisValue in TargetFormula.Analysis
                                                         on nutrientWithConstraintType.nutrientId equals analysisValue.NutrientId into leftJoined1
                                                         from analysisValue in leftJoined1.DefaultIfEmpty()

                                                         join nutrientConstraint in TargetFormula.FormulaNutrientConstraints
                                                         on new { nutrientWithConstraintType.nutrientId, nutrientWithConstraintType.constraintType }
                                                         equals new { nutrientId = nutrientConstraint.NutrientId, constraintType = nutrientConstraint.ConstraintTypeName } into leftJoined2
                                                         from nutrientConstraint in leftJoined2.DefaultIfEmpty()

                                                         select (AnalysisValue: analysisValue
                                                                             ?? new AnalysisValue { NutrientId = nutrientWithConstraintType.nutrientId, UnitSystemId = unitSystemId },
                                                                 NutrientConstraint: nutrientConstraint
                                                                                  ?? new NutrientConstraint
                                                                                     {
                                                                                         NutrientId = nutrientWithConstraintType.nutrientId,
                                                                                         ConstraintTypeName = nutrientWithConstraintType.constraintType
                                                                                     },
                                                                 RowKey: nutrientWithConstraintType))
                                                        .ToDictionary(x => x.RowKey);

        // The source side uses the same joins but is enumerated directly instead of keyed, so
        // several matches for one key produce several rows.
        foreach ((AnalysisValue AnalysisValue, NutrientConstraint NutrientConstraint, (int nutrientId, string constraintType) RowKey)
                 sourceFormulaAnalysisValueWithConstraint in (from nutrientWithConstraintType in nutrientsWithConstraintTypes

                                                              join analysisValue in SourceFormula.Analysis
                                                              on nutrientWithConstraintType.nutrientId equals analysisValue.NutrientId into leftJoined1
                                                              from analysisValue in leftJoined1.DefaultIfEmpty()

                                                              join nutrientConstraint in SourceFormula.FormulaNutrientConstraints
                                                              on new { nutrientWithConstraintType.nutrientId, nutrientWithConstraintType.constraintType }
                                                              equals new { nutrientId = nutrientConstraint.NutrientId, constraintType = nutrientConstraint.ConstraintTypeName } into leftJoined2
                                                              from nutrientConstraint in leftJoined2.DefaultIfEmpty()

                                                              select (AnalysisValue: analysisValue
                                                                                  ?? new AnalysisValue { NutrientId = nutrientWithConstraintType.nutrientId, UnitSystemId = unitSystemId },
                                                                      NutrientConstraint: nutrientConstraint
                                                                                       ?? new NutrientConstraint
                                                                                          {
                                                                                              NutrientId = nutrientWithConstraintType.nutrientId,
                                                                                              ConstraintTypeName = nutrientWithConstraintType.constraintType
                                                                                          },
                                                                      RowKey: nutrientWithConstraintType)))
        {
            // Swing constraints are looked up by nutrient only, not by constraint type, so every
            // type row of a nutrient receives the same swing object.
            SwingNutrientConstraint? swingNutrientConstraint = IsSwingMinMaxVisible
                                                                   ? swingConstraints
                                                                      ?.NutrientConstraints
                                                                      ?.FirstOrDefault(x => x.NutrientId == sourceFormulaAnalysisValueWithConstraint.AnalysisValue.NutrientId)
                                                                   : null;


            // Only OnProduct rows get swing min and max converted from base units into the unit
            // system's weight base. The converted values are written back into the object held by
            // swingConstraints.
            if (swingNutrientConstraint != null && sourceFormulaAnalysisValueWithConstraint.NutrientConstraint.ConstraintTypeName == BestmixFormulaNutrientValueType.OnProduct.Name)
            {
                swingNutrientConstraint.Minimum =
                    unitConverterNutrient.ConvertValueFromBaseToUnitSystemWeightBase(swingNutrientConstraint.Minimum,
                                                                                     swingNutrientConstraint.NutrientId);
                swingNutrientConstraint.Maximum =
                    unitConverterNutrient.ConvertValueFromBaseToUnitSystemWeightBase(swingNutrientConstraint.Maximum,
                                                                                     swingNutrientConstraint.NutrientId);
            }

            // Both sides come from the same key list, so the key is always present here and this
            // yields the target's constraint or its placeholder.
            NutrientConstraint? formulaNutrientConstraint = targetFormulaAnalysisValuesWithConstraint.GetValueForKey(sourceFormulaAnalysisValueWithConstraint.RowKey)
                                                                                                     .NutrientConstraint;

            DeviationRecipeAnalysisRow row = new(
                sourceFormulaAnalysisValueWithConstraint.AnalysisValue.Nutrient,
                formulaNutrientConstraint,
                sourceFormulaAnalysisValueWithConstraint.AnalysisValue,
                swingNutrientConstraint,
                doRecalculateActionalValues);

            // With framework validation, the row's material constraint is cleared and then
            // refilled from the push/pull framework for each command the target constraint
            // references. Otherwise the row is kept as constructed.
            if (_sharedState.Configuration.Settings.ValidateWith == BestmixValidateWithConstraints.FrameworkConstraints.Name &&
                formulaNutrientConstraint != null)
            {
                // Command ids are optional; a missing id or a null result from the helper leaves
                // that part of the constraint in the cleared state.
                PushPullCommand? sourcePushPullMinMaxCommand = formulaNutrientConstraint.MinMaxCommandId.HasValue
                                                                   ? await pushPullCommandHelper.GetPushPullCommand(formulaNutrientConstraint.MinMaxCommandId.Value)
                                                                   : null;

                PushPullCommand? sourcePushPullLimitsCommand = formulaNutrientConstraint.LimitsCommandId.HasValue
                                                                   ? await pushPullCommandHelper.GetPushPullCommand(formulaNutrientConstraint.LimitsCommandId.Value)
                                                                   : null;

                // Clearing runs before either command is applied, so a part without a command
                // keeps whatever the clear left.
                row.ClearMaterialConstraint();

                if (sourcePushPullMinMaxCommand != null)
                {
                    // Min/max comes from RestoreMinMax mode and limits from RestoreLimits mode. The
                    // two calls fill separate parts of the row, and Visual* values are converted
                    // from base into the current unit system.
                    NutrientConstraint constraint = await pushPullCommandHelper.GetFrameworkNutrientConstraint(formulaNutrientConstraint, FormulaPushPullRestoreMode.RestoreMinMax);
                    // Visual values are the base values converted into the unit system's weight
                    // base, which the grid displays.
                    constraint.VisualMinimum = unitConverterNutrient.ConvertValueFromBaseToUnitSystemWeightBase(constraint.Minimum, constraint.NutrientId);
                    constraint.VisualMaximum = unitConverterNutrient.ConvertValueFromBaseToUnitSystemWeightBase(constraint.Maximum, constraint.NutrientId);
                    row.SetFrameworkMaterialConstraint(constraint, FormulaPushPullRestoreMode.RestoreMinMax);
                }

                if (sourcePushPullLimitsCommand != null)
                {
                    NutrientConstraint constraint = await pushPullCommandHelper.GetFrameworkNutrientConstraint(formulaNutrientConstraint, FormulaPushPullRestoreMode.RestoreLimits);
                    constraint.VisualLowerLimit = unitConverterNutrient.ConvertValueFromBaseToUnitSystemWeightBase(constraint.LowerLimit, constraint.NutrientId);
                    constraint.VisualUpperLimit = unitConverterNutrient.ConvertValueFromBaseToUnitSystemWeightBase(constraint.UpperLimit, constraint.NutrientId);
                    row.SetFrameworkMaterialConstraint(constraint, FormulaPushPullRestoreMode.RestoreLimits);
                }

                // Colors are computed from the absolute deviations after the constraints are
                // final, so they reflect framework values whenever those were applied.
                SetRowColors(row, IsMinimumMaximumVisible, row.AbsoluteDeviationMinMax, IsLowerUpperLimitVisible, row.AbsoluteDeviationLowerUpper, IsSwingMinMaxVisible, row.AbsoluteDeviationSwing);
                deviationAnalysisRows.Add(row);
            }
            else
            {
                SetRowColors(row, IsMinimumMaximumVisible, row.AbsoluteDeviationMinMax, IsLowerUpperLimitVisible, row.AbsoluteDeviationLowerUpper, IsSwingMinMaxVisible, row.AbsoluteDeviationSwing);
                deviationAnalysisRows.Add(row);
            }
        }
    }

    /// <summary>
    /// A missing unit system id becomes 0. Swing constraints stay an empty object unless the swing
    /// band is visible; in that case the helper computes references, then constraints for the
    /// target formula, whose value is null when the target is not a Recipe. One unit converter is
    /// built and shared by every row.
    /// </summary>
    public async Task<DeviationRecipeAnalysisRowCollection> BuildAnalysisRows()
    {
        int unitSystemId = _wds.UnitSystemId ?? default;
        List<(int nutrientId, string constraintType)> nutrientsWithConstraintTypes = GetNutrientsWithConstraintTypes();
        DeviationRecipeAnalysisRowCollection analysisRows = new();


        SwingConstraints? swingConstraints = new();
        if (IsSwingMinMaxVisible)
        {
            _recipeSwingHelper.CalculateReferences();
            _recipeSwingHelper.CalculateConstraints(TargetFormula as Recipe);
            swingConstraints = await _recipeSwingHelper.GetSwingConstraints();
        }
        UnitConverterNutrient unitConverterNutrient = await UnitConverterFactory.BuildUnitNutrientConverter(new BestmixSharedBusinessServices(SharedBusinessServices), unitSystemId);

        await BuildFormulaAnalysisRows(analysisRows, nutrientsWithConstraintTypes, unitSystemId, swingConstraints, unitConverterNutrient);

        return analysisRows;
    }

    /// <summary>
    /// Creates the picker form from the tables the controller allows; choosing an entry calls
    /// SelectNutrientSelectionTable.
    /// </summary>
    private async Task BuildAnalysisButtons()
    {
        NutrientSelectionTableSelectionValueCollection nutrientSelectionTables = _recipeController.GetPossibleNutrientSelectionTables();

        NutrientSelectionTableFormContext = await NutrientSelectionTableHelper.CreateNutrientSelectionTableFormContext(this, nutrientSelectionTables, SelectNutrientSelectionTable);
    }
    /// <summary>
    /// Selects the table stored under the template-specific user setting from the allowed tables
    /// and applies it, which requires that rows already exist to have any effect on ordering.
    /// </summary>
    private async Task SetInitialNutrientSelectionTable()
    {
        NutrientSelectionTableSelectionValueCollection possibleNutrientSelectionTables = _recipeController.GetPossibleNutrientSelectionTables();
        IList<ListNutrientSelectionTable?> nutrientSelectionTables = await NutrientSelectionTableHelper.GetNutrientSelectionTables(this, possibleNutrientSelectionTables);

        NutrientSelectionTable = NutrientSelectionTableHelper.GetNutrientSelectionTableFromUserSettings(_recipeNutrientSelectionTableUnserSetting, nutrientSelectionTables);
        await ApplyNutrientSelection();
    }
    /// <summary>
    /// Clears user sorting so the sequencer order is visible again. It resets the three sequences
    /// so ApplyNutrientSelection cannot reuse the previous sequencer, and raises
    /// NutrientSelectionTableChanged even when no rows are built yet.
    /// </summary>
    public async Task SelectNutrientSelectionTable(ListNutrientSelectionTable nutrientSelectionTable)
    {
        NutrientSelectionTable = nutrientSelectionTable;
        GridContext?.ClearUserSorting?.Invoke();

        if (AnalysisRows != null)
        {
            NutrientWithConstraintsSequence = null;
            BasisNutrientWithConstraintsSequence = null;
            ConcentrateNutrientWithConstraintsSequence = null;
            await ApplyNutrientSelection();
        }

        OnNutrientSelectionTableChanged(NutrientSelectionTable);
    }

    public event EventHandler<NutrientSelectionTableSelectedEventArgs>? NutrientSelectionTableChanged;

    private void OnNutrientSelectionTableChanged(ListNutrientSelectionTable? nutrientSelectionTable) => NutrientSelectionTableChanged?.Invoke(this, new(nutrientSelectionTable));
    /// <summary>
    /// The result replaces the sequencer the grid reads through DynamicSequencer.
    /// </summary>
    public async Task ApplyNutrientSelection()
    {
        AnalysisContextSequencer = await ApplyNutrientSelection(AnalysisRows, NutrientWithConstraintsSequence, AnalysisContextSequencer);
    }
    /// <summary>
    /// Returns the given sequencer unchanged when there are no rows. Otherwise it computes the
    /// sequence ids of constrained rows and keeps the given sequencer when the previous list is
    /// non-empty, has the same count and all its entries appear in the new list. For example,
    /// previous [5,9,12] against new [12,5,9] matches, but [5,9] against [5,9,12] differs in count.
    /// Otherwise a new sequencer is built.
    /// </summary>
    private async Task<NorrorelSequencer<DeviationRecipeAnalysisRow, int>> ApplyNutrientSelection(DeviationRecipeAnalysisRowCollection analysis, List<int> nutrientWithConstraintsSequence, NorrorelSequencer<DeviationRecipeAnalysisRow, int> analysisContextSequencer)
    {
        if (!analysis.IsNullOrEmpty())
        {
            List<int> newNutrientWithConstraintsSequence = GetNutrientsWithConstraintsSequence(analysis);
            if (!nutrientWithConstraintsSequence.IsNullOrEmpty() &&
                newNutrientWithConstraintsSequence.Count == nutrientWithConstraintsSequence.Count &&
                !nutrientWithConstraintsSequence.Except(newNutrientWithConstraintsSequence).Any())
            {
                //After formula switch, when the sequence is equal
                return analysisContextSequencer;
            }
            
            NutrientSelectionValueCollection? nutrientSelectionValues = null;

            int? definedAnimalTypeId;

            // Without a table, the order comes from all sequenced nutrients instead of from table
            // values.
            if (NutrientSelectionTable == null)
            {
                definedAnimalTypeId = -1;

                nutrientSelectionValues = new();
            }
            else
            {
                definedAnimalTypeId = SourceFormula.AnimalType?.Id;

                int? nutrientSelectionTableId = NutrientSelectionTable?.Id ?? _wds.NutrientSelectionTableId;
                if (nutrientSelectionTableId.HasValue)
                {
                    // Reuses the values loaded for the same table id last time; a different id is
                    // fetched from DomainObjectCache and becomes the new cached pair.
                    if (nutrientSelectionTableId == _nutrientSelectionTableId)
                    {
                        nutrientSelectionValues = _nutrientSelectionValueCollection;
                    }
                    else
                    {
                        _nutrientSelectionTableId = nutrientSelectionTableId;

                        _nutrientSelectionValueCollection = nutrientSelectionValues =
                            (await ViewModelBase.ApplicationServices.SharedBusinessServices.DomainObjectCache.Cache<NutrientSelectionTable>(nutrientSelectionTableId.Value))
                            .NutrientSelectionValues;
                    }
                }
            }

            nutrientWithConstraintsSequence = newNutrientWithConstraintsSequence;

            List<int> sequence = new();
            if (NutrientSelectionTable == null)
            {
                // With no table selected, every sequenced nutrient id is used, so row order does
                // not depend on the constraints.
                sequence = await NutrientSelectionTableHelper.GetAllSequencedNutrientSequenceIds();
            }
            else if (nutrientSelectionValues != null)
            {
                // Asks the table values for an order using the source formula's animal type and
                // the constrained-row sequence ids. If no table id was resolved, the values stay
                // null and the sequence stays empty.
                sequence = nutrientSelectionValues.GetNutrientSequenceForAnimalTypeWithType(definedAnimalTypeId, nutrientWithConstraintsSequence);
            }

            // Rows are ordered by matching their SequenceId against this list.
            analysisContextSequencer = new(x => x.SequenceId, sequence);
        }

        return analysisContextSequencer;
    }

    /// <summary>
    /// A row counts as constrained when it has any of a min/max, limit or swing constraint. Each
    /// such row contributes one entry, so an id repeats when several rows share a SequenceId.
    /// </summary>
    private List<int> GetNutrientsWithConstraintsSequence(DeviationRecipeAnalysisRowCollection analysis)
    {
        return analysis.Where(x => x.HasMinMaxConstraint
                                || x.HasLowerUpperLimitConstraint
                                || x.HasSwingMinMaxConstraint)
                       .Select(x => x.SequenceId)
                       .ToList();
    }

    /// <summary>
    /// Builds a fresh filter on each call, so switching options replaces earlier conditions rather
    /// than adding to them. WithConstraints requires non-null constraint values and WithDeviation
    /// requires non-null deviations, each only for the bands visible at that moment; any other
    /// option yields an empty filter. For example, with only the min/max band visible,
    /// WithDeviation adds two conditions on the min/max deviation columns.
    /// </summary>
    public override void ApplyFilter(string deviationReportFilterOption)
    {
        NorrorelFilter<DeviationRecipeAnalysisRow> filter = new();

        if(deviationReportFilterOption == BestmixDeviationReportFilter.WithConstraints.Name)
        {
            if(IsMinimumMaximumVisible)
            {
                filter.AddFilterField(x => x.Minimum, NorrorelFilterOperator.IsNotNull, true);
                filter.AddFilterField(x => x.Maximum, NorrorelFilterOperator.IsNotNull, true);
            }

            if(IsLowerUpperLimitVisible)
            {
                filter.AddFilterField(x => x.UpperLimit, NorrorelFilterOperator.IsNotNull, true);
                filter.AddFilterField(x => x.LowerLimit, NorrorelFilterOperator.IsNotNull, true);
            }

            if(IsSwingMinMaxVisible)
            {
                filter.AddFilterField(x => x.SwingMaximum, NorrorelFilterOperator.IsNotNull, true);
                filter.AddFilterField(x => x.SwingMinimum, NorrorelFilterOperator.IsNotNull, true);
            }
        }
        else if(deviationReportFilterOption == BestmixDeviationReportFilter.WithDeviation.Name)
        {
            if(IsMinimumMaximumVisible)
            {
                filter.AddFilterField(x => x.AbsoluteDeviationMinMax, NorrorelFilterOperator.IsNotNull, true);
                filter.AddFilterField(x => x.PercentualDeviationMinMax, NorrorelFilterOperator.IsNotNull, true);
            }

            if(IsLowerUpperLimitVisible)
            {
                filter.AddFilterField(x => x.AbsoluteDeviationLowerUpper, NorrorelFilterOperator.IsNotNull, true);
                filter.AddFilterField(x => x.PercentualDeviationLowerUpper, NorrorelFilterOperator.IsNotNull, true);
            }

            if(IsSwingMinMaxVisible)
            {
                filter.AddFilterField(x => x.AbsoluteDeviationSwing, NorrorelFilterOperator.IsNotNull, true);
                filter.AddFilterField(x => x.PercentualDeviationSwing, NorrorelFilterOperator.IsNotNull, true);
            }
        }

        // The grid picks up the new filter through DynamicFixedFilter.
        FixedFilter = filter;
    }
}
