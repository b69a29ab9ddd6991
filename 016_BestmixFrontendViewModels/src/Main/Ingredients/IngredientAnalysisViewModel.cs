/*
 * Backs an ingredient's analysis tab with an editable grid of nutrient values, in one of two
 * modes. When the ingredient has a customer, a single-level grid shows the ingredient's own
 * analysis. Otherwise a banded grid shows one column band per authorized overlay level, fed by an
 * injected overlay manager. OnInitialized fixes the mode, then loads nutrients, saved filter
 * choices, the sequencer, overlay data, filter buttons and the grid in that order, and only then
 * sets Initialized, which site changes wait for. Folder, view and nutrient-selection-table choices
 * become fixed filters and sequencers on whichever grid is active, and several are stored as
 * per-template user settings. Cell edits go to server functions and then flag pending analysis
 * changes on the parent edit view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Ingredients;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients;

/// <summary>
/// View model for the analysis part of the ingredient edit screen. The mode flag IsCustomerSpecific
/// decides which grid, filter pair and sequencer are live. AnalysisContext, NutrientViewFilter,
/// FolderFilter and AnalysisContextSequencer serve the customer mode. The General* counterparts
/// serve the overlay mode. Code that touches one side must check the flag first.
/// </summary>
[Obsolete("Replaced with IngredientAnalysisPerfViewModel. This class will be removed in nearby future.")]
public class IngredientAnalysisViewModel : EditViewModelPartBase<Ingredient>, IIngredientAnalysisViewModel, IHasNutrientSelectionTable
{
  /// <summary>
  /// Null when the parent is not an IngredientEditViewModel. Initialization, edits and saves
  /// dereference it without a check, so this part needs that parent.
  /// </summary>
  public IngredientEditViewModel IngredientEditViewModel => ParentViewModel as IngredientEditViewModel;

  #region NorrorelViewModel implementation

  public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Analysis;

  #endregion

  #region Properties

  /// <summary>
  /// Created fresh in OnInitialized. Its SiteId and Site are read once there to preselect the
  /// overlay site.
  /// </summary>
  private WorkingDataSet _wds;
  public WorkingDataSet Wds
  {
    get => _wds;
    set
    {
      if (Equals(_wds, value)) return;
      _wds = value;
      OnPropertyChanged();
    }
  }

  /// <summary>
  /// Assigned before the set-analysis call is awaited in the overlay edit path, so observers can
  /// see the request that is still running.
  /// </summary>
  private Task _setAnalysisValueTask;
  public Task SetAnalysisValueTask
  {
    get => _setAnalysisValueTask;
    private set
    {
      if (Equals(_setAnalysisValueTask, value)) return;
      _setAnalysisValueTask = value;
      OnPropertyChanged();
    }
  }

  private IControlUserSetting _analysisGridUserSettings;
  public IControlUserSetting AnalysisGridUserSettings
  {
    get => _analysisGridUserSettings;
    set
    {
      if (Equals(_analysisGridUserSettings, value)) return;
      _analysisGridUserSettings = value;
      OnPropertyChanged();
    }
  }

  private bool _isCustomerSpecific;
  public bool IsCustomerSpecific
  {
    get => _isCustomerSpecific;
    set
    {
      if (_isCustomerSpecific == value) return;
      _isCustomerSpecific = value;
      OnPropertyChanged();
    }
  }

  private INorrorelFormContext _nutrientSelectionTableFormContext;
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

  private ListNutrientSelectionTable _nutrientSelectionTable;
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

  /// <summary>
  /// Copied from the ingredient template during initialization. False when the template is missing.
  /// </summary>
  private bool _isMandatoryNST;
  public bool MandatoryNST
  {
    get => _isMandatoryNST;
    set
    {
      if (_isMandatoryNST == value) return;
      _isMandatoryNST = value;
      OnPropertyChanged();
    }
  }

  /// <summary>
  /// Backing field for SiteOverlayEnabled, which decides whether the site lookup can be used and
  /// whether a preselected site survives activation.
  /// </summary>
  private bool _siteOverlayEnabled;
  public NorrorelImage SiteImage => BestmixImage.Site;

  private INorrorelFormContext _siteContext;
  public INorrorelFormContext SiteContext
  {
    get => _siteContext;
    set
    {
      if (Equals(_siteContext, value)) return;
      _siteContext = value;
      OnPropertyChanged();
    }
  }
  /// <summary>
  /// Selected site for the overlay grid. Null means no site overlay: edits then write to the
  /// ingredient itself, and the site save and reset buttons stay disabled.
  /// </summary>
  private IListObjectWithCodeDesc _overlayListObject;
  public IListObjectWithCodeDesc OverlayListObject
  {
    get => _overlayListObject;
    set
    {
      if (Equals(_overlayListObject, value)) return;
      _overlayListObject = value;
      OnPropertyChanged();
    }
  }
  private ICommand _clearSiteCommand;
  public ICommand ClearSiteCommand
  {
    get => _clearSiteCommand;
    set
    {
      if (Equals(_clearSiteCommand, value)) return;
      _clearSiteCommand = value;
      OnPropertyChanged();
    }
  }
  private ICommand _saveSiteOverlayCommand;
  public ICommand SaveSiteOverlayCommand
  {
    get => _saveSiteOverlayCommand;
    set
    {
      if (Equals(_saveSiteOverlayCommand, value)) return;
      _saveSiteOverlayCommand = value;
      OnPropertyChanged();
    }
  }

  private ICommand _resetSiteOverlayCommand;
  public ICommand ResetSiteOverlayCommand
  {
    get => _resetSiteOverlayCommand;
    set
    {
      if (Equals(_resetSiteOverlayCommand, value)) return;
      _resetSiteOverlayCommand = value;
      OnPropertyChanged();
    }
  }

  private NorrorelMenuItemCollection _analysisButtons;
  public NorrorelMenuItemCollection AnalysisButtons
  {
    get => _analysisButtons;
    set
    {
      if (Equals(_analysisButtons, value)) return;
      _analysisButtons = value;
      OnPropertyChanged();
    }
  }

  /// <summary>
  /// Starts at the All view, so the view filter adds no condition until a stored setting or a
  /// dropdown choice changes the name.
  /// </summary>
  private string _nutrientViewName = BestmixEntityViewFilter.All.Name;
  public string NutrientViewName
  {
    get => _nutrientViewName;
    set
    {
      if (string.Equals(_nutrientViewName, value)) return;
      _nutrientViewName = value;
      OnPropertyChanged();
    }
  }

  /// <summary>
  /// Used as the dictionary key for the view entry in the dropdown's SelectedFilterValues, so it
  /// must be set before the edit handlers run.
  /// </summary>
  private NorrorelEnum _nutrientViewToken;
  public NorrorelEnum NutrientViewToken
  {
    get => _nutrientViewToken;
    private set
    {
      if (Equals(_nutrientViewToken, value)) return;
      _nutrientViewToken = value;
      OnPropertyChanged();
    }
  }

  private NorrorelEnum _nutrientTypeToken;
  public NorrorelEnum NutrientTypeToken
  {
    get => _nutrientTypeToken;
    private set
    {
      if (Equals(_nutrientTypeToken, value)) return;
      _nutrientTypeToken = value;
      OnPropertyChanged();
    }
  }

  public NorrorelTranslateToken ResetSiteOverlayToken => BestmixToken.UILabel_ResetOverlays;
  public NorrorelTranslateToken SaveSiteOverlayToken => BestmixToken.UILabel_SaveOverlays;

  public bool SiteOverlayEnabled
  {
    get => _siteOverlayEnabled;
    private set
    {
      if (_siteOverlayEnabled == value) return;
      _siteOverlayEnabled = value;
      OnPropertyChanged();
    }
  }
  private bool _resetSiteOverlayEnabled;
  public bool ResetSiteOverlayEnabled
  {
    get => _resetSiteOverlayEnabled;
    private set
    {
      if (_resetSiteOverlayEnabled == value) return;
      _resetSiteOverlayEnabled = value;
      OnPropertyChanged();
    }
  }
  private bool _saveSiteOverlayEnabled;
  public bool SaveSiteOverlayEnabled
  {
    get => _saveSiteOverlayEnabled;
    private set
    {
      if (_saveSiteOverlayEnabled == value) return;
      _saveSiteOverlayEnabled = value;
      OnPropertyChanged();
    }
  }
  /// <summary>
  /// Checks update permission on the overlay that is currently open, so the result can change each
  /// time the site changes.
  /// </summary>
  public bool CanUpdateSiteOverlay => Permissions.HasDataPermission(OverlayAnalysisManager.CurrentOverlay,
    EntityPermission.Update);
  public bool HasFunctionIgnoreLockSiteAnalysis => Permissions.HasFunctionPermission(
    Domain.DomainObjectFunctionPermissions.BestmixFunctionPermission.IngredientFunction_IgnoreLockSiteAnalysis);
  public bool HasFunctionResetOverlays => Permissions.HasFunctionPermission(
    Domain.DomainObjectFunctionPermissions.BestmixFunctionPermission.IngredientFunction_ResetOverlays);
  public bool HasFunctionSaveOverlays => Permissions.HasFunctionPermission(
    Domain.DomainObjectFunctionPermissions.BestmixFunctionPermission.IngredientFunction_SaveOverlays);

  /// <summary>
  /// Changed in place by the settings loader and the type filter handler. Those in-place changes
  /// raise no change notification, because the setter only fires when the list reference changes.
  /// </summary>
  private List<BestmixIngredientNutrientValueType> _selectedNutrientTypeValues = new List<BestmixIngredientNutrientValueType>();

  public List<BestmixIngredientNutrientValueType> SelectedNutrientTypeValues
  {
    get => _selectedNutrientTypeValues;
    set
    {
      if (Equals(_selectedNutrientTypeValues, value)) return;
      _selectedNutrientTypeValues = value;
      OnPropertyChanged();
    }
  }

  /// <summary>
  /// Both value columns are visible by default. The type filter handler and ApplyColumnVisibility
  /// narrow them to the selected value types.
  /// </summary>
  private bool _visibleColumnOnProduct = true;

  public bool VisibleColumnOnProduct
  {
    get => _visibleColumnOnProduct;
    set
    {
      if (_visibleColumnOnProduct == value) return;
      _visibleColumnOnProduct = value;
      OnPropertyChanged();
    }
  }

  private bool _visibleColumnOnDm = true;

  public bool VisibleColumnOnDm
  {
    get => _visibleColumnOnDm;
    set
    {
      if (_visibleColumnOnDm == value) return;
      _visibleColumnOnDm = value;
      OnPropertyChanged();
    }
  }

  /// <summary>
  /// View condition for the customer grid. It is always joined with FolderFilter in an And filter,
  /// so changing either one means rebuilding the combined FixedFilter.
  /// </summary>
  private NorrorelFilter<AnalysisValue> _nutrientViewFilter;
  private NorrorelFilter<AnalysisValue> NutrientViewFilter
  {
    get => _nutrientViewFilter;
    set
    {
      if (Equals(_nutrientViewFilter, value)) return;
      _nutrientViewFilter = value;
      OnPropertyChanged();
    }
  }

  private NorrorelFilter<AnalysisValue> _folderFilter;
  private NorrorelFilter<AnalysisValue> FolderFilter
  {
    get => _folderFilter;
    set
    {
      if (Equals(_folderFilter, value)) return;
      _folderFilter = value;
      OnPropertyChanged();
    }
  }

  /// <summary>
  /// Overlay-mode counterpart of NutrientViewFilter. It is joined with GeneralFolderFilter into the
  /// overlay grid's FixedFilter.
  /// </summary>
  private NorrorelFilter<OverlayAnalysisValue> _generalNutrientViewFilter;
  private NorrorelFilter<OverlayAnalysisValue> GeneralNutrientViewFilter
  {
    get => _generalNutrientViewFilter;
    set
    {
      if (Equals(_generalNutrientViewFilter, value)) return;
      _generalNutrientViewFilter = value;
      OnPropertyChanged();
    }
  }

  private NorrorelFilter<OverlayAnalysisValue> _generalFolderFilter;
  private NorrorelFilter<OverlayAnalysisValue> GeneralFolderFilter
  {
    get => _generalFolderFilter;
    set
    {
      if (Equals(_generalFolderFilter, value)) return;
      _generalFolderFilter = value;
      OnPropertyChanged();
    }
  }

  /// <summary>
  /// Callback handed to the folder navigation. Initialization binds it to the generic handler
  /// closed over the row type of the active mode.
  /// </summary>
  private Action<NorrorelTranslateToken, IFolder, IEnumerable<int>> _folderChanged;
  private Action<NorrorelTranslateToken, IFolder, IEnumerable<int>> FolderChanged
  {
    get => _folderChanged;
    set
    {
      if (Equals(_folderChanged, value)) return;
      _folderChanged = value;
      OnPropertyChanged();
    }
  }

  private FolderNavigationViewModel<ListNutrient> _nutrientFolderNavigation;
  public FolderNavigationViewModel<ListNutrient> NutrientFolderNavigation
  {
    get => _nutrientFolderNavigation;
    set
    {
      if (Equals(_nutrientFolderNavigation, value)) return;
      _nutrientFolderNavigation = value;
      OnPropertyChanged();
    }
  }

  private NorrorelGridContext<AnalysisValue> _analysisContext;

  public NorrorelGridContext<AnalysisValue> AnalysisContext
  {
    get => _analysisContext;
    set
    {
      if (Equals(_analysisContext, value)) return;
      _analysisContext = value;
      OnPropertyChanged();
    }
  }

  /// <summary>
  /// Orders the customer grid rows by nutrient id. The grid reads it through a lambda, so replacing
  /// the property reorders the grid without rebuilding it.
  /// </summary>
  private NorrorelSequencer<AnalysisValue, int> _analysisContextSequencer;
  public NorrorelSequencer<AnalysisValue, int> AnalysisContextSequencer
  {
    get => _analysisContextSequencer;
    set
    {
      if (Equals(_analysisContextSequencer, value)) return;
      _analysisContextSequencer = value;
      OnPropertyChanged();
    }
  }

  private NorrorelGridContext<OverlayAnalysisValue> _generalAnalysisContext;
  public NorrorelGridContext<OverlayAnalysisValue> GeneralAnalysisContext
  {
    get => _generalAnalysisContext;
    set
    {
      if (Equals(_generalAnalysisContext, value)) return;
      _generalAnalysisContext = value;
      OnPropertyChanged();
    }
  }

  private NorrorelSequencer<OverlayAnalysisValue, int> _generalAnalysisContextSequencer;
  public NorrorelSequencer<OverlayAnalysisValue, int> GeneralAnalysisContextSequencer
  {
    get => _generalAnalysisContextSequencer;
    set
    {
      if (Equals(_generalAnalysisContextSequencer, value)) return;
      _generalAnalysisContextSequencer = value;
      OnPropertyChanged();
    }
  }

  /// <summary>
  /// Every nutrient list object. It is loaded once in OnInitialized and reused whenever the folder
  /// navigation is rebuilt.
  /// </summary>
  private IList<ListNutrient> _nutrientList;

  protected IList<ListNutrient> NutrientList
  {
    get => _nutrientList;
    set
    {
      if (Equals(_nutrientList, value)) return;
      _nutrientList = value;
      OnPropertyChanged();
    }
  }

  private readonly ApplicationSettings _applicationSettings;
  /// <summary>
  /// Optional hook that SaveCurrentOverlays awaits right before the overlay is saved.
  /// </summary>
  private readonly Func<Task> _onBeforeSave;
  /// <summary>
  /// Per-template key that stores the last chosen overlay site id.
  /// </summary>
  private NorrorelUserSettingKey _siteFilterKey;

  /// <summary>
  /// Null when there is no entity or the entity has no template. GetOrCreateUserTemplateKey then
  /// returns the NoSetting key.
  /// </summary>
  protected NorrorelTypedId TemplateTypedId => Entity?.GetTemplateTypedId();

  public IManageOverlaysData OverlayAnalysisManager { get; }
  public bool HasPendingOverlayChanges => OverlayAnalysisManager.HasPendingChanges;

  /// <summary>
  /// Set only at the end of OnInitialized. SiteChanged ignores calls until then, so a site lookup
  /// firing during setup does not reload overlays.
  /// </summary>
  private bool _initialized;
  public bool Initialized
  {
    get => _initialized;
    private set
    {
      if (_initialized == value) return;
      _initialized = value;
      OnPropertyChanged();
    }
  }
  #endregion

  /// <summary>
  /// Stores the overlay manager and the pre-save hook. Everything that needs the entity waits for
  /// OnInitialized.
  /// </summary>
  public IngredientAnalysisViewModel(IManageOverlaysData manageOverlaysData, Func<Task> onBeforeSave)
  {
    OverlayAnalysisManager = manageOverlaysData;
    _applicationSettings = new ApplicationSettings(ClientContext);
    _onBeforeSave = onBeforeSave;
  }

  /// <summary>
  /// Runs the whole setup in a fixed order. The mode decides the folder callback, filters and
  /// sequencer are read before the grid is built, and overlay data is loaded before the banded grid
  /// counts its levels.
  /// </summary>
  public override async Task OnInitialized()
  {
    await base.OnInitialized();
    Wds = new WorkingDataSet(ClientContext);
    // The site picker is usable when the ingredient does not lock site analysis, or when the user
    // holds the permission to ignore that lock.
    SiteOverlayEnabled = HasFunctionIgnoreLockSiteAnalysis || !Entity.LockSiteAnalysis;
    _siteFilterKey = GetOrCreateUserTemplateKey(UserSettingKey.Ingredient_AnalysisView_Site);
    if (SiteOverlayEnabled)
    {
      // Site preselection order: first the formula's site when opened from a formula, then the
      // working data set's site when Wds.SiteId is greater than -2, and last the site id stored in
      // the user setting.
      if (IngredientEditViewModel.IsOpenedFromWithinFormula)
      {
        OverlayListObject = ApiClient.ListObjectCache.Get<ListSite>(IngredientEditViewModel.FormulaSiteId, true);
      }
      else if (Wds.SiteId > -2)
      {
        OverlayListObject = Wds.Site;
      }
      else
      {
        // The stored value is a string. Convert.ToInt32 throws FormatException if it is not
        // numeric, and a null value skips the lookup.
        var savedSiteId = UserSettingsService.Controls.GetValueForKey(_siteFilterKey.Name);
        if (savedSiteId is not null)
          OverlayListObject = ApiClient.ListObjectCache.Get<ListSite>(Convert.ToInt32(savedSiteId), true);
      }
    }

    AnalysisGridUserSettings =
      UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Ingredient_Edit_AnalysisGrid);
    // A CustomerId of -1 selects the overlay mode. Any other id selects the customer mode.
    IsCustomerSpecific = Entity.CustomerId != -1;
    if (IsCustomerSpecific)
      FolderChanged = NutrientFolderChanged<AnalysisValue>;
    else
      FolderChanged = NutrientFolderChanged<OverlayAnalysisValue>;
    // Must be loaded before the folder navigation, which is built from this list.
    NutrientList = await ApiClient.GetListObjects<ListNutrient>();
    NutrientFolderNavigation = new FolderNavigationViewModel<ListNutrient>(NutrientList, FolderChanged);
    MandatoryNST = IngredientEditViewModel.IngredientTemplate?.MandatoryNST ?? false;
    // Loads the saved view, value types and selection table first, so ApplyNutrientSelectionTable
    // and BuildAnalysisButtons see the stored choices.
    await GetFiltersFromUserSettings();
    await ApplyNutrientSelectionTable();
    if (!IsCustomerSpecific)
    {
      // Only the overlay mode loads overlay data and site buttons. The banded grid built below
      // reads OverlayLevels and Overlays, which this step fills.
      await InitializeOverlay();
      await BuildSiteOverlayButtons();
    }

    await BuildAnalysisButtons();
    // Builds the grid for the active mode. The view filter is applied afterwards, because
    // ApplyFilterNutrientView does nothing while its grid is still null.
    CreateAndSetAnalysisValueCollection();
    if (IsCustomerSpecific)
    {
      ApplyFilterNutrientView();
    }
    else
    {
      ApplyGeneralFilterNutrientView();
    }

    // Set last, to open SiteChanged for user-driven site switches.
    Initialized = true;
  }

  /// <summary>
  /// If the site picker has been locked while a site is still selected, the overlay is switched off
  /// by passing a null site. This only takes effect once Initialized is true.
  /// </summary>
  public override async Task OnActivated()
  {
    await base.OnActivated();
    if (!SiteOverlayEnabled && OverlayListObject is not null)
      await SiteChanged(null);
  }

  #region ViewMethods

  /// <summary>
  /// Runs on the current thread's dispatcher and sets the two column flags from whether OnProduct
  /// and OnDM are in SelectedNutrientTypeValues. Being async void, callers cannot await it or
  /// observe its exceptions.
  /// </summary>
  public async void ApplyColumnVisibility()
  {
    await Dispatcher.CurrentDispatcher.InvokeAsync((() =>
    {
      VisibleColumnOnProduct =
        !SelectedNutrientTypeValues.Exists(x => x.Name == BestmixIngredientNutrientValueType.OnProduct.Name);
      VisibleColumnOnDm = !SelectedNutrientTypeValues.Exists(x => x.Name == BestmixIngredientNutrientValueType.OnDM.Name);
      VisibleColumnOnProduct =
        SelectedNutrientTypeValues.Exists(x => x.Name == BestmixIngredientNutrientValueType.OnProduct.Name);
      VisibleColumnOnDm = SelectedNutrientTypeValues.Exists(x => x.Name == BestmixIngredientNutrientValueType.OnDM.Name);
    }));
  }

  /// <summary>
  /// One handler serves both modes. The row type name chosen at initialization decides which grid
  /// gets the folder filter, and a grid that is not built yet is left alone.
  /// </summary>
  private void NutrientFolderChanged<T>(NorrorelTranslateToken token, IFolder folder, IEnumerable<int> allFoldersIds)
  {
    if (typeof(T).Name == "AnalysisValue" && AnalysisContext is not null)
    {
      // A folder with HierarchicalId other than -1 filters rows to that folder's Id. Otherwise the
      // filter is built from every folder id passed in.
      FolderFilter = folder is not null && folder.HierarchicalId != -1
        ? new NorrorelFilter<AnalysisValue>(x => x.Nutrient.FolderId, folder.Id)
        : new NorrorelFilter<AnalysisValue>(x => x.Nutrient.FolderId, allFoldersIds, false);
      // Reassigning FixedFilter with the And of both filters keeps the view condition while the
      // folder condition changes.
      AnalysisContext.FixedFilter =
        new NorrorelFilter<AnalysisValue>(NorrorelBooleanOperator.And, FolderFilter, NutrientViewFilter);
      return;
    }

    if (typeof(T).Name == "OverlayAnalysisValue" && GeneralAnalysisContext is not null)
    {
      GeneralFolderFilter = folder is not null && folder.HierarchicalId != -1
        ? new NorrorelFilter<OverlayAnalysisValue>(x => x.Nutrient.FolderId, folder.Id)
        : new NorrorelFilter<OverlayAnalysisValue>(x => x.Nutrient.FolderId, allFoldersIds, false);

      GeneralAnalysisContext.FixedFilter =
        new NorrorelFilter<OverlayAnalysisValue>(NorrorelBooleanOperator.And, GeneralFolderFilter, GeneralNutrientViewFilter);
    }
  }

  /// <summary>
  /// Rebuilds the active grid and a fresh folder navigation, so a folder chosen earlier no longer
  /// applies. It completes synchronously.
  /// </summary>
  public Task UpdateAnalysisContext()
  {
    CreateAndSetAnalysisValueCollection(true);
    return Task.CompletedTask;
  }

  /// <summary>
  /// Replaces the whole grid context of the active mode. Fields, bands, filters and user settings
  /// are rebuilt from the current state.
  /// </summary>
  private void CreateAndSetAnalysisValueCollection(bool resetFolderNavigation = false)
  {
    if (resetFolderNavigation)
      NutrientFolderNavigation = new FolderNavigationViewModel<ListNutrient>(NutrientList, FolderChanged);

    if (IsCustomerSpecific)
    {
      AnalysisContext = CreateCustomerSpecificAnalysisValueCollection();
    }
    else
    {
      GeneralAnalysisContext = CreateGeneralAnalysisValueCollection();
    }
  }

  /// <summary>
  /// Builds the single-level grid: nutrient fields, method, unit, an optional debug column, then
  /// the on-product and on-dry-matter values with their own decimal counts.
  /// </summary>
  private NorrorelGridContext<AnalysisValue> CreateCustomerSpecificAnalysisValueCollection()
  {
    var result = new NorrorelGridContext<AnalysisValue>();

    result.AddSubEntityOverviewFields(anaValue => anaValue.Nutrient);
    result.AddFieldLabel(BestmixToken.Field_AnalysisMethod, x => x.AnalysisMethodDescription);
    result.AddFieldLabel(BestmixToken.Field_Unit, x => x.NutrientDisplayFormatter.WeightBaseUnit.DescriptionOrNoDescription);

    // The debug column, which shows the decimal count, is only added in the internal application
    // scope.
    if (NorrorelApplication.CurrentApplication.IsInternalScope)
      result.AddFieldNumericInt(NorrorelTranslateToken.Field_Debug,
        x => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals, true);

    // An edit sends the edited cells to ValuesEdited with the on-product base. The dry-matter
    // column below uses the dry-matter base. Rows marked IsReadOnly cannot be edited.
    result.AddFieldNumeric(BestmixToken.Field_ValueOnProduct, x => x.DisplayValueOnProduct.Value, true,
        x => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals,
        async x => await ValuesEdited(x, BestmixAnalysisBase.OnProduct))
      .WithDynamicIsReadonly<AnalysisValue>(x => x.IsReadOnly)
      .WithDynamicIsVisible(() => VisibleColumnOnProduct);
    result.AddFieldNumeric(BestmixToken.Field_ValueOnDryMatter, x => x.DisplayValueOnDryMatter.Value, true,
        x => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals,
        async x => await ValuesEdited(x, BestmixAnalysisBase.OnDryMatter))
      .WithDynamicIsReadonly<AnalysisValue>(x => x.IsReadOnly)
      .WithDynamicIsVisible(() => VisibleColumnOnDm);

    // The rows and the sequencer are given as lambdas, so the grid always reads the current
    // Entity.Analysis and the current sequencer, not copies taken at build time.
    result.DynamicItems = () => Entity.Analysis;
    result.DynamicSequencer = () => AnalysisContextSequencer;
    result.ShowAutoFilterRow = true;
    result.HideEntitiesBlockedBySecurity = true;
    result.UserSettings =
      UserSettingsService.Controls.GetOrCreateUserSetting(IngredientEditViewModel.GetOrCreateUserTemplateKey(
        NorrorelUserSettingKey.GetOrCreateKeyForOverviewGrid<AnalysisValue>()));
    // The same empty-state callback is used for both grids and decides between the blocked,
    // no-results and empty states.
    result.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(DetermineCurrentEmptyStateCallback));

    return result;
  }

  /// <summary>
  /// Builds the banded grid. The leading columns sit in one fixed band, followed by one band per
  /// authorized overlay level holding that level's on-product and dry-matter columns.
  /// </summary>
  private NorrorelGridContext<OverlayAnalysisValue> CreateGeneralAnalysisValueCollection()
  {
    var result = new NorrorelGridContext<OverlayAnalysisValue>();

    result.AddSubEntityOverviewFields(anaValue => anaValue.Nutrient);
    result.AddFieldLabel(BestmixToken.Field_AnalysisMethod, x => x.AnalysisMethodDescription);
    result.AddFieldLabel(BestmixToken.Field_Unit, x => x.NutrientDisplayFormatter.WeightBaseUnit.DescriptionOrNoDescription);

    if (NorrorelApplication.CurrentApplication.IsInternalScope)
      result.AddFieldNumericInt(NorrorelTranslateToken.Field_Debug,
        x => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals, true);

    // Every field added so far is moved into this unnamed, fixed, immovable band, so the nutrient
    // columns stay pinned to the left of the dynamic bands.
    var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.Empty).WithAllowMoving(false).WithIsFixed(true);
    result.GridFields.ForEach(x =>
    {
      x.Band = emptyBand;
    });
    result.GridBands.Add(emptyBand);

    // Level indexes in UnauthorizedOverlayLevels get no band. The remaining bands keep the overlay
    // index, so column data still comes from DisplayValuesOnProduct at that same index.
    for (var i = 0; i < OverlayAnalysisManager.OverlayLevels; i++)
    {
      if (OverlayAnalysisManager.UnauthorizedOverlayLevels.Contains(i)) continue;

      // A C# for loop shares one variable across iterations. The lambdas below capture this copy,
      // otherwise they would all read the final value of i.
      var counter = i;
      // A SiteId of -1 gets the translated general label as its band title. Other levels show the
      // site code and description, for example "S1 - North".
      var bandTitle = OverlayAnalysisManager.Overlays[i].SiteId != -1
        ? OverlayAnalysisManager.Overlays[i].Site.Code + " - " + OverlayAnalysisManager.Overlays[i].Site.DescriptionOrNoDescription
        : BestmixToken.Field_General.TokenTranslatedValue;
      // Passed to ValuesEdited, so an edit knows which level it came from. A site id of -1 marks
      // an edit to the general level.
      var siteId = OverlayAnalysisManager.Overlays[i].Site.Id;
      var newBand = new NorrorelGridBand(NorrorelTranslateToken.FromText(bandTitle)).WithAllowMoving(false).WithIsDynamic(true);
      result.GridBands.Add(newBand);
      var valueOnProduct = result.AddFieldNumeric(BestmixToken.Field_ValueOnProduct,
          x => x.DisplayValuesOnProduct[counter].Value, true, x => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals,
          async x => await ValuesEdited(x, BestmixAnalysisBase.OnProduct, siteId))
        .WithDynamicIsReadonly<OverlayAnalysisValue>(x => x.DisplayValuesOnProduct[counter].IsReadonly)
        .WithIsSortable(false)
        .WithAllowMoving(false)
        .WithDynamicIsVisible(() => VisibleColumnOnProduct);
      valueOnProduct.Band = newBand;
      // Colours each cell by its own OverlayMode through ValueDecorating. The second lambda gives
      // the value the decoration depends on.
      valueOnProduct.WithDecorator<OverlayAnalysisValue>(
        x => ValueDecorating(x.CurrentRow.DisplayValuesOnProduct[counter]),
        x => x.DisplayValuesOnProduct[counter].OverlayMode);
      var valueOnDryMatter = result.AddFieldNumeric(BestmixToken.Field_ValueOnDryMatter,
          x => x.DisplayValuesOnDryMatter[counter].Value, true, x => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals
        , async x => await ValuesEdited(x, BestmixAnalysisBase.OnDryMatter, siteId))
        .WithDynamicIsReadonly<OverlayAnalysisValue>(x => x.DisplayValuesOnDryMatter[counter].IsReadonly)
        .WithIsSortable(false)
        .WithAllowMoving(false)
        .WithDynamicIsVisible(() => VisibleColumnOnDm);
      valueOnDryMatter.Band = newBand;
      valueOnDryMatter.WithDecorator<OverlayAnalysisValue>(
        x => ValueDecorating(x.CurrentRow.DisplayValuesOnDryMatter[counter]),
        x => x.DisplayValuesOnDryMatter[counter].OverlayMode);
    }

    // Takes over the filters that exist at build time, so a rebuilt grid keeps the current folder
    // and view conditions.
    result.FixedFilter = new NorrorelFilter<OverlayAnalysisValue>(NorrorelBooleanOperator.And, GeneralFolderFilter,
      GeneralNutrientViewFilter);
    // Rows come from the overlay manager's current values, which are read again after
    // UpdateOverlayValues refreshes them.
    result.DynamicItems = () => OverlayAnalysisManager.OverlayValues;
    result.DynamicSequencer = () => GeneralAnalysisContextSequencer;
    result.ShowAutoFilterRow = true;
    result.HideEntitiesBlockedBySecurity = true;
    result.UserSettings =
      UserSettingsService.Controls.GetOrCreateUserSetting(IngredientEditViewModel.GetOrCreateUserTemplateKey(
        NorrorelUserSettingKey.GetOrCreateKeyForOverviewGrid<OverlayAnalysisValue>()));
    result.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(DetermineCurrentEmptyStateCallback));

    return result;
  }


  /// <summary>
  /// Picks the empty-state message. A held state is kept as it is, missing nutrient read permission
  /// shows Blocked, and any active grid filter, non-All view or selected table shows NoResults.
  /// Only an unfiltered grid shows Empty.
  /// </summary>
  private void DetermineCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
  {
    var hasBasicPermissions = Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Nutrient, EntityPermission.Read);
    if(ctx.EmptyStatesManager.HoldCurrentState)
      return;

    if (!hasBasicPermissions)
    {
      ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Blocked);
      return;
    }

    if (gridFiltersActive || (NutrientViewName != BestmixEntityViewFilter.All.Name) || NutrientSelectionTable is not null)
    {
      ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
      return;
    }

    ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
  }

  /// <summary>
  /// Writes edited customer-mode cells as a map from nutrient id to value, for example {12: 3.5,
  /// 40: null}, through SetAnalysisValues on the ingredient. ToDictionary throws if two edited
  /// cells share a nutrient id.
  /// </summary>
  private async Task ValuesEdited(List<RowCellValue> listRowCell, BestmixAnalysisBase onAnalysis)
  {
    var analysisValues = listRowCell.ToDictionary(x => ((AnalysisValue)x.CurrentRow).NutrientId ,
      x => (double?)x.CellValue);
    var args = new FunctionArgument().WithEnum(onAnalysis).WithJsonObject(analysisValues);
    await ExecuteFunction(ApiFunction.SetAnalysisValues, Entity, args);
    // Marks the equation as stale and the analysis as changed on the parent, so the parent knows
    // it must recalculate and save.
    IngredientEditViewModel.AlreadyExecutedEquation = false;
    IngredientEditViewModel.HasPendingAnalysisChanges = true;
  }

  /// <summary>
  /// Overlay-mode edit. The values go either to the ingredient or to the open site overlay, and the
  /// overlay values are then recalculated and reloaded.
  /// </summary>
  private async Task ValuesEdited(List<RowCellValue> listRowCell, BestmixAnalysisBase onAnalysis, int siteId)
  {
    var analysisValues = listRowCell.ToDictionary(x => ((OverlayAnalysisValue)x.CurrentRow).NutrientId,
      x => (double?)x.CellValue);
    var args = new FunctionArgument().WithEnum(onAnalysis).WithJsonObject(analysisValues);

    // Edits from the general level, or made while no site is selected, go to the ingredient. Edits
    // from a site band go to the current site overlay.
    var generalValueEdited = siteId == -1;
    var domainObject = OverlayListObject is null || generalValueEdited
      ? (IDomainObject)Entity
      : OverlayAnalysisManager.CurrentOverlay;
    // The task is stored before it is awaited, and pending changes are flagged right away, so
    // observers see the work in progress.
    SetAnalysisValueTask = ExecuteFunction(ApiFunction.SetAnalysisValues, domainObject, args);
    IngredientEditViewModel.HasPendingAnalysisChanges = true;
    await SetAnalysisValueTask;
    // With a site selected, a general edit passes the ingredient's updated analysis to recalculate
    // the parent overlays and refreshes the calculated values. A site edit recalculates that
    // overlay's own values.
    if (OverlayListObject is not null)
    {
      if (generalValueEdited)
      {
        var ingredientAnalysisValuesArgument = new IngredientAnalysisValuesArg(Entity.Analysis);
        await ExecuteFunction(ApiFunction.CalculateIngredientParentOverlays, OverlayAnalysisManager.CurrentOverlay, ingredientAnalysisValuesArgument);
        OverlayAnalysisManager.UpdateCalculatedValues();
      }
      else
      {
        await ExecuteFunction(ApiFunction.CalculateIngredientOverlayValues, OverlayAnalysisManager.CurrentOverlay);
      }
    }

    // Reloads the overlay rows in every case, so the grid shows the server's results after the
    // edit.
    await OverlayAnalysisManager.UpdateOverlayValues();
    IngredientEditViewModel.AlreadyExecutedEquation = false;
  }
  #endregion

  #region DataMethods

  /// <summary>
  /// Builds the row order for the active grid. Without a selection table every nutrient uses the
  /// default sequence. With a table, the table is fetched and its sequence for the animal type is
  /// used.
  /// </summary>
  public async Task ApplyNutrientSelectionTable()
  {
    // The null-conditional means a fetched table without selection values gives a null sequence to
    // the sequencer.
    var sequencedNutrientIds = NutrientSelectionTable is null
      ? await NutrientSelectionTableHelper.GetAllSequencedNutrientIds()
      : (await ApiClient.Get<NutrientSelectionTable>(NutrientSelectionTable.Id))
        .NutrientSelectionValues?.GetNutrientSequenceForAnimalType();

    if (IsCustomerSpecific)
    {
      AnalysisContextSequencer = new NorrorelSequencer<AnalysisValue, int>(x => x.NutrientId, sequencedNutrientIds);
    }
    else
    {
      GeneralAnalysisContextSequencer =
        new NorrorelSequencer<OverlayAnalysisValue, int>(x => x.NutrientId, sequencedNutrientIds);
    }
  }

  #endregion

  #region OverallNutrientUIEventHandlers

  /// <summary>
  /// Restores the view name, value types and selection table from the per-template settings. On a
  /// refresh only the view name and table are reloaded.
  /// </summary>
  private async Task GetFiltersFromUserSettings(bool refreshFilters = false)
  {
    var analysisViewKey = this.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsIngredient_AnalysisView);
    var nutrientViewFilterNameValue =
      UserSettingsService.Data.GetValueForKey(analysisViewKey.Name);

    if (nutrientViewFilterNameValue is not null)
    {
      NutrientViewName = nutrientViewFilterNameValue;
    }
    // SelectedNutrientTypeValues is appended to, not replaced, so this block runs only on the
    // first load to avoid adding the same types twice.
    if (!refreshFilters)
    {
      // With no stored choice, both on-product and on-dry-matter values are shown.
      var showAnaValuesSetting =
        UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_ShowAnalysisValuesName.Name) ??
        BestmixShowAnalysisValues.OnProductAndDm.Name;
      if (BestmixShowAnalysisValues.ShowAnalysisValueOnProduct(showAnaValuesSetting))
        SelectedNutrientTypeValues.Add(BestmixIngredientNutrientValueType.OnProduct);
      if (BestmixShowAnalysisValues.ShowAnalysisValueOnDm(showAnaValuesSetting))
        SelectedNutrientTypeValues.Add(BestmixIngredientNutrientValueType.OnDM);
    }

    await GetNutrientSelectionTableFromUserSettings(refreshFilters);
  }

  /// <summary>
  /// Applies the stored selection table. On a refresh with nothing stored it leaves the current
  /// table unchanged.
  /// </summary>
  private async Task GetNutrientSelectionTableFromUserSettings(bool refreshFilters)
  {
    var possibleNutrientSelectionTables =
      NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables(IngredientEditViewModel.IngredientTemplate);
    var userKey = this.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsIngredient_NutrientSelectionTable);
    var userSettingsSelectedNST = UserSettingsService.Data.GetValueForKey(userKey.Name);
    if (refreshFilters && userSettingsSelectedNST is null) return;
    await NutrientSelectionTableHelper.SetSelectedNutrientSelectionTable(this, possibleNutrientSelectionTables,
      userKey);
    // On the first load with no stored value, whatever table the helper picked is saved, so later
    // loads restore the same table.
    if (!refreshFilters && userSettingsSelectedNST is null && NutrientSelectionTable is not null)
      UserSettingsService.Data.SetValueForKey(userKey.Name, NutrientSelectionTable?.Id.ToString());
  }

  /// <summary>
  /// Rebuilds the filter dropdown and its menu button, and the selection-table form context, from
  /// the current filter state.
  /// </summary>
  private async Task BuildAnalysisButtons()
  {
    // Must run first, because the menu button below wraps the dropdown context it assigns.
    await CreateAnalysisFilterContext();

    NorrorelMenuItemCollection buttons = new NorrorelMenuItemCollection();

    NorrorelMenuFilterButton analysisFilterContext = new NorrorelMenuFilterButton(AnalysisFilterDropdownContext, null);
    // Notifies the new dropdown once, so the button reflects the preselected values.
    analysisFilterContext.Filtercontext.FilterEdited();
    buttons.Add(analysisFilterContext);


    var possibleNutrientSelectionTables =
      NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables(IngredientEditViewModel.IngredientTemplate);
    NutrientSelectionTableFormContext = await NutrientSelectionTableHelper.CreateNutrientSelectionTableFormContext(
      this, possibleNutrientSelectionTables, SelectNutrientSelectionTable);

    AnalysisButtons = buttons;
  }

  /// <summary>
  /// Creates the two filter groups. The view group uses Or check fields, seeded with
  /// NutrientViewName. The value-type group uses And check fields, seeded with the selected types.
  /// Both are registered under the tokens stored here.
  /// </summary>
  private Task CreateAnalysisFilterContext()
  {
    var filterDropDownContext = new NorrorelFilterDropdownContext();

    filterDropDownContext.AddEnumFilterCheckFieldsOr(BestmixEntityViewFilter.GetAll(),
      BestmixEntityViewFilter.GetByName(NutrientViewName), BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Nutrient),
      OnNutrientViewFilterEdited);

    var nutrientType = BestmixIngredientNutrientValueType.GetAll();

    filterDropDownContext.AddEnumFilterCheckFieldsAnd(nutrientType,
      new HashSet<BestmixIngredientNutrientValueType>(SelectedNutrientTypeValues),
      BestmixToken.UiLabel_AnalysisFilter, OnNutrientTypeFilterEdited);

    // The defaults are the All view plus every value type, the state the dropdown treats as
    // unfiltered.
    filterDropDownContext.DefaultFilterValues.Add(BestmixEntityViewFilter.All);
    filterDropDownContext.DefaultFilterValues.AddRange(nutrientType);

    NutrientViewToken = BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Nutrient);
    NutrientTypeToken = BestmixToken.UiLabel_AnalysisFilter;

    // A new context is created on each call, so adding these two keys with Dictionary.Add cannot
    // meet an existing key.
    filterDropDownContext.SelectedFilterValues.Add(NutrientViewToken, new HashSet<string>());
    filterDropDownContext.SelectedFilterValues.Add(NutrientTypeToken, new HashSet<string>());

    filterDropDownContext.SelectedFilterValues[NutrientViewToken].Add(NutrientViewName);
    filterDropDownContext.SelectedFilterValues[NutrientTypeToken].AddRange(SelectedNutrientTypeValues.Select(x => x.Name));

    AnalysisFilterDropdownContext = filterDropDownContext;
    return Task.CompletedTask;
  }

  /// <summary>
  /// Creates a borderless form with a single site lookup bound to OverlayListObject. Choosing a
  /// site calls SiteChanged, and the lookup is enabled only while SiteOverlayEnabled is true.
  /// </summary>
  private async Task<NorrorelFormContext<IngredientAnalysisViewModel>> BuildSiteContext()
  {
    // Only list objects with Id greater than -1 can be picked in the lookup.
    NorrorelFilter<IListObjectWithCodeDesc> filter = new(x => x.Id, NorrorelFilterOperator.Greater, -1);
    var ctx = new NorrorelFormContext<IngredientAnalysisViewModel>(null){ShowLabels = false, Entity = this};
    ctx
    .AddFieldForeignKeyLookup(null, this, NorrorelTranslateToken.Empty,
        x => x.OverlayListObject, await PrepareSitesList(),
      filter, null, SiteChanged, false, false, null, false, false)
      .WithWatermarkToken(BestmixToken.Field_Site)
      .WithDynamicIsEnabled(() => SiteOverlayEnabled).HideBorder = true;
    return ctx;
  }

  #endregion

  #region OverallNutrientUIFilterHandlers

  private NorrorelFilterDropdownContext _analysisFilterDropdownContext;
  public NorrorelFilterDropdownContext AnalysisFilterDropdownContext
  {
    get => _analysisFilterDropdownContext;
    private set
    {
      if (Equals(_analysisFilterDropdownContext, value)) return;
      _analysisFilterDropdownContext = value;
      OnPropertyChanged();
    }
  }

  private NorrorelTranslateToken _analysisFilterToolTip;
  public NorrorelTranslateToken AnalysisFilterToolTip
  {
    get => _analysisFilterToolTip;
    set
    {
      if (Equals(_analysisFilterToolTip, value)) return;
      _analysisFilterToolTip = value;
      OnPropertyChanged();
    }
  }

  /// <summary>
  /// Handles a view choice. It updates the name and the dropdown selection, stores the name in the
  /// user setting, refreshes the button and reapplies the view filter on the active grid.
  /// </summary>
  private Task OnNutrientViewFilterEdited(FilterArgs arg)
  {
    NutrientViewName = arg.FilterFieldName;
    AnalysisFilterDropdownContext.SelectedFilterValues[NutrientViewToken].Clear();
    AnalysisFilterDropdownContext.SelectedFilterValues[NutrientViewToken].Add(NutrientViewName);

    var userSettingKey = this.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsIngredient_AnalysisView);

    UserSettingsService.Data.SetValueForKey(userSettingKey.Name, NutrientViewName, false);
    // Assumes AnalysisButtons holds at least one filter button, as BuildAnalysisButtons always
    // adds one. First throws otherwise.
    AnalysisButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
    if (IsCustomerSpecific)
    {
      ApplyFilterNutrientView();
    }
    else
    {
      ApplyGeneralFilterNutrientView();
    }
    return Task.CompletedTask;
  }

  /// <summary>
  /// Rebuilds the selected value types from the checked entries, sets the two column flags to
  /// match, and syncs the dropdown. Unlike the view choice, it does not store anything in the user
  /// settings.
  /// </summary>
  public Task OnNutrientTypeFilterEdited(IList<FilterArgs> arg)
  {
    SelectedNutrientTypeValues.Clear();
    arg.ForEach(x => SelectedNutrientTypeValues.Add(BestmixIngredientNutrientValueType.GetByName(x.FilterFieldName)));
    VisibleColumnOnProduct =
      SelectedNutrientTypeValues.Exists(x => x.Name == BestmixIngredientNutrientValueType.OnProduct.Name);
    VisibleColumnOnDm = SelectedNutrientTypeValues.Exists(x => x.Name == BestmixIngredientNutrientValueType.OnDM.Name);
    AnalysisFilterDropdownContext.SelectedFilterValues[NutrientTypeToken].Clear();
    AnalysisFilterDropdownContext.SelectedFilterValues[NutrientTypeToken].AddRange(SelectedNutrientTypeValues.Select(x => x.Name));
    AnalysisButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
    return Task.CompletedTask;
  }

  #endregion

  #region Event Handling

  /// <summary>
  /// Handles a selection-table choice. It clears user sorting so the table order can take effect,
  /// stores the table id, or null when none is chosen, and rebuilds the sequencer.
  /// </summary>
  private Task SelectNutrientSelectionTable(ListNutrientSelectionTable nutrientSelectionTable)
  {
    NutrientSelectionTable = nutrientSelectionTable;
    if (IsCustomerSpecific)
      AnalysisContext?.ClearUserSorting?.Invoke();
    else
      GeneralAnalysisContext?.ClearUserSorting?.Invoke();
    var userSettingKey =
      this.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsIngredient_NutrientSelectionTable);
    UserSettingsService.Data.SetValueForKey(userSettingKey.Name, NutrientSelectionTable?.Id.ToString(), false);
    return ApplyNutrientSelectionTable();
  }

  /// <summary>
  /// Rebuilds the customer view filter. The All view leaves it empty, and WithValues keeps only
  /// rows whose PersistedValue is true. The filter is then combined with the folder filter. It does
  /// nothing before the grid exists.
  /// </summary>
  public void ApplyFilterNutrientView()
  {
    if (AnalysisContext is not null)
    {
      NutrientViewFilter = new NorrorelFilter<AnalysisValue>();
      if (NutrientViewName == BestmixEntityViewFilter.WithValues.Name)
      {
        NutrientViewFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.PersistedValue, NorrorelFilterOperator.Equal, true);
      }

      AnalysisContext.FixedFilter =
        new NorrorelFilter<AnalysisValue>(NorrorelBooleanOperator.And, FolderFilter, NutrientViewFilter);
    }
  }

  /// <summary>
  /// Overlay-mode counterpart, which filters on HasPersistedValue. Like the customer version, it
  /// does nothing until GeneralAnalysisContext has been built.
  /// </summary>
  public void ApplyGeneralFilterNutrientView()
  {
    if (GeneralAnalysisContext is not null)
    {
      GeneralNutrientViewFilter = new NorrorelFilter<OverlayAnalysisValue>();
      if (NutrientViewName == BestmixEntityViewFilter.WithValues.Name)
      {
        GeneralNutrientViewFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasPersistedValue, NorrorelFilterOperator.Equal, true);
      }

      GeneralAnalysisContext.FixedFilter =
        new NorrorelFilter<OverlayAnalysisValue>(NorrorelBooleanOperator.And, GeneralFolderFilter, GeneralNutrientViewFilter);
    }
  }

  #endregion



  #region SiteAnalysisUIEventHandlers

  /// <summary>
  /// Wires the clear, save and reset site commands, enables save and reset only when a site is
  /// selected and the open overlay allows updates, and builds the site lookup form.
  /// </summary>
  private async Task BuildSiteOverlayButtons()
  {
    ClearSiteCommand = CommandBuilder.CreateAsync(() =>
    {
      // Clears the selection by assigning null to the bound property directly.
      OverlayListObject = null;
      return Task.CompletedTask;
    });
    SaveSiteOverlayCommand = CommandBuilder.CreateAsync(() => SaveCurrentOverlays());
    ResetSiteOverlayCommand = CommandBuilder.CreateAsync(ResetSiteOverlay);
    ResetSiteOverlayEnabled = OverlayListObject is not null && CanUpdateSiteOverlay;
    SaveSiteOverlayEnabled = OverlayListObject is not null && CanUpdateSiteOverlay;
    SiteContext = await BuildSiteContext();
  }

  /// <summary>
  /// Sites are sorted by Id and cast to the list interface the lookup field expects.
  /// </summary>
  private async Task<IList<IListObjectWithCodeDesc>> PrepareSitesList()
  {
    return (await OverlayAnalysisManager.GetOverlayListSites()).OrderBy(x => x.Id).Cast<IListObjectWithCodeDesc>()
      .ToList();
  }

  /// <summary>
  /// Switches the overlay site. It ignores calls before initialization and calls for the same site,
  /// and offers to save pending overlay changes before closing the current overlay.
  /// </summary>
  private async Task SiteChanged(IListObjectWithCodeDesc arg)
  {
    if (!Initialized || arg?.Id == OverlayListObject?.Id) return;

    if (OverlayListObject is not null && ApiClient.HasChanges(OverlayAnalysisManager.CurrentOverlay) && DialogProvider.ShowMessageBox(this,
          BestmixToken.MsgBox_SaveOverlays, NorrorelTranslateToken.MsgBox_SavePendingChangesTitle,
          MsgBoxButton.YesNo, MsgBoxImage.Question).Value)
      await SaveCurrentOverlays();

    // The current overlay is closed before OverlayListObject changes, then the rows for the new
    // site, or for none, are loaded and the grid is rebuilt.
    await OverlayAnalysisManager.CloseCurrentIngredientOverlay();
    OverlayListObject = arg;
    await OverlayAnalysisManager.GetIngredientOverlayAnalysisRows(OverlayListObject);
    CreateAndSetAnalysisValueCollection();
    ResetSiteOverlayEnabled = OverlayListObject is not null && CanUpdateSiteOverlay;
    SaveSiteOverlayEnabled = OverlayListObject is not null && CanUpdateSiteOverlay;
    // Stores the new site id for this template. A null site stores null.
    UserSettingsService.Controls.SetValueForKey(_siteFilterKey.Name, arg?.Id.ToString(), false);
  }

  /// <summary>
  /// Saves the open overlay and returns the save result. It returns false without saving when a
  /// requested reason-for-change dialog is cancelled.
  /// </summary>
  public async Task<bool> SaveCurrentOverlays(bool reasonForChangeAsked = false)
  {
    // A reason is attached only when both audit settings are on. Otherwise the overlay's reason is
    // cleared, so an old reason is not saved again.
    if (_applicationSettings.IngredientAuditTrailAskReasonForChange &&
        _applicationSettings.IngredientAuditTrailAnalysisValues)
    {
      // Callers that already asked for the reason pass true, so the parent's current reason is
      // reused without showing the dialog again.
      if (!reasonForChangeAsked)
      {
        var vm = new ReasonForChangeViewModel(IngredientEditViewModel.ReasonForChange);
        if (!await DialogProvider.ShowDialog(vm, this))
          return false;
        OverlayAnalysisManager.CurrentOverlay.ReasonForChange = IngredientEditViewModel.ReasonForChange.ReasonForChange;
      }
      else
      {
        OverlayAnalysisManager.CurrentOverlay.ReasonForChange = IngredientEditViewModel.ReasonForChange.ReasonForChange;
      }
    }
    else
    {
      OverlayAnalysisManager.CurrentOverlay.ReasonForChange = null;
    }

    // A missing pre-save hook falls back to a completed task, so the await never runs against
    // null.
    await (_onBeforeSave?.Invoke() ?? Task.CompletedTask);
    return await ApiClient.Save(OverlayAnalysisManager.CurrentOverlay);
  }

  /// <summary>
  /// Asks the user, then resets the open overlay's values and recalculates them, reloads the rows
  /// and clears the pending flag. Only NorrorelException is routed to the exception handler.
  /// </summary>
  private async Task ResetSiteOverlay()
  {
    try
    {
      if (DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ResetOverlaysOfAllNutrients, BestmixToken.UILabel_ResetOverlays,
            MsgBoxButton.YesNo, MsgBoxImage.Question).Value)
      {
        using (WaitCursor.CreateWaitCursor())
        using (new BusyIndicator(this))
        {

          // Both functions run as one chain on the current overlay: the reset first, then the
          // calculation on the reset values.
          await this.ChainFunction(ApiFunction.ResetIngredientOverlayValues)
            .ChainFunction(ApiFunction.CalculateIngredientOverlayValues).Execute(OverlayAnalysisManager.CurrentOverlay);
          await OverlayAnalysisManager.UpdateOverlayValues();
          IngredientEditViewModel.HasPendingAnalysisChanges = false;
        }
      }
    }
    catch (NorrorelException ex)
    {
      ExceptionHandler.Handle(ex);
    }
  }

  /// <summary>
  /// A preselected site the user may not read is dropped, so the manager starts without a site
  /// overlay.
  /// </summary>
  private async Task InitializeOverlay()
  {
    if (OverlayListObject is not null && !OverlayListObject.HasReadPermission)
      OverlayListObject = null;
    await OverlayAnalysisManager.InitializeSiteOverlayAnalysis(OverlayListObject, Entity);
  }

  /// <summary>
  /// Inherited takes precedence over InheritedBase. A value with neither flag gets a decoration
  /// with no background colour set.
  /// </summary>
  private NorrorelGridCellDecoration ValueDecorating(AnalysisDisplayValue displayValue)
  {
    var decoration = new NorrorelGridCellDecoration();
    if (displayValue.OverlayMode.HasFlag(AnalysisOverlayMode.Inherited))
      decoration.BackgroundColor = BestmixColor.GridCellColorYellow;
    else if (displayValue.OverlayMode.HasFlag(AnalysisOverlayMode.InheritedBase))
      decoration.BackgroundColor = BestmixColor.GridCellColorDarkOrange;
    return decoration;
  }

  #endregion

  #region Helper methods

  /// <summary>
  /// Makes a setting key per template. For example, name "X" with template id 5 and domain type "Y"
  /// gives "X_5_Y", and an entity without a template gets NoSetting.
  /// </summary>
  private NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey)
  {
    return TemplateTypedId == null
        ? NorrorelUserSettingKey.NoSetting
        : NorrorelUserSettingKey.GetOrCreateKey(
          BestmixUserSettingCategory.Ingredient, $"{userSettingKey.Name}_{TemplateTypedId.Id}_{TemplateTypedId.DomainTypeName}");
  }
  /// <summary>
  /// Re-reads the stored filters, rebuilds the buttons and the sequencer, and reapplies the view
  /// filter. Value types are not reloaded here.
  /// </summary>
  public async Task RefreshFilters()
  {
    await GetFiltersFromUserSettings(true);
    await BuildAnalysisButtons();
    await ApplyNutrientSelectionTable();
    if (IsCustomerSpecific)
    {
      ApplyFilterNutrientView();
    }
    else
    {
      ApplyGeneralFilterNutrientView();
    }
  }

  #endregion

  /// <summary>
  /// Applies the same rule as initialization: an ignore-lock permission keeps the site picker
  /// enabled whatever the lock value.
  /// </summary>
  public void LockSiteAnalysisChanged(bool value)
  {
    SiteOverlayEnabled = HasFunctionIgnoreLockSiteAnalysis || !value;
  }

  // This view model holds only the site overlay, so the customer lock and overlay type have no
  // customer side here.
  public string OverlayTypeName => BestmixOverlayType.Site.Name;

  /// <summary>
  /// The customer lock does not affect this view model.
  /// </summary>
  public void LockCustomerAnalysisChanged(bool value)
  {
  }

  /// <summary>
  /// Only site refreshes reload values here. Being async void, the caller cannot await the reload.
  /// </summary>
  public async void RefreshOverlayAnalysis(BestmixOverlayType overlayType)
  {
    if (overlayType == BestmixOverlayType.Site)
      await OverlayAnalysisManager.UpdateOverlayValues();
  }

  /// <summary>
  /// Drops unsaved overlay changes through the manager and completes synchronously.
  /// </summary>
  public Task RevertOverlayChanges()
  {
    OverlayAnalysisManager.RevertChanges();
    return Task.CompletedTask;
  }

  /// <summary>
  /// Only the site overlay type refreshes the cached overlays. Other types complete at once.
  /// </summary>
  public Task RefreshCachedIngredientOverlays(BestmixOverlayType overlayType)
  {
    return overlayType == BestmixOverlayType.Site ? OverlayAnalysisManager.RefreshCachedIngredientOverlays() : Task.CompletedTask;
  }
}
