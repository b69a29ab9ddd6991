/*
 * Shows and saves a batch of pending nutrient constraint changes for a set of rations, as one
 * wizard page. When the page is activated and the shared state reports pending changes, it reads
 * the chosen rations and nutrients from that state, asks the helper for the changed rows and
 * splits them into three lists by analysis set: Total, Basis and Concentrate. Nine grid contexts
 * (three view modes times three analysis sets) read those lists lazily through DynamicItems
 * delegates. The per-ration and per-nutrient grids are narrowed by a filter that the matching
 * navigation grid replaces when its selection changes. Import and Save work on the same three
 * lists through the helper.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.ViewOptions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.BatchProcessing.FormulaNutrientConstraints;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using System.Linq.Expressions;
using System.Windows.Input;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.FormulaNutrientConstraints;

/// <summary>
/// Acts as a wizard page and also as the save target (ICanSave) and finish step (IWizardFinisher)
/// of its wizard.
/// </summary>
public class RationChangeNutrientConstraintsProcessingViewModel : 
    WizardPageViewModelBase,
    ICanSave,
    IWizardFinisher
{
    #region Data

    /// <summary>
    /// Supplies the configured rations, the nutrient selection and the HasPendingChanges flag read
    /// in OnActivated. The same instance is handed to the helper in the constructor.
    /// </summary>
    private readonly IFormulaChangeNutrientConstraintsSharedState<Ration, ListRation> _nutrientConstraintSharedState;
    /// <summary>
    /// Built in the constructor from the shared state and SharedBusinessServices. It produces the
    /// changed rows, runs the import and saves the rows.
    /// </summary>
    private readonly BatchProcessingRationNutrientConstraintsHelper _batchProcessingRationNutrientConstraintsHelper;
    /// <summary>
    /// Read while building the per-nutrient grids, where UseStatuses decides whether a Status
    /// column is added.
    /// </summary>
    private readonly ApplicationSettings _appSettings;
    /// <summary>
    /// Fetched, or created, in the constructor from the key the caller passes in.
    /// </summary>
    private IControlUserSetting? navigationGridUserSetting;
    public IControlUserSetting? NavigationGridUserSetting
    {
        get => navigationGridUserSetting;
        set => SetField(ref navigationGridUserSetting, value);
    }
    private INorrorelFormContext? viewOptionContext;
    public INorrorelFormContext? ViewOptionContext
    {
        get => viewOptionContext;
        set => SetField(ref viewOptionContext, value);
    }
    /// <summary>
    /// Holds the Name of one of the view options and starts as ViewPerNutrient. The switches in
    /// PreSelectFirstNavigationItem and ImportNutrientConstraints compare it with nameof of the
    /// option members, so a case only matches when an option's Name equals its member name.
    /// </summary>
    private string viewOptionName = null!;
    public string ViewOptionName
    {
        get => viewOptionName;
        set => SetField(ref viewOptionName, value);
    }
    /// <summary>
    /// Stays null when the user lacks the import-from-Excel function permission.
    /// </summary>
    private ICommand? importCommand;
    public ICommand? ImportCommand
    {
        get => importCommand;
        set => SetField(ref importCommand, value);
    }
    /// <summary>
    /// Tab index of the per-ration view. ImportNutrientConstraints maps 0, 1 and 2 to Total, Basis
    /// and Concentrate, and any other value to Total.
    /// </summary>
    private int selectedTabIndexViewPerRation;
    public int SelectedTabIndexViewPerRation
    {
        get => selectedTabIndexViewPerRation;
        set => SetField(ref selectedTabIndexViewPerRation, value);
    }
    private int selectedTabIndexViewPerNutrient;
    public int SelectedTabIndexViewPerNutrient
    {
        get => selectedTabIndexViewPerNutrient;
        set => SetField(ref selectedTabIndexViewPerNutrient, value);
    }
    private int selectedTabIndexViewPerRationNutrient;
    public int SelectedTabIndexViewPerRationNutrient
    {
        get => selectedTabIndexViewPerRationNutrient;
        set => SetField(ref selectedTabIndexViewPerRationNutrient, value);
    }
    /// <summary>
    /// True when at least one selected ration has FormulateAsConcentrate. It is recomputed only in
    /// OnActivated, and only when there are pending changes.
    /// </summary>
    private bool concentratesSelected;
    public bool ConcentratesSelected
    {
        get => concentratesSelected;
        set => SetField(ref concentratesSelected, value);
    }
    /// <summary>
    /// Constructed with this page as its argument in the constructor.
    /// </summary>
    private RationChangeNutrientConstraintsDataViewModel wrapperViewModel = null!;
    public RationChangeNutrientConstraintsDataViewModel WrapperViewModel
    {
        get => wrapperViewModel;
        set => SetField(ref wrapperViewModel, value);
    }
    /// <summary>
    /// Per-ration grids, one per analysis set, built once in CreateDataGridContexts and filtered by
    /// RationFilter.
    /// </summary>
    private NorrorelGridContext<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>>? viewPerRationGridContextTotal;
    public NorrorelGridContext<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>>? ViewPerRationGridContextTotal
    {
        get => viewPerRationGridContextTotal;
        set => SetField(ref viewPerRationGridContextTotal, value);
    }
    private NorrorelGridContext<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>>? viewPerRationGridContextBasis;
    public NorrorelGridContext<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>>? ViewPerRationGridContextBasis
    {
        get => viewPerRationGridContextBasis;
        set => SetField(ref viewPerRationGridContextBasis, value);
    }
    private NorrorelGridContext<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>>? viewPerRationGridContextConcentrate;
    public NorrorelGridContext<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>>? ViewPerRationGridContextConcentrate
    {
        get => viewPerRationGridContextConcentrate;
        set => SetField(ref viewPerRationGridContextConcentrate, value);
    }
    /// <summary>
    /// Per-nutrient grids, one per analysis set, filtered by NutrientFilter.
    /// </summary>
    private NorrorelGridContext<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>>? viewPerNutrientGridContextTotal;
    public NorrorelGridContext<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>>? ViewPerNutrientGridContextTotal
    {
        get => viewPerNutrientGridContextTotal;
        set => SetField(ref viewPerNutrientGridContextTotal, value);
    }
    private NorrorelGridContext<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>>? viewPerNutrientGridContextBasis;
    public NorrorelGridContext<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>>? ViewPerNutrientGridContextBasis
    {
        get => viewPerNutrientGridContextBasis;
        set => SetField(ref viewPerNutrientGridContextBasis, value);
    }
    private NorrorelGridContext<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>>? viewPerNutrientGridContextConcentrate;
    public NorrorelGridContext<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>>? ViewPerNutrientGridContextConcentrate
    {
        get => viewPerNutrientGridContextConcentrate;
        set => SetField(ref viewPerNutrientGridContextConcentrate, value);
    }
    /// <summary>
    /// Grids for the combined ration-and-nutrient view. They have no fixed filter, so each one
    /// shows every row of its analysis set.
    /// </summary>
    private NorrorelGridContext<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>>? viewPerRationAndNutrientGridContextTotal;
    public NorrorelGridContext<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>>? ViewPerRationAndNutrientGridContextTotal
    {
        get => viewPerRationAndNutrientGridContextTotal;
        set => SetField(ref viewPerRationAndNutrientGridContextTotal, value);
    }
    private NorrorelGridContext<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>>? viewPerRationAndNutrientGridContextBasis;
    public NorrorelGridContext<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>>? ViewPerRationAndNutrientGridContextBasis
    {
        get => viewPerRationAndNutrientGridContextBasis;
        set => SetField(ref viewPerRationAndNutrientGridContextBasis, value);
    }
    private NorrorelGridContext<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>>? viewPerRationAndNutrientGridContextConcentrate;
    public NorrorelGridContext<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>>? ViewPerRationAndNutrientGridContextConcentrate
    {
        get => viewPerRationAndNutrientGridContextConcentrate;
        set => SetField(ref viewPerRationAndNutrientGridContextConcentrate, value);
    }
    /// <summary>
    /// Replaced as a whole list in GetBatchProcessingRows. The grids reach it through a delegate,
    /// so they pick up the new list without being rebuilt.
    /// </summary>
    private List<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>> processingRowsTotal = [];
    public List<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>> ProcessingRowsTotal
    {
        get => processingRowsTotal;
        set => SetField(ref processingRowsTotal, value);
    }
    private List<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>> processingRowsBasis = [];
    public List<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>> ProcessingRowsBasis
    {
        get => processingRowsBasis;
        set => SetField(ref processingRowsBasis, value);
    }
    private List<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>> processingRowsConcentrate = [];
    public List<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>> ProcessingRowsConcentrate
    {
        get => processingRowsConcentrate;
        set => SetField(ref processingRowsConcentrate, value);
    }
    private NorrorelGridContext<ListNutrient>? nutrientNavigationGridContext;
    public NorrorelGridContext<ListNutrient>? NutrientNavigationGridContext
    {
        get => nutrientNavigationGridContext;
        set => SetField(ref nutrientNavigationGridContext, value);
    }
    private NorrorelGridContext<ListRation>? rationNavigationGridContext;
    public NorrorelGridContext<ListRation>? RationNavigationGridContext
    {
        get => rationNavigationGridContext;
        set => SetField(ref rationNavigationGridContext, value);
    }
    /// <summary>
    /// Holds each nutrient Id at most once, because OnActivated passes the selection through
    /// DistinctBy on Id.
    /// </summary>
    private List<ListNutrient> selectedNutrients = [];
    public List<ListNutrient> SelectedNutrients
    {
        get => selectedNutrients;
        set => SetField(ref selectedNutrients, value);
    }
    private List<ListRation> selectedRations = [];
    public List<ListRation> SelectedRations
    {
        get => selectedRations;
        set => SetField(ref selectedRations, value);
    }
    /// <summary>
    /// Fixed filter for the per-nutrient grids: only rows whose NutrientId equals the selected
    /// nutrient's Id.
    /// </summary>
    private NorrorelFilter<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>>? nutrientFilter;
    public NorrorelFilter<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>>? NutrientFilter
    {
        get => nutrientFilter;
        set => SetField(ref nutrientFilter, value);
    }
    /// <summary>
    /// Fixed filter for the per-ration grids: only rows whose FormulaId equals the selected
    /// ration's Id.
    /// </summary>
    private NorrorelFilter<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>>? rationFilter;
    public NorrorelFilter<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>>? RationFilter
    {
        get => rationFilter;
        set => SetField(ref rationFilter, value);
    }
    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Processing;
    #endregion Data

    /// <summary>
    /// The order of steps matters here. The helper and _appSettings must exist before
    /// CreateDataGridContexts, because the per-nutrient grids read UseStatuses. The navigation
    /// contexts must exist before any preselect, which dereferences them with the null-forgiving
    /// operator.
    /// </summary>
    public RationChangeNutrientConstraintsProcessingViewModel(IFormulaChangeNutrientConstraintsSharedState<Ration, ListRation> nutrientConstraintSharedState, NorrorelUserSettingKey navigationGridSettingsKey)
    {
        _batchProcessingRationNutrientConstraintsHelper = new BatchProcessingRationNutrientConstraintsHelper(nutrientConstraintSharedState, SharedBusinessServices);
        _nutrientConstraintSharedState = nutrientConstraintSharedState;
        _appSettings = new ApplicationSettings(ApplicationServices.ClientContext!);
        WrapperViewModel = new RationChangeNutrientConstraintsDataViewModel(this);
        NavigationGridUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(navigationGridSettingsKey);
        ViewOptionName = BatchProcessingRationNutrientConstraintViewOptions.ViewPerNutrient.Name;
        CreateViewOptionContext();
        // Without this permission, ImportCommand is never created.
        if (Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_BPImportNutrientsFromExcel))
            ImportCommand = CommandBuilder.Create(ImportNutrientConstraints);
        CreateNutrientNavigationGridContext();
        CreateRationNavigationGridContext();
        CreateDataGridContexts();
    }

    /// <summary>
    /// Rows, selections and ConcentratesSelected are rebuilt only when the shared state has pending
    /// changes; otherwise the rows from the last load stay in place. The navigation selection is
    /// reset to the first item on every activation. For example, returning to the page without new
    /// changes keeps the grids' data but moves the selection back to the first nutrient or ration.
    /// </summary>
    public override async Task OnActivated()
    {
        await base.OnActivated();
        if (_nutrientConstraintSharedState.HasPendingChanges)
        {
            SelectedRations = _nutrientConstraintSharedState.Configuration.GetEntities<ListRation>();
            // Collapses selection entries that share a nutrient Id, so each nutrient appears once
            // in the navigation grid.
            SelectedNutrients = _nutrientConstraintSharedState.NutrientSelection.Select(x => x.Nutrient).DistinctBy(x => x.Id).ToList();
            ConcentratesSelected = SelectedRations.Any(r => r.FormulateAsConcentrate);
            // Awaited before PreSelectFirstNavigationItem, so the first item is chosen after the
            // row lists have been replaced.
            await GetBatchProcessingRows();
        }
        PreSelectFirstNavigationItem();
    }

    #region GetBatchProcessingRows

    /// <summary>
    /// Splits the helper's rows by BestmixAnalysisSetName. A row whose set name matches none of
    /// Total, Basis or Concentrate lands in no list, so it is neither shown nor saved. For example,
    /// five rows named Total, Total, Basis, Concentrate and Concentrate give lists of 2, 1 and 2.
    /// </summary>
    private async Task GetBatchProcessingRows()
    {
        var changedRations = await _batchProcessingRationNutrientConstraintsHelper.GetRationNutrientConstraintRows();
        ProcessingRowsTotal = changedRations.Where(r => r.BestmixAnalysisSetName == BestmixAnalysisSet.Total.Name).ToList();
        ProcessingRowsBasis = changedRations.Where(r => r.BestmixAnalysisSetName == BestmixAnalysisSet.Basis.Name).ToList();
        ProcessingRowsConcentrate = changedRations.Where(r => r.BestmixAnalysisSetName == BestmixAnalysisSet.Concentrate.Name).ToList();
    }
    #endregion GetBatchProcessingRows
    #region ViewOptionContext

    private void CreateViewOptionContext()
    {
        // Binds the form to this view model, so the lookup edits ViewOptionName directly.
        NorrorelFormContext2<RationChangeNutrientConstraintsProcessingViewModel> ctx = new(this);

        // Offers every option from GetAll and calls ViewOptionChanged whenever the user picks one.
        ctx.AddFieldEnumLookup(BestmixToken.UILabel_ViewPer,
                              x => x.ViewOptionName,
                              BatchProcessingRationNutrientConstraintViewOptions.GetAll(),
                              ViewOptionChanged, DisplayWidth.XXL);
        ctx.LabelWidth = 100;
        ViewOptionContext = ctx;
    }

    /// <summary>
    /// Switching the view resets the navigation selection for the new mode. The ration-and-nutrient
    /// mode has no navigation filter, so no item is preselected for it.
    /// </summary>
    private Task ViewOptionChanged(string viewOptionName)
    {
        ViewOptionName = viewOptionName;
        PreSelectFirstNavigationItem();
        return Task.CompletedTask;
    }
    #endregion ViewOptionContext
    #region NutrientNavigationGrid
    private void CreateNutrientNavigationGridContext()
    {
        // The delegate makes the grid read whatever list SelectedNutrients holds at that moment,
        // including one replaced in OnActivated.
        NutrientNavigationGridContext = CommonGridContexts.CreateEntityWithUnitNavigationGridContext(() => SelectedNutrients);
        // Each selection builds a fresh filter object. The per-nutrient grids read it through
        // their DynamicFixedFilter delegate.
        NutrientNavigationGridContext.SelectedItemChanged = (ListNutrient nutrient) =>
        {
            NutrientFilter = new NorrorelFilter<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>>(x => x.NutrientId, nutrient.Id);
            return Task.CompletedTask;
        };
    }

    /// <summary>
    /// Sets the filter directly instead of relying on SelectedItemChanged. When there are no
    /// nutrients, it installs a filter built with the parameterless constructor.
    /// </summary>
    private void PreSelectFirstNutrientInNavigation()
    {
        var firstNutrient = SelectedNutrients.FirstOrDefault();
        // Sets CurrentItem and SelectedItem to the same first nutrient, or to null when the list
        // is empty.
        NutrientNavigationGridContext!.CurrentItem = NutrientNavigationGridContext.SelectedItem = firstNutrient;
        NutrientFilter = firstNutrient == null ? new NorrorelFilter<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>>() : new NorrorelFilter<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>>(x => x.NutrientId, firstNutrient.Id);
    }
    #endregion NutrientNavigationGrid
    #region RationNavigationGrid
    private void CreateRationNavigationGridContext()
    {
        // Reads SelectedRations through a delegate, like the nutrient navigation grid.
        RationNavigationGridContext = CommonGridContexts.CreateEntityNavigationGridContext(() => SelectedRations);
        RationNavigationGridContext.SelectedItemChanged = (ListRation ration) =>
        {
            RationFilter = new NorrorelFilter<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>>(x => x.FormulaId, ration.Id);
            return Task.CompletedTask;
        };
    }

    /// <summary>
    /// Mirrors PreSelectFirstNutrientInNavigation for rations, filtering on FormulaId.
    /// </summary>
    private void PreSelectFirstRationInNavigation()
    {
        var firstRation = SelectedRations.FirstOrDefault();
        RationNavigationGridContext!.CurrentItem = RationNavigationGridContext.SelectedItem = firstRation;
        RationFilter = firstRation == null ? new NorrorelFilter<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>>() : new NorrorelFilter<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>>(x => x.FormulaId, firstRation.Id);
    }

    /// <summary>
    /// Only the per-nutrient and per-ration views have a navigation grid; any other view name falls
    /// through without changing a selection.
    /// </summary>
    private void PreSelectFirstNavigationItem()
    {
        switch (ViewOptionName)
        {
            case nameof(BatchProcessingRationNutrientConstraintViewOptions.ViewPerNutrient):
                PreSelectFirstNutrientInNavigation();
                break;
            case nameof(BatchProcessingRationNutrientConstraintViewOptions.ViewPerRation):
                PreSelectFirstRationInNavigation();
                break;
        }
    }
    #endregion RationNavigationGrid
    #region DataGridContexts
    /// <summary>
    /// Builds all nine contexts up front, whatever view mode is active. Switching views therefore
    /// only changes which grids are shown, not their configuration.
    /// </summary>
    private void CreateDataGridContexts()
    {
        ViewPerNutrientGridContextTotal = CreateViewPerNutrientGridContext(BestmixAnalysisSet.Total);
        ViewPerNutrientGridContextBasis = CreateViewPerNutrientGridContext(BestmixAnalysisSet.Basis);
        ViewPerNutrientGridContextConcentrate = CreateViewPerNutrientGridContext(BestmixAnalysisSet.Concentrate);

        ViewPerRationGridContextTotal = CreateViewPerRationGridContext(BestmixAnalysisSet.Total);
        ViewPerRationGridContextBasis = CreateViewPerRationGridContext(BestmixAnalysisSet.Basis);
        ViewPerRationGridContextConcentrate = CreateViewPerRationGridContext(BestmixAnalysisSet.Concentrate);

        ViewPerRationAndNutrientGridContextTotal = CreateViewPerRationAndNutrientGridContext(BestmixAnalysisSet.Total);
        ViewPerRationAndNutrientGridContextBasis = CreateViewPerRationAndNutrientGridContext(BestmixAnalysisSet.Basis);
        ViewPerRationAndNutrientGridContextConcentrate = CreateViewPerRationAndNutrientGridContext(BestmixAnalysisSet.Concentrate);
    }

    /// <summary>
    /// Adds the Min, Max, LowerLimit, UpperLimit and Target columns to the given band, each showing
    /// the row's NumberOfDecimals. The first four get the restriction decorator and receive the
    /// same five Visual property expressions with it; Target gets no decorator.
    /// </summary>
    private void AddConstraintColumns(NorrorelGridContext<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>> ctx, NorrorelGridBand aghVisualBand)
    {
        var restrictionPropertyDecorators = new Expression<Func<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>, object>>[]
        {
            x => x.VisualMinimum,
            x => x.VisualMaximum,
            x => x.VisualLowerLimit,
            x => x.VisualUpperLimit,
            x => x.VisualTarget
        };
        ctx.AddFieldNumeric(GridFieldKeys.FormulaAnalysisGridFieldKey.Min, x => x.VisualMinimum, true, x => x.NumberOfDecimals)
           .WithBand(aghVisualBand)
           .WithDecorator(x => NutrientRestrictionsDecorator(x, nameof(x.CurrentRow.VisualMinimum)), restrictionPropertyDecorators);
        ctx.AddFieldNumeric(GridFieldKeys.FormulaAnalysisGridFieldKey.Max, x => x.VisualMaximum, true, x => x.NumberOfDecimals)
           .WithBand(aghVisualBand)
           .WithDecorator(x => NutrientRestrictionsDecorator(x, nameof(x.CurrentRow.VisualMaximum)), restrictionPropertyDecorators);
        ctx.AddFieldNumeric(GridFieldKeys.FormulaAnalysisGridFieldKey.LowerLimit, x => x.VisualLowerLimit, true, x => x.NumberOfDecimals)
           .WithBand(aghVisualBand)
           .WithDecorator(x => NutrientRestrictionsDecorator(x, nameof(x.CurrentRow.VisualLowerLimit)), restrictionPropertyDecorators);
        ctx.AddFieldNumeric(GridFieldKeys.FormulaAnalysisGridFieldKey.UpperLimit, x => x.VisualUpperLimit, true, x => x.NumberOfDecimals)
           .WithBand(aghVisualBand)
           .WithDecorator(x => NutrientRestrictionsDecorator(x, nameof(x.CurrentRow.VisualUpperLimit)), restrictionPropertyDecorators);
        ctx.AddFieldNumeric(GridFieldKeys.FormulaAnalysisGridFieldKey.Target, x => x.VisualTarget, true, x => x.NumberOfDecimals)
           .WithBand(aghVisualBand);
    }

    /// <summary>
    /// Passes the field name together with the row's four visual limits, a null, and the row itself
    /// to the shared RestrictionsDecorator. Each cell's decoration therefore depends on all four
    /// limits of its row, not only on its own value.
    /// </summary>
    private NorrorelGridCellDecoration NutrientRestrictionsDecorator(RowCellValue<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>> arg, string fieldName)
    {
        return CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(fieldName,
                                                                                           arg.CurrentRow.VisualMinimum,
                                                                                           arg.CurrentRow.VisualMaximum,
                                                                                           arg.CurrentRow.VisualLowerLimit,
                                                                                           arg.CurrentRow.VisualUpperLimit,
                                                                                           null, arg.CurrentRow));
    }

    /// <summary>
    /// Per-ration view: the ration comes from the navigation grid, so the columns describe the
    /// nutrient. Rows are limited by RationFilter.
    /// </summary>
    private NorrorelGridContext<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>> CreateViewPerRationGridContext(BestmixAnalysisSet analysisSet)
    {
        NorrorelGridContext<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>> ctx = new();
        // Label columns go into emptyBand and constraint columns into aghVisualBand. Neither band
        // can be moved.
        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        var aghVisualBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        ctx.GridBands = [];

        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Result, x => x.ChangeNutrientConstraintResult.DisplayValue);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Nutrient.DescriptionOrNoDescription);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Nutrient.ExtendedDescriptionText).WithIsVisible(false);
        ctx.AddFieldLabel(BestmixToken.Field_Unit, x => x.Nutrient.WeightBaseUnit.DescriptionOrNoDescription);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.ConstraintType.DisplayValue);

        // Runs after the label fields are added and before AddConstraintColumns, so only the label
        // fields move into emptyBand. Calling AddConstraintColumns first would pull the constraint
        // columns into emptyBand as well.
        ctx.GridFields.ForEach(x => x.Band = emptyBand);
        ctx.GridBands!.Add(emptyBand);

        AddConstraintColumns(ctx, aghVisualBand);
        ctx.GridBands.Add(aghVisualBand);

        ctx.AddBandSeparator = true;
        ctx.ShowAutoFilterRow = true;
        ctx.EnableCustomRowColoring = true;
        ctx.DynamicFixedFilter = () => RationFilter;
        // Binds the grid to the list for its analysis set by name through a delegate. A set with
        // any other name leaves DynamicItems unassigned.
        switch (analysisSet.Name)
        {
            case nameof(BestmixAnalysisSet.Total):
                ctx.DynamicItems = () => ProcessingRowsTotal;
                break;
            case nameof(BestmixAnalysisSet.Basis):
                ctx.DynamicItems = () => ProcessingRowsBasis;
                break;
            case nameof(BestmixAnalysisSet.Concentrate):
                ctx.DynamicItems = () => ProcessingRowsConcentrate;
                break;
        }

        return ctx;
    }

    /// <summary>
    /// Per-nutrient view: the nutrient comes from the navigation grid, so the columns describe the
    /// ration (code, site, customer and optionally status). The unit still comes from the nutrient.
    /// </summary>
    private NorrorelGridContext<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>> CreateViewPerNutrientGridContext(BestmixAnalysisSet analysisSet)
    {
        NorrorelGridContext<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>> ctx = new();
        NorrorelGridBand emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        NorrorelGridBand aghVisualBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        ctx.GridBands = [];

        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Result, x => x.ChangeNutrientConstraintResult.DisplayValue);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Formula.Code);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Formula.DescriptionOrNoDescription);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Formula.ExtendedDescriptionText).WithIsVisible(false);
        ctx.AddFieldLabel(BestmixToken.Field_Site, x => x.Formula.Site.DescriptionOrNoDescription);
        ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.Formula.Customer.DescriptionOrNoDescription);
        // The Status column exists only when statuses are enabled in the application settings, and
        // even then it starts hidden.
        if (_appSettings.UseStatuses)
            ctx.AddFieldLabel(BestmixToken.Field_Status, x => x.Formula.Status.DescriptionOrNoDescription).WithIsVisible(false);
        ctx.AddFieldLabel(BestmixToken.Field_Unit, x => x.Nutrient.WeightBaseUnit.DescriptionOrNoDescription);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.ConstraintType.DisplayValue);

        ctx.GridFields.ForEach(x => x.Band = emptyBand);
        ctx.GridBands!.Add(emptyBand);

        AddConstraintColumns(ctx, aghVisualBand);
        ctx.GridBands.Add(aghVisualBand);

        ctx.AddBandSeparator = true;
        ctx.ShowAutoFilterRow = true;
        ctx.EnableCustomRowColoring = true;
        ctx.DynamicFixedFilter = () => NutrientFilter;
        switch (analysisSet.Name)
        {
            case nameof(BestmixAnalysisSet.Total):
                ctx.DynamicItems = () => ProcessingRowsTotal;
                break;
            case nameof(BestmixAnalysisSet.Basis):
                ctx.DynamicItems = () => ProcessingRowsBasis;
                break;
            case nameof(BestmixAnalysisSet.Concentrate):
                ctx.DynamicItems = () => ProcessingRowsConcentrate;
                break;
        }

        return ctx;
    }


    /// <summary>
    /// Combined view: it shows the ration's display value next to the nutrient columns and sets no
    /// DynamicFixedFilter.
    /// </summary>
    private NorrorelGridContext<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>> CreateViewPerRationAndNutrientGridContext(BestmixAnalysisSet analysisSet)
    {
        NorrorelGridContext<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>> ctx = new();
        NorrorelGridBand emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        NorrorelGridBand aghVisualBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        ctx.GridBands = [];

        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Result, x => x.ChangeNutrientConstraintResult.DisplayValue);
        ctx.AddFieldLabel(BestmixToken.Field_Ration, x => x.Formula.DisplayValue);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Nutrient.DescriptionOrNoDescription);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Nutrient.ExtendedDescriptionText).WithIsVisible(false);
        ctx.AddFieldLabel(BestmixToken.Field_Unit, x => x.Nutrient.WeightBaseUnit.DescriptionOrNoDescription);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.ConstraintType.DisplayValue);

        ctx.GridFields.ForEach(x => x.Band = emptyBand);
        ctx.GridBands!.Add(emptyBand);

        AddConstraintColumns(ctx, aghVisualBand);
        ctx.GridBands.Add(aghVisualBand);

        ctx.AddBandSeparator = true;
        ctx.ShowAutoFilterRow = true;
        ctx.EnableCustomRowColoring = true;
        switch (analysisSet.Name)
        {
            case nameof(BestmixAnalysisSet.Total):
                ctx.DynamicItems = () => ProcessingRowsTotal;
                break;
            case nameof(BestmixAnalysisSet.Basis):
                ctx.DynamicItems = () => ProcessingRowsBasis;
                break;
            case nameof(BestmixAnalysisSet.Concentrate):
                ctx.DynamicItems = () => ProcessingRowsConcentrate;
                break;
        }

        return ctx;
    }

    #endregion DataGridContexts

    /// <summary>
    /// Works out which analysis set the user is looking at from the active view mode and that
    /// mode's tab index. It then hands the matching row list, together with this page, to the
    /// helper's import. For example, the per-ration view with tab 2 imports into
    /// ProcessingRowsConcentrate.
    /// </summary>
    private void ImportNutrientConstraints()
    {
        // Tab order is Total, Basis, Concentrate; an index outside 0 to 2 falls back to Total.
        BestmixAnalysisSet LocalGetSelectedAnalysisSet(int tabIndex)
        {
            switch (tabIndex)
            {
                case 0:
                    return BestmixAnalysisSet.Total;
                case 1:
                    return BestmixAnalysisSet.Basis;
                case 2:
                    return BestmixAnalysisSet.Concentrate;
            }
            return BestmixAnalysisSet.Total;
        }

        // Stays Total when ViewOptionName matches none of the three view options.
        BestmixAnalysisSet selectedAnalysisSet = BestmixAnalysisSet.Total;
        switch (ViewOptionName)
        {
            case nameof(BatchProcessingRationNutrientConstraintViewOptions.ViewPerNutrient):
                selectedAnalysisSet = LocalGetSelectedAnalysisSet(SelectedTabIndexViewPerNutrient);
                break;
            case nameof(BatchProcessingRationNutrientConstraintViewOptions.ViewPerRation):
                selectedAnalysisSet = LocalGetSelectedAnalysisSet(SelectedTabIndexViewPerRation);
                break;
            case nameof(BatchProcessingRationNutrientConstraintViewOptions.ViewPerRationAndNutrient):
                selectedAnalysisSet = LocalGetSelectedAnalysisSet(SelectedTabIndexViewPerRationNutrient);
                break;
        }
        // Receives the very List instance held by the chosen property, not a copy.
        List<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>> processingRows = [];
        switch (selectedAnalysisSet.Name)
        {
            case nameof(BestmixAnalysisSet.Total):
                processingRows = ProcessingRowsTotal;
                break;
            case nameof(BestmixAnalysisSet.Basis):
                processingRows = ProcessingRowsBasis;
                break;
            case nameof(BestmixAnalysisSet.Concentrate):
                processingRows = ProcessingRowsConcentrate;
                break;
        }
        _batchProcessingRationNutrientConstraintsHelper.ImportNutrientConstraints(this, processingRows);
    }

    #region ICanSave

    /// <summary>
    /// Both the wait cursor and the busy indicator stay active until SaveChanges completes, because
    /// the await sits inside the using blocks. The result of SaveChanges becomes the result of
    /// Save.
    /// </summary>
    public async Task<bool> Save()
    {
        using (WaitCursor.CreateWaitCursor())
        using (new BusyIndicator(this))
        {
            // Union drops items that are equal under default equality, so a row found in more than
            // one list would be saved once. For example, lists of 2, 1 and 2 distinct rows give 5
            // rows.
            var changedNutrientConstraintRows = ProcessingRowsTotal.Union(ProcessingRowsBasis).Union(ProcessingRowsConcentrate).ToList();
            return await _batchProcessingRationNutrientConstraintsHelper.SaveChanges(changedNutrientConstraintRows);
        }
    }

    /// <summary>
    /// Saving is always offered, even when all three row lists are empty.
    /// </summary>
    public bool CanSave => true;
    #endregion ICanSave

    #region IWizardFinisher

    /// <summary>
    /// Completes at once with true and does no work of its own; persisting happens in Save.
    /// </summary>
    public Task<bool> OnFinish() => Task.FromResult(true);

    /// <summary>
    /// Label for the button that leads to this page; FinishButtonText labels the finish button as
    /// Save.
    /// </summary>
    public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.UILabel_Processing;
    public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_Save;
    /// <summary>
    /// FinishFast is false.
    /// </summary>
    public bool FinishFast => false;

    #endregion
}
