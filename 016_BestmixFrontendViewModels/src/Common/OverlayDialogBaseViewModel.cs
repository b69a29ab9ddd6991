/*
 * Base view model for a dialog that opens one overlay record of type TEntity for a chosen customer
 * or site and shows its calculated values in a grid. OnInitialized builds the button bar, then
 * calls InitializeOverlay. That method loads the readable customer or site list, filters it by a
 * security property, picks a customer or site and asks the derived class to create or open the
 * overlay. When this succeeds, it rebuilds the grid and the folder navigation. Picking another
 * customer or site in the selector goes through SelectedEntityChanged, which offers to save
 * pending changes, closes the current overlay and opens the next one. Save, SaveAndClose and
 * CanClose share the same save prompt and server close logic.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ButtonBar;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Builders;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Common
{
    /// <summary>
    /// Derived classes provide the overlay type, the list type used to pick a customer or site, the
    /// sub-entity list shown in folder navigation, and the row type of the values grid, together
    /// with the abstract steps that open the overlay and compute its rows.
    /// </summary>
    public abstract class OverlayDialogBaseViewModel<TEntity, TListOverlay, TListSubEntity, TOverlayValue> :
        ViewModelBase, ICanSaveAndClose, IHasButtonBar, ICanHaveMultipleViews
        where TEntity : DomainObject, IOverlay
        where TListOverlay : ListObject
        where TListSubEntity : ListObject
        where TOverlayValue : OverwritableObjectWithListObjects
    {
        private bool _canViewModelBeClosed = true;
        private NorrorelUserSettingKey _dialogUserSettingKey;
        private NorrorelTranslateToken _dialogTitle;
        private bool _isViewMode;
        private bool _areMenuButtonsEnabled = true;
        private bool _isCurrentOverlayChanged;
        /// <summary>
        /// Created empty here, so CreateButtonBar can append to it without a null check.
        /// </summary>
        private NorrorelMenuItemCollection _buttons = new();
        private WindowUserSetting _windowUserSetting;
        private string _currentView;

        /// <summary>
        /// Passed unchanged as the first argument to every CreateOrOpenOverlay call in this class.
        /// </summary>
        protected readonly int _entityId;
        /// <summary>
        /// When set, it takes priority over every other source of the customer or site id and turns
        /// the selector into a read-only text field.
        /// </summary>
        private readonly int? _selectedEntityId;
        private TEntity _currentOverlay;
        private NorrorelGridField _defaultSelectedColumn;
        private List<TListSubEntity> _subEntities;
        private NorrorelDomainType _overlayDomainType;
        /// <summary>
        /// Starts empty, so bindings see a list before InitializeOverlay replaces it with the
        /// filtered server result.
        /// </summary>
        private List<TListOverlay> _cachedListObjects = new();
        private HashSet<int> _overlayEntityIdsWithUpdateRights;
        private TListOverlay _selectedEntity;
        private INorrorelFormContext _selectEntityFormContext;
        private INorrorelFormContext _customerOverlayDescriptionFormContext;
        private FolderNavigationViewModel<TListSubEntity> _subEntityFolderNavigation;
        private NorrorelGridContext<TOverlayValue> _gridContext;
        private NorrorelObservableCollection<TOverlayValue> _overlayValues;
        private WorkingDataSet _workingDataSet;

        /// <summary>
        /// Name of the security property used, together with the TEntity domain type, to filter the
        /// cached list for Read and for Update rights in InitializeOverlay.
        /// </summary>
        protected abstract string OverlaySecurityPropertyName { get; }

        /// <summary>
        /// Hook that runs last in InitializeOverlay. It runs only if an overlay was opened, because
        /// every early return in that method skips it. The default does nothing.
        /// </summary>
        protected virtual async Task OnAfterInitializeOverlay()
        {
            await Task.FromResult(true);
        }

        /// <summary>
        /// The first argument is the id passed to the constructor. The calls in this class put -1
        /// into whichever of the customer or site slots is unused. Returning false stops the caller
        /// before the grid is rebuilt. Nothing in this class assigns a non-null CurrentOverlay, so
        /// Save and CanClose depend on derived code to set it.
        /// </summary>
        protected abstract Task<bool> CreateOrOpenOverlay(int ingredientId, int customerId, int siteId);

        /// <summary>
        /// Must leave OverlayValues non-null. OnAfterEntityOpened clears it just before this call
        /// and calls FirstOrDefault on it right after.
        /// </summary>
        protected abstract Task CalculateOverlayValues();

        protected abstract NorrorelGridContext<TOverlayValue> CreateOverlayValuesGridContext();

        /// <summary>
        /// Given to FolderNavigationViewModel as its callback when the navigation is built at the
        /// end of InitializeOverlay.
        /// </summary>
        protected abstract void SubEntityFolderChanged(NorrorelTranslateToken token, IFolder folder,
            IEnumerable<int> allFoldersIds);

        /// <summary>
        /// Controls whether the Close button's command can execute (see CreateGroupedButtons).
        /// </summary>
        protected virtual bool CanViewModelBeClosed
        {
            get => _canViewModelBeClosed;
            set
            {
                if (_canViewModelBeClosed == value) return;
                _canViewModelBeClosed = value;
                OnPropertyChanged(nameof(CanViewModelBeClosed));
            }
        }

        /// <summary>
        /// Read in OnInitialized to look up the window setting, so a derived class must set it
        /// before initialization runs.
        /// </summary>
        protected NorrorelUserSettingKey DialogUserSettingKey
        {
            get => _dialogUserSettingKey;
            set
            {
                if (Equals(_dialogUserSettingKey, value)) return;
                _dialogUserSettingKey = value;
                OnPropertyChanged(nameof(DialogUserSettingKey));
            }
        }

        /// <summary>
        /// Mirrors DialogTitle, which is why the DialogTitle setter raises change notifications for
        /// both properties.
        /// </summary>
        public override NorrorelTranslateToken DisplayToken => DialogTitle;

        public NorrorelTranslateToken DialogTitle
        {
            get => _dialogTitle;
            protected set
            {
                if (Equals(_dialogTitle, value)) return;
                _dialogTitle = value;
                OnPropertyChanged(nameof(DisplayToken));
                OnPropertyChanged(nameof(DialogTitle));
            }
        }

        /// <summary>
        /// Uses the overlay entity's domain type, not the list type stored in OverlayDomainType.
        /// </summary>
        public override NorrorelImage Image => OverlayEntityDomainType.Image;

        /// <summary>
        /// Raises CanSave as well, because CanSave depends on this flag.
        /// </summary>
        public bool IsViewMode
        {
            get => _isViewMode;
            set
            {
                if (_isViewMode == value) return;
                _isViewMode = value;
                OnPropertyChanged(nameof(CanSave));
                OnPropertyChanged(nameof(IsViewMode));
            }
        }

        public bool AreMenuButtonsEnabled
        {
            get => _areMenuButtonsEnabled;
            set
            {
                if (_areMenuButtonsEnabled == value) return;
                _areMenuButtonsEnabled = value;
                OnPropertyChanged(nameof(CanSave));
                OnPropertyChanged(nameof(AreMenuButtonsEnabled));
            }
        }

        /// <summary>
        /// All four conditions must hold. With no overlay open, no data Update permission on it,
        /// view mode on, or menu buttons disabled, saving is unavailable.
        /// </summary>
        public bool CanSave => CurrentOverlay != null &&
                               Permissions.HasDataPermission(CurrentOverlay, EntityPermission.Update) &&
                               !IsViewMode && AreMenuButtonsEnabled;

        /// <summary>
        /// Set after a save in Save, in CanClose and in SelectedEntityChanged.
        /// </summary>
        public bool IsCurrentOverlayChanged
        {
            get => _isCurrentOverlayChanged;
            set
            {
                if (_isCurrentOverlayChanged == value) return;
                _isCurrentOverlayChanged = value;
                OnPropertyChanged(nameof(IsCurrentOverlayChanged));
            }
        }

        public NorrorelMenuItemCollection Buttons
        {
            get => _buttons;
            set
            {
                if (Equals(_buttons, value)) return;
                _buttons = value;
                OnPropertyChanged(nameof(Buttons));
            }
        }

        public string ButtonBarAutomationID => AutomationIdHelper.GetAutomationIdForToolBar(NorrorelTranslateToken.Navigation_Details);

        /// <summary>
        /// Loads every TListSubEntity without a filter. It is awaited inside InitializeOverlay
        /// before SubEntities is handed to the folder navigation.
        /// </summary>
        protected virtual async Task FillSubEntities()
        {
            var subEntities = await ApiClient.GetListObjects<TListSubEntity>();
            SubEntities = subEntities.ToList();
        }

        public WindowUserSetting WindowUserSetting
        {
            get => _windowUserSetting;
            protected set
            {
                if (Equals(_windowUserSetting, value)) return;
                _windowUserSetting = value;
                OnPropertyChanged(nameof(WindowUserSetting));
            }
        }

        public string CurrentView
        {
            get => _currentView;
            set
            {
                if (string.Equals(_currentView, value)) return;
                _currentView = value;
                OnPropertyChanged(nameof(CurrentView));
            }
        }

        /// <summary>
        /// Exposes the base class Views dictionary through the interface.
        /// </summary>
        IDictionary<object, object> ICanHaveMultipleViews.Views => Views;

        public TEntity CurrentOverlay
        {
            get => _currentOverlay;
            set
            {
                if (Equals(_currentOverlay, value)) return;
                _currentOverlay = value;
                OnPropertyChanged(nameof(CanSave));
                OnPropertyChanged(nameof(CurrentOverlay));
            }
        }

        protected NorrorelGridField DefaultSelectedColumn
        {
            get => _defaultSelectedColumn;
            set
            {
                if (Equals(_defaultSelectedColumn, value)) return;
                _defaultSelectedColumn = value;
                OnPropertyChanged(nameof(DefaultSelectedColumn));
            }
        }

        protected List<TListSubEntity> SubEntities
        {
            get => _subEntities;
            set
            {
                if (Equals(_subEntities, value)) return;
                _subEntities = value;
                OnPropertyChanged(nameof(SubEntities));
            }
        }

        /// <summary>
        /// Derived from TEntity. OverlayDomainType, by contrast, comes from TListOverlay.
        /// </summary>
        public NorrorelDomainType OverlayEntityDomainType => NorrorelDomainType.GetByType<TEntity>();

        /// <summary>
        /// Also raises ShowFormulaCustomerView, which reads this value.
        /// </summary>
        public NorrorelDomainType OverlayDomainType
        {
            get => _overlayDomainType;
            set
            {
                if (Equals(_overlayDomainType, value)) return;
                _overlayDomainType = value;
                OnPropertyChanged(nameof(ShowFormulaCustomerView));
                OnPropertyChanged(nameof(OverlayDomainType));
            }
        }

        public List<TListOverlay> CachedListObjects
        {
            get => _cachedListObjects;
            set
            {
                if (Equals(_cachedListObjects, value)) return;
                _cachedListObjects = value;
                OnPropertyChanged(nameof(CachedListObjects));
            }
        }

        /// <summary>
        /// Holds the ids of cached list objects that also pass the Update security filter. It is a
        /// subset of the ids in CachedListObjects.
        /// </summary>
        public HashSet<int> OverlayEntityIdsWithUpdateRights
        {
            get => _overlayEntityIdsWithUpdateRights;
            set
            {
                if (Equals(_overlayEntityIdsWithUpdateRights, value)) return;
                _overlayEntityIdsWithUpdateRights = value;
                OnPropertyChanged(nameof(OverlayEntityIdsWithUpdateRights));
            }
        }

        public TListOverlay SelectedEntity
        {
            get => _selectedEntity;
            set
            {
                if (Equals(_selectedEntity, value)) return;
                _selectedEntity = value;
                OnPropertyChanged(nameof(SelectedEntity));
            }
        }

        public INorrorelFormContext SelectEntityFormContext
        {
            get => _selectEntityFormContext;
            set
            {
                if (Equals(_selectEntityFormContext, value)) return;
                _selectEntityFormContext = value;
                OnPropertyChanged(nameof(SelectEntityFormContext));
            }
        }

        public INorrorelFormContext CustomerOverlayDescriptionFormContext
        {
            get => _customerOverlayDescriptionFormContext;
            set
            {
                if (Equals(_customerOverlayDescriptionFormContext, value)) return;
                _customerOverlayDescriptionFormContext = value;
                OnPropertyChanged(nameof(CustomerOverlayDescriptionFormContext));
            }
        }

        public FolderNavigationViewModel<TListSubEntity> SubEntityFolderNavigation
        {
            get => _subEntityFolderNavigation;
            set
            {
                if (Equals(_subEntityFolderNavigation, value)) return;
                _subEntityFolderNavigation = value;
                OnPropertyChanged(nameof(SubEntityFolderNavigation));
            }
        }

        public NorrorelGridContext<TOverlayValue> GridContext
        {
            get => _gridContext;
            set
            {
                if (Equals(_gridContext, value)) return;
                _gridContext = value;
                OnPropertyChanged(nameof(GridContext));
            }
        }

        public NorrorelObservableCollection<TOverlayValue> OverlayValues
        {
            get => _overlayValues;
            set
            {
                if (Equals(_overlayValues, value)) return;
                _overlayValues = value;
                OnPropertyChanged(nameof(OverlayValues));
            }
        }

        /// <summary>
        /// True only when the list type is the customer domain type and a selected id was passed to
        /// the constructor. This reads OverlayDomainType.Name, so it needs OverlayDomainType to be
        /// set.
        /// </summary>
        public bool ShowFormulaCustomerView => OverlayDomainType.Name == BestmixDomainType.Customer.Name && _selectedEntityId.HasValue;

        protected WorkingDataSet WorkingDataSet
        {
            get => _workingDataSet;
            set
            {
                if (Equals(_workingDataSet, value)) return;
                _workingDataSet = value;
                OnPropertyChanged(nameof(WorkingDataSet));
            }
        }

        /// <summary>
        /// The order matters here: OverlayDomainType must be assigned before CurrentView, because
        /// ShowFormulaCustomerView dereferences it.
        /// </summary>
        protected OverlayDialogBaseViewModel(int entityId, int? selectedEntityId = null)
        {
            _entityId = entityId;
            _selectedEntityId = selectedEntityId;
            OverlayDomainType = NorrorelDomainType.GetByType<TListOverlay>();

            CurrentView = ShowFormulaCustomerView ? EIngredientOverlayDialogView.FormulaCustomerView.ToString() : EIngredientOverlayDialogView.DefaultView.ToString();
        }

        /// <summary>
        /// The wait cursor and busy indicator cover the whole sequence and are disposed even if a
        /// step throws.
        /// </summary>
        public override async Task OnInitialized()
        {
            using (WaitCursor.CreateWaitCursor())
            {
                using (new BusyIndicator(this))
                {
                    await base.OnInitialized();

                    CreateButtonBar();

                    WindowUserSetting =
                        UserSettingsService.Controls.GetOrCreateUserSettingForWindow(DialogUserSettingKey, 1400,
                            700);

                    // Runs after the button bar exists, so a failed or aborted overlay open still
                    // leaves a dialog that can be closed.
                    await InitializeOverlay(_entityId);
                }
            }
        }

        /// <summary>
        /// Rebuilds the values grid after an overlay has been opened. The old grid's FixedFilter is
        /// kept and moved onto the new context, so a filter the user applied survives switching
        /// customer or site. The first row and DefaultSelectedColumn become the initial selection.
        /// </summary>
        protected async Task OnAfterEntityOpened()
        {
            OverlayValues = null;
            await CalculateOverlayValues();

            NorrorelFilter<TOverlayValue> filter;
            if (GridContext != null)
            {
                filter = GridContext.FixedFilter;
            }
            else
            {
                filter = null;
            }

            // The new context replaces the old one, instead of the old one being updated.
            GridContext = CreateOverlayValuesGridContext();
            GridContext.FixedFilter = filter;
            GridContext.SelectedItem = OverlayValues.FirstOrDefault();
            GridContext.SelectedColumn = DefaultSelectedColumn;
        }

        /// <summary>
        /// Order: new working data set, read-filtered list, Update id set, sub-entities, selector,
        /// overlay open, grid, folder navigation, hook. If no customer or site id can be found, or
        /// CreateOrOpenOverlay fails, the method returns early. In that case the grid,
        /// SubEntityFolderNavigation and the hook are left untouched.
        /// </summary>
        public async Task InitializeOverlay(int entityId)
        {
            WorkingDataSet = new(ClientContext);

            // The server is asked only for list objects with read permission. The results are then
            // filtered again on the client by the overlay's security property.
            var filter = new ApiFilter { { nameof(ListObject.HasReadPermission), "True" } };
            var listObjects = await ApiClient.GetListObjects<TListOverlay>(filter);
            var cachedListObjects = listObjects.ToList();

            CachedListObjects = Permissions.FilterForGivenDomainTypeSecurityProperty(cachedListObjects, OverlayEntityDomainType,
                OverlaySecurityPropertyName, EntityPermission.Read);

            var postSecurityFilteredListObjects = Permissions.FilterForGivenDomainTypeSecurityProperty(CachedListObjects,
                OverlayEntityDomainType, OverlaySecurityPropertyName, EntityPermission.Update);

            OverlayEntityIdsWithUpdateRights =
                postSecurityFilteredListObjects.Select(x => x.Id).ToHashSet();

            await FillSubEntities();

            // In the formula customer view, no selector form is created.
            if (!ShowFormulaCustomerView) CreateAndSetSelectEntityFormContext();

            // The customer and site branches choose the id the same way. First comes the
            // constructor's selected id. Next comes the working data set's id, unless it is -1 or
            // -2. Last comes the first cached entry whose id is neither -1 nor -2. Example: no
            // selected id, WorkingDataSet.CustomerId is -2, cached ids are -1, 7, 9. The customer
            // id becomes 7, and CreateOrOpenOverlay(entityId, 7, -1) is called.
            if (OverlayDomainType.Name == BestmixDomainType.Customer.Name)
            {
                var siteId = -1;
                int? customerId;
                if (_selectedEntityId is { }) customerId = _selectedEntityId;
                else if (WorkingDataSet.CustomerId != -1 && WorkingDataSet.CustomerId != -2)
                    customerId = WorkingDataSet.CustomerId;
                else customerId = CachedListObjects.FirstOrDefault(x => x.Id != -1 && x.Id != -2)?.Id;

                if (customerId is null) return;

                // SingleOrDefault gives null if the id is not in the cached list and throws if it
                // appears more than once.
                SelectedEntity = CachedListObjects.SingleOrDefault(x => x.Id == customerId);

                var success = await CreateOrOpenOverlay(entityId, customerId.Value, siteId);

                if (!success) return;
            }
            else
            {
                // In the site branch, the customer slot is fixed at -1. In the customer branch,
                // the site slot is fixed at -1.
                var customerId = -1;
                int? siteId;
                if (_selectedEntityId is { }) siteId = _selectedEntityId;
                else if (WorkingDataSet.SiteId != -1 && WorkingDataSet.SiteId != -2)
                    siteId = WorkingDataSet.SiteId;
                else siteId = CachedListObjects.FirstOrDefault(x => x.Id != -1 && x.Id != -2)?.Id;

                if (siteId is null) return;

                SelectedEntity = CachedListObjects.SingleOrDefault(x => x.Id == siteId);

                var success = await CreateOrOpenOverlay(entityId, customerId, siteId.Value);

                if (!success) return;
            }

            await OnAfterEntityOpened();

            // Built only after a successful open, from the SubEntities loaded earlier in this
            // method.
            SubEntityFolderNavigation = new FolderNavigationViewModel<TListSubEntity>(
                SubEntities, SubEntityFolderChanged);

            await OnAfterInitializeOverlay();
        }

        private void CreateButtonBar()
        {
            // Appends to the existing collection, so it should run only once. OnInitialized is
            // where it is called.
            Buttons.AddRange(CreateGroupedButtons().GetJoinedGroupCollections());
        }

        /// <summary>
        /// Overridable. The base puts save-and-close, save and close buttons into group 10, and
        /// GetJoinedGroupCollections flattens the groups into Buttons.
        /// </summary>
        protected virtual NorrorelMenuItemGroupCollection CreateGroupedButtons()
        {
            var result = new NorrorelMenuItemGroupCollection();

            result.AddToSpecificGroup(10,
                ButtonBuilder.CreateSaveCloseButton(this, () => true, 10));

            result.AddToSpecificGroup(10,
                ButtonBuilder.CreateSaveButton(this, () => true, 20));

            // The close command calls TryCloseAsync, which runs through CanClose. It has a Ctrl+F4
            // shortcut and can execute only while CanViewModelBeClosed is true.
            result.AddToSpecificGroup(10,
                new NorrorelMenuButton(NorrorelTranslateToken.Button_Close, NorrorelImage.Close,
                    CommandBuilder.CreateAsync(async () => await TryCloseAsync(), () => CanViewModelBeClosed,
                        System.Windows.Input.Key.F4, System.Windows.Input.ModifierKeys.Control), () => true, 50));

            return result;
        }

        /// <summary>
        /// Public so it can be called again to rebuild the selector, for example after
        /// CachedListObjects changes.
        /// </summary>
        public void CreateAndSetSelectEntityFormContext()
        {
            var selectEntityFormContext = new NorrorelFormContext<OverlayDialogBaseViewModel<TEntity, TListOverlay, TListSubEntity, TOverlayValue>>();

            // With a constructor-selected id, the customer or site is fixed, so only a read-only
            // text field is shown.
            if (_selectedEntityId is { })
            {
                selectEntityFormContext.AddFieldText(OverlayDomainType.TranslateToken, v => v.SelectedEntity, DisplayWidth.Medium)
                    .WithIsReadOnly();
            }
            else
            {
                var newSelectedValueFilter =
                    new NorrorelFilter<TListOverlay>(x => x.Id, NorrorelFilterOperator.EqualsV, -1);
                // Only edits made by the user trigger SelectedEntityChanged. Assigning
                // SelectedEntity in code does not.
                selectEntityFormContext.AddFieldLookupedit(OverlayDomainType.TranslateToken, v => v.SelectedEntity,
                    GridContextBuilder.CreateLookupEditContext(CachedListObjects, filter: newSelectedValueFilter), DisplayWidth.Medium,
                    onFieldUserEdited: SelectedEntityChanged)
                    .WithHideClear();
            }

            // The form binds its field expressions to this view model, so the field reads and
            // writes SelectedEntity.
            selectEntityFormContext.DynamicEntity = () => this;

            SelectEntityFormContext = selectEntityFormContext;
        }

        /// <summary>
        /// Runs when the user picks a customer or site. A null pick, or a pick with id -1, is
        /// rejected. Otherwise pending changes are offered for saving, the current overlay is
        /// closed on the server, and the overlay for the new pick is opened. Cancelling the prompt
        /// keeps the old pick.
        /// </summary>
        protected virtual async Task SelectedEntityChanged(TListOverlay arg)
        {
            if (arg == null || arg.Id == -1)
            {
                // The setter ignores equal values. Clearing SelectedEntity and then restoring it
                // forces two change notifications, so the bound lookup shows the previous pick
                // again instead of the rejected one.
                var selectedEntity = SelectedEntity;

                SelectedEntity = null;
                SelectedEntity = selectedEntity;
                return;
            }

            // Passing true tells derived overrides this run is for a selection change, not a save.
            // It runs before HasChanges, so overrides can push edits into the overlay first.
            await OnBeforeSaveExecuteActions(true);

            if (CurrentOverlay != null)
            {
                if (ApiClient.HasChanges(CurrentOverlay))
                {
                    var messageBoxResult = DialogProvider.ShowMessageBox(this,
                        NorrorelTranslateToken.MsgBox_SavePendingChanges_Default,
                        NorrorelTranslateToken.MsgBox_SavePendingChangesTitle,
                        MsgBoxButton.YesNoCancel, MsgBoxImage.Question);

                    // A true result saves. A null result (cancel) restores the old pick and stops.
                    // Any other result continues without saving, so the unsaved changes are
                    // dropped when the overlay is closed below.
                    if (messageBoxResult == true)
                    {
                        using (WaitCursor.CreateWaitCursor())
                        {
                            using (new BusyIndicator(this))
                            {
                                await ApiClient.Save(CurrentOverlay);
                            }
                        }

                        IsCurrentOverlayChanged = !IsViewMode;
                    }
                    else if (messageBoxResult == null)
                    {
                        var selectedEntity = SelectedEntity;

                        SelectedEntity = null;
                        SelectedEntity = selectedEntity;
                        return;
                    }
                }
            }

            using (WaitCursor.CreateWaitCursor())
            {
                using (new BusyIndicator(this))
                {
                    if (CurrentOverlay != null)
                    {
                        await ApiClient.Close(CurrentOverlay);
                    }

                    // SelectedEntity is assigned before the open. If the open fails, the new pick
                    // stays selected even though no overlay is shown.
                    SelectedEntity = arg;

                    bool success;
                    // The runtime list type decides which slot gets the id. A customer fills the
                    // customer slot and a site fills the site slot, with -1 in the other. Any
                    // other list type throws.
                    if (arg is ListCustomer)
                    {
                        success = await CreateOrOpenOverlay(_entityId, arg.Id, -1);
                    }
                    else if (arg is ListSite)
                    {
                        success = await CreateOrOpenOverlay(_entityId, -1, arg.Id);
                    }
                    else
                    {
                        throw new NorrorelException(NorrorelExceptionCode.DomainException, "Domain type not compatible for overlays");
                    }

                    // Clearing both properties removes the previous overlay's values from the grid
                    // and makes CanSave false.
                    if (!success)
                    {
                        CurrentOverlay = null;
                        OverlayValues = null;
                        return;
                    }

                    await OnAfterEntityOpened();
                }
            }
        }

        public async Task SaveAndClose()
        {
            // The dialog closes only if Save reports success. The base Save always returns true,
            // but overrides may return false to keep the dialog open.
            if (await Save()) await TryCloseAsync();
        }

        /// <summary>
        /// Extension point that runs before every save or change check in this class. The flag is
        /// true only when it is called from SelectedEntityChanged.
        /// </summary>
        public virtual Task OnBeforeSaveExecuteActions(bool onSelectionChanged = false)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Saves CurrentOverlay without checking whether it is null or has changes, and marks the
        /// overlay as changed.
        /// </summary>
        public virtual async Task<bool> Save()
        {
            await OnBeforeSaveExecuteActions();

            using (WaitCursor.CreateWaitCursor())
            {
                using (new BusyIndicator(this))
                {
                    await ApiClient.Save(CurrentOverlay);
                    IsCurrentOverlayChanged = true;
                    return true;
                }
            }
        }

        /// <summary>
        /// Returns true at once when no overlay is open. Otherwise it offers to save pending
        /// changes. Cancel returns false and keeps the dialog open. After yes or no, the overlay is
        /// closed on the server before true is returned.
        /// </summary>
        public override async Task<bool> CanClose()
        {
            if (CurrentOverlay == null) return true;

            await OnBeforeSaveExecuteActions();

            if (ApiClient.HasChanges(CurrentOverlay))
            {
                var messageBoxResult = DialogProvider.ShowMessageBox(this,
                    NorrorelTranslateToken.MsgBox_SavePendingChanges_Default,
                    NorrorelTranslateToken.MsgBox_SavePendingChangesTitle,
                    MsgBoxButton.YesNoCancel, MsgBoxImage.Question);

                if (messageBoxResult == true)
                {
                    using (WaitCursor.CreateWaitCursor())
                    {
                        using (new BusyIndicator(this))
                        {
                            await ApiClient.Save(CurrentOverlay);
                        }
                    }

                    IsCurrentOverlayChanged = true;
                }
                else if (messageBoxResult == null)
                    return false;
            }

            using (WaitCursor.CreateWaitCursor())
            {
                using (new BusyIndicator(this))
                {
                    await ApiClient.Close(CurrentOverlay);
                    return true;
                }
            }
        }
    }
}
