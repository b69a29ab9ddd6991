/*
 * Backs a screen for editing one ingredient's nutrient analysis overlays for several selected
 * overlay entities side by side. Subclasses supply the entity type, the overlay helper, the
 * user-setting keys and the equation run. OnInitialized builds the button bar, the entity picker,
 * the stored filters, the filter dropdown and the nutrient sequence. Opening the data tab then
 * loads rows through the helper and builds a grid with one band per selected entity. Cell edits,
 * overlay resets and equation runs all go through the helper, and the rows it returns are merged
 * into the existing Rows objects. Save may ask for a reason for change and may run the equation
 * first, then has the helper persist and clear its changed overlays.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ButtonBar;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.AnalysisOverlay;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IngredientOverlayAnalysis;
using Caliburn.Micro;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IngredientAnalysis;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjectFunctionPermissions;

#nullable enable
namespace Bestmix.Frontend.ViewModels.Main.Ingredients;

/// <summary>
/// Subclasses fix the overlay entity list type, which must carry a code and description for the
/// column headers. They also fix the helper type, which turns an ingredient and entity IDs into
/// AnalysisOverlayRow objects and tracks their pending overlay edits.
/// </summary>
public abstract class ManageMultipleOverlayAnalysisViewModel<TOverlayListEntity, TIngredientOverlay, TBatchProcessingIngredientOverlayAnalysisHelper> : ViewModelBase, ICanSaveAndClose,
    IHasButtonBar, IHasWindowUserSetting, IHasNutrientSelectionTable
    where TOverlayListEntity : class, IListObject, IHasCode, IHasDescription
    where TIngredientOverlay : IngredientOverlay
    where TBatchProcessingIngredientOverlayAnalysisHelper : IBatchProcessingIngredientOverlayAnalysisHelperBase<AnalysisOverlayRow, TIngredientOverlay>
{
    /// <summary>
    /// Tab indexes of the view: 0 shows the overlay entity picker and 1 shows the analysis grid.
    /// Only index 1 leads to row loading.
    /// </summary>
    private const int TabIndexSelection = 0;
    private const int TabIndexData = 1;

    /// <summary>
    /// This class only reads the helper, and every use dereferences it with !. A subclass therefore
    /// has to set it before the data tab loads rows, before any cell edit, and before any save or
    /// reset.
    /// </summary>
    protected TBatchProcessingIngredientOverlayAnalysisHelper? _overlayAnalysisHelper;
    private readonly ApplicationSettings _applicationSettings;

    /// <summary>
    /// True once an equation run in this screen has finished. A cell edit, or a save forced by a
    /// selection change, sets it back to false. While it is true, ExecuteEquationBeforeSave does
    /// not run the equation again.
    /// </summary>
    protected bool _alreadyExecutedEquation;

    private AuditTrailReasonForChange? ReasonForChange;

    protected abstract NorrorelUserSettingKey EquationResultsAnalysisOnProductGridControlUserSettingKey { get; }

    protected abstract NorrorelUserSettingKey EquationResultsAnalysisOnDryMatterGridControlUserSettingKey { get; }

    protected abstract NorrorelUserSettingKey OverlayEntitySelectionUserSettingKey { get; }
    public abstract NorrorelTranslateToken SelectionTabToken { get; }

    protected abstract string OverlayEntityColumnAutomationIdPrefix { get; }

    /// <summary>
    /// Overlay entity IDs that become grid bands. Besides real entity IDs it holds -1, the general
    /// entry that InsertGeneralOverlayEntity adds, so it is not empty once the picker has been
    /// built. It is stored as JSON when pending changes are handled.
    /// </summary>
    public HashSet<int> SelectedOverlayEntityIds { get; } = new();

    /// <summary>
    /// Entity IDs read from user settings in the constructor, where a null result gives an empty
    /// list. CreateOverlayEntitySelectionViewModel later drops any that are no longer allowed.
    /// </summary>
    private List<int> OverlayEntitySelectionUserSettings { get; }

    /// <summary>
    /// Starts true so the first visit to the data tab loads rows and builds the grid. Later visits
    /// rebuild only after the selection changed.
    /// </summary>
    private bool _overlayEntitySelectionChanged = true;
    private bool IsTabIndexDataSelected => SelectedTabIndex == TabIndexData;

    /// <summary>
    /// Row filter for the entity-view choice. ApplyFilterNutrientView replaces it and combines it
    /// with FolderFilter into the grid's fixed filter.
    /// </summary>
    private NorrorelFilter<AnalysisOverlayRow>? _nutrientViewFilter;
    private NorrorelFilter<AnalysisOverlayRow>? NutrientViewFilter
    {
        get => _nutrientViewFilter;
        set
        {
            if (Equals(_nutrientViewFilter, value))
                return;
            _nutrientViewFilter = value;
            OnPropertyChanged(nameof(NutrientViewFilter));
        }
    }

    /// <summary>
    /// Row filter for the folder chosen in the nutrient folder navigation, combined with
    /// NutrientViewFilter by And. It stays null until a folder callback arrives.
    /// </summary>
    private NorrorelFilter<AnalysisOverlayRow>? _folderFilter;
    private NorrorelFilter<AnalysisOverlayRow>? FolderFilter
    {
        get => _folderFilter;
        set
        {
            if (Equals(_folderFilter, value))
                return;
            _folderFilter = value;
            OnPropertyChanged(nameof(FolderFilter));
        }
    }

    /// <summary>
    /// The Site domain checks the multiple-sites reset permission; any other value, null included,
    /// checks the customer permission.
    /// </summary>
    protected bool HasFunctionResetOverlays => DomainType == BestmixDomainType.Site
        ? Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_SiteAnalysis_MultipleSites_ResetOverlays)
        : Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_CustomerAnalysis_MultipleCustomers_ResetOverlays);

    /// <summary>
    /// Needs the equation feature plus the domain's calculate permission, chosen the same way as
    /// for reset: Site versus every other value.
    /// </summary>
    protected bool HasFunctionCalculate => DomainType == BestmixDomainType.Site
        ? Permissions.HasFeature(BestmixFeature.UseEquations) && Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_SiteAnalysis_MultipleSites_Calculate)
        : Permissions.HasFeature(BestmixFeature.UseEquations) && Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_CustomerAnalysis_MultipleCustomers_Calculate);

    /// <summary>
    /// The calculate command is enabled only on the data tab and only while at least one row is
    /// loaded.
    /// </summary>
    protected bool CanExecuteFunction => IsTabIndexDataSelected && Rows.Any();
    /// <summary>
    /// True only when a real entity is selected, because 0 and the general entry -1 are ignored.
    /// For example, {-1} gives false and {-1, 5} gives true.
    /// </summary>
    public bool CanResetOverlays => SelectedOverlayEntityIds.Where(x => x != 0 && x != -1).Any();

    protected Ingredient Ingredient { get; }

    private IngredientTemplate IngredientTemplate { get; }


    private NorrorelMenuItemCollection _buttons = new();
    public NorrorelMenuItemCollection Buttons
    {
        get => _buttons;
        set
        {
            if (Equals(_buttons, value))
                return;
            _buttons = value;
            OnPropertyChanged(nameof(Buttons));
        }
    }

    public string ButtonBarAutomationID => AutomationIdHelper.GetAutomationIdForToolBar(NorrorelTranslateToken.Navigation_Details);

    private WindowUserSetting? _windowUserSetting;
    public WindowUserSetting? WindowUserSetting
    {
        get => _windowUserSetting;
        set
        {
            if (Equals(_windowUserSetting, value))
                return;
            _windowUserSetting = value;
            OnPropertyChanged(nameof(WindowUserSetting));
        }
    }
    
    private int _selectedTabIndex;

    /// <summary>
    /// Also raises change notifications for IsTabIndexDataSelected and CanExecuteFunction, so the
    /// calculate button rechecks its enabled state when the tab switches. Setting the index does
    /// not load data; SelectedTabChanged does that.
    /// </summary>
    public int SelectedTabIndex
    {
        get => _selectedTabIndex;
        set
        {
            if (_selectedTabIndex == value)
                return;

            _selectedTabIndex = value;
            OnPropertyChanged(nameof(IsTabIndexDataSelected));
            OnPropertyChanged(nameof(CanExecuteFunction));
            OnPropertyChanged(nameof(SelectedTabIndex));
        }
    }

    private IControlUserSetting? _gridLayoutUserSetting;
    public IControlUserSetting? GridLayoutUserSetting
    {
        get => _gridLayoutUserSetting;
        set
        {
            if (Equals(_gridLayoutUserSetting, value))
                return;
            _gridLayoutUserSetting = value;
            OnPropertyChanged(nameof(GridLayoutUserSetting));
        }
    }

    private IControlUserSetting? _dataGridLayoutUserSetting;
    protected IControlUserSetting? DataGridLayoutUserSetting
    {
        get => _dataGridLayoutUserSetting;
        set
        {
            if (Equals(_dataGridLayoutUserSetting, value))
                return;
            _dataGridLayoutUserSetting = value;
            OnPropertyChanged(nameof(DataGridLayoutUserSetting));
        }
    }

    private bool _shouldUpdateParentAnalysis;
    /// <summary>
    /// Set to true after cell edits or a confirmed overlay reset. HandlePendingChanges clears it
    /// when the user declines to save. Only this class can set it.
    /// </summary>
    public bool ShouldUpdateParentAnalysis
    {
        get => _shouldUpdateParentAnalysis;
        protected set
        {
            if (_shouldUpdateParentAnalysis == value)
                return;
            _shouldUpdateParentAnalysis = value;
            OnPropertyChanged(nameof(ShouldUpdateParentAnalysis));
        }
    }

    private ISelectEntityViewModel<TOverlayListEntity>? _overlayEntitySelectionViewModel;
    public ISelectEntityViewModel<TOverlayListEntity>? OverlayEntitySelectionViewModel
    {
        get => _overlayEntitySelectionViewModel;
        set
        {
            if (Equals(_overlayEntitySelectionViewModel, value))
                return;
            _overlayEntitySelectionViewModel = value;
            OnPropertyChanged(nameof(OverlayEntitySelectionViewModel));
        }
    }

    private FolderNavigationViewModel<ListNutrient>? _nutrientFolderNavigation;
    public FolderNavigationViewModel<ListNutrient>? NutrientFolderNavigation
    {
        get => _nutrientFolderNavigation;
        set
        {
            if (Equals(_nutrientFolderNavigation, value))
                return;
            _nutrientFolderNavigation = value;
            OnPropertyChanged(nameof(NutrientFolderNavigation));
        }
    }

    private INorrorelFormContext? _nutrientSelectionTableFormContext;
    public INorrorelFormContext? NutrientSelectionTableFormContext
    {
        get => _nutrientSelectionTableFormContext;
        set
        {
            if (Equals(_nutrientSelectionTableFormContext, value))
                return;
            _nutrientSelectionTableFormContext = value;
            OnPropertyChanged(nameof(NutrientSelectionTableFormContext));
        }
    }

    private ListNutrientSelectionTable? _nutrientSelectionTable;
    public ListNutrientSelectionTable? NutrientSelectionTable
    {
        get => _nutrientSelectionTable;
        set
        {
            if (Equals(_nutrientSelectionTable, value))
                return;
            _nutrientSelectionTable = value;
            OnPropertyChanged(nameof(NutrientSelectionTable));
        }
    }

    private bool _mandatoryNST;
    public bool MandatoryNST
    {
        get => _mandatoryNST;
        set
        {
            if (_mandatoryNST == value)
                return;
            _mandatoryNST = value;
            OnPropertyChanged(nameof(MandatoryNST));
        }
    }

    private NorrorelMenuItemCollection _analysisButtons = new();
    public NorrorelMenuItemCollection AnalysisButtons
    {
        get => _analysisButtons;
        set
        {
            if (Equals(_analysisButtons, value))
                return;
            _analysisButtons = value;
            OnPropertyChanged(nameof(AnalysisButtons));
        }
    }


    private NorrorelGridContext<AnalysisOverlayRow>? _gridContext;
    public NorrorelGridContext<AnalysisOverlayRow>? GridContext
    {
        get => _gridContext;
        set
        {
            if (Equals(_gridContext, value))
                return;
            _gridContext = value;
            OnPropertyChanged(nameof(GridContext));
        }
    }

    /// <summary>
    /// Orders grid rows by NutrientId, following the nutrient ID list from
    /// ApplyNutrientSelectionTable. The grid reads it through a delegate, so replacing it takes
    /// effect without rebuilding the grid.
    /// </summary>
    private NorrorelSequencer<AnalysisOverlayRow, int>? _gridContextSequencer;
    public NorrorelSequencer<AnalysisOverlayRow, int>? GridContextSequencer
    {
        get => _gridContextSequencer;
        set
        {
            if (Equals(_gridContextSequencer, value))
                return;
            _gridContextSequencer = value;
            OnPropertyChanged(nameof(GridContextSequencer));
        }
    }

    private List<AnalysisOverlayRow>? _rows = new();
    /// <summary>
    /// Lists compare by reference, so assigning a new list always raises notifications.
    /// CanExecuteFunction and HasChanges depend on this property. Null is set only by SaveAndClose,
    /// and it makes HasChanges false.
    /// </summary>
    public List<AnalysisOverlayRow>? Rows
    {
        get => _rows;
        set
        {
            if (Equals(_rows, value))
                return;
            _rows = value;
            OnPropertyChanged(nameof(CanExecuteFunction));
            OnPropertyChanged(nameof(HasChanges));
            OnPropertyChanged(nameof(Rows));
        }
    }

    /// <summary>
    /// Name of the chosen entity view. It starts as the All filter's name and may be replaced from
    /// user settings. Only the WithValues name adds a row condition in ApplyFilterNutrientView.
    /// </summary>
    private string _nutrientViewName = BestmixEntityViewFilter.All.Name;
    protected string NutrientViewName
    {
        get => _nutrientViewName;
        set
        {
            if (string.Equals(_nutrientViewName, value, System.StringComparison.Ordinal))
                return;
            _nutrientViewName = value;
            OnPropertyChanged(nameof(NutrientViewName));
        }
    }

    /// <summary>
    /// Key into the dropdown's SelectedFilterValues for the view group. BuildAnalysisButtons sets
    /// it before any filter callback can run, and the callbacks read it with !.
    /// </summary>
    private NorrorelEnum? _nutrientViewNameToken;

    private NorrorelEnum? NutrientViewNameToken
    {
        get => _nutrientViewNameToken;
        set
        {
            if (Equals(_nutrientViewNameToken, value))
                return;
            _nutrientViewNameToken = value;
            OnPropertyChanged(nameof(NutrientViewNameToken));
        }
    }

    /// <summary>
    /// Key for the value-type group, set and read in the same way as the view key.
    /// </summary>
    private NorrorelEnum? _nutrientTypeToken;

    private NorrorelEnum? NutrientTypeToken
    {
        get => _nutrientTypeToken;
        set
        {
            if (Equals(_nutrientTypeToken, value))
                return;
            _nutrientTypeToken = value;
            OnPropertyChanged(nameof(NutrientTypeToken));
        }
    }

    private NorrorelFilterDropdownContext? _analysisFilterDropdownContext;

    private NorrorelFilterDropdownContext? AnalysisFilterDropdownContext
    {
        get => _analysisFilterDropdownContext;
        set
        {
            if (Equals(_analysisFilterDropdownContext, value))
                return;
            _analysisFilterDropdownContext = value;
            OnPropertyChanged(nameof(AnalysisFilterDropdownContext));
        }
    }

    /// <summary>
    /// Value types (on product and on dry matter) that are currently shown. It is filled from user
    /// settings, rebuilt by OnNutrientTypeFilterEdited, and drives the two column visibility flags.
    /// </summary>
    private List<BestmixIngredientNutrientValueType> _selectedNutrientTypeValues = new();

    private List<BestmixIngredientNutrientValueType> SelectedNutrientTypeValues
    {
        get => _selectedNutrientTypeValues;
        set
        {
            if (Equals(_selectedNutrientTypeValues, value))
                return;
            _selectedNutrientTypeValues = value;
            OnPropertyChanged(nameof(SelectedNutrientTypeValues));
        }
    }

    /// <summary>
    /// The grid reads this through a WithDynamicIsVisible delegate on every product-value column;
    /// VisibleColumnOnDm does the same for the dry-matter columns.
    /// </summary>
    private bool _visibleColumnOnProduct = true;
    public bool VisibleColumnOnProduct
    {
        get => _visibleColumnOnProduct;
        set
        {
            if (_visibleColumnOnProduct == value)
                return;
            _visibleColumnOnProduct = value;
            OnPropertyChanged(nameof(VisibleColumnOnProduct));
        }
    }

    private bool _visibleColumnOnDm = true;
    public bool VisibleColumnOnDm
    {
        get => _visibleColumnOnDm;
        set
        {
            if (_visibleColumnOnDm == value)
                return;
            _visibleColumnOnDm = value;
            OnPropertyChanged(nameof(VisibleColumnOnDm));
        }
    }

    private bool _isViewMode;
    /// <summary>
    /// In view mode, HasChanges and CanSave are false, and a selection change drops the rows
    /// without asking about pending changes.
    /// </summary>
    private bool IsViewMode
    {
        get => _isViewMode;
        set
        {
            if (_isViewMode == value)
                return;
            _isViewMode = value;
            OnPropertyChanged(nameof(HasChanges));
            OnPropertyChanged(nameof(CanSave));
            OnPropertyChanged(nameof(IsViewMode));
        }
    }


    private NorrorelDomainType? _domainType;
    /// <summary>
    /// Changing the domain raises notifications for both permission properties, which depend on it.
    /// The button bar reads those permissions only once, when it is built.
    /// </summary>
    public NorrorelDomainType? DomainType
    {
        get => _domainType;
        set
        {
            if (Equals(_domainType, value))
                return;
            _domainType = value;
            OnPropertyChanged(nameof(HasFunctionResetOverlays));
            OnPropertyChanged(nameof(HasFunctionCalculate));
            OnPropertyChanged(nameof(DomainType));
        }
    }

    /// <summary>
    /// Runs before OnInitialized and only reads state: view mode, the template's mandatory nutrient
    /// selection table flag, the window size and the stored entity selection. No entities, rows or
    /// grid exist yet.
    /// </summary>
    protected ManageMultipleOverlayAnalysisViewModel(
        Ingredient ingredient,
        IngredientTemplate template,
        bool isViewMode,
        AuditTrailReasonForChange? reasonForChange = null,
        NorrorelDomainType? domainType = null)
    {
        _applicationSettings = new(ClientContext);
        Ingredient = ingredient;
        IngredientTemplate = template;
        IsViewMode = isViewMode;
        MandatoryNST = IngredientTemplate.MandatoryNST;
        // Without a reason object from the caller an own one is made, which the reason dialog in
        // Save edits in place.
        ReasonForChange = reasonForChange ?? new AuditTrailReasonForChange();
        DomainType = domainType;

        // The key is built only from the Ingredient and Nutrient domain names, so every screen
        // derived from this class shares one size entry. That entry is created at 800 by 600 when
        // absent.
        var windowUserSettingKey = UserSettingKey.GetOrCreateKeyForEntityProcessingGrid(BestmixDomainType.Ingredient.Name, BestmixDomainType.Nutrient.Name);
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(windowUserSettingKey, 800, 600);

        OverlayEntitySelectionUserSettings = UserSettingsService.Data.GetValueForKey(OverlayEntitySelectionUserSettingKey.Name).FromJson<List<int>>() ?? new List<int>();
        // Opens on the data tab when a stored selection exists. A list stored by
        // HandlePendingChanges normally includes -1, so any earlier visit that stored its
        // selection leads here. The grid is still only built once SelectedTabChanged runs.
        SelectedTabIndex = OverlayEntitySelectionUserSettings.Any() ? TabIndexData : TabIndexSelection;
    }


    /// <summary>
    /// The order matters. CreateOverlayEntitySelectionViewModel fills SelectedOverlayEntityIds,
    /// GetFiltersFromUserSettings sets NutrientViewName and SelectedNutrientTypeValues, and
    /// BuildAnalysisButtons seeds the dropdown from them. ApplyNutrientSelectionTable runs last and
    /// builds the row sequencer that the grid reads later.
    /// </summary>
    public override async Task OnInitialized()
    {
        using (WaitCursor.CreateWaitCursor(false))
        using (new BusyIndicator(this))
        {
            await base.OnInitialized();
            CreateButtonBar();
            await CreateOverlayEntitySelectionViewModel();
            await GetFiltersFromUserSettings();
            BuildAnalysisButtons();

            // The form context gets SelectNutrientSelectionTable as its callback, so a later table
            // choice is stored and rebuilds the sequencer.
            var nutrientSelectionTableSelectionValueCollection = NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables(IngredientTemplate);
            NutrientSelectionTableFormContext = await NutrientSelectionTableHelper.CreateNutrientSelectionTableFormContext(this, nutrientSelectionTableSelectionValueCollection, SelectNutrientSelectionTable);
            await ApplyNutrientSelectionTable();
        }
    }

    public override async Task OnActivated()
    {
        await SelectedTabChanged();
    }

    /// <summary>
    /// Only the data tab needs work; switching to the selection tab does nothing here.
    /// </summary>
    public async Task SelectedTabChanged()
    {
        if (SelectedTabIndex == TabIndexData)
        {
            await OnDataTabActivated();
        }
    }
    
    /// <summary>
    /// The flag is cleared first, so returning to the tab with an unchanged selection does not
    /// reload. The grid's bands come from SelectedOverlayEntityIds. ApplyFilterNutrientView needs
    /// the grid, since it sets the grid's fixed filter.
    /// </summary>
    private async Task OnDataTabActivated()
    {
        if (_overlayEntitySelectionChanged)
        {
            _overlayEntitySelectionChanged = false;
            await LoadDataRows();
            CreateDataGridContext();
            ApplyFilterNutrientView();
            await CreateNutrientFolderNavigation();
        }
    }

    /// <summary>
    /// Save and close, save, and close share the base group, ordered by 10, 20 and 50. Reset (60)
    /// and calculate (170, in the calculation group) are added only when permitted, and the
    /// permissions are read once, here.
    /// </summary>
    protected void CreateButtonBar()
    {
        var buttonGroupContext = new NorrorelMenuItemGroupCollection();
        var buttonSaveAndClose = ButtonBuilder.CreateSaveCloseButton(this, () => true, 10);
        var buttonSave = ButtonBuilder.CreateSaveButton(this, () => true, 20);
        var buttonClose = ButtonBuilder.CreateCloseButton(this, () => true, 50);

        buttonGroupContext.AddToSpecificGroup((int)NorrorelMenuItemCollection.DetailButtonGroupPriority.BaseCollection, buttonSaveAndClose);
        buttonGroupContext.AddToSpecificGroup((int)NorrorelMenuItemCollection.DetailButtonGroupPriority.BaseCollection, buttonSave);
        buttonGroupContext.AddToSpecificGroup((int)NorrorelMenuItemCollection.DetailButtonGroupPriority.BaseCollection, buttonClose);

        if (HasFunctionResetOverlays)
        {
            var buttonResetOverlays = new NorrorelMenuButton(BestmixToken.UILabel_ResetOverlays, BestmixImage.ResetOverlay, CommandBuilder.Create(ResetOverlays, () => true), () => true, 60)
                .WithIsVisible(HasFunctionResetOverlays);
            buttonGroupContext.AddToSpecificGroup((int)NorrorelMenuItemCollection.DetailButtonGroupPriority.BaseCollection, buttonResetOverlays);
        }
        
        if (HasFunctionCalculate)
        {
            // This button starts a manual run (false), and its enabled state follows
            // CanExecuteFunction.
            var buttonEquationCalculate = new NorrorelMenuButton(BestmixToken.Button_Equation_Calculate, BestmixImage.Equation, CommandBuilder.CreateAsync(() => ExecuteEquation(false), () => CanExecuteFunction), () => true, 170)
                .WithIsVisible(HasFunctionCalculate);
            buttonGroupContext.AddToSpecificGroup((int)NorrorelMenuItemCollection.DetailButtonGroupPriority.Calculation, buttonEquationCalculate);
        }

        Buttons.AddRange(buttonGroupContext.GetJoinedGroupCollections());
    }

    /// <summary>
    /// Builds one filter button with two groups, each with its own edit callback: an Or group for
    /// the entity view and an And group for the value types. The defaults are All, on-DM and
    /// on-product. The selected values are seeded from the current NutrientViewName and
    /// SelectedNutrientTypeValues.
    /// </summary>
    private void BuildAnalysisButtons()
    {
        var analysisButtons = new NorrorelMenuItemCollection();
        var analysisFilterDropdownContext = new NorrorelFilterDropdownContext();

        analysisFilterDropdownContext.AddEnumFilterCheckFieldsOr(BestmixEntityViewFilter.GetAll(), BestmixEntityViewFilter.GetByName(NutrientViewName), BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Nutrient), OnNutrientViewFilterEdited);

        var nutrientValueTypes = BestmixIngredientNutrientValueType.GetAll();
        analysisFilterDropdownContext.AddEnumFilterCheckFieldsAnd(nutrientValueTypes, new HashSet<BestmixIngredientNutrientValueType>(SelectedNutrientTypeValues), BestmixToken.UiLabel_AnalysisFilter, OnNutrientTypeFilterEdited!);
        analysisFilterDropdownContext.DefaultFilterValues.Add(BestmixEntityViewFilter.All);
        analysisFilterDropdownContext.DefaultFilterValues.Add(BestmixIngredientNutrientValueType.OnDM);
        analysisFilterDropdownContext.DefaultFilterValues.Add(BestmixIngredientNutrientValueType.OnProduct);

        // The same token instances are kept in fields so the callbacks can find the dictionary
        // entries they key.
        NutrientViewNameToken = BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Nutrient);
        NutrientTypeToken = BestmixToken.UiLabel_AnalysisFilter;
        analysisFilterDropdownContext.SelectedFilterValues.Add(NutrientViewNameToken, new HashSet<string>());
        analysisFilterDropdownContext.SelectedFilterValues.Add(NutrientTypeToken, new HashSet<string>());
        analysisFilterDropdownContext.SelectedFilterValues[NutrientViewNameToken].Add(NutrientViewName);
        analysisFilterDropdownContext.SelectedFilterValues[NutrientTypeToken].AddRange(SelectedNutrientTypeValues.Select(x => x.Name));

        AnalysisFilterDropdownContext = analysisFilterDropdownContext;

        var analysisButtonFilter = new NorrorelMenuFilterButton(AnalysisFilterDropdownContext);
        // Notifies the filter context once after seeding, as each callback does after a change.
        analysisButtonFilter.Filtercontext.FilterEdited();
        analysisButtons.Add(analysisButtonFilter);

        AnalysisButtons = analysisButtons;
    }


    /// <summary>
    /// Reads the stored filters once, during OnInitialized. SelectedNutrientTypeValues is added to
    /// without clearing, so this relies on the list starting empty. The view-name key is per
    /// template through GetOrCreateUserTemplateKey, while the value-type key is global.
    /// </summary>
    protected async Task GetFiltersFromUserSettings()
    {
        var userSettingKeyEntityViewName = GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsIngredient_AnalysisView);
        var storedNutrientViewName = UserSettingsService.Data.GetValueForKey(userSettingKeyEntityViewName.Name);
        if (storedNutrientViewName != null)
            NutrientViewName = storedNutrientViewName;

        // Without a stored value, both product and dry-matter values are shown, so both types are
        // added.
        var analysisValues = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_ShowAnalysisValuesName.Name) ?? BestmixShowAnalysisValues.OnProductAndDm.Name;
        if (BestmixShowAnalysisValues.ShowAnalysisValueOnProduct(analysisValues))
            SelectedNutrientTypeValues.Add(BestmixIngredientNutrientValueType.OnProduct);
        if (BestmixShowAnalysisValues.ShowAnalysisValueOnDm(analysisValues))
            SelectedNutrientTypeValues.Add(BestmixIngredientNutrientValueType.OnDM);

        var userSettingKeyEntityNutrientSelectionTableId = GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsIngredient_NutrientSelectionTable);
        var nutrientSelectionTableSelectionValueCollection = NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables(IngredientTemplate);
        // The stored table is applied only when a value exists under this template's key.
        if (UserSettingsService.Data.GetValueForKey(userSettingKeyEntityNutrientSelectionTableId.Name) != null)
            await NutrientSelectionTableHelper.SetSelectedNutrientSelectionTable(this, nutrientSelectionTableSelectionValueCollection, userSettingKeyEntityNutrientSelectionTableId);

        // Visibility is decided by comparing names, the same check OnNutrientTypeFilterEdited
        // makes.
        VisibleColumnOnProduct = SelectedNutrientTypeValues.Exists(x => x.Name == BestmixIngredientNutrientValueType.OnProduct.Name);
        VisibleColumnOnDm = SelectedNutrientTypeValues.Exists(x => x.Name == BestmixIngredientNutrientValueType.OnDM.Name);
    }

    /// <summary>
    /// Rebuilds the value-type list from the checked fields by name, mirrors it into the dropdown
    /// state, notifies the filter button and toggles the columns. The grid picks up the visibility
    /// through its delegates. If no field is checked, both column groups are hidden. Unlike the
    /// view choice, this choice is not written to user settings.
    /// </summary>
    private Task OnNutrientTypeFilterEdited(IList<FilterArgs> arg)
    {
        SelectedNutrientTypeValues.Clear();
        arg.ForEach(x => { SelectedNutrientTypeValues.Add(BestmixIngredientNutrientValueType.GetByName(x.FilterFieldName)); });

        AnalysisFilterDropdownContext!.SelectedFilterValues[NutrientTypeToken!].Clear();
        AnalysisFilterDropdownContext.SelectedFilterValues[NutrientTypeToken!].AddRange(SelectedNutrientTypeValues.Select(x => x.Name));
        
        AnalysisButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();

        VisibleColumnOnProduct = SelectedNutrientTypeValues.Exists(x => x.Name == BestmixIngredientNutrientValueType.OnProduct.Name);
        VisibleColumnOnDm = SelectedNutrientTypeValues.Exists(x => x.Name == BestmixIngredientNutrientValueType.OnDM.Name);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Stores the view choice per template, rebuilds the fixed filter, then mirrors the single
    /// chosen name into the dropdown state. This requires GridContext, which exists only after the
    /// data tab has first been opened.
    /// </summary>
    private Task OnNutrientViewFilterEdited(FilterArgs arg)
    {
        NutrientViewName = arg.FilterFieldName;

        var userSettingKeyEntityViewName = GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsIngredient_AnalysisView);

        UserSettingsService.Data.SetValueForKey(userSettingKeyEntityViewName.Name, NutrientViewName);

        ApplyFilterNutrientView();

        AnalysisFilterDropdownContext!.SelectedFilterValues[NutrientViewNameToken!].Clear();
        AnalysisFilterDropdownContext.SelectedFilterValues[NutrientViewNameToken!].Add(NutrientViewName);

        AnalysisButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();

        return Task.CompletedTask;
    }

    /// <summary>
    /// Creates a new view filter on each call. For the WithValues view it keeps only rows with a
    /// persisted value; any other view leaves it without fields. The fixed filter is rebuilt with
    /// the current FolderFilter, so the folder choice is kept.
    /// </summary>
    private void ApplyFilterNutrientView()
    {
        NutrientViewFilter = new NorrorelFilter<AnalysisOverlayRow>();

        if (NutrientViewName == BestmixEntityViewFilter.WithValues.Name)
        {
            NutrientViewFilter.AddFilterField(
                NorrorelBooleanOperator.None,
                x => x.HasPersistedValue,
                NorrorelFilterOperator.EqualTo,
                true
            );
        }

        GridContext!.FixedFilter = new NorrorelFilter<AnalysisOverlayRow>(
            NorrorelBooleanOperator.And,
            FolderFilter,
            NutrientViewFilter
        );
    }

    /// <summary>
    /// Clears user sorting so the table's sequence shows, stores the table ID per template (null
    /// when there is no table), and rebuilds the sequencer.
    /// </summary>
    private async Task SelectNutrientSelectionTable(ListNutrientSelectionTable nutrientSelectionTable)
    {
        NutrientSelectionTable = nutrientSelectionTable;
        GridContext?.ClearUserSorting?.Invoke();

        var userSettingKeyEntityNutrientSelectionTableId = GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsIngredient_NutrientSelectionTable);
        UserSettingsService.Data.SetValueForKey(userSettingKeyEntityNutrientSelectionTableId.Name, NutrientSelectionTable?.Id.ToString());
        await ApplyNutrientSelectionTable();
    }

    /// <summary>
    /// With no table, or with one blocked by security, all nutrients are used in their general
    /// sequence. Otherwise the full table is fetched, and its sequence for the animal type gives
    /// the order. Either way, a new sequencer replaces the old one.
    /// </summary>
    private async Task ApplyNutrientSelectionTable()
    {
        List<int> nutrientIds;
        if (NutrientSelectionTable == null || NutrientSelectionTable.BlockedBySecurity)
        {
            nutrientIds = await NutrientSelectionTableHelper.GetAllSequencedNutrientIds();
        }
        else
        {
            var nutrientSelectionTable = await ApiClient.Get<NutrientSelectionTable>(NutrientSelectionTable.Id);
            nutrientIds = nutrientSelectionTable.NutrientSelectionValues.GetNutrientSequenceForAnimalType();
        }

        GridContextSequencer = new NorrorelSequencer<AnalysisOverlayRow, int>(x => x.NutrientId, nutrientIds);
    }

    /// <summary>
    /// Scopes a setting to the ingredient template. For template ID 42, the key name is the given
    /// key's name, then "_42_", then the text of the IngredientTemplate domain type.
    /// </summary>
    protected NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey)
    {
        return NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.Ingredient, $"{userSettingKey.Name}_{IngredientTemplate.Id}_{BestmixDomainType.IngredientTemplate}");
    }


    /// <summary>
    /// Only a manual run on an ingredient without its own equation asks CanExecuteEquationDialog,
    /// and a null answer ends the run. Every other run starts with intermediate results on and the
    /// results dialog not skipped.
    /// </summary>
    protected async Task ExecuteEquation(bool isAutomaticallyCalled)
    {
        var alternativeEquationId = (int?)null;
        var skipIntermediateResultsDialog = false;
        var includeIntermediateResults = true;
        if (Ingredient.EquationId == null && !isAutomaticallyCalled)
        {
            var equationResults = await this.CanExecuteEquationDialog(Ingredient, HasFunctionCalculate);

            if (equationResults == null)
                return;
            if (equationResults.SkipIntermediateResults)
                skipIntermediateResultsDialog = true;
            if (equationResults.AlternativeEquationId != null)
                alternativeEquationId = equationResults.AlternativeEquationId;
            includeIntermediateResults = equationResults.IncludeIntermediateResults;
        }

        using (WaitCursor.CreateWaitCursor(false))
        using (new BusyIndicator(this))
        {
            var results = await ExecuteEquation(alternativeEquationId, Ingredient, includeIntermediateResults);
            // Without intermediate results, the computed overlays are saved at once, the pending
            // marks are cleared and the rows are reloaded.
            if (!includeIntermediateResults)
            {
                await _overlayAnalysisHelper!.SaveChangedOverlaysWithUpdatePermission();
                _overlayAnalysisHelper.ResetChangedOverlays();
                await LoadDataRows();
            }
            else
            {
                // Rows reload only if the results dialog was skipped or closed with OK. The flag
                // below is set either way once the run completes.
                var closeDialognOk = skipIntermediateResultsDialog || await ShowIntermediateResultsDialog(isAutomaticallyCalled, alternativeEquationId, results);
                if (closeDialognOk)
                    await LoadDataRows();
            }

            // ExecuteEquationBeforeSave checks this, so a save right after a run does not
            // calculate again.
            _alreadyExecutedEquation = true;
        }
    }
    protected abstract Task<IngredientMultipleOverlayAnalysisEquationResults<TIngredientOverlay>?> ExecuteEquation(int? alternativeEquationId, Ingredient ingredient, bool includeIntermediateResults);

    /// <summary>What a manual equation run without an own equation on the ingredient goes on with.</summary>
    private sealed record EquationRunChoice(int? AlternativeEquationId, bool IncludeIntermediateResults, bool SkipIntermediateResults);

    /// <summary>
    /// Asked for a manual run when the ingredient has no equation of its own. As on the ingredient and contract
    /// screens, the alternative equation chosen in the user settings is used and the user setting
    /// "show intermediate screen" decides whether the intermediate results dialog is shown. Without an alternative
    /// equation (or without the calculate function) the user is told that no equation is selected and null cancels.
    /// </summary>
    private Task<EquationRunChoice?> CanExecuteEquationDialog(Ingredient ingredient, bool canCalculate)
    {
        var alternativeEquationId = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_EquationId.Name).FromJson<int?>();
        if (!canCalculate || (ingredient.EquationId == null && alternativeEquationId == null))
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_NoEquationSelected, BestmixToken.MsgBox_TitleWarning, MsgBoxButton.Ok, MsgBoxImage.Hand);
            return Task.FromResult<EquationRunChoice?>(null);
        }

        // A missing setting counts as false, so by default the intermediate dialog is skipped:
        // false gives SkipIntermediateResults true.
        var showIntermediateScreen = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_EquationsShowIntermediateScreen.Name).FromJson<bool?>() ?? false;
        return Task.FromResult<EquationRunChoice?>(new EquationRunChoice(alternativeEquationId, IncludeIntermediateResults: true, SkipIntermediateResults: !showIntermediateScreen));
    }

    /// <summary>
    /// Wraps the per-entity results for the dialog, which covers only the entities whose overlays
    /// were calculated. The cancel button is offered only on manual runs. The dialog's result tells
    /// ExecuteEquation whether to reload.
    /// </summary>
    private async Task<bool> ShowIntermediateResultsDialog(bool isAutomaticallyCalled, int? alternativeEquationId, IngredientMultipleOverlayAnalysisEquationResults<TIngredientOverlay> equationResults)
    {
        var overlayEntityIds = equationResults.CalculatedOverlaysByOverlayEntityId.Keys.ToList();
        var equationResultWrappedByOverlayEntityId = _overlayAnalysisHelper!.EquationResultsHelper.GetEquationResultWrappedByOverlayEntityId(equationResults, overlayEntityIds);

        var overlayEntities = SharedBusinessServices.ListObjectCache.Get<TOverlayListEntity>(overlayEntityIds);
        // The header names the alternative equation if one was chosen, otherwise the ingredient's
        // own equation.
        var equation = SharedBusinessServices.ListObjectCache.Get<ListEquation>(alternativeEquationId ?? Ingredient.EquationId!.Value);
        var overrideDisplayToken = BestmixToken.UiLabel_CalculatedResultWithEquationForIngredient.WithParams([equation.Code, equation.DescriptionOrNoDescription, Ingredient.DisplayValue]);
        
        var dialogModel = new IngredientEquationMultipleOverlayResultDialogViewModel(new()
        {
            HasAnalysis = Ingredient,
            NutrientSelectionTable = NutrientSelectionTable,
            NutrientViewName = NutrientViewName,
            WithCancelButton = !isAutomaticallyCalled,
            OverrideDisplayToken = overrideDisplayToken,
            OverlayEntities = overlayEntities,
            EquationResultWrappedByOverlayEntityId = equationResultWrappedByOverlayEntityId,
            AnalysisOnProductGridControlUserSettingKey = EquationResultsAnalysisOnProductGridControlUserSettingKey,
            AnalysisOnDryMatterGridControlUserSettingKey = EquationResultsAnalysisOnDryMatterGridControlUserSettingKey,
        });

        return await DialogProvider.ShowDialog(dialogModel, this);
    }

    /// <summary>
    /// Requires a real selected entity, then asks for confirmation, then lets the helper reset the
    /// overlays of all nutrients. The returned values are merged into the existing rows. Only
    /// NorrorelException is caught and passed to the handler.
    /// </summary>
    private void ResetOverlays()
    {
        try
        {
            if (!CanResetOverlays)
            {
                // The Site domain gets the site message; any other domain gets the customer
                // message.
                if (DomainType == BestmixDomainType.Site)
                    DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ResetOverlaysNoSelectedSite, BestmixToken.UILabel_ResetOverlays, MsgBoxButton.OK, MsgBoxImage.Information);
                else
                    DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ResetOverlaysNoSelectedCustomer, BestmixToken.UILabel_ResetOverlays, MsgBoxButton.OK, MsgBoxImage.Information);

                return;
            }

            var resetQuestion = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ResetOverlaysOfAllNutrients, BestmixToken.UILabel_ResetOverlays, MsgBoxButton.YesNo, MsgBoxImage.Question);
            if (resetQuestion == true)
            {
                using (WaitCursor.CreateWaitCursor(false))
                using (new BusyIndicator(this))
                {
                    var updatedRows = _overlayAnalysisHelper!.ResetOverlays();

                    // Rows are matched by DomainKey and updated in place, so the grid keeps its
                    // row objects.
                    var rowsByDomainKey = Rows!.ToDictionary(r => r.DomainKey);
                    foreach (var updatedRow in updatedRows)
                    {
                        var rowToBeUpdated = rowsByDomainKey.GetValueForKey(updatedRow.DomainKey);
                        foreach (var overlayValue in updatedRow.OverlaysByOverlayEntityId)
                        {
                            var overlayToBeUpdated = rowToBeUpdated.OverlaysByOverlayEntityId.GetValueForKey(overlayValue.Key);
                            overlayToBeUpdated.CurrentValueOnProduct = overlayValue.Value.CurrentValueOnProduct;
                            overlayToBeUpdated.CurrentValueOnDryMatter = overlayValue.Value.CurrentValueOnDryMatter;
                            overlayToBeUpdated.HasPersistedValue = overlayValue.Value.HasPersistedValue;
                            overlayToBeUpdated.OverlayModeOnProduct = overlayValue.Value.OverlayModeOnProduct;
                            overlayToBeUpdated.OverlayModeOnDryMatter = overlayValue.Value.OverlayModeOnDryMatter;
                        }
                    }

                    // Every row is notified, not only the changed ones, so all overlay cells
                    // refresh.
                    Rows!.ForEach(r => { r.NotifyOfPropertyChange("OverlaysByOverlayEntityId"); });
                }

                // Set only after a confirmed reset; the no-selection message and a No answer leave
                // it unchanged.
                ShouldUpdateParentAnalysis = true;
            }
        }
        catch (NorrorelException exception)
        {
            ExceptionHandler.Handle(exception);
        }
    }

    /// <summary>
    /// Rows becomes an empty list first, so an early return leaves no earlier rows behind.
    /// Otherwise all nutrient IDs are requested, and the overridable method below builds the rows
    /// for the selected entities.
    /// </summary>
    private async Task LoadDataRows()
    {
        using (new BusyIndicator(this, GridContext!))
        {
            Rows = new();
            if (SelectedOverlayEntityIds.IsNullOrEmpty())
                return;
            var nutrientIds = (await ApiClient.GetListObjects<ListNutrient>()).Select(n => n.Id).ToList();
            Rows = await GetIngredientOverlayAnalysisRows(SelectedOverlayEntityIds.ToList(), nutrientIds);
        }
    }

    /// <summary>
    /// By default only this screen's ingredient is processed; subclasses may override this to
    /// change what is passed to the helper.
    /// </summary>
    protected virtual async Task<List<AnalysisOverlayRow>> GetIngredientOverlayAnalysisRows(List<int> selectedOverlayEntityIds, List<int> nutrientIds)
    {
        var ingredientsToProcess = new List<Ingredient>() { Ingredient };
        return await _overlayAnalysisHelper!.GetIngredientOverlayAnalysisRows(ingredientsToProcess, selectedOverlayEntityIds, nutrientIds);
    }

    /// <summary>
    /// Only readable entities with positive IDs are offered, and the subclass then narrows them.
    /// Stored IDs that are no longer allowed are dropped, and -1 is put first. For example, stored
    /// [-1, 5, 9] with allowed {5, 7} gives [5], then [-1, 5].
    /// </summary>
    private async Task CreateOverlayEntitySelectionViewModel()
    {
        var allOverlayEntities = (await ApiClient.GetListObjects<TOverlayListEntity>()).Where(s => s.HasReadPermission && s.Id > 0).ToList();
        allOverlayEntities = FilterAllowedOverlayEntities(allOverlayEntities);

        var allowedOverlayEntityIds = new HashSet<int>(allOverlayEntities.Select(s => s.Id));
        var selectedOverlayEntityIds = OverlayEntitySelectionUserSettings.Where(s => allowedOverlayEntityIds.Contains(s)).ToList();

        InsertGeneralOverlayEntity(selectedOverlayEntityIds);
        SelectedOverlayEntityIds.Clear();
        SelectedOverlayEntityIds.AddRange(selectedOverlayEntityIds);

        var selectFromListContext = new SelectFromListContext<TOverlayListEntity>()
        {
            CustomItems = allOverlayEntities,
            GridOptions = new SelectGridOptions().WithOnlyCodeAndDescriptionHeaders(),
        };
        // SelectedOverlayEntityIds gives the entities that start selected.
        var selectEntityViewModel = SelectEntityViewModelFactory.CreateInstance(
            isMultiSelect: true,
            preselectedIds: SelectedOverlayEntityIds,
            selectContext: selectFromListContext);
        // The picker reports changes through OnOverlayEntitySelectionChanged.
        selectEntityViewModel.EntitySelectionUpdated = OnOverlayEntitySelectionChanged;
        selectEntityViewModel.SetParentConductor(this);
        OverlayEntitySelectionViewModel = selectEntityViewModel;
    }

    /// <summary>
    /// A changed selection needs new rows, so pending edits are resolved first. Yes saves without a
    /// refresh, No discards the edits, and Cancel restores the picker to the previous IDs. In every
    /// case the data tab is marked for rebuild, and the IDs are read from the picker again with -1
    /// first.
    /// </summary>
    private async Task OnOverlayEntitySelectionChanged()
    {
        // In view mode there is nothing to save, so the rows are dropped at once.
        if (IsViewMode)
        {
            Rows = new();
        }
        else if (Rows != null && _overlayAnalysisHelper!.HasPendingChanges)
        {
            var saveChangesQuestion = DialogProvider.ShowMessageBox(this, NorrorelTranslateToken.MsgBox_SavePendingChanges_Default, NorrorelTranslateToken.MsgBox_SavePendingChangesTitle, MsgBoxButton.YesNoCancel, MsgBoxImage.Question);
            if (saveChangesQuestion == true)
            {
                await Save(false);
                // After this save, the next save may run the equation again.
                _alreadyExecutedEquation = false;
                Rows = new();
            }
            else if (saveChangesQuestion == false)
            {
                Rows = new();
                _overlayAnalysisHelper.ResetChangedOverlays();
            }
            else
            {
                OverlayEntitySelectionViewModel!.ClearSelection(); 
                await OverlayEntitySelectionViewModel.ApplyCheckedStateForSelection(SelectedOverlayEntityIds.ToList());
            }
        }

        // Set even after Cancel, so OnDataTabActivated reloads using the restored IDs.
        _overlayEntitySelectionChanged = true;

        // When the picker has no selected-items list, the previous IDs stay.
        if (OverlayEntitySelectionViewModel!.SelectedItems != null)
        {
            var selectedOverlayEntityIds = OverlayEntitySelectionViewModel.SelectedItems.Select(entity => entity.Id).ToList();
            InsertGeneralOverlayEntity(selectedOverlayEntityIds);

            SelectedOverlayEntityIds.Clear();
            SelectedOverlayEntityIds.AddRange(selectedOverlayEntityIds);
        }
    }

    /// <summary>
    /// Puts the general entry -1 at index 0, changing the caller's list.
    /// </summary>
    private void InsertGeneralOverlayEntity(IList<int> selectedOverlayEntityIds) => selectedOverlayEntityIds.Insert(0, -1);

    /// <summary>
    /// Created once with all nutrients; later calls only reselect folders in the existing
    /// navigation.
    /// </summary>
    private async Task CreateNutrientFolderNavigation()
    {
        if (NutrientFolderNavigation == null)
        {
            var nutrients = await ApiClient.GetListObjects<ListNutrient>();
            NutrientFolderNavigation = new FolderNavigationViewModel<ListNutrient>(nutrients.ToList(), NutrientFolderChanged);
        }
        else
        {
            NutrientFolderNavigation.SelectFolders();
        }
    }

    /// <summary>
    /// A concrete folder (HierarchicalId other than -1) limits rows to that folder's ID; otherwise
    /// the filter uses all the folder IDs passed in. The fixed filter is rebuilt with the current
    /// view filter, as in ApplyFilterNutrientView.
    /// </summary>
    private void NutrientFolderChanged(NorrorelTranslateToken token, IFolder? folder, IEnumerable<int> allFolderIds)
    {
        FolderFilter = folder != null && folder.HierarchicalId != -1
            ? new(x => x.Nutrient.FolderId, folder.Id)
            : new(x => x.Nutrient.FolderId, allFolderIds, false);

        GridContext!.FixedFilter = new NorrorelFilter<AnalysisOverlayRow>(
            NorrorelBooleanOperator.And,
            FolderFilter,
            NutrientViewFilter
        );
    }

    protected abstract List<TOverlayListEntity> FilterAllowedOverlayEntities(List<TOverlayListEntity> allowedOverlayEntities);

    /// <summary>
    /// The general column (-1) is never editable. Other columns are editable, but each cell can
    /// still be read-only when its overlay value says so.
    /// </summary>
    protected bool IsOverlayEntityColumnEditable(int overlayEntityId) => overlayEntityId != -1;
    /// <summary>
    /// Real entities show code and description, for example "S1 - North"; the general entry shows
    /// the translated General label.
    /// </summary>
    protected string GetOverlayEntityColumnHeader(TOverlayListEntity overlayListEntity) => overlayListEntity.Id != -1
        ? overlayListEntity.Code + " - " + overlayListEntity.DescriptionOrNoDescription
        : BestmixToken.Field_General.TokenTranslatedValue;

    /// <summary>
    /// Builds a fixed band with the nutrient's code, description, hidden extended description,
    /// folder and unit. It then adds one band per selected entity, each with a product column and a
    /// dry-matter column. Items, sequencer and visibility are read through delegates, so later
    /// changes to Rows or the sequencer need no rebuild; a changed entity selection does.
    /// </summary>
    protected void CreateDataGridContext()
    {
        var gridContext = new NorrorelGridContext<AnalysisOverlayRow>
        {
            ShowAutoFilterRow = true,
        };

        var bandFixed = new NorrorelGridBand(NorrorelTranslateToken.Empty)
            .WithIsFixed();
        gridContext.GridBands = [bandFixed];
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code).WithBand(bandFixed);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Nutrient.DescriptionText).WithBand(bandFixed);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Nutrient.ExtendedDescriptionText).WithIsVisible(false).WithBand(bandFixed);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Nutrient.Folder.DisplayValue).WithBand(bandFixed);
        gridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.WeightBaseUnitDescription).WithBand(bandFixed);

        // Each lambda captures its own overlayEntityId, so every column reads and edits its own
        // entity's entry in OverlaysByOverlayEntityId.
        foreach (var overlayEntityId in SelectedOverlayEntityIds)
        {
            var overlayEntity = ApiClient.ListObjectCache.Get<TOverlayListEntity>(overlayEntityId, true);
            var isOverlayEntityColumnEditable = IsOverlayEntityColumnEditable(overlayEntityId);
            var overlayEntityColumnHeader = GetOverlayEntityColumnHeader(overlayEntity);

            // Band settings are stored per entity code, so the column layout follows the entity.
            var bandOverlay = new NorrorelGridBand(NorrorelTranslateToken.FromText(overlayEntityColumnHeader))
                .WithHasDynamicUserSetting(overlayEntity.Code);
            gridContext.GridBands.Add(bandOverlay);

            // Edits go to ValueEdited with the analysis base name and the entity ID. The
            // automation ID joins the prefix, the entity code and the property name: prefix "P"
            // and code "S1" give "P.S1.CurrentValueOnProduct".
            gridContext.AddFieldNumeric(BestmixToken.Field_ValueOnProduct, x => x.OverlaysByOverlayEntityId[overlayEntityId].CurrentValueOnProduct, isOverlayEntityColumnEditable, x => x.NumberOfDecimals, x => ValueEdited(x, BestmixAnalysisBase.OnProduct.Name, overlayEntityId))
                .WithDynamicIsReadonly<AnalysisOverlayRow>(x => x.OverlaysByOverlayEntityId[overlayEntityId].IsReadonly)
                .WithBand(bandOverlay)
                .WithDynamicIsVisible(() => VisibleColumnOnProduct)
                .WithDecorator<AnalysisOverlayRow>(x => ValueDecorator(x.CurrentRow.OverlaysByOverlayEntityId[overlayEntityId], BestmixAnalysisBase.OnProduct.Name))
                .WithHasDynamicUserSetting(bandOverlay.SerializationName, BestmixToken.Field_ValueOnProduct)
                .WithAutomationId($"{OverlayEntityColumnAutomationIdPrefix}.{overlayEntity.Code}.{nameof(AnalysisOverlayValue.CurrentValueOnProduct)}");
            gridContext.AddFieldNumeric(BestmixToken.Field_ValueOnDryMatter, x => x.OverlaysByOverlayEntityId[overlayEntityId].CurrentValueOnDryMatter, isOverlayEntityColumnEditable, x => x.NumberOfDecimals, x => ValueEdited(x, BestmixAnalysisBase.OnDryMatter.Name, overlayEntityId))
                .WithDynamicIsReadonly<AnalysisOverlayRow>(x => x.OverlaysByOverlayEntityId[overlayEntityId].IsReadonly)
                .WithBand(bandOverlay)
                .WithDynamicIsVisible(() => VisibleColumnOnDm)
                .WithDecorator<AnalysisOverlayRow>(x => ValueDecorator(x.CurrentRow.OverlaysByOverlayEntityId[overlayEntityId], BestmixAnalysisBase.OnDryMatter.Name))
                .WithHasDynamicUserSetting(bandOverlay.SerializationName, BestmixToken.Field_ValueOnDryMatter)
                .WithAutomationId($"{OverlayEntityColumnAutomationIdPrefix}.{overlayEntity.Code}.{nameof(AnalysisOverlayValue.CurrentValueOnDryMatter)}");
        }

        // The layout setting is taken as it stands when the grid is built.
        gridContext.UserSettings = DataGridLayoutUserSetting;
        gridContext.DynamicItems = () => Rows!;
        gridContext.DynamicSequencer = () => GridContextSequencer!;
        GridContext = gridContext;
    }

    /// <summary>
    /// Sends one column's edited values to the helper, which returns the rows it recalculated, and
    /// merges those in place. The edit marks the parent for update and clears
    /// _alreadyExecutedEquation, so the next save may run the equation again.
    /// </summary>
    private Task ValueEdited(List<RowCellValue> listRowCell, string analysisBaseName, int overlayEntityId)
    {
        // Keyed by nutrient ID, so the edited cells must belong to distinct rows; a duplicate
        // nutrient ID would make ToDictionary throw.
        var analysisValues = listRowCell.ToDictionary(x => ((AnalysisOverlayRow)x.CurrentRow).NutrientId, x => (double?)x.CellValue);
        var updatedRows = _overlayAnalysisHelper!.SetNutrientValueForIngredientOverlay(Ingredient.Id, analysisValues, overlayEntityId, analysisBaseName);

        UpdateRows(updatedRows);
        ShouldUpdateParentAnalysis = true;
        _alreadyExecutedEquation = false;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Picks the overlay mode for the column's base. Overlay wins: a mode with both Overlay and
    /// Inherited gets yellow, Inherited alone gets dark orange, and neither flag leaves the
    /// background unset.
    /// </summary>
    private NorrorelGridCellDecoration ValueDecorator(AnalysisOverlayValue overlayValue, string analysisBaseName)
    {
        var cellDecoration = new NorrorelGridCellDecoration();
        var overlayMode = analysisBaseName == BestmixAnalysisBase.OnProduct.Name
            ? overlayValue.OverlayModeOnProduct
            : overlayValue.OverlayModeOnDryMatter;
        if (overlayMode.HasFlag(AnalysisOverlayMode.Overlay))
        {
            cellDecoration.BackgroundColor = BestmixColor.GridCellColorYellow;
        }
        else if (overlayMode.HasFlag(AnalysisOverlayMode.Inherited))
        {
            cellDecoration.BackgroundColor = BestmixColor.GridCellColorDarkOrange;
        }

        return cellDecoration;
    }

    /// <summary>
    /// Same in-place merge as ResetOverlays, but only the rows returned by the helper are notified.
    /// </summary>
    private void UpdateRows(List<AnalysisOverlayRow> updatedRows)
    {
        var rowsByDomainKey = Rows!.ToDictionary(r => r.DomainKey);
        foreach (var updatedRow in updatedRows)
        {
            var rowToBeUpdated = rowsByDomainKey.GetValueForKey(updatedRow.DomainKey);
            foreach (var overlayValue in updatedRow.OverlaysByOverlayEntityId)
            {
                var overlayToBeUpdated = rowToBeUpdated.OverlaysByOverlayEntityId.GetValueForKey(overlayValue.Key);
                overlayToBeUpdated.CurrentValueOnProduct = overlayValue.Value.CurrentValueOnProduct;
                overlayToBeUpdated.CurrentValueOnDryMatter = overlayValue.Value.CurrentValueOnDryMatter;
                overlayToBeUpdated.HasPersistedValue = overlayValue.Value.HasPersistedValue;
                overlayToBeUpdated.OverlayModeOnProduct = overlayValue.Value.OverlayModeOnProduct;
                overlayToBeUpdated.OverlayModeOnDryMatter = overlayValue.Value.OverlayModeOnDryMatter;
            }

            rowToBeUpdated.NotifyOfPropertyChange(nameof(AnalysisOverlayRow.OverlaysByOverlayEntityId));
        }
    }

    /// <summary>
    /// View mode or null Rows short-circuit first, so the helper is not touched in those cases.
    /// </summary>
    public bool HasChanges => !IsViewMode && Rows != null && _overlayAnalysisHelper!.HasPendingChanges;

    /// <summary>
    /// Combines the base check with this screen's pending overlay edits.
    /// </summary>
    public override async Task<bool> HasPendingChanges()
    {
        return await base.HasPendingChanges() || HasChanges;
    }

    /// <summary>
    /// Stores the current selection, -1 included, before the base handling runs. Confirming saves
    /// with a refresh. Declining clears ShouldUpdateParentAnalysis, so the screen no longer reports
    /// edits that were discarded.
    /// </summary>
    public override Task<bool> HandlePendingChanges(Func<Task> confirmAction = null, Func<Task> denyAction = null)
    {
        UserSettingsService.Data.SetValueForKey(OverlayEntitySelectionUserSettingKey.Name, SelectedOverlayEntityIds.ToList().ToJson());
        return base.HandlePendingChanges(Save, () =>
        {
            ShouldUpdateParentAnalysis = false;
            return Task.CompletedTask;
        });
    }

    /// <summary>
    /// Runs the equation automatically only when all of these hold: it has not run since the last
    /// edit, something is pending, the calculate function is available, and the always-execute
    /// setting is true. A missing setting counts as false.
    /// </summary>
    private async Task ExecuteEquationBeforeSave()
    {
        var hasChanges = await HasPendingChanges();
        if (_alreadyExecutedEquation || !hasChanges || !HasFunctionCalculate)
            return;

        var alwaysExecuteEquation = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_EquationsAlwaysExecute.Name).FromJson<bool?>();

        if (alwaysExecuteEquation == true)
        {
            await ExecuteEquation(true);
        }
    }

    public async Task<bool> Save()
    {
        return await Save(true);
    }

    /// <summary>
    /// The steps run in order: an optional reason dialog, an optional automatic equation run, then
    /// the helper saves the overlays it may update, using the reason, and clears its changed
    /// overlays. Cancelling the reason dialog returns false with nothing saved. refresh reloads the
    /// rows afterwards; callers that drop or replace rows themselves pass false.
    /// </summary>
    private async Task<bool> Save(bool refresh)
    {
        string? reasonForChange = null;

        // The dialog is shown only when both audit settings are on and changes are pending.
        var showReasonForChangeDialog = _applicationSettings.IngredientAuditTrailAskReasonForChange && _applicationSettings.IngredientAuditTrailAnalysisValues;
        if (showReasonForChangeDialog)
            showReasonForChangeDialog = await HasPendingChanges();

        if (showReasonForChangeDialog)
        {
            var reasonForChangeViewModel = new ReasonForChangeViewModel(ReasonForChange);

            var closeDialognOk = await DialogProvider.ShowDialog(reasonForChangeViewModel, this);
            if (!closeDialognOk)
                return false;

            // The dialog edits the ReasonForChange object in place, and its text is read back
            // here. The constructor always sets ReasonForChange.
            reasonForChange = ReasonForChange.ReasonForChange;
        }

        // The automatic run comes after the reason has been given and before the helper saves.
        await ExecuteEquationBeforeSave();

        await _overlayAnalysisHelper!.SaveChangedOverlaysWithUpdatePermission(reasonForChange);
        _overlayAnalysisHelper.ResetChangedOverlays();

        if (refresh)
            await LoadDataRows();
        return true;
    }

    public bool CanSave => !IsViewMode;

    /// <summary>
    /// Saves without a refresh, since the screen is about to close.
    /// </summary>
    public async Task SaveAndClose()
    {
        if (await Save(false))
        {
            // Null Rows makes HasChanges false before the close is attempted. A cancelled reason
            // dialog makes Save return false, so the screen stays open.
            Rows = null;
            await TryCloseAsync();
        }
    }
}
