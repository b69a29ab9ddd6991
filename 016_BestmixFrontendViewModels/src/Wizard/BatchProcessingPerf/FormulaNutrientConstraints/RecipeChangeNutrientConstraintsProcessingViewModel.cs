/*
 * Drives a wizard page where the user edits nutrient constraints for a batch of recipes and then
 * saves them. The constructor builds a helper over the shared wizard state, along with a
 * view-option selector, two navigation grids and three data grids. All three data grids read the
 * same ProcessingRows list. Each time the page is activated with pending changes, it reloads the
 * selected recipes, the distinct nutrients and the rows from the helper. It then selects the first
 * navigation item for the current view option, and that selection sets the filter the matching
 * data grid reads. Cell edits, import and save are all handed to the helper. OnFinish can first
 * ask for an audit-trail reason, and Save later reads that reason.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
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
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;


namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.FormulaNutrientConstraints;

/// <summary>
/// Acts as a wizard page that can save (ICanSave) and controls the finish step (IWizardFinisher);
/// CanSave, OnFinish and the finish button properties at the end of the class fill those roles.
/// </summary>
public class RecipeChangeNutrientConstraintsProcessingViewModel : WizardPageViewModelBase, ICanSave, IWizardFinisher
{
    /// <summary>
    /// Shared wizard state holding the configured recipe entities, the nutrient selection and the
    /// HasPendingChanges flag that OnActivated checks; the same instance is handed to the helper.
    /// </summary>
    private readonly IFormulaChangeNutrientConstraintsSharedState<Recipe, ListRecipe> _nutrientConstraintSharedState;
    /// <summary>
    /// Does the real work of building rows, reacting to cell edits, importing and saving; this view
    /// model mostly wires grids and commands to it.
    /// </summary>
    private readonly BatchProcessingRecipeNutrientConstraintsHelper _batchProcessingRecipeNutrientConstraintsHelper;
    /// <summary>
    /// Built from the client context and read for optional grid columns (recipe versions, statuses)
    /// and for whether OnFinish asks for a reason for change.
    /// </summary>
    private readonly ApplicationSettings _applicationSettings;
    /// <summary>
    /// Starts as an empty list so the data grids have something to bind to before the first
    /// activation fills it.
    /// </summary>
    private List<BatchProcessingFormulaChangeNutrientConstraintsRow<Recipe, ListRecipe>> _processingRows = new();

    public RecipeChangeNutrientConstraintsProcessingViewModel(
        IFormulaChangeNutrientConstraintsSharedState<Recipe, ListRecipe> nutrientConstraintSharedState,
        NorrorelUserSettingKey navigationGridSettingsKey)
    {
        // The helper is created first from the shared state and the base class's
        // SharedBusinessServices, because every grid callback and the save path go through it.
        _batchProcessingRecipeNutrientConstraintsHelper = new BatchProcessingRecipeNutrientConstraintsHelper(nutrientConstraintSharedState, SharedBusinessServices);
        _nutrientConstraintSharedState = nutrientConstraintSharedState;
        _applicationSettings = new ApplicationSettings(ApplicationServices.ClientContext);
        // The data wrapper gets a reference back to this page view model.
        WrapperViewModel = new RecipeChangeNutrientConstraintsDataViewModel(this);

        // Loads the stored navigation grid setting for the key the caller supplies, creating it if
        // it does not exist yet.
        NavigationGridUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(navigationGridSettingsKey);
        // The page starts in the per-nutrient view; PreSelectFirstNavigationItem switches on this
        // name, so it must be set before the first activation.
        ViewOptionName = BatchProcessingRecipeNutrientConstraintViewOptions.ViewPerNutrients.Name;
        // Starts with a fresh object so Save and the reason dialog share one instance from the
        // start.
        ReasonForChange = new AuditTrailReasonForChange();

        CreateViewOptionContext();
        // The permission check is told not to throw, so without the permission ImportCommand
        // simply stays null and no import command is offered.
        if (Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_BPImportNutrientsFromExcel, throwExceptionIfNoPermission: false))
        {
            ImportCommand = CommandBuilder.Create(ImportNutrientConstraints);
        }

        // The navigation and data grid contexts are built here but read SelectedNutrients,
        // SelectedRecipes, the filters and ProcessingRows through lambdas, so the values loaded
        // later in OnActivated are picked up without rebuilding the grids.
        CreateNutrientNavigationGridContext();
        CreateRecipeNavigationGridContext();
        CreateDataGridContexts();
    }

    public override async Task OnActivated()
    {
        await base.OnActivated();

        // Rows and selections are only reloaded when the shared state reports pending changes;
        // otherwise the rows from the previous activation stay in place.
        if (_nutrientConstraintSharedState.HasPendingChanges)
        {
            // Selections are assigned before the rows are loaded, so the navigation grids and the
            // preselection below see the current recipe and nutrient lists.
            SelectedRecipes = _nutrientConstraintSharedState.Configuration.GetEntities<ListRecipe>();
            // The nutrient selection can list the same nutrient more than once; DistinctBy keeps
            // the first entry for each Id, so each nutrient appears once in navigation.
            SelectedNutrients = _nutrientConstraintSharedState.NutrientSelection.Select(x => x.Nutrient).DistinctBy(x => x.Id).ToList();
            
            await GetBatchProcessingRows();
        }

        // Runs on every activation, even without a reload, so navigation always returns to the
        // first item and its filter is applied again.
        PreSelectFirstNavigationItem();
    }

    private async Task GetBatchProcessingRows()
    {
        // Replaces the whole list through the property setter so the grids get a change
        // notification.
        ProcessingRows = await _batchProcessingRecipeNutrientConstraintsHelper.GetRecipeNutrientConstraintRows();
    }

    #region Properties

    public IControlUserSetting NavigationGridUserSetting { get; set; }
    public INorrorelFormContext ViewOptionContext { get; set; }
    public string ViewOptionName { get; set; }
    public ICommand ImportCommand { get; set; }
    public RecipeChangeNutrientConstraintsDataViewModel WrapperViewModel { get; set; }
    public NorrorelGridContext<BatchProcessingFormulaChangeNutrientConstraintsRow<Recipe, ListRecipe>> ViewPerRecipeGridContext { get; set; }
    public NorrorelGridContext<BatchProcessingFormulaChangeNutrientConstraintsRow<Recipe, ListRecipe>> ViewPerNutrientGridContext { get; set; }
    public NorrorelGridContext<BatchProcessingFormulaChangeNutrientConstraintsRow<Recipe, ListRecipe>> ViewPerRecipeAndNutrientGridContext { get; set; }
    /// <summary>
    /// The setter compares with Equals, which for a List means the same instance, so reassigning
    /// the same list raises no notification; only a new list instance does.
    /// </summary>
    public List<BatchProcessingFormulaChangeNutrientConstraintsRow<Recipe, ListRecipe>> ProcessingRows
    {
        get => _processingRows;
        set
        {
            if (Equals(_processingRows, value))
            {
                return;
            }

            _processingRows = value;
            OnPropertyChanged(nameof(ProcessingRows));
        }
    }

    /// <summary>
    /// Filled in through the reason dialog in OnFinish and passed as text to the helper on Save.
    /// </summary>
    public AuditTrailReasonForChange ReasonForChange { get; set; }
    //=====navigation 
    public NorrorelGridContext<ListNutrient> NutrientNavigationGridContext { get; set; }
    /// <summary>
    /// The grid lists SelectedRecipes through a lambda, and choosing a row sets RecipeFilter.
    /// </summary>
    public NorrorelGridContext<ListRecipe> RecipeNavigationGridContext { get; set; }
    private List<ListNutrient> _selectedNutrients = new();

    /// <summary>
    /// Same reference-based change check as ProcessingRows; this list is the source of the nutrient
    /// navigation grid.
    /// </summary>
    public List<ListNutrient> SelectedNutrients
    {
        get => _selectedNutrients;
        set
        {
            if (Equals(_selectedNutrients, value))
            {
                return;
            }

            _selectedNutrients = value;
            OnPropertyChanged(nameof(SelectedNutrients));
        }
    }

    private List<ListRecipe> _selectedRecipes = new();

    /// <summary>
    /// Same reference-based change check; this list is the source of the recipe navigation grid.
    /// </summary>
    public List<ListRecipe> SelectedRecipes
    {
        get => _selectedRecipes;
        set
        {
            if (Equals(_selectedRecipes, value))
            {
                return;
            }

            _selectedRecipes = value;
            OnPropertyChanged(nameof(SelectedRecipes));
        }
    }

    /// <summary>
    /// Read through DynamicFixedFilter by the per-nutrient grid; set when a nutrient is chosen in
    /// navigation or preselected.
    /// </summary>
    public NorrorelFilter<BatchProcessingFormulaChangeNutrientConstraintsRow<Recipe, ListRecipe>> NutrientFilter { get; set; }
    /// <summary>
    /// Read through DynamicFixedFilter by the per-recipe grid; set when a recipe is chosen in
    /// navigation or preselected.
    /// </summary>
    public NorrorelFilter<BatchProcessingFormulaChangeNutrientConstraintsRow<Recipe, ListRecipe>> RecipeFilter { get; set; }

    #endregion Properties

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Processing;

    #region NavigationGrid

    /// <summary>
    /// Builds a small form with one enum lookup bound to ViewOptionName; picking another option
    /// runs ViewOptionChanged.
    /// </summary>
    private void CreateViewOptionContext()
    {
        NorrorelFormContext2<RecipeChangeNutrientConstraintsProcessingViewModel> ctx = new(boundViewModel: this);
        ctx.AddFieldEnumLookup(
            label: BestmixToken.UILabel_ViewPer,
            enumNameProperty: x => x.ViewOptionName,
            enumList: BatchProcessingRecipeNutrientConstraintViewOptions.GetAll(),
            selectedItemChanged: ViewOptionChanged,
            displayWidth: DisplayWidth.DW150);
        ctx.LabelWidth = 100;
        ViewOptionContext = ctx;
    }

    /// <summary>
    /// After the view switches, the first item of the matching navigation grid is selected, so the
    /// newly shown grid starts with a filter instead of one left over from earlier.
    /// </summary>
    private Task ViewOptionChanged(string viewOptionName)
    {
        ViewOptionName = viewOptionName;
        PreSelectFirstNavigationItem();

        return Task.CompletedTask;
    }

    private void CreateNutrientNavigationGridContext()
    {
        // The lambda is read when the grid asks for items, so later replacements of
        // SelectedNutrients are shown without recreating the context.
        NutrientNavigationGridContext = CommonGridContexts.CreateEntityWithUnitNavigationGridContext<ListNutrient>(() => SelectedNutrients);
        NutrientNavigationGridContext.SelectedItemChanged = nutrient =>
        {
            // Limits the per-nutrient data grid to rows whose NutrientId matches the chosen
            // nutrient.
            NutrientFilter = new(x => x.NutrientId, nutrient.Id);
            return Task.CompletedTask;
        };
    }

    private void PreSelectFirstNutrientInNavigation()
    {
        // Is null when no nutrients are selected.
        var first = SelectedNutrients.FirstOrDefault();
        // CurrentItem and SelectedItem get the same value, so the grid focus and the selection
        // agree.
        NutrientNavigationGridContext.CurrentItem = NutrientNavigationGridContext.SelectedItem = first;
        // With no nutrient to select, the filter becomes a default-constructed filter instead of
        // one on NutrientId.
        NutrientFilter = first != null ? new(x => x.NutrientId, first.Id) : new NorrorelFilter<BatchProcessingFormulaChangeNutrientConstraintsRow<Recipe, ListRecipe>>();
    }

    private void CreateRecipeNavigationGridContext()
    {
        // Navigation items come from SelectedRecipes through a lambda, read each time the grid
        // asks.
        RecipeNavigationGridContext = CommonGridContexts.CreateEntityNavigationGridContext<ListRecipe>(() => SelectedRecipes);
        RecipeNavigationGridContext.SelectedItemChanged = recipe =>
        {
            // Limits the per-recipe data grid to rows whose FormulaId equals the chosen recipe's
            // Id.
            RecipeFilter = new(x => x.FormulaId, recipe.Id);
            return Task.CompletedTask;
        };
    }

    private void PreSelectFirstRecipeInNavigation()
    {
        var first = SelectedRecipes.FirstOrDefault();
        RecipeNavigationGridContext.CurrentItem = RecipeNavigationGridContext.SelectedItem = first;
        // Mirrors the nutrient version: the first recipe, or a default-constructed filter when
        // SelectedRecipes is empty.
        RecipeFilter = first != null ? new(x => x.FormulaId, first.Id) : new NorrorelFilter<BatchProcessingFormulaChangeNutrientConstraintsRow<Recipe, ListRecipe>>();
    }

    /// <summary>
    /// Needs to be called after SelectedNutrients, RecipeNavigationGridContext.SelectedItem, NutrientNavigationGridContext.SelectedItem are populated, and ViewOptionName is set.
    /// </summary>
    private void PreSelectFirstNavigationItem()
    {
        // The cases match nameof of the view-option members, so ViewOptionName must hold exactly
        // those member names; any other name matches no case and leaves navigation and filters
        // unchanged.
        switch (ViewOptionName)
        {
            case nameof(BatchProcessingRecipeNutrientConstraintViewOptions.ViewPerNutrients):
                PreSelectFirstNutrientInNavigation();
                return;

            case nameof(BatchProcessingRecipeNutrientConstraintViewOptions.ViewPerRecipe):
                PreSelectFirstRecipeInNavigation();
                return;
        }
    }

    #endregion

    #region ViewGrid

    /// <summary>
    /// All three grids are built up front; the view option decides which one shows, and they all
    /// share ProcessingRows.
    /// </summary>
    private void CreateDataGridContexts()
    {
        ViewPerNutrientGridContext = CreateViewPerNutrientGridContext();
        ViewPerRecipeGridContext = CreateViewPerRecipeGridContext();
        ViewPerRecipeAndNutrientGridContext = CreateViewPerRecipeAndNutrientGridContext();
    }

    /// <summary>
    /// Adds the seven editable constraint columns into the band it is given; each edit handler and
    /// decorator is passed a field name string that has to match the bound property's name.
    /// </summary>
    private void AddConstraintColumns(
        NorrorelGridContext<BatchProcessingFormulaChangeNutrientConstraintsRow<Recipe, ListRecipe>> ctx,
        NorrorelGridBand gridBand)
    {
        // Handed to each decorator together with the decorator function, listing the row
        // properties whose values the restriction decoration is built from.
        var pushPullIndicatorProps = new Expression<Func<BatchProcessingFormulaChangeNutrientConstraintsRow<Recipe, ListRecipe>, object>>[]
        {
            x => x.VisualMinimum,
            x => x.VisualMaximum,
            x => x.VisualLowerLimit,
            x => x.VisualUpperLimit,
            x => x.VisualMinimumGuaranteed,
            x => x.VisualMaximumGuaranteed,
            x => x.VisualTarget,
            x => x.IsLimitsFrameworkValueOverwritten,
            x => x.IsMinMaxFrameworkValueOverwritten,
            x => x.IsMinMaxGuaranteedFrameworkValueOverwritten
        };

        // Min, Max, LowerLimit and UpperLimit become read-only per row through IsOnVolumeReadOnly,
        // while Target and both guaranteed columns use IsRowReadOnly.
        ctx.AddFieldNumeric(
                gridFieldKey: GridFieldKeys.FormulaAnalysisGridFieldKey.Min,
                fieldBindingPath: x => x.VisualMinimum,
                isEditable: true,
                numberOfDecimalsBindingPath: x => x.NumberOfDecimals,
                onGridCellsUserEdited: arg => OnNutrientConstraintValueChanged("VisualMinimum", arg))
            .WithBand(gridBand)
            .WithDynamicIsReadonly<BatchProcessingFormulaChangeNutrientConstraintsRow<Recipe, ListRecipe>>(x => x.IsOnVolumeReadOnly)
            .WithDecorator(x => NutrientRestrictionsDecorator(x, "VisualMinimum"), pushPullIndicatorProps);

        ctx.AddFieldNumeric(
                gridFieldKey: GridFieldKeys.FormulaAnalysisGridFieldKey.Max,
                fieldBindingPath: x => x.VisualMaximum,
                isEditable: true,
                numberOfDecimalsBindingPath: x => x.NumberOfDecimals,
                onGridCellsUserEdited: arg => OnNutrientConstraintValueChanged("VisualMaximum", arg))
            .WithBand(gridBand)
            .WithDynamicIsReadonly<BatchProcessingFormulaChangeNutrientConstraintsRow<Recipe, ListRecipe>>(x => x.IsOnVolumeReadOnly)
            .WithDecorator(x => NutrientRestrictionsDecorator(x, "VisualMaximum"), pushPullIndicatorProps);

        ctx.AddFieldNumeric(
                gridFieldKey: GridFieldKeys.FormulaAnalysisGridFieldKey.LowerLimit,
                fieldBindingPath: x => x.VisualLowerLimit,
                isEditable: true,
                numberOfDecimalsBindingPath: x => x.NumberOfDecimals,
                onGridCellsUserEdited: arg => OnNutrientConstraintValueChanged("VisualLowerLimit", arg))
            .WithBand(gridBand)
            .WithDynamicIsReadonly<BatchProcessingFormulaChangeNutrientConstraintsRow<Recipe, ListRecipe>>(x => x.IsOnVolumeReadOnly)
            .WithDecorator(x => NutrientRestrictionsDecorator(x, "VisualLowerLimit"), pushPullIndicatorProps);

        ctx.AddFieldNumeric(
                gridFieldKey: GridFieldKeys.FormulaAnalysisGridFieldKey.UpperLimit,
                fieldBindingPath: x => x.VisualUpperLimit,
                isEditable: true,
                numberOfDecimalsBindingPath: x => x.NumberOfDecimals,
                onGridCellsUserEdited: arg => OnNutrientConstraintValueChanged("VisualUpperLimit", arg))
            .WithBand(gridBand)
            .WithDynamicIsReadonly<BatchProcessingFormulaChangeNutrientConstraintsRow<Recipe, ListRecipe>>(x => x.IsOnVolumeReadOnly)
            .WithDecorator(x => NutrientRestrictionsDecorator(x, "VisualUpperLimit"), pushPullIndicatorProps);

        // Target is the only constraint column added without a restrictions decorator.
        ctx.AddFieldNumeric(
                gridFieldKey: GridFieldKeys.FormulaAnalysisGridFieldKey.Target,
                fieldBindingPath: x => x.VisualTarget,
                isEditable: true,
                numberOfDecimalsBindingPath: x => x.NumberOfDecimals,
                onGridCellsUserEdited: arg => OnNutrientConstraintValueChanged("VisualTarget", arg))
            .WithBand(gridBand)
            .WithDynamicIsReadonly<BatchProcessingFormulaChangeNutrientConstraintsRow<Recipe, ListRecipe>>(x => x.IsRowReadOnly);

        // Of the columns using IsRowReadOnly, only the two guaranteed ones carry a decorator.
        ctx.AddFieldNumeric(
                gridFieldKey: GridFieldKeys.FormulaAnalysisGridFieldKey.MinimumGuaranteed,
                fieldBindingPath: x => x.VisualMinimumGuaranteed,
                isEditable: true,
                numberOfDecimalsBindingPath: x => x.NumberOfDecimals,
                onGridCellsUserEdited: arg => OnNutrientConstraintValueChanged("VisualMinimumGuaranteed", arg))
            .WithBand(gridBand)
            .WithDynamicIsReadonly<BatchProcessingFormulaChangeNutrientConstraintsRow<Recipe, ListRecipe>>(x => x.IsRowReadOnly)
            .WithDecorator(x => NutrientRestrictionsDecorator(x, "VisualMinimumGuaranteed"), pushPullIndicatorProps);

        ctx.AddFieldNumeric(
                gridFieldKey: GridFieldKeys.FormulaAnalysisGridFieldKey.MaximumGuaranteed,
                fieldBindingPath: x => x.VisualMaximumGuaranteed,
                isEditable: true,
                numberOfDecimalsBindingPath: x => x.NumberOfDecimals,
                onGridCellsUserEdited: arg => OnNutrientConstraintValueChanged("VisualMaximumGuaranteed", arg))
            .WithBand(gridBand)
            .WithDynamicIsReadonly<BatchProcessingFormulaChangeNutrientConstraintsRow<Recipe, ListRecipe>>(x => x.IsRowReadOnly)
            .WithDecorator(x => NutrientRestrictionsDecorator(x, "VisualMaximumGuaranteed"), pushPullIndicatorProps);
    }

    /// <summary>
    /// Finish is disabled while the helper processes the edited cells and enabled again after the
    /// await, so the wizard cannot finish in the middle of an edit.
    /// </summary>
    private async Task OnNutrientConstraintValueChanged(
        string fieldName,
        List<RowCellValue> listRowCellArg)
    {
        Wizard.IsFinishEnabled = false;
        // The helper gets this view model, the edited field name and every edited row/cell pair
        // from one user edit.
        await _batchProcessingRecipeNutrientConstraintsHelper.OnNutrientConstraintValueChanged(this, fieldName, listRowCellArg);
        Wizard.IsFinishEnabled = true;
    }

    /// <summary>
    /// Runs per cell to decide its decoration; the cell's current row is cast to the batch row
    /// type, which all three grids use.
    /// </summary>
    private NorrorelGridCellDecoration NutrientRestrictionsDecorator(RowCellValue x, string fieldName)
    {
        var row = (BatchProcessingFormulaChangeNutrientConstraintsRow<Recipe, ListRecipe>)x.CurrentRow;
        // Passes the row's visual limits, guaranteed limits, override flags, command ids and
        // push-pull flag by position; the fixed true values and the default OptimizationType are
        // the same for every row, and the remaining positions are null.
        var arg = new RestrictionsDecoratorArg(
            fieldName,
            row.VisualMinimum,
            row.VisualMaximum,
            row.VisualLowerLimit,
            row.VisualUpperLimit,
            null,
            row,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            true,
            null,
            null,
            null,
            null,
            row.IsLimitsFrameworkValueOverwritten,
            row.LimitsCommandId,
            row.IsMinMaxFrameworkValueOverwritten,
            row.MinMaxCommandId,
            row.HasPushPullData,
            true,
            null,
            null,
            null,
            null,
            default(OptimizationType),
            row.VisualMinimumGuaranteed,
            row.VisualMaximumGuaranteed,
            row.MinMaxGuaranteedCommandId,
            row.IsMinMaxGuaranteedFrameworkValueOverwritten);

        return CommonGridCellDecorators.RestrictionsDecorator(arg);
    }

    /// <summary>
    /// The per-recipe view shows nutrient identity columns because the rows are already narrowed to
    /// one recipe by RecipeFilter.
    /// </summary>
    private NorrorelGridContext<BatchProcessingFormulaChangeNutrientConstraintsRow<Recipe, ListRecipe>> CreateViewPerRecipeGridContext()
    {
        NorrorelGridContext<BatchProcessingFormulaChangeNutrientConstraintsRow<Recipe, ListRecipe>> gridContext = new();
        //adding a null band here to prevent nutrient column band collision, so I don't have to add thom twice.
        NorrorelGridBand emptyBand = new(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        NorrorelGridBand nutrientColumnsBand = new(NorrorelTranslateToken.NullToken) { AllowMoving = false };

        // The band collection has to exist before bands are added further down.
        gridContext.GridBands = new NorrorelObservableCollection<NorrorelGridBand>();
        gridContext.AddFieldLabel(headerToken: NorrorelTranslateToken.Field_Result, fieldBindingPath: x => x.ChangeNutrientConstraintResult.DisplayValue);
        gridContext.AddFieldLabel(headerToken: NorrorelTranslateToken.Field_Code, fieldBindingPath: x => x.Nutrient.Code);
        gridContext.AddFieldLabel(headerToken: NorrorelTranslateToken.Field_Description, fieldBindingPath: x => x.Nutrient.DescriptionOrNoDescription);
        // Extended description is available but hidden at first.
        gridContext.AddFieldLabel(headerToken: NorrorelTranslateToken.Field_ExtendedDescription, fieldBindingPath: x => x.Nutrient.ExtendedDescriptionText).WithIsVisible(false);
        gridContext.AddFieldLabel(headerToken: BestmixToken.Field_Unit, fieldBindingPath: x => x.Nutrient.WeightBaseUnit.DescriptionOrNoDescription);
        gridContext.AddFieldLabel(headerToken: NorrorelTranslateToken.Field_Type, fieldBindingPath: x => x.ConstraintType.DisplayValue);

        // At this point GridFields holds only the label columns, so only they move into emptyBand;
        // doing this after AddConstraintColumns would pull the constraint columns out of their
        // band too.
        gridContext.GridFields.ForEach(x => x.Band = emptyBand);
        
        gridContext.GridBands.Add(emptyBand);

        AddConstraintColumns(gridContext, nutrientColumnsBand);
        
        gridContext.GridBands.Add(nutrientColumnsBand);
        gridContext.AddBandSeparator = true;
        gridContext.ShowAutoFilterRow = true;
        gridContext.EnableCustomRowColoring = true;
        // The lambda is read each time the grid filters, so reassigning RecipeFilter from
        // navigation takes effect without rebuilding the grid.
        gridContext.DynamicFixedFilter = () => RecipeFilter;
        gridContext.DynamicItems = () => ProcessingRows;
        
        return gridContext;
    }
    

    /// <summary>
    /// The per-nutrient view shows recipe identity columns because NutrientFilter already narrows
    /// the rows to one nutrient.
    /// </summary>
    private NorrorelGridContext<BatchProcessingFormulaChangeNutrientConstraintsRow<Recipe, ListRecipe>> CreateViewPerNutrientGridContext()
    {
        NorrorelGridContext<BatchProcessingFormulaChangeNutrientConstraintsRow<Recipe, ListRecipe>> gridContext = new();
        //adding a null band here to prevent nutrient column band collision, so I don't have to add thom twice.
        NorrorelGridBand emptyBand = new(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        NorrorelGridBand nutrientColumnsBand = new(NorrorelTranslateToken.NullToken) { AllowMoving = false };

        gridContext.GridBands = new NorrorelObservableCollection<NorrorelGridBand>();
        gridContext.AddFieldLabel(headerToken: NorrorelTranslateToken.Field_Result, fieldBindingPath: x => x.ChangeNutrientConstraintResult.DisplayValue);
        gridContext.AddFieldLabel(headerToken: NorrorelTranslateToken.Field_Code, fieldBindingPath: x => x.Formula.Code);
        gridContext.AddFieldLabel(headerToken: NorrorelTranslateToken.Field_Description, fieldBindingPath: x => x.Formula.DescriptionOrNoDescription);
        gridContext.AddFieldLabel(headerToken: NorrorelTranslateToken.Field_ExtendedDescription, fieldBindingPath: x => x.Formula.ExtendedDescriptionText).WithIsVisible(false);
        gridContext.AddFieldLabel(headerToken: BestmixToken.Field_Site, fieldBindingPath: x => x.Formula.Site.DescriptionOrNoDescription);
        gridContext.AddFieldLabel(headerToken: BestmixToken.Field_Customer, fieldBindingPath: x => x.Formula.Customer.DescriptionOrNoDescription);
        
        // The version column is added only when recipe versions are switched on in the application
        // settings.
        if (_applicationSettings.UseRecipeVersions)
        {
            gridContext.AddFieldNumericInt(headerToken: NorrorelTranslateToken.Field_Version, fieldBindingPath: x => x.Formula.Version);
        }
        
        // When statuses are in use, the status column is added but hidden at first.
        if (_applicationSettings.UseRecipeStatuses)
        {
            gridContext.AddFieldLabel(headerToken: BestmixToken.Field_Status, fieldBindingPath: x => x.Formula.Status.DescriptionOrNoDescription).WithIsVisible(false);
        }

        gridContext.AddFieldLabel(headerToken: BestmixToken.Field_Unit, fieldBindingPath: x => x.Nutrient.WeightBaseUnit.DescriptionOrNoDescription);
        gridContext.AddFieldLabel(headerToken: NorrorelTranslateToken.Field_Type, fieldBindingPath: x => x.ConstraintType.DisplayValue);

        // Same ordering rule as the per-recipe grid: band the label columns before the constraint
        // columns are added.
        gridContext.GridFields.ForEach(x => x.Band = emptyBand);
        
        gridContext.GridBands.Add(emptyBand);

        AddConstraintColumns(gridContext, nutrientColumnsBand);
        
        gridContext.GridBands.Add(nutrientColumnsBand);
        gridContext.AddBandSeparator = true;
        gridContext.ShowAutoFilterRow = true;
        gridContext.EnableCustomRowColoring = true;
        // Reads the current NutrientFilter each time through the lambda.
        gridContext.DynamicFixedFilter = () => NutrientFilter;
        gridContext.DynamicItems = () => ProcessingRows;
        
        return gridContext;
    }
    

    /// <summary>
    /// The combined view shows recipe and nutrient together on each row and has no fixed filter, so
    /// every processing row appears.
    /// </summary>
    private NorrorelGridContext<BatchProcessingFormulaChangeNutrientConstraintsRow<Recipe, ListRecipe>> CreateViewPerRecipeAndNutrientGridContext()
    {
        NorrorelGridContext<BatchProcessingFormulaChangeNutrientConstraintsRow<Recipe, ListRecipe>> gridContext = new();
        //adding a null band here to prevent nutrient column band collision, so I don't have to add thom twice.
        NorrorelGridBand emptyBand = new(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        NorrorelGridBand nutrientColumnsBand = new(NorrorelTranslateToken.NullToken) { AllowMoving = false };

        gridContext.GridBands = new NorrorelObservableCollection<NorrorelGridBand>();
        gridContext.AddFieldLabel(headerToken: NorrorelTranslateToken.Field_Result, fieldBindingPath: x => x.ChangeNutrientConstraintResult.DisplayValue);
        gridContext.AddFieldLabel(headerToken: BestmixToken.Field_Recipe, fieldBindingPath: x => x.Formula.DisplayValue);
        gridContext.AddFieldLabel(headerToken: NorrorelTranslateToken.Field_Code, fieldBindingPath: x => x.Nutrient.Code);
        gridContext.AddFieldLabel(headerToken: NorrorelTranslateToken.Field_Description, fieldBindingPath: x => x.Nutrient.DescriptionOrNoDescription);
        gridContext.AddFieldLabel(headerToken: NorrorelTranslateToken.Field_ExtendedDescription, fieldBindingPath: x => x.Nutrient.ExtendedDescriptionText).WithIsVisible(false);
        gridContext.AddFieldLabel(headerToken: BestmixToken.Field_Unit, fieldBindingPath: x => x.Nutrient.WeightBaseUnit.DescriptionOrNoDescription);
        gridContext.AddFieldLabel(headerToken: NorrorelTranslateToken.Field_Type, fieldBindingPath: x => x.ConstraintType.DisplayValue);

        // Bands the label columns before the constraint columns are added, for the same reason as
        // in the other two grids.
        gridContext.GridFields.ForEach(x => x.Band = emptyBand);
        
        gridContext.GridBands.Add(emptyBand);
        
        AddConstraintColumns(gridContext, nutrientColumnsBand);

        gridContext.GridBands.Add(nutrientColumnsBand);
        gridContext.AddBandSeparator = true;
        gridContext.ShowAutoFilterRow = true;
        gridContext.EnableCustomRowColoring = true;
        gridContext.DynamicItems = () => ProcessingRows;
        
        return gridContext;
    }
    
    #endregion ViewGrid

    /// <summary>
    /// Passes the current row list to the helper, which works on those row objects together with
    /// this view model.
    /// </summary>
    private void ImportNutrientConstraints()
    {
        _batchProcessingRecipeNutrientConstraintsHelper.ImportNutrientConstraints(this, ProcessingRows);
    }

    /// <summary>
    /// The wait cursor and busy indicator stay active until the awaited save has finished, because
    /// the using blocks wrap the await.
    /// </summary>
    public async Task<bool> Save()
    {
        using (WaitCursor.CreateWaitCursor())
        using (new BusyIndicator(this))
        {
            // Saves all processing rows, not only the filtered or visible ones.
            var rowsToSave = ProcessingRows;
            // If ReasonForChange has been set to null, the null-conditional passes a null reason.
            return await _batchProcessingRecipeNutrientConstraintsHelper.SaveChanges(rowsToSave, ReasonForChange?.ReasonForChange);
        }
    }

    /// <summary>
    /// Always true, so the wizard never blocks saving based on this page's state.
    /// </summary>
    public bool CanSave => true;

    /// <summary>
    /// Returns false only when the reason dialog is shown and not confirmed; in every other case
    /// the finish continues.
    /// </summary>
    public async Task<bool> OnFinish()
    {
        // The reason dialog appears only when both the general "ask reason" setting and the
        // nutrient-constraint audit setting are on.
        if (_applicationSettings.RecipeAuditTrailAskReasonForChange &&
            _applicationSettings.RecipeAuditTrailNutrientConstraints)
        {
            // The dialog edits the same ReasonForChange instance that Save later reads.
            ReasonForChangeViewModel vm = new(ReasonForChange);
            if (!await DialogProvider.ShowDialog(vm, this))
            {
                return false;
            }
        }
        
        return true;
    }

    /// <summary>
    /// Button texts used by the wizard: Processing to move to the finish step, and Save for the
    /// finish itself.
    /// </summary>
    public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.UILabel_Processing;
    public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_Save;
    /// <summary>
    /// FinishFast is false for this page.
    /// </summary>
    public bool FinishFast => false;
}
