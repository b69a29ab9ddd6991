/*
 * Base screen for an overview tab that lists entities of one list-object type in a grid,
 * optionally beside a folder tree, and opens, creates or deletes them through toolbar and
 * context-menu buttons. OnInitialized drives setup in order: it reads the remembered folder,
 * builds the grid context and its adapter, fetches Entities, creates the folder navigation and
 * finally builds the buttons. Entities holds the unfiltered list, while OverviewFilter plus the
 * subclass's ApplyFilterControlFilter decide what RefreshGrid passes to the adapter. Folder
 * changes, event-aggregator messages and entity notifications all end in RefreshGrid. Grid
 * selection flows back through callbacks into SelectedItem and SelectedItems, which drive the
 * access flags that enable the buttons.
 */
#region Usings

using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ButtonBar;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.FilterControl;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Frontend.ViewModels.Helpers;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.Tracking;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Norrorel.Framework.UserSettings.Data;
using Caliburn.Micro;
using NorrorelEnums = Norrorel.Framework.NorrorelEnums;
using static Norrorel.Framework.Extensions.TypeExtensions;
using static Norrorel.Framework.Extensions.EnumerableExtensions;

#endregion

namespace Norrorel.Framework.Frontend.ViewModels.Base;

/// <summary>
/// TList must be a class with a parameterless constructor that implements IListObject; DomainType
/// and ShowFolderNavigation are both derived from it.
/// </summary>
public abstract class OverviewViewModel<TList> : ViewModelBase, IOverviewViewModel, ICanEditEntity, ISetOverviewModelDependencies,
  IHandle<NorrorelEnums.NorrorelWorkingDatasetKey>, IHandle<List<EntityNotification>>, IHandle<NorrorelEnums.NorrorelUserSettingKey>,
  IHasTabAutomationId, IHasFilterControlViewModel
  where TList : class, IListObject, new()
{
  /// <summary>
  /// Must be supplied through SetOverviewFactory before OnInitialized runs, which checks it with
  /// Ensure.NotNull.
  /// </summary>
  private IOverviewFactory _overviewFactory;
  /// <summary>
  /// Built in BuildOverviewGrid; methods such as UpdateFilter and RefreshGrid dereference it
  /// without a null check, so they can only run after the grid has been built.
  /// </summary>
  private INorrorelGridContext _overviewGridContext;
  /// <summary>
  /// Created right after the grid context and bound to it; the selection, visibility and hierarchy
  /// helpers below read the grid through it.
  /// </summary>
  private IOverviewGridContextAdapter<TList> _overviewGridContextAdapter;
  private INorrorelFilter _overviewFilter;
  private IFolder _currentFolder;
  /// <summary>
  /// The full, unfiltered list from GetEntities; filtering is reapplied to it on every grid refresh
  /// rather than being stored back.
  /// </summary>
  private IList<TList> _entities;
  private NorrorelObservableCollection<object> _overviewItems;
  private IUserSetting _gridLayoutUserSetting;
  private IFilterControlViewModel _filterControlViewModel;
  private IFolderNavigationViewModel<TList> _folderNavigation;
  private IListObject _selectedItem;
  private List<TList> _selectedItems;
  private NorrorelMenuItemCollection _buttonsCollection;
  /// <summary>
  /// Setting key under which the chosen folder id is persisted; it is built per domain type's
  /// setting category in OnInitialized.
  /// </summary>
  private NorrorelEnums.NorrorelUserSettingKey _mostRecentSelectedFolder;
  /// <summary>
  /// Id read back from user settings at start-up and handed to the folder navigation as its initial
  /// selection.
  /// </summary>
  private int? _lastSelectedFolder;
  /// <summary>
  /// True only while the delete confirmation dialog is shown; Delete resets it in a finally block
  /// so an exception does not leave it set.
  /// </summary>
  protected bool _isDeleteDialogOpen;

  /// <summary>
  /// Called by the grid's empty-states manager so the subclass can pick which empty state to show,
  /// given whether grid filters are active.
  /// </summary>
  protected abstract void DetermineCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive);

  /// <summary>
  /// Second filtering stage, applied after OverviewFilter, for criteria held by the filter control.
  /// </summary>
  protected abstract IReadOnlyCollection<TList> ApplyFilterControlFilter(IReadOnlyCollection<TList> listObjects);

  protected OverviewViewModel()
  {
    // Evaluated once at construction, so later permission changes are not reflected in this value.
    HasAccessReadForDomainType = Permissions.HasPermissionForGivenDomainType(DomainType, EntityPermission.Read, false);
  }

  public IFolder CurrentFolder
  {
    get => _currentFolder;
    // Besides the folder itself, CurrentFolderId and HasAccessCreate change with it, so bindings
    // on those are notified too.
    set
    {
      _currentFolder = value;
      NotifyOfPropertyChange(() => CurrentFolderId);
      NotifyOfPropertyChange(() => HasAccessCreate);
      NotifyOfPropertyChange(() => CurrentFolder);
    }
  }

  public int? CurrentFolderId => CurrentFolder?.Id;

  /// <summary>
  /// Three columns when the folder tree is shown, a single column otherwise.
  /// </summary>
  public string GridColumns => ShowFolderNavigation ? "*,3,3*" : "*";

  public INorrorelGridContext OverviewContext => _overviewGridContext;

  public event Action<IListObject> SelectedItemChanged;

  /// <summary>
  /// Reloads both the grid layout setting and the grid context's setting by their stored key names
  /// and fires their change event so bound controls reapply them; a setting that was never assigned
  /// is skipped.
  /// </summary>
  public virtual void RefreshControlUserSettings()
  {
    var overviewSettingKeyName = GridLayoutUserSettings?.UserSettingsKey;
    if (overviewSettingKeyName != null)
    {
      GridLayoutUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelEnums.NorrorelUserSettingKey.GetByName(overviewSettingKeyName));
      GridLayoutUserSettings.OnUserSettingChanged();
    }

    var contextSettingKeyName = _overviewGridContext?.UserSettings?.UserSettingsKey;
    if (contextSettingKeyName != null)
    {
      _overviewGridContext.UserSettings = UserSettingsService.Controls
        .GetOrCreateUserSetting(NorrorelEnums.NorrorelUserSettingKey.GetByName(contextSettingKeyName));
      _overviewGridContext.UserSettings.OnUserSettingChanged();
    }
  }

  /// <summary>
  /// This method should be called directly after the constructor of .VM has finished (i.e. after the .VM has been created).
  /// Meaning: before .OnInitialized() is called by the NorrorelConductor in .ActivateItemAsync.
  ///
  /// Note: Properties can not be injected into Caliburn.Micro PropertyChangedBase types. Hence, we have to do it via
  /// a method such as this one.
  /// </summary>
  /// <param name="overviewFactory"></param>
  public void SetOverviewFactory(IOverviewFactory overviewFactory)
  {
    // Stored only; nothing is built here, so the factory is first used by BuildOverviewGrid.
    _overviewFactory = overviewFactory;
  }

  /// <inheritdoc />
  public IList<TList> Entities
  {
    get => _entities;
    private set
    {
      _entities = value;
      NotifyOfPropertyChange(() => Entities);
    }
  }

  /// <inheritdoc />
  public NorrorelObservableCollection<object> OverviewItems
  {
    get => _overviewItems;
    set
    {
      _overviewItems = value;
      NotifyOfPropertyChange(() => OverviewItems);
    }
  }

  /// <inheritdoc />
  public IUserSetting GridLayoutUserSettings
  {
    get => _gridLayoutUserSetting;
    set
    {
      _gridLayoutUserSetting = value;
      NotifyOfPropertyChange(() => GridLayoutUserSettings);
    }
  }

  /// <inheritdoc />
  public IFilterControlViewModel FilterControlViewModel
  {
    get => _filterControlViewModel;
    set
    {
      _filterControlViewModel = value;
      NotifyOfPropertyChange(() => ShowFilterControl);
      NotifyOfPropertyChange(() => FilterControlViewModel);
      NotifyOfPropertyChange(() => FilterControlViewModel);
      NotifyOfPropertyChange(() => ShowFilterControl);
    }
  }

  /// <inheritdoc />
  public bool ShowFilterControl => FilterControlViewModel != null;

  /// <inheritdoc />
  public IFolderNavigationViewModel<TList> FolderNavigation
  {
    get => _folderNavigation;
    private set
    {
      _folderNavigation = value;
      NotifyOfPropertyChange(() => FolderNavigation);
    }
  }

  /// <inheritdoc />
  public IListObject SelectedItem
  {
    get => _selectedItem;
    // Several access flags and CanCopy are computed from the selected item, so each is re-notified
    // whenever the selection changes.
    set
    {
      _selectedItem = value;
      NotifyOfPropertyChange(() => HasSelectedItem);
      NotifyOfPropertyChange(() => HasAccessRead);
      NotifyOfPropertyChange(() => HasAccessUpdate);
      NotifyOfPropertyChange(() => HasAccessDelete);
      NotifyOfPropertyChange(() => CanCopy);
      NotifyOfPropertyChange(() => SelectedItem);
    }
  }

  /// <inheritdoc />
  public List<TList> SelectedItems
  {
    get => _selectedItems;
    // HasAccessDelete prefers the multi-selection when it has items, so it is re-notified here as
    // well.
    set
    {
      _selectedItems = value;
      NotifyOfPropertyChange(() => HasAccessDelete);
      NotifyOfPropertyChange(() => SelectedItems);
    }
  }

  /// <inheritdoc />
  public bool HasSelectedItem => SelectedItem != null;

  /// <inheritdoc />
  public NorrorelMenuItemCollection Buttons
  {
    get => _buttonsCollection;
    set
    {
      _buttonsCollection = value;
      NotifyOfPropertyChange(() => Buttons);
    }
  }

  /// <inheritdoc />
  public string ButtonBarAutomationID => AutomationIdHelper.GetAutomationIdForToolBar(NorrorelEnums.NorrorelTranslateToken.Navigation_Overview);

  /// <inheritdoc />
  public override bool IsPinned => true;

  /// <inheritdoc />
  public override NorrorelEnums.NorrorelImage Image
  {
    get => DomainType.Image;
  }

  protected static int? LastSelectedItemId { get; set; }

  // =========================== Folder navigation & tree related stuff

  /// <inheritdoc />
  public bool ShowFolderNavigation { get; } = (typeof(TList)).Is<IHasFolderId>();

  protected NorrorelEnums.NorrorelUserSettingKey MostRecentSelectedFolderSettingKey
  {
    get => _mostRecentSelectedFolder;
    set
    {
      _mostRecentSelectedFolder = value;
      NotifyOfPropertyChange(() => MostRecentSelectedFolderSettingKey);
    }
  }

  protected int? LastSelectedFolderId
  {
    get => _lastSelectedFolder;
    set
    {
      _lastSelectedFolder = value;
      NotifyOfPropertyChange(() => LastSelectedFolderId);
    }
  }

  /// <summary>
  /// When a subclass leaves this null, CreateNewButton falls back to the domain type's own sub-type
  /// list.
  /// </summary>
  protected virtual List<NorrorelEnums.NorrorelDomainSubType> PossibleDomainSubTypes { get; }

  /// <inheritdoc />
  public virtual bool HasAccessCreate => CurrentFolderId is null or -1 ?
    Permissions.HasPermissionForGivenDomainType(DomainType, EntityPermission.Create, false) :
    Permissions.HasDataPermissionForGivenDomainTypeAndSecurityProperty(DomainType, nameof(IHasFolderId.FolderId), CurrentFolderId.ToString(), EntityPermission.Create, false) && Permissions.HasPermissionForGivenDomainType(DomainType, EntityPermission.Create);

  /// <inheritdoc />
  public virtual bool HasAccessRead => Permissions.HasDataPermission(SelectedItem, EntityPermission.Read, false);

  /// <inheritdoc />
  public virtual bool HasAccessUpdate => Permissions.HasDataPermission(SelectedItem, EntityPermission.Update, false);

  /// <inheritdoc />
  public virtual bool HasAccessDelete => SelectedItems?.IsNotNullOrEmpty() is null or false
    ? Permissions.HasDataPermission(SelectedItem, EntityPermission.Delete, false)
    : SelectedItems.All(r => Permissions.HasDataPermission(r, EntityPermission.Delete, false));

  public bool HasAccessReadForDomainType { get; }

  /// <summary>
  /// By default, the DisplayToken is <see cref="NorrorelEnums.NorrorelTranslateToken.DomainObject_NamePlural"/>, which
  /// actually contains the plural of the TList type itself, hence won't work for user friendly representation.
  /// For example, when used to open a tab with <see cref="IScreen.DisplayName"/>, since
  /// we can't use the SubType names accomodated for in our underlying domain type.
  /// </summary>
  public override NorrorelEnums.NorrorelTranslateToken DisplayToken => DisplayTokenOverride;

  /// <summary>
  /// Starts as the busy-loading token so the tab shows a loading caption until OnInitialized
  /// replaces it with the domain type's plural token.
  /// </summary>
  private NorrorelEnums.NorrorelTranslateToken _displayTokenOverride = NorrorelEnums.NorrorelTranslateToken.BusyLoading;

  /// <inheritdoc cref="DisplayToken" />
  public NorrorelEnums.NorrorelTranslateToken DisplayTokenOverride
  {
    get => _displayTokenOverride;
    // TabAutomationId and AutomationId are derived from DisplayToken, so all three are re-notified
    // when the override changes.
    set
    {
      _displayTokenOverride = value;
      NotifyOfPropertyChange(() => DisplayToken);
      NotifyOfPropertyChange(() => TabAutomationId);
      NotifyOfPropertyChange(() => AutomationId);
      NotifyOfPropertyChange(() => DisplayTokenOverride);
    }
  }

  /// <inheritdoc />
  public override async Task OnInitialized()
  {
    // Fails at once if SetOverviewFactory was not called, since the grid cannot be built without
    // it.
    Ensure.NotNull(_overviewFactory, "The _overviewFactory is a required dependency");
    DisplayTokenOverride = DomainType.TranslateTokenPlural;

    MostRecentSelectedFolderSettingKey = NorrorelEnums.NorrorelUserSettingKey.GetOrCreateKey(DomainType.UserSettingCategory, NorrorelEnums.NorrorelUserSettingKey.MostRecentSelectedFolder.Name);
    // Must run before the folder navigation is created below, because that reads
    // LastSelectedFolderId as its initial selection.
    GetLastSelectedFolder();

    // The grid context has to exist before any filter is applied or any refresh runs, since those
    // use it directly.
    await BuildOverviewGrid();

    using (WaitCursor.CreateWaitCursor())
    {
      OverviewFilter = CreateOverviewFilter();
      // Initial load reads without forcing a refetch; RefreshData is the path that can force it.
      Entities = await GetEntities(false);

      if (ShowFolderNavigation)
      {
        GridLayoutUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelEnums.NorrorelUserSettingKey.CommonOverview_GridLayout);
        // Registers the CurrentFolderChanged
        var folderNavigation = new FolderNavigationViewModel<TList>(Entities, async (token, folder, subFolderIds) => await CurrentFolderChanged(token, folder, subFolderIds), selectedFolderId: LastSelectedFolderId);
        folderNavigation.SetParentConductor(this);
        folderNavigation.EnableUserSettings(NorrorelEnums.NorrorelUserSettingKey.GetOrCreateKey(DomainType.UserSettingCategory, NorrorelEnums.NorrorelUserSettingKey.FolderNavigationViewFolderContext.Name));
        FolderNavigation = folderNavigation;
      }

      await base.OnInitialized();

      // Built last; the row double-click handler looks up the Edit button in this collection, so
      // double-clicks depend on it being set.
      Buttons = await CreateButtonCollection();
    }
  }

  /// <summary>
  /// Creates the _overviewGridContext and all field of the current control (if it has any). **PLEASE NOTE** that the
  /// creation/ building of the context is wrapped by default inside a wait cursor, since the creation could take
  /// a long time to complete if there are a lot of rows and/ or columns. The creation should not take that long
  /// however when there are only a small amounts of both.
  /// </summary>
  public virtual async Task BuildOverviewGrid()
  {
    using (WaitCursor.CreateWaitCursor())
    {
      // A builder is requested for the TList type, and ConstructGridContext then configures
      // fields, callbacks and settings on it before the context is taken out.
      var gridContextBuilder = _overviewFactory.CreateOverviewGridContextBuilder(typeof(TList));
      await ConstructGridContext(gridContextBuilder);

      // Adds an empty-states manager with all default states, routing the choice of state to the
      // subclass callback.
      _overviewGridContext = gridContextBuilder.GetContext()
        .WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(DetermineCurrentEmptyStateCallback, Classes.EmptyStatesView.EEmptyStatesViewSize.Large));
      // The adapter is created after ConstructGridContext, but the selection callbacks registered
      // there read it, so they work only once this assignment has happened.
      _overviewGridContextAdapter = _overviewFactory.CreateGidContextAdapter<TList>();
      // No tie-breaker is set, so rows with equal sort values keep whatever order the grid gives
      // them.
      _overviewGridContextAdapter.SetGridContext(_overviewGridContext, NorrorelGridSortEqualValueTieBreaker.None);
      NotifyOfPropertyChange(() => OverviewContext);
    }
  }

  private void GetLastSelectedFolder()
  {
    // The value is stored as JSON; when the key has no value the remembered folder stays unset.
    var setting = UserSettingsService.Data.GetValueForKey(MostRecentSelectedFolderSettingKey.Name);

    if (setting is not null)
    {
      var folderId = setting.FromJson<int>();
      // Looks the folder up in the list-object cache as the folder domain type; a folder blocked
      // by security is not restored, leaving LastSelectedFolderId unset.
      var folder = (ICanBeBlockedBySecurity)ApiClient.ListObjectCache.Get(NorrorelEnums.NorrorelDomainType.GetByName(Constants.FOLDERDOMAINTYPENAME).ListObjectType, folderId, true);
      if (folder.BlockedBySecurity)
      {
        return;
      }

      LastSelectedFolderId = folderId;
    }
  }

  /// <summary>
  /// Creates the action buttons from <see cref="CreateGroupedButtons"/>, ordered by group priority.
  /// </summary>
  protected async Task<NorrorelMenuItemCollection> CreateButtonCollection()
  {
    var groups = await CreateGroupedButtons();
    // Groups are sorted by priority and then merged into one flat collection, which feeds both the
    // toolbar and the grid context menu.
    return groups.OrderGroupsByPriority().GetJoinedGroupCollections();
  }

  protected virtual Task<NorrorelMenuItemGroupCollection> CreateGroupedButtons()
  {
    var groups = new NorrorelMenuItemGroupCollection();
    // All default buttons go into the group with priority 10; the numbers passed to each builder
    // set their order within that group.
    groups.GetOrCreateGroupWithPriority(10)
      .Add(CreateNewButton())
      .Add(ButtonBuilder.CreateDeleteButton(this, () => HasAccessDelete, 60))
      .Add(ButtonBuilder.CreateEditbutton(this, () => HasAccessRead, 40))
      .Add(ButtonBuilder.CreateRefreshButton(this, priority: 70))
      .Add(ButtonBuilder.CreateCopyButton(this, () => HasAccessRead, 30));

    // The view-mode button is added only when a subclass overrides IsViewModeButtonVisible to
    // true.
    if (IsViewModeButtonVisible == true)
    {
      groups.AddToSpecificGroup(10, ButtonBuilder.CreateViewModeButton(this, () => HasAccessRead, 50));
    }

    return Task.FromResult(groups);
  }

  protected virtual NorrorelMenuItem CreateNewButton()
  {
    // Sub-types are sorted by display text and those whose required features are not all granted
    // are dropped before the menu is built.
    var items = (PossibleDomainSubTypes ?? DomainType.PossibleDomainSubTypes)
      .OrderBy(x => x.DisplayValue)
      .Where(HasAllFeaturesForSubType)
      .ToList();

    var button = ButtonBuilder.CreateNewButton(this, items, () => HasAccessCreate, 10);
    // Each sub-item's image is kept only when it differs from the domain type's image and every
    // sibling has an image, so the menu does not mix items with and without icons.
    button.Items = new NorrorelMenuItemCollection(button.Items.Select(e =>
    {
      if (DomainType.Image.Equals(e.Image) ||
          button.Items.Any(b => b.Image is null))
      {
        // Clear the image when it equals the domain type's image or when not every item has an image
        e.Image = null;
      }
      return e;
    }));

    return button;
  }

  protected bool HasAllFeaturesForSubType(NorrorelEnums.NorrorelDomainSubType subType)
  {
    // A null sub-type or one without a feature list needs nothing, so it is allowed; an empty list
    // also passes the loop below.
    if (subType?.RequiredFeatures == null)
      return true;

    foreach (var featureName in subType.RequiredFeatures)
    {
      // Stops at the first missing feature; the false argument is passed to each permission check.
      if (!Permissions.HasFeature(featureName, false))
        return false;
    }

    return true;
  }

  protected virtual async Task<IEditViewModel> CreateEditViewModel(TList forListObject)
  {
    // List objects with a sub-type route to the sub-type overload, so a subclass that overrides
    // only that overload changes editing for both paths.
    if (forListObject is IHasDomainSubType listObject)
    {
      return await CreateEditViewModel(listObject.DomainSubType);
    }

    return ViewModelFactory.CreateEditViewModel(DomainType.DomainObjectType, TabManager);
  }

  protected virtual Task<IEditViewModel> CreateEditViewModel(NorrorelEnums.NorrorelDomainSubType? subtype)
  {
    return Task.FromResult(ViewModelFactory.CreateEditViewModel(DomainType.DomainObjectType, TabManager));
  }

  /// <summary>
  /// After a copy the edit screen is built the same way as for a new entity of that sub-type.
  /// </summary>
  public virtual Task<IEditViewModel> CreateEditViewModelAfterCopy(NorrorelEnums.NorrorelDomainSubType? subtype)
  {
    return CreateEditViewModel(subtype);
  }

  /// <summary>
  /// Creates an instance of <see cref="IEditViewModel"/>. The default implementation is to use the DomainSubType from <paramref name="forListObject"/> if the listobject has one.
  /// Otherwise, it will use the default generated code from the ViewModelFactory.
  /// </summary>
  protected virtual async Task<IEditViewModel> CreateViewModeViewModel(TList forListObject)
  {
    if (forListObject is IHasDomainSubType listObject)
    {
      return await CreateViewModeViewModel(listObject.DomainSubType);
    }

    return ViewModelFactory.CreateViewModeViewModel(DomainType.DomainObjectType, TabManager);
  }

  protected virtual Task<IEditViewModel> CreateViewModeViewModel(NorrorelEnums.NorrorelDomainSubType? subtype)
  {
    return Task.FromResult(ViewModelFactory.CreateViewModeViewModel(DomainType.DomainObjectType, TabManager));
  }

  protected virtual Task CurrentFolderChanged(NorrorelEnums.NorrorelTranslateToken token, IFolder folder, IEnumerable<int> subFolderIds)
  {
    // Re-selecting the current folder does nothing, which avoids a filter rebuild and a full grid
    // refresh.
    if (folder.Id == CurrentFolder?.Id)
    {
      return Task.CompletedTask;
    }

    // CurrentFolder must be updated before CreateOverviewFilter, because the filter reads the
    // current folder id.
    CurrentFolder = folder;
    UpdateFilter(CreateOverviewFilter());

    // Persists the new folder id as JSON so the next start reopens it; with no folder a null value
    // is stored.
    UserSettingsService.Data.SetValueForKey(MostRecentSelectedFolderSettingKey.Name, CurrentFolderId?.ToJson());
    NotifyHasAccessProperties();
    return Task.CompletedTask;
  }

  public void SelectRootFolder()
  {
    FolderNavigation?.SelectRootFolder();
  }

  public virtual void NotifyHasAccessProperties()
  {
    NotifyOfPropertyChange(nameof(HasAccessRead));
    NotifyOfPropertyChange(nameof(HasAccessUpdate));
    NotifyOfPropertyChange(nameof(HasAccessCreate));
    NotifyOfPropertyChange(nameof(HasAccessDelete));
  }

  protected INorrorelFilter OverviewFilter
  {
    get => _overviewFilter;
    private set
    {
      _overviewFilter = value;
      NotifyOfPropertyChange(() => OverviewFilter);
    }
  }

  /// <summary>
  /// Unless told otherwise, the grid selection is cleared first so a row hidden by the new filter
  /// does not stay selected.
  /// </summary>
  protected void UpdateFilter(INorrorelFilter filter, bool preventResetingSelectedItem = false)
  {
    OverviewFilter = filter;
    if (!preventResetingSelectedItem)
    {
      _overviewGridContext.ResetSelectedItem();
    }
    RefreshGrid(Entities, OverviewFilter, fullRefresh: true);
  }

  protected void UpdateEntities(IList<TList> items)
  {
    Entities = items;
    RefreshGrid(Entities, OverviewFilter, fullRefresh: true);
  }

  protected void UpdateEntitiesAndFilter(IList<TList> items, INorrorelFilter filter)
  {
    Entities = items;
    OverviewFilter = filter;
    RefreshGrid(Entities, OverviewFilter, fullRefresh: true);
  }

  /// <summary>
  /// Starts from an empty filter for TList; when TList has a folder and the current folder's
  /// HierarchicalId is not -1, a FolderId equals condition is added, e.g. folder 12 keeps only rows
  /// with FolderId 12.
  /// </summary>
  protected virtual INorrorelFilter CreateOverviewFilter()
  {
    var filter = new NorrorelFilter<TList>();

    if ((typeof(TList)).Is<IHasFolderId>() && CurrentFolder != null && CurrentFolder.HierarchicalId != -1)
    {
      filter.AddFilterField(NorrorelBooleanOperator.And, nameof(IHasFolderId.FolderId), NorrorelFilterOperator.Equals, CurrentFolderId, NorrorelFilterFieldParenthesisMode.None);
    }

    return filter;
  }

  public virtual async Task ConstructGridContext(IOverviewGridContextBuilder gridContextBuilder)
  {
    // Order matters: the context is built and fields added before callbacks, context menu, drag
    // and drop, the subclass hook and finally the user settings are attached.
    gridContextBuilder.BuildContext();
    gridContextBuilder.AddFields();
    // The debug field is added only when the running application is in internal scope.
    if (NorrorelEnums.NorrorelApplication.CurrentApplication.IsInternalScope)
    {
      gridContextBuilder.AddDebugField();
    }

    //We gaan hier een context action instellen
    gridContextBuilder.SetSelectedItemChanged(x =>
    {
      // The grid's selection is read back through the adapter so SelectedItem holds the typed list
      // object, and SelectedItemChanged is raised with it.
      SelectedItem = _overviewGridContextAdapter.GetSelectedListObject();
      SelectedItemChanged?.Invoke(SelectedItem);
      return Task.CompletedTask;
    });

    gridContextBuilder.SetSelectedItemsChanged(x =>
    {
      SelectedItems = _overviewGridContextAdapter.GetSelectedListObjects();
      return Task.CompletedTask;
    });

    // Double-click behaves like the Edit button: it runs that command only when it can execute, so
    // access checks apply; First throws if no Edit button is in Buttons.
    gridContextBuilder.SetRowDoubleClicked(_ =>
    {
      var editButton = Buttons.OfType<NorrorelMenuButton>().First(button => button.Token == NorrorelEnums.NorrorelTranslateToken.Button_Edit);
      if (editButton.Command.CanExecute(null))
      {
        editButton.Command.Execute(null);
      }
      return Task.CompletedTask;
    });
    // The context menu is a separate button collection built the same way as the toolbar's.
    gridContextBuilder.SetContextMenuItems(await CreateButtonCollection());

    // Drag and drop is enabled only for folder-aware overviews, with CanDragItems deciding per
    // drag whether it may start.
    if (ShowFolderNavigation)
    {
      gridContextBuilder.EnabledDragAndDrop(CanDragItems);
    }
    await CustomizeOverviewGridContext(gridContextBuilder.GetContext());

    // The grid's user-setting key is derived from TList, so each list type keeps its own column
    // layout.
    var overviewKey = UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelEnums.NorrorelUserSettingKey.GetOrCreateKeyForOverviewGrid<TList>());
    gridContextBuilder.SetUserSettings(overviewKey);
  }

  protected virtual Task CustomizeOverviewGridContext(INorrorelGridContext gridContext)
  {
    return Task.CompletedTask;
  }

  protected ICanBeBusy GridContextCanBeBusy => _overviewGridContext;

  protected TList GetSelectedListObject()
  {
    return _overviewGridContextAdapter.GetSelectedListObject();
  }

  protected int? GetSelectedItemId()
  {
    return _overviewGridContextAdapter.GetSelectedListObject()?.Id;
  }

  /// <inheritdoc />
  public List<TList> GetSelectedListObjects(bool singleSelectAllowed = true)
  {
    return _overviewGridContextAdapter.GetSelectedListObjects(singleSelectAllowed);
  }

  /// <summary>
  /// The non-generic interface view of the same selection, cast to IListObject.
  /// </summary>
  List<IListObject> IOverviewViewModel.GetSelectedListObjects()
  {
    return GetSelectedListObjects().Cast<IListObject>().ToList();
  }

  protected List<int> GetSelectedIds(bool singleSelectAllowed = true)
  {
    return _overviewGridContextAdapter.GetSelectedListObjects(singleSelectAllowed).Select(x => x.Id).ToList();
  }

  protected List<TList> GetVisibleListObjects()
  {
    return _overviewGridContextAdapter.GetVisibleListObjects();
  }

  /// <summary>
  /// Filters on the list object's own HasReadPermission flag rather than asking the Permissions
  /// service.
  /// </summary>
  protected List<IListObject> GetSelectedItemsWithReadPermission(bool singleSelectAllowed = true)
  {
    return _overviewGridContextAdapter.GetSelectedListObjects(singleSelectAllowed)
      .Where(x => x.HasReadPermission)
      .Cast<IListObject>()
      .ToList();
  }

  protected List<IListObject> GetSelectedItemsWithUpdatePermission(bool singleSelectAllowed = true)
  {
    return _overviewGridContextAdapter.GetSelectedListObjects(singleSelectAllowed)
      .Where(x => x.HasUpdatePermission)
      .Cast<IListObject>()
      .ToList();
  }

  /// <inheritdoc />
  public void SelectItem(int id)
  {
    _overviewGridContextAdapter.SelectItem(id);
  }

  /// <inheritdoc />
  public void SelectFirstItem()
  {
    // Does nothing when no row is visible; otherwise the first visible row is selected and also
    // made the grid's current item.
    if (_overviewGridContextAdapter.GetVisibleListObjects().FirstOrDefault()?.Id
      is int id)
    {
      SelectItem(id);
      OverviewContext.CurrentItem = OverviewContext.SelectedItem;
    }
  }

  protected List<IHierarchical> GetItemsHierarchy()
  {
    return _overviewGridContextAdapter.GetItemsHierarchy();
  }

  protected void ExpandAllNodes()
  {
    _overviewGridContext?.ExpandAllNodes?.Invoke();
  }

  protected void CollapseAllNodes()
  {
    _overviewGridContext?.CollapseAllNodes?.Invoke();
  }

  protected void UpdateContextMenu(NorrorelMenuItemCollection buttons)
  {
    _overviewGridContext.ContextMenuItems = buttons;
  }

  /// <inheritdoc />
  public NorrorelEnums.NorrorelDomainType DomainType => NorrorelEnums.NorrorelDomainType.GetByType<TList>();

  /// <summary>
  /// The top row index is saved before the update and restored afterwards so the grid keeps its
  /// scroll position across refreshes.
  /// </summary>
  private void RefreshGrid(IList<TList> listObjects,
    INorrorelFilter filter,
    bool fullRefresh)
  {
    var topRowIndex = OverviewContext.TopRowIndex;
    // Filtering always runs both stages, OverviewFilter then the filter-control filter, on
    // whatever list is passed in.
    var items = FilterListObjects(listObjects, filter);

    _overviewGridContextAdapter.UpdateListObjects(items, fullRefresh);
    OverviewContext.TopRowIndex = topRowIndex;
  }

  /// <summary>
  /// A null list yields an empty result; only NorrorelObservableCollection and List are accepted,
  /// and any other list type throws.
  /// </summary>
  protected IReadOnlyCollection<TList> FilterListObjects(IList<TList> listObjects, INorrorelFilter overviewFilter)
  {
    if (listObjects is null)
    {
      return [];
    }

    if (listObjects is NorrorelObservableCollection<TList> observableCollection)
    {
      var filteredItems = overviewFilter.Apply(observableCollection);
      return ApplyFilterControlFilter(filteredItems);
    }

    if (listObjects is List<TList> list)
    {
      var filteredItems = overviewFilter.Apply(list);
      return ApplyFilterControlFilter(filteredItems);
    }

    throw new Exception($"Unexpected list type {listObjects.GetType()}");
  }

  /// <summary>
  /// A drag is refused when nothing is selected or when a subclass reports a lock conflict for a
  /// folder move; only then are permissions checked.
  /// </summary>
  private async Task<bool> CanDragItems()
  {
    var selectedItems = _overviewGridContextAdapter.GetSelectedListObjects();

    if (selectedItems.IsNullOrEmpty())
    {
      return false;
    }

    if (await CheckForLockConflictsOnChangeFolder())
    {
      return false;
    }

    return HasPermissionToDragItems(selectedItems);
  }

  protected virtual bool HasPermissionToDragItems(List<TList> items)
  {
    // Full data permission skips all per-item checks.
    if (Permissions.HasFullDataPermission)
    {
      return true;
    }

    // For list types with permission versions, the delete right on FolderId is checked against
    // each item's own version name; every item also needs update permission.
    if (typeof(IHasPermissionVersion).IsAssignableFrom(typeof(TList)))
    {
      // this overview has permission versions
      return items.All(l => l.HasUpdatePermission && Permissions.HasDataPermissionForListObjectSecurityProperty(l, nameof(IHasFolderId.FolderId), EntityPermission.Delete, ((IHasPermissionVersion)l).PermissionVersionName));
    }

    return items.All(l => l.HasUpdatePermission && Permissions.HasDataPermissionForListObjectSecurityProperty(l, nameof(IHasFolderId.FolderId), EntityPermission.Delete));
  }

  protected bool EnsureItemsAreSelected()
  {
    // With no selection the user gets an information message and the caller is told to stop.
    if (!_overviewGridContextAdapter.GetSelectedListObjects().Any())
    {
      DialogProvider.ShowMessageBox(
        this,
        NorrorelEnums.NorrorelTranslateToken.MsgBox_PleaseSelectItems,
        NorrorelEnums.NorrorelTranslateToken.MsgBox_NoItemsSelected,
        MsgBoxButton.Ok,
        MsgBoxImage.Information);
      return false;
    }

    return true;
  }

  /// <summary>
  /// Default reports no conflict; a subclass returns true to cancel the delete.
  /// </summary>
  protected virtual Task<bool> CheckForLockConflictsOnDelete()
  {
    return Task.FromResult(false);
  }

  protected virtual Task<bool> CheckForLockConflictsOnChangeFolder()
  {
    return Task.FromResult(false);
  }

  /// <inheritdoc />
  public virtual async Task RefreshData(bool forceRefetch = false, bool showPendingChangesMessage = true)
  {
    // The busy indicator covers both this screen and the grid context while entities are reloaded.
    using (new BusyIndicator(this, GridContextCanBeBusy))
    {
      // Replaces the whole list and then refreshes fully; the showPendingChangesMessage flag is
      // not used in this implementation.
      Entities = await GetEntities(forceRefetch);
      RefreshGrid(Entities, OverviewFilter, fullRefresh: true);
    }
  }

  protected virtual Task<IList<TList>> GetEntities(bool forceRefetch = false)
  {
    return ApiClient.GetListObjects<TList>(forceRefetch: forceRefetch);
  }

  /// <inheritdoc />
  public bool CanRefreshData => true;

  /// <inheritdoc />
  public virtual async Task<IDomainObject> CreateNew(NorrorelEnums.NorrorelDomainSubType? subtype)
  {
    var vm = await CreateEditViewModel(subtype);
    vm.IsNewlyCreatedEntity = true;

    // The tab is opened before the entity is created, so the new tab appears while creation is
    // still running.
    await TabManager.OpenTab(vm, vm.DomainType);
    // A folder id of -1 is treated like no folder, so no initial folder is sent to the server.
    var folderId = CurrentFolder?.Id == -1 ? null : CurrentFolder?.Id;

    // Server-side functions run as part of creation: the initial folder only for folder-aware
    // domain objects, the sub-type name only for sub-typed ones (the name may be null).
    List<ApiFunctionWithArgument> functions = new();
    if (DomainType.DomainObjectType.Is<IHasFolderId>() && folderId != null)
    {
      functions.Add(new ApiFunctionWithArgument(NorrorelEnums.NorrorelApiFunction.SetInitialFolder, new FunctionArgument().WithInt(folderId)));
    }

    if (DomainType.DomainObjectType.Is<IHasDomainSubType>())
    {
      functions.Add(new ApiFunctionWithArgument(NorrorelEnums.NorrorelApiFunction.SetDomainSubType, new FunctionArgument().WithString(subtype?.Name)));
    }

    await vm.CreateNew(functions.ToArray());

    return vm.Entity;
  }

  /// <inheritdoc />
  public virtual bool CanCreateNew => Permissions.HasAccessCrudOrAccessFeature(DomainType, EntityPermission.Create);

  /// <inheritdoc />
  public virtual bool CanEdit => Permissions.HasAccessCrudOrAccessFeature(DomainType, EntityPermission.Update);

  async Task ICanEditEntity.EditEntity(IListObject dto, string entityPassword)
  {
    await EditEntity((TList)dto, entityPassword);
  }

  public virtual async Task EditEntity(TList listObject, string entityPassword = null)
  {
    var id = listObject.Id;

    var domainType = listObject.GetMappedDomainType();
    // A popped-out window already showing this entity is brought to front instead of opening
    // another tab.
    if (TabManager.GetPoppedOutTab(domainType.DomainObjectType, id) is IEditViewModel vm)
    {
      await TabManager.ActivatePoppedOutTab(vm);
      return;
    }

    // Id 0 never matches an existing edit tab, so such list objects always get a new edit screen.
    vm = id != 0 ?
      (IEditViewModel)TabManager.GetEditTab(domainType.DomainObjectType, id) :
      null;

    if (vm != null)
    {
      await TabManager.OpenTab(vm);
      return;
    }

    vm = await CreateEditViewModel(listObject);

    // The tab is opened first and the entity loaded into it afterwards, so a failed load has to
    // close the tab again.
    await TabManager.OpenTab(vm, domainType, id);

    try
    {
      await vm.OpenEntity(id, entityPassword);
    }
    // Norrorel security exceptions
    catch (NorrorelException ex) when (ex.Code == NorrorelEnums.NorrorelExceptionCode.Security)
    {
      NorrorelTracker.TrackException(ex);
      DialogProvider.ShowMessageBox(vm, ex.DescriptionToken, ex.MessageToken, MsgBoxButton.Ok, MsgBoxImage.Warning);

      await vm.TryCloseAsync();
    }
  }

  public virtual async Task OpenViewMode(TList listObject, string entityPassword = null)
  {
    var id = listObject.Id;

    var vm = await CreateViewModeViewModel(listObject);

    await TabManager.OpenTab(vm, listObject.GetMappedDomainType(), id);
    try
    {
      await vm.OpenEntity(id, entityPassword);
    }
    // Norrorel security exceptions
    catch (NorrorelException ex) when (ex.Code == NorrorelEnums.NorrorelExceptionCode.Security)
    {
      NorrorelTracker.TrackException(ex);
      DialogProvider.ShowMessageBox(vm, ex.DescriptionToken, ex.MessageToken, MsgBoxButton.Ok, MsgBoxImage.Warning);

      await vm.TryCloseAsync();
    }
  }

  /// <inheritdoc />
  public virtual async Task Edit()
  {
    if (!EnsureItemsAreSelected())
    {
      return;
    }

    string entityPassword = null;
    // Every selected item with read data permission is opened in turn, so a multi-selection opens
    // several tabs.
    foreach (var listObject in _overviewGridContextAdapter.GetSelectedListObjects()
      .Where(x => Permissions.HasDataPermission(x, EntityPermission.Read))
      .ToList())
    {
      // Password-protected items are opened only when the password check returns a password; a
      // null result skips just that item.
      if ((listObject as ICanHavePassword)?.HasPassword == true)
      {
        entityPassword = await new PasswordHelper(ApplicationServices).RecursiveCheckPassword(this, listObject);

        if (entityPassword != null)
        {
          await EditEntity(listObject, entityPassword);
        }
      }
      else
      {
        await EditEntity(listObject);
      }
    }
  }

  /// <inheritdoc />
  public virtual bool CanDelete => Permissions.HasAccessCrudOrAccessFeature(DomainType, EntityPermission.Delete);

  /// <summary>
  /// Gets the list of <see cref="TList"/> entities to delete. By default, the selected items in the
  /// <see cref="INorrorelGridContext"/> are returned. Feel free to override this method.
  /// </summary>
  public virtual async Task<IList<TList>> GetEntitiesToDelete()
  {
    // Only present so the method can be async; the selection is returned as it stands.
    await Task.CompletedTask;
    return _overviewGridContextAdapter.GetSelectedListObjects();
  }

  /// <summary>
  /// Creates an instance of <see cref="DeleteConfirmationViewModel"/>. Feel free to override this
  /// method for altering its instantiation.
  /// </summary>
  /// <param name="selectedItems"></param>
  protected virtual DeleteConfirmationViewModel CreateDeleteConfirmationDialogViewModel(IEnumerable<TList> selectedItems)
  {
    return ViewModelFactory
      .CreateDeleteConfirmationDialogViewModel(DomainType, TabManager, selectedItems) as
      DeleteConfirmationViewModel;
  }

  public virtual async Task Delete()
  {
    // Guards run in order: delete access, a non-empty selection, then the subclass lock check; any
    // failing one ends the delete silently except the selection check, which shows a message.
    if (!HasAccessDelete)
    {
      return;
    }

    if (!EnsureItemsAreSelected())
    {
      return;
    }

    if (await CheckForLockConflictsOnDelete())
    {
      return;
    }

    var selectedItems = await GetEntitiesToDelete();

    if (selectedItems?.Any() == true)
    {
      try
      {
        var dlg = CreateDeleteConfirmationDialogViewModel(selectedItems);

        _isDeleteDialogOpen = true;
        // Passing true shows the dialog modally with this screen as owner; the result says whether
        // the user confirmed.
        var delete = await DialogProvider.ShowWindow(dlg, true, this);
        _isDeleteDialogOpen = false;

        if (delete)
        {
          // The dialog reports the entities it handled keyed by Id; the selected items whose Id is
          // absent from that dictionary are what OnDeleted receives.
          var entitiesToDelete = dlg.EntitiesToDeleteDict;

          var remainingItems = selectedItems
            .Where(x => !entitiesToDelete.ContainsKey(x.Id));

          await OnDeleted(remainingItems);
        }
      }
      finally
      {
        _isDeleteDialogOpen = false;
      }
    }
  }

  /// <summary>
  /// Default does nothing; subclasses receive the items left over after the dialog.
  /// </summary>
  public virtual Task OnDeleted(IEnumerable<TList> deletedItems)
  {
    return Task.CompletedTask;
  }

  // ----------------------------------- begin IHandle ------------------------------------

  public virtual async Task HandleAsync(NorrorelEnums.NorrorelWorkingDatasetKey key, CancellationToken cancellationToken)
  {
    // Only a change of the current data language triggers a reload; other dataset keys are
    // ignored.
    if (key == NorrorelEnums.NorrorelWorkingDatasetKey.CurrentDataLanguageId)
    {
      await RefreshData();
    }
  }

  public virtual Task HandleAsync(List<EntityNotification> entityNotifications, CancellationToken cancellationToken)
  {
    // Keeps notifications whose domain type maps to a list-object type with the same simple type
    // name as TList.
    var items = entityNotifications
      .Where(x => NorrorelEnums.NorrorelDomainType.GetByName(x.DomainObjectType)?.ListObjectType.Name == (typeof(TList)).Name)
      .ToList();

    if (items.Count == 0)
    {
      return Task.CompletedTask;
    }

    // Still do a full refresh if there were deleted or discarded entities.
    if (items.Any(entityNotification => RequiresFullRefresh(entityNotification)))
    {
      RefreshGrid(Entities, OverviewFilter, fullRefresh: true);
    }
    // Only refresh the actually modified items in this overview grid
    else
    {
      // Otherwise only entities whose Id appears in the batch are pushed to the grid as a partial
      // update, e.g. notifications for ids 4 and 9 with only 4 in Entities update a single row.
      var notificationIds = items.Select(x => x.EntityId).ToHashSet();
      var gridUpdateItems = Entities?.Where(entity => notificationIds.Contains(entity.Id)).ToList();

      RefreshGrid(gridUpdateItems, OverviewFilter, fullRefresh: false);
    }

    // When this client added entities itself, the first such entity is selected.
    var addedEntities = items.Where(x => x.IsSelfOriginated && x.Action == EntityAction.Add).ToList();
    if (addedEntities.Count > 0)
    {
      _overviewGridContextAdapter.SelectItem(addedEntities.First().EntityId);
    }

    if (items.Any(x => x.IsSelfOriginated))
    {
      // Re-execute the filter query so that self-originated changes (for example a released document) are shown
      FilterControlViewModel?.ExecuteQuery(false);
    }

    return Task.CompletedTask;
  }

  /// <summary>
  /// If the notification is any other than delete or discard, then it is not necassary to refresh the full grid.
  /// </summary>
  /// <returns>The boolean result is true when a full refresh of the grid is required.</returns>
  private static bool RequiresFullRefresh(EntityNotification entityNotification)
  {
    // We always require a full refresh when entities were deleted or discarded.
    return entityNotification.Action is EntityAction.Delete or
      EntityAction.Discard;
  }

  /// <summary>
  /// User-setting messages are accepted but not acted upon here.
  /// </summary>
  public Task HandleAsync(NorrorelEnums.NorrorelUserSettingKey key, CancellationToken cancellationToken)
  {
    return Task.CompletedTask;
  }
  // ----------------------------------- end IHandle ------------------------------------

  public virtual Task Copy()
  {
    return Task.CompletedTask;
  }

  /// <inheritdoc />
  public virtual bool CanCopy => SelectedItem != null && Permissions.HasAccessCrudOrAccessFeature(DomainType, EntityPermission.Create);

  /// <inheritdoc />
  public virtual async Task OpenViewMode()
  {
    if (!EnsureItemsAreSelected())
    {
      return;
    }

    string entityPassword = null;
    // Same flow as Edit, but each permitted item is opened in view mode instead of an edit tab.
    foreach (var listObject in _overviewGridContextAdapter.GetSelectedListObjects()
      .Where(x => Permissions.HasDataPermission(x, EntityPermission.Read))
      .ToList())
    {
      if ((listObject as ICanHavePassword)?.HasPassword == true)
      {
        entityPassword = await new PasswordHelper(ApplicationServices).RecursiveCheckPassword(this, listObject);

        if (entityPassword != null)
        {
          await OpenViewMode(listObject, entityPassword);
        }
      }
      else
      {
        await OpenViewMode(listObject);
      }
    }
  }

  /// <inheritdoc />
  public virtual bool CanOpenViewMode => Permissions.HasAccessCrudOrAccessFeature(DomainType, EntityPermission.Read);

  /// <summary>
  /// This property is used to determine if the view mode button will be visible in the UI.
  /// By default, this property is set to false, meaning the button is not visible unless explicitly overridden.
  /// Subclasses can override this property to return true to show the button in their implementation.
  /// </summary>
  public virtual bool IsViewModeButtonVisible => false;

  /// <summary>
  /// Both automation ids come from the display token's default text, so they change when
  /// DisplayTokenOverride is set.
  /// </summary>
  public string TabAutomationId => AutomationIdHelper.GetAutomationIdForOverviewTab(DisplayToken?.TokenDefaultValue);

  public override string AutomationId => AutomationIdHelper.GetAutomationIdForOverview(DisplayToken?.TokenDefaultValue);

  /// <summary>
  /// Exposes the conductor's Items through the Norrorel view-model interface.
  /// </summary>
  IObservableCollection<IScreen> INorrorelViewModel.Items => Items;
}
