/*
 * Abstract base for an edit tab that hosts one domain entity of type T, handling its creation,
 * opening, closing, saving and refreshing. The public operations run the virtual lifecycle hooks
 * in a fixed order, and after each hook the matching hook of every EditViewModelPartBase<T> child.
 * Entity and IsNewlyCreatedEntity are pushed down to each IEditViewModelPart held in Items
 * whenever they change. Syncroot, a one-slot semaphore, together with the IsEntityOpening and
 * IsEntityClosing flags, keeps an open from overlapping another open or a close. OnInitialized
 * must run before the first open, because it creates the tab validator, user settings, button bar,
 * navigation and header form. Incoming entity and working-dataset notifications are filtered to
 * this entity and turned into warnings or re-application of data.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Caliburn.Micro;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Norrorel.Framework.Validation;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Navigation;
using Norrorel.Framework.Frontend.Interfaces.ButtonBar;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Frontend.ViewModels.Validation;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Helpers;

namespace Norrorel.Framework.Frontend.ViewModels.Base
{
    /// <summary>
    /// Generic edit screen base; T is the domain object edited, and it also fixes the user-setting
    /// keys, the domain type and the list-object type used for refresh.
    /// </summary>
    public abstract class EditViewModelBase<T>
        : ViewModelBase,
            IEditViewModel,
            IManagesEntity,
            IHasEntity<T>,
            IHandle<EntityNotification>,
            IHandle<NorrorelWorkingDatasetKey>,
            IHasAccessProperties,
            ICanEditEntity
        where T : class, IDomainObject {
        
        #region Lifecycle and Publics


        /// <summary>
        /// Backing field for the flag that marks a running open sequence.
        /// </summary>
        private bool _isEntityOpening;

        /// <summary>
        /// True from the start of the open hooks until the fetch and the after-open hooks finish.
        /// It is reset in a finally block, so it is cleared even when the fetch fails.
        /// OpenEntityUsingFetcher polls it before starting a new open.
        /// </summary>
        protected bool IsEntityOpening
        {
            get => _isEntityOpening;
            private set {
                _isEntityOpening = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Backing field for the flag that marks a running API close.
        /// </summary>
        private bool _isEntityClosing;

        /// <summary>
        /// True only while CloseEntity runs the API close and the after-close hooks. CloseEntity
        /// checks it to avoid closing twice, and OpenEntityUsingFetcher waits while it is set.
        /// </summary>
        protected bool IsEntityClosing
        {
            get => _isEntityClosing;
            private set {
                _isEntityClosing = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Keys depend only on T, so every edit view of the same domain type shares one dock, grid
        /// layout and window setting.
        /// </summary>
        protected NorrorelUserSettingKey DockUserSettingKey
            => NorrorelUserSettingKey.GetOrCreateKeyForEditDock<T>();


        protected NorrorelUserSettingKey GridLayoutUserSettingKey
            => NorrorelUserSettingKey.GetOrCreateKeyForEditGridLayout<T>();

        protected NorrorelUserSettingKey WindowUserSettingKey
            => NorrorelUserSettingKey.GetOrCreateKeyForEditWindow<T>();

        private IValidator _validator;

        /// <summary>
        /// Replacing the validator first unsubscribes the old one. The new one is subscribed only
        /// if an entity is already loaded; the Entity setter does not subscribe it later.
        /// </summary>
        public IValidator Validator {
            get => _validator;
            protected set {
                _validator?.Unsubscribe();
                _validator = value;

                OnPropertyChanged();

                if (Entity is not null)
                    _validator?.Subscribe(Entity);
            }
        }

        /// <summary>
        /// Created lazily in OnInitialized, CreateNew or OpenEntityUsingFetcher, whichever runs
        /// first.
        /// </summary>
        private TabValidator<T> _tabValidator;

        protected TabValidator<T> TabValidator
        {
            get => _tabValidator;
            set {
                _tabValidator = value;
                OnPropertyChanged();
            }
        }

        private bool _isNewlyCreatedEntity;

        /// <summary>
        /// Set to true by CreateNew and to false after a successful Save. The value is copied to
        /// every IEditViewModelPart in Items, so the parts can switch between create and edit
        /// behaviour.
        /// </summary>
        public bool IsNewlyCreatedEntity
        {
            get => _isNewlyCreatedEntity;
            set {
                _isNewlyCreatedEntity = value;
                // AllowChangeCode and the state title both read this flag, so their bindings must
                // be refreshed too.
                OnPropertyChanged(nameof(AllowChangeCode));
                OnPropertyChanged(nameof(DisplayTokenWithEntityState));
                OnPropertyChanged();

                if (Items is null) return;
                Items.OfType<IEditViewModelPart>().ForEach(vm => vm.IsNewlyCreatedEntity = value);
            }
        }

        private T _entity;

        /// <summary>
        /// Raises change notifications for every computed property that reads the entity, then
        /// hands the new value, including null after a close, to each IEditViewModelPart in Items.
        /// </summary>
        public T Entity
        {
            get => _entity;
            set {
                _entity = value;
                OnPropertyChanged(nameof(HasAccessCreate));
                OnPropertyChanged(nameof(HasAccessSave));
                OnPropertyChanged(nameof(HasAccessRead));
                OnPropertyChanged(nameof(DisplayTokenWithEntityState));
                OnPropertyChanged(nameof(HasAccessUpdate));
                OnPropertyChanged(nameof(HasAccessDelete));
                OnPropertyChanged(nameof(DisplayToken));
                OnPropertyChanged(nameof(DetailLine));
                OnPropertyChanged(nameof(DisplayTokenWithEntityStateForCreate));
                OnPropertyChanged(nameof(DisplayTokenWithEntityStateForUpdate));
                OnPropertyChanged(nameof(DisplayTokenWithEntityStateForRead));
                OnPropertyChanged(nameof(HasValidationErrors));
                OnPropertyChanged(nameof(ValidationErrors));
                OnPropertyChanged(nameof(TabAutomationId));
                OnPropertyChanged();

                // Items may still be null during construction, before any parts exist.
                if (Items is null) return;
                Items.OfType<IEditViewModelPart>().ForEach(vm => vm.UpdateEntity(value));
            }
        }
        /// <summary>
        /// Exposes the typed entity through the non-generic interface.
        /// </summary>
        IDomainObject IHasEntity.Entity => Entity;

        private NorrorelMenuItemCollection _buttons;

        public NorrorelMenuItemCollection Buttons
        {
            get => _buttons;
            set {
                _buttons = value;
                OnPropertyChanged();
            }
        }

        public string ButtonBarAutomationID { get => AutomationIdHelper.GetAutomationIdForToolBar(NorrorelTranslateToken.Navigation_Details); }


        private IUserSetting _dockControlUserSettings;
        public IUserSetting DockControlUserSettings
        {
            get => _dockControlUserSettings;
            set {
                _dockControlUserSettings = value;
                OnPropertyChanged();
            }
        }

        private IUserSetting _gridLayoutUserSettings;

        public IUserSetting GridLayoutUserSettings
        {
            get => _gridLayoutUserSettings;
            set {
                _gridLayoutUserSettings = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Resolved from T on every call; the image and automation ids are derived from it.
        /// </summary>
        public NorrorelDomainType DomainType => NorrorelDomainType.GetByType<T>();

        public override NorrorelImage Image => DomainType.Image;
        public override bool IsDetailScreen => true;

        private bool _isViewMode;

        public bool IsViewMode
        {
            get => _isViewMode;
            set {
                _isViewMode = value;
                OnPropertyChanged(nameof(AllowChangeCode));
                OnPropertyChanged(nameof(CanSave));
                OnPropertyChanged(nameof(DisplayTokenWithEntityState));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Codes are editable only on an already saved entity, with the global permission, outside
        /// view mode. For example, a new entity gives false even if the permission is granted.
        /// </summary>
        public virtual bool AllowChangeCode => !IsNewlyCreatedEntity && ClientContext.Permissions.AllowChangingCodesOfItems && !IsViewMode;

        private WindowUserSetting _windowUserSetting;

        public WindowUserSetting WindowUserSetting
        {
            get => _windowUserSetting;
            protected set {
                _windowUserSetting = value;
                OnPropertyChanged();
            }
        }

        private INorrorelViewModel _wrapperParent;

        public INorrorelViewModel WrapperParent
        {
            get => _wrapperParent;
            set {
                _wrapperParent = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Checks Create permission on the type.
        /// </summary>
        public bool HasAccessCreateForDomainType
            => Permissions.HasPermissionForGivenDomainType(DomainType, EntityPermission.Create);

        /// <summary>
        /// The per-entity checks pass the current Entity, which is null while loading, to the
        /// permission service.
        /// </summary>
        public virtual bool HasAccessCreate
            => Permissions.HasDataPermission(Entity, EntityPermission.Create);

        public virtual bool HasAccessRead
            => Permissions.HasDataPermission(Entity, EntityPermission.Read);

        public virtual bool HasAccessUpdate
            => Permissions.HasDataPermission(Entity, EntityPermission.Update);

        public virtual bool HasAccessDelete
            => Permissions.HasDataPermission(Entity, EntityPermission.Delete);

        /// <summary>
        /// Saving a new entity needs Create permission, saving an existing one needs Update. When
        /// Entity is null this falls back to the Update check.
        /// </summary>
        public virtual bool HasAccessSave
            => Entity?.IsNew == true ? HasAccessCreate : HasAccessUpdate;

        public virtual bool HasAccessSaveAs => true;

        public virtual bool HasAccessClose => true;


        /// <summary>
        /// Re-raises change notifications for all access properties, so buttons bound to them
        /// re-evaluate after permissions change.
        /// </summary>
        public virtual void NotifyHasAccessProperties() {
            NotifyOfPropertyChange(nameof(HasAccessRead));
            NotifyOfPropertyChange(nameof(HasAccessUpdate));
            NotifyOfPropertyChange(nameof(HasAccessCreate));
            NotifyOfPropertyChange(nameof(HasAccessDelete));

            NotifyOfPropertyChange(nameof(HasAccessSave));
            NotifyOfPropertyChange(nameof(HasAccessSaveAs));
            NotifyOfPropertyChange(nameof(HasAccessClose));
        }
        private NorrorelNavigationItemCollection _navigationItems;

        public NorrorelNavigationItemCollection NavigationItems
        {
            get => _navigationItems;
            set {
                _navigationItems = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Subclasses return false to suppress the header form; the HeaderFormContext setter
        /// enforces this.
        /// </summary>
        public virtual bool ShouldBuildEntityHeaderForm => true;

        INorrorelFormContext IHasHeaderFormContext.HeaderFormContext => HeaderFormContext;

        private NorrorelFormContext<T> _headerFormContext;

        public NorrorelFormContext<T> HeaderFormContext {
            get => _headerFormContext;
            set {
                // Only a non-null value is rejected, so clearing the header form is still allowed
                // when the flag is false.
                if (ShouldBuildEntityHeaderForm == false && value is not null)
                    throw new NorrorelException(NorrorelExceptionCode.ToRefactor,
                        "Tried to set the headerform while " + nameof(ShouldBuildEntityHeaderForm) + " is overridden to false.");

                _headerFormContext = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(HeaderFormContext));
            }
        }
        #endregion


        #region Lifecycle virtuals
        public virtual Task OnBeforeEntityOpen() {//called when an instance of this viewmodel is created because we are going to open an entity
            return Task.CompletedTask;
        }

        public virtual Task OnWhileEntityOpen(int entityId) { //called while we wait for the api to retrieve the requested entity
            return Task.CompletedTask;
        }

        /// <summary>
        /// Hooks FieldErrors so that tabs are revalidated when an error disappears. Then it
        /// installs a fresh validator with default rules; the Validator setter unsubscribes the
        /// previous one.
        /// </summary>
        public virtual async Task OnAfterEntityOpened() {//called after the api has retrieved the requested entity
            if (Entity is IHasFieldErrors hasFieldErrors && hasFieldErrors.FieldErrors is not null)
                hasFieldErrors.FieldErrors.CollectionChanged += FieldErrorsChanged;

            Validator = new Validator<T>(this).AddDefaultRules();
        }

        public virtual Task OnBeforeEntityClosed() {//called when an instance of this viewmodel is about to be closed because we need to close the linked entity
            return Task.CompletedTask;
        }

        public virtual Task OnAfterEntityClosed() {//called after the entity has been closed and viewmodel will be cut off
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs after a successful API save, before the parts' AfterEntitySave.
        /// </summary>
        public virtual Task OnAfterEntitySaved() {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Reacts only to removals from the error collection, revalidating all tabs; additions are
        /// ignored.
        /// </summary>
        private async void FieldErrorsChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (e.Action is not NotifyCollectionChangedAction.Remove) return;
            await TabValidator.ValidateAllTabs(true);
        }

        /// <summary>
        /// Parts that have no entity yet receive the current one, parts that already have one keep
        /// it, and every part gets the current new-entity flag before being appended to Items.
        /// </summary>
        protected void AddEditViewModelParts(params ICollection<IEditViewModelPart> editViewModelParts) {
            foreach (var dockVm in editViewModelParts) {
                if (dockVm.Entity is null && Entity is not null) {
                    dockVm.UpdateEntity(Entity);
                }

                dockVm.IsNewlyCreatedEntity = IsNewlyCreatedEntity;
            }
            Items.AddRange(editViewModelParts);
        }

        /// <summary>
        /// Same preparation as AddEditViewModelParts, but the part is inserted at the given
        /// position in Items.
        /// </summary>
        protected void InsertEditViewModelPart(IEditViewModelPart editViewModelPart, int index) {
            if (editViewModelPart.Entity is null && Entity is not null) {
                editViewModelPart.UpdateEntity(Entity);
            }
            editViewModelPart.IsNewlyCreatedEntity = IsNewlyCreatedEntity;
            
            Items.Insert(index, editViewModelPart);
        }

        /// <summary>
        /// Removes the parts from Items without clearing their entity.
        /// </summary>
        protected void RemoveEditViewModelParts(params ICollection<IEditViewModelPart> editViewModelParts) {
            Items.RemoveRange(editViewModelParts);
        }

        protected void ClearEditViewModelParts() {
            Items.Clear();
        }

        /// <summary>
        /// Only EditViewModelPartBase&lt;T&gt; children receive the lifecycle hooks. Parts that
        /// implement just IEditViewModelPart get entity and flag updates, but not these calls. An
        /// empty list is returned when Items is null.
        /// </summary>
        protected IEnumerable<EditViewModelPartBase<T>> EditViewModelParts {
            get => Items?.OfType<EditViewModelPartBase<T>>() ?? new List<EditViewModelPartBase<T>>();
        }

        /// <summary>
        /// The window setting defaults to 800 by 600 when no stored setting exists yet.
        /// </summary>
        protected virtual void CreateWindowAndDockUserSettings() {
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(WindowUserSettingKey, 800, 600);
            DockControlUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(DockUserSettingKey);
            GridLayoutUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(GridLayoutUserSettingKey);
        }

        /// <summary>
        /// Order matters: the settings, buttons and navigation must exist before the view binds to
        /// them, and the header form is built last because it may use the rest.
        /// </summary>
        public override async Task OnInitialized() {
            await base.OnInitialized();

            TabValidator ??= new TabValidator<T>(this);

            CreateWindowAndDockUserSettings();
            Buttons = await CreateButtonCollection();
            NavigationItems = await CreateNavigationItems();

            if (ShouldBuildEntityHeaderForm)
                HeaderFormContext = await CreateHeaderFormContext();
        }

        /// <summary>
        /// Runs an API function against the current Entity, with optional progress reporting and
        /// busy items.
        /// </summary>
        public Task<FunctionResponse> ExecuteFunction(NorrorelApiFunction function, FunctionArgument arg = null, IProgressNotificationHandler progressHandler = null, params ICanBeBusy[] busyItems) {
            return base.ExecuteFunction(function, Entity, arg, progressHandler, busyItems);

        }

        /// <summary>
        /// Shared-function counterpart of ExecuteFunction, also bound to the current Entity.
        /// </summary>
        public Task<FunctionResponse> ExecuteSharedFunction(NorrorelSharedFunction function, FunctionArgument arg = null) {
            return this.ExecuteSharedFunction(function, Entity, arg);
        }

        /// <summary>
        /// Refreshes every binding, so validation indicators re-read HasValidationErrors and
        /// ValidationErrors.
        /// </summary>
        public override void NotifyValidation() {
            Refresh();
        }
        /// <summary>
        /// Reports errors also when no entity is loaded, because a null IsValid is not true.
        /// </summary>
        public override bool HasValidationErrors => Entity?.IsValid != true;
        public override NorrorelFieldErrors ValidationErrors => Entity?.FieldErrors;

        /// <summary>
        /// Opens the entity behind a list row in a tab. For a non-zero id, an existing edit tab for
        /// that type and id is reused. Otherwise, including id 0, a new edit view model is created,
        /// its tab is opened, and then the entity is loaded with the optional password.
        /// </summary>
        public virtual async Task EditEntity(IListObject dto, string entityPassword = null) {
            if (dto is null) return;

            var type = dto.GetMappedDomainType();
            var id = dto.Id;
            var subType = (dto as IHasDomainSubType)?.DomainSubType;

            if (TabManager is null) {
                // Opening needs a tab manager; without one, this throws instead of silently doing
                // nothing.
                throw new NorrorelException(NorrorelExceptionCode.WpfFramework, $"Tabmanager was null when trying to open tab '{type.Name}'");
            }
            IEditViewModel vm = id != 0 ? TabManager.GetEditTab(type.DomainObjectType, id) as IEditViewModel : null;
            if (vm is not null) {
                await TabManager.OpenTab(vm);
            } else {
                vm = ViewModelFactory.CreateEditViewModel(type.DomainObjectType, TabManager);
                await TabManager.OpenTab(vm, type, id);
                await vm.OpenEntity(id, entityPassword);
            }
        }

        /// <summary>
        /// Creates a new entity through the API without taking Syncroot or closing a previous
        /// entity. With no function arguments a plain create is used; otherwise the arguments are
        /// composed into one chained argument.
        /// </summary>
        public virtual async Task CreateNew(params ApiFunctionWithArgument[] functionsWithArguments) {
            using var t = StartRequest();

            await ExecuteWithLogging(OnBeforeEntityOpen);

            await Task.WhenAll(EditViewModelParts.Select(x => x.BeforeEntityOpen()));

            if (functionsWithArguments.IsNullOrEmpty()) {
                Entity = await ApiClient.Create<T>(null);
            } else {
                var argument = new ApiFunctionWithArgumentCollection(functionsWithArguments).ComposeChainedFunctionArgument();
                Entity = await ApiClient.Create<T>(argument);
            }

            // Set after Entity is assigned, so the parts receive the entity first and the new flag
            // second.
            IsNewlyCreatedEntity = true;

            await ExecuteWithLogging(OnAfterEntityOpened);

            await Task.WhenAll(EditViewModelParts.Select(x => x.AfterEntityOpen()));

            // Tab validation starts only once the entity and all after-open hooks are done, so the
            // hooks' changes do not trigger it.
            if (TabValidator is null) {
                TabValidator = new TabValidator<T>(this);
            }
            TabValidator.StartListeningToTabChanges();
        }

        /// <summary>
        /// Uses reflection over the public properties of the runtime type, collecting the values of
        /// those whose declared type implements ICanBeBusy, so subclasses get busy indicators on
        /// their controls without registering them.
        /// </summary>
        protected virtual IEnumerable<ICanBeBusy> GetBusyItems() {
            IEnumerable<ICanBeBusy> busyItems = this.GetType().GetProperties()
                .Where(x => typeof(ICanBeBusy).IsAssignableFrom(x.PropertyType))
                .Select(x => x.GetValue(this) as ICanBeBusy);
            return busyItems;
        }

        /// <summary>
        /// Loads the entity from the API by id, optionally with its password.
        /// </summary>
        public async virtual Task OpenEntity(int entityId, string entityPassword = null) {
            Task<T> Fetcher() => ApiClient.Open<T>(entityId, entityPassword);
            await OpenEntityUsingFetcher(entityId, Fetcher);
        }

        /// <summary>
        /// Loads a working copy by its own id, while entityId is still passed on to
        /// OnWhileEntityOpen.
        /// </summary>
        public async virtual Task OpenWorkingCopy(int entityId, int workingCopyId, string entityPassword) {
            Task<T> Fetcher() => ApiClient.GetWorkingCopy<T>(workingCopyId, entityPassword);
            await OpenEntityUsingFetcher(entityId, Fetcher);
        }

        /// <summary>
        /// Opens an entity already in memory by wrapping it in a completed fetch.
        /// </summary>
        public Task OpenEntity(T entity) {
            Task<T> Fetcher() => Task.FromResult(entity);
            return OpenEntityUsingFetcher(entity.Id, Fetcher);
        }

        /// <summary>
        /// Shared open sequence. It takes Syncroot, waits until no other open or close flag is set,
        /// closes the current entity, then runs the before-open hooks, the fetch with the
        /// while-open hooks, and the after-open hooks. Syncroot is released in the outer finally,
        /// even if any step throws.
        /// </summary>
        protected virtual async Task OpenEntityUsingFetcher(int entityId, Func<Task<T>> fetcher) {
            using var t = StartRequest();

            await Syncroot.WaitAsync();

            try {
                using (WaitCursor.CreateWaitCursor()) {
                    // Polls every 100 ms, because a close started outside Syncroot (for example
                    // from OnDeactivated) can still be running.
                    while (IsEntityOpening || IsEntityClosing) {
                        await Task.Delay(100);
                    }

                    ICanBeBusy[] busyItems = GetBusyItems().ToArray();

                    // The close gets its own busy scope, so the indicator is set again for the
                    // open phase.
                    using (new BusyIndicator(this, busyItems)) {
                        await CloseEntity();
                    }

                    using (new BusyIndicator(this, busyItems)) {
                        try {
                            IsEntityOpening = true;
                            await ExecuteWithLogging(OnBeforeEntityOpen);
                            await Task.WhenAll(EditViewModelParts.Select(x => x.BeforeEntityOpen()));

                            var tasks = new List<Task> {
                                fetcher().ContinueWith(x => {
                                    if (x.Exception != null) {
                                        foreach (var exception in x.Exception.InnerExceptions) {
                                            throw exception;
                                        }
                                    }

                                    Entity = x.Result;
                                }, TaskScheduler.FromCurrentSynchronizationContext()),
                                OnWhileEntityOpen(entityId)
                            };
                            tasks.AddRange(EditViewModelParts.Select(x => x.WhileEntityOpen()));
                            await Task.WhenAll(tasks);

                            // Reached only when the fetch succeeded, so the after-open hooks
                            // always see the new Entity.
                            await ExecuteWithLogging(OnAfterEntityOpened);
                            await Task.WhenAll(EditViewModelParts.Select(x => x.AfterEntityOpen()));

                            if (TabValidator is null) {
                                TabValidator = new TabValidator<T>(this);
                            }
                            TabValidator.StartListeningToTabChanges();
                        }
                        finally {
                            IsEntityOpening = false;
                        }
                    }
                }
            }
            finally {
                Syncroot.Release();
            }
        }

        /// <summary>
        /// When abortingOpenEntity is true, Syncroot is neither taken nor released, so the close
        /// does not wait for a running open. In the normal path the semaphore is held for the whole
        /// base close.
        /// </summary>
        public async Task TryCloseAsync(bool? dialogResult = null, bool abortingOpenEntity = false) {
            try {
                if (!abortingOpenEntity) {
                    await Syncroot.WaitAsync();
                }
                await base.TryCloseAsync(dialogResult);
            }
            finally {
                if (!abortingOpenEntity) {
                    Syncroot.Release();
                }
            }
        }

        /// <summary>
        /// The normal close path always goes through Syncroot.
        /// </summary>
        public override Task TryCloseAsync(bool? dialogResult = null) {
            return TryCloseAsync(dialogResult, false);
        }

        /// <summary>
        /// With one slot, at most one open or guarded close runs at a time.
        /// </summary>
        protected SemaphoreSlim Syncroot = new (1);


        /// <summary>
        /// Builds the groups, sorts them by priority and flattens them into the single collection
        /// the button bar binds to.
        /// </summary>
        protected virtual async Task<NorrorelMenuItemCollection> CreateButtonCollection() {
            return (await CreateGroupedButtons()).OrderGroupsByPriority().GetJoinedGroupCollections();
        }

        /// <summary>
        /// All default buttons go into group priority 10. Inside it the priorities are Save and
        /// close 10, Save 20, Save as 40, Close 50 and Refresh 60. Save as is added only for view
        /// models implementing ICanSaveAs with SaveAsIsVisible set. The access lambdas are
        /// evaluated later by the buttons, so they follow permission changes.
        /// </summary>
        protected virtual async Task<NorrorelMenuItemGroupCollection> CreateGroupedButtons() {
            var buttonGroupsCollection = new NorrorelMenuItemGroupCollection();

            var normalActionGroup = buttonGroupsCollection.GetOrCreateGroupWithPriority(10);

            if (this is ICanSaveAs vmCanSaveAs && vmCanSaveAs.SaveAsIsVisible) {
                var saveAsButton = ButtonBuilder.CreateSaveAsButton(vmCanSaveAs, () => HasAccessSaveAs, priority: 40);
                normalActionGroup.Add(saveAsButton);
            }

            var saveCloseButton = ButtonBuilder.CreateSaveCloseButton(this, () => HasAccessSave, priority: 10);
            normalActionGroup.Add(saveCloseButton);

            var saveButton = ButtonBuilder.CreateSaveButton(this, () => HasAccessSave, priority: 20);
            normalActionGroup.Add(saveButton);

            var closeButton = ButtonBuilder.CreateCloseButton(this, () => HasAccessClose, priority: 50);
            normalActionGroup.Add(closeButton);

            var refreshButton = ButtonBuilder.CreateRefreshButton(this, () => HasAccessRead, priority: 60);
            normalActionGroup.Add(refreshButton);

            await CustomizeGroupedButtonBar(buttonGroupsCollection);

            return buttonGroupsCollection;
        }

        /// <summary>
        /// Builds one navigation list for the domain type with a single General entry; subclasses
        /// add entries through CustomizeNavigation before it is stored.
        /// </summary>
        private async Task<NorrorelNavigationItemCollection> CreateNavigationItems() {
            var navigationItems = new NorrorelNavigationItemCollection();

            var navigationItemForList = new NorrorelNavigationItemList(NorrorelDomainType.GetByType<T>().TranslateToken, Image, null, null, 0);
            navigationItemForList.NavItems.Add(new NorrorelNavigationItem(NorrorelTranslateToken.Navigation_General, NorrorelImage.General));

            await CustomizeNavigation(navigationItemForList);

            navigationItems.Add(navigationItemForList);
            return navigationItems;
        }

        /// <summary>
        /// Builds the header form and passes it to the customization hook; Save rebuilds it after
        /// each successful save.
        /// </summary>
        protected async Task<NorrorelFormContext<T>> CreateHeaderFormContext() {
            var formContext = await HeaderFormContextBuilder.CreateHeaderForm<T>(this);
            await CustomizeHeaderFormContext(formContext);
            return formContext;
        }

        /// <summary>
        /// Opens the where-referenced search dialog for the current entity; this needs a loaded
        /// Entity.
        /// </summary>
        private Task ShowReferences() {
            var dialog = new SearchWhereReferencedDialogViewModel(Entity.ConvertToListObject(), TabManager);
            return DialogProvider.ShowDialog(dialog);
        }

        public virtual Task CustomizeNavigation(NorrorelNavigationItemList navigationItems) {
            return Task.CompletedTask;
        }

        public virtual Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection) {
            return Task.CompletedTask;
        }

        public virtual Task CustomizeHeaderFormContext(NorrorelFormContext<T> formContext) {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Closes the entity through the API only when it has a working copy (non-zero
        /// WorkingCopyId) and no close is running. Otherwise the entity stays loaded. Exceptions
        /// are handed to the exception handler rather than rethrown, so an open that closes first
        /// still goes on after a failed close.
        /// </summary>
        public virtual async Task CloseEntity() {
            try {
                using var t = StartRequest();
                using var _ = WaitCursor.CreateWaitCursor();

                if (Entity is not null && Entity.WorkingCopyId != 0 && !IsEntityClosing) {
                    try {
                        // The before-close hooks run before IsEntityClosing is set, so they still
                        // see a normal, open state.
                        await PrepareEntityForClosureAsync();
                        IsEntityClosing = true;
                        await ApiClient.Close(Entity);
                        // Entity is cleared before the after-close hooks, so the hooks and the
                        // parts see the closed state.
                        Entity = null;
                        await ExecuteWithLogging(OnAfterEntityClosed);
                        await Task.WhenAll(EditViewModelParts.Select(x => x.AfterEntityClose()));
                    }
                    finally {
                        IsEntityClosing = false;
                    }
                }
            }
            catch (Exception ex) {
                ExceptionHandler.Handle(ex);
            }
        }

        protected async Task PrepareEntityForClosureAsync() {
            await ExecuteWithLogging(OnBeforeEntityClosed);
            await Task.WhenAll(EditViewModelParts.Select(x => x.BeforeEntityClose()));
        }

        /// <summary>
        /// Only a real close, not a mere deactivation, releases the entity, and it does so on the
        /// UI thread.
        /// </summary>
        public override async Task OnDeactivated(bool close) {
            using var _ = WaitCursor.CreateWaitCursor();

            if (close)
                await UiThreadInvoker.Invoke(() => CloseEntity());
        }

        /// <summary>
        /// Reloads the current entity. Nothing happens without an entity. A new entity cannot be
        /// refreshed when messages are on, and shows a warning instead. With messages off, pending
        /// changes are not checked. Otherwise the user may save or discard first, and a Cancel
        /// aborts the refresh.
        /// </summary>
        public virtual async Task RefreshData(bool triggeredByNotification = false, bool showPendingChangesMessage = true) {
            using var t = StartRequest();

            if (Entity is null) return;

            if (IsNewlyCreatedEntity && showPendingChangesMessage) {
                DialogProvider.ShowMessageBox(this, NorrorelTranslateToken.MsgBox_CannotRefreshIfNewItem,
                    NorrorelTranslateToken.MsgBox_CannotRefreshIfNewEntityTitle,
                    image: MsgBoxImage.Warning);

                return;
            }

            if (!showPendingChangesMessage || await HandlePendingChanges()) {
                await ExecuteWithLogging(OnBeforeEntityRefreshed);

                // The list objects of the domain type are fetched only to find out whether this
                // entity is password protected.
                var list = await ApiClient.GetListObjects(NorrorelDomainType.GetByType<T>().ListObjectType);
                var entityDisplayData = list.FirstOrDefault(x => x.Id == Entity.Id);

                if (entityDisplayData.As<ICanHavePassword>()?.HasPassword ?? false) {
                    var password = await new PasswordHelper(ViewModelBase.ApplicationServices).RecursiveCheckPassword(this, entityDisplayData);
                    // A null password skips the reload, but the after-refresh hooks and the part
                    // refresh below still run.
                    if (password != null) {
                        await OpenEntity(Entity.Id, password);
                    }
                }
                else {
                    await OpenEntity(Entity.Id, null);
                }

                await ExecuteWithLogging(OnAfterEntityRefreshed);

                await RefreshParts();
            }
        }

        /// <summary>
        /// Runs AfterEntityRefresh on all typed parts in parallel.
        /// </summary>
        public Task RefreshParts() {
            return Task.WhenAll(EditViewModelParts.Select(x => x.AfterEntityRefresh()));
        }
        #endregion

        #region Save/refresh handling virtuals

        public bool CanRefreshData => true;

        /// <summary>
        /// View mode blocks saving, and IsViewMode raises this property's change when it changes.
        /// </summary>
        public virtual bool CanSave => !IsViewMode;

        /// <summary>
        /// Validates tabs when the view opts in through IHasTabIndexValidation or has parts, then
        /// runs the entity validator. A false result stops Save before any API call. This relies on
        /// Validator, which OnAfterEntityOpened assigns.
        /// </summary>
        public virtual async Task<bool> OnBeforeEntitySave() {
            if (this is IHasTabIndexValidation || !Items.IsNullOrEmpty()) {
                await TabValidator.ValidateAllTabs(false);
            }

            await Validator.Validate(Entity);

            if (HasValidationErrors) {
                ShowSaveFailedMessage(Entity);
                return false;
            }

            return true;
        }

        public virtual Task OnBeforeEntityRefreshed() {

            return Task.CompletedTask;
        }

        /// <summary>
        /// Revalidates tabs after a refresh under the same condition used before saving.
        /// </summary>
        public virtual async Task OnAfterEntityRefreshed() {
            if (this is IHasTabIndexValidation || !Items.IsNullOrEmpty()) {
                await TabValidator.ValidateAllTabs(false);
            }
        }

        /// <summary>
        /// Returns false without saving when validation fails, and false after showing a message
        /// when the API save fails. On success it updates the tab for a newly created entity,
        /// clears the new flag, rebuilds the header form, and runs the save hooks.
        /// </summary>
        public virtual async Task<bool> Save() {
            using var t = StartRequest();

            if (!await ExecuteWithLogging(OnBeforeEntitySave))
                return false;

            FunctionResponse fR = null;

            using (UiThreadInvoker.FocusCleaner)
            using (new BusyIndicator(this))
                fR = await ApiClient.Save(Entity);

            if (!fR.Success) {
                ShowSaveFailedMessage(Entity, fR);
                return false;
            }

            // Must run before IsNewlyCreatedEntity is cleared, because the condition reads that
            // flag; the tab is then keyed by the id assigned by the save.
            if (IsNewlyCreatedEntity && TabManager is not null)
                TabManager.UpdateConcurrentTab(this, Entity.Id);

            IsNewlyCreatedEntity = false;

            if (ShouldBuildEntityHeaderForm)
                HeaderFormContext = await CreateHeaderFormContext();

            await ExecuteWithLogging(OnAfterEntitySaved);
            await Task.WhenAll(EditViewModelParts.Select(x => x.AfterEntitySave()));
            // The display token may change with the save, for example once a new entity has its
            // final values.
            NotifyOfPropertyChange(() => DisplayToken);
            return true;
        }

        /// <summary>
        /// Closes only if Save returned true. The closing scope is held throughout, and the wrapper
        /// parent is closed instead of this view when one is set.
        /// </summary>
        public virtual async Task SaveAndClose() {
            using var t = StartRequest();

            using var _ = ClosingTracker.BeginClosing();

            if (await ExecuteWithLogging(Save)) {
                using var request = Tracking.NorrorelTracker.StartRequest($"{GetType().NameWithGeneric()}.TryCloseAsync");
                if (this.WrapperParent is not null) await WrapperParent.TryCloseAsync(true);
                else await TryCloseAsync(true);
            }
        }

        /// <summary>
        /// Returns true when there is nothing to save, or when the user picks No (after denyAction)
        /// or Yes (after confirmAction, with the result of Save). A cancelled dialog (null) returns
        /// false, so callers abort their close or refresh.
        /// </summary>
        public override async Task<bool> HandlePendingChanges(Func<Task> confirmAction = null, Func<Task> denyAction = null) {
            if (!await HasPendingChanges())
                return true;
            var dialogResult = ShowSavePendingChangesDialog();
            if (dialogResult == null)
                return false;
            if (dialogResult == false) {
                if (denyAction != null)
                    await denyAction();
                return true;
            }

            if (confirmAction != null)
                await confirmAction();

            return await Save();
        }

        /// <summary>
        /// The message names the domain type and the entity's display value, and Cancel is the
        /// default button, so pressing Enter neither saves nor discards.
        /// </summary>
        protected bool? ShowSavePendingChangesDialog() {
            var type = NorrorelDomainType.GetByType<T>();
            var token = NorrorelTranslateToken.MsgBox_SavePendingChanges_WithArgumentEntityTypeAndDisplayValue.WithParams(
                type.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization(),
                Entity?.DisplayValue);
            var title = NorrorelTranslateToken.MsgBox_SavePendingChangesTitle;

            return DialogProvider.ShowMessageBox(this, token, title, SavePendingChangesButtons,
                MsgBoxImage.Question, defaultButton: MsgBoxResult.Cancel);
        }

        /// <summary>
        /// Defaults to Yes, No and Cancel; subclasses may narrow the choice through the protected
        /// setter.
        /// </summary>
        private MsgBoxButton _savePendingChangesButtons = MsgBoxButton.YesNoCancel;

        protected MsgBoxButton SavePendingChangesButtons
        {
            get => _savePendingChangesButtons;
            set {
                _savePendingChangesButtons = value;
                OnPropertyChanged();
            }
        }

        public async override Task<bool> HasPendingChanges() {
            return await HasPendingChanges(Entity);
        }

        /// <summary>
        /// No pending changes are reported for a null object, without Update permission, or in view
        /// mode, so read-only screens never prompt. Otherwise the API client decides, under a busy
        /// indicator.
        /// </summary>
        public async Task<bool> HasPendingChanges(IDomainObject domainObject) {
            if (domainObject is null || !Permissions.HasDataPermission(domainObject, EntityPermission.Update) || IsViewMode) {
                return false;
            }

            await base.HasPendingChanges();

            using (new BusyIndicator(this)) {
                return ApiClient.HasChanges(domainObject);
            }
        }
        #endregion



        #region ApplyWorkingDataSet

        /// <summary>
        /// On a data-language change, Entity is set to null and back, which re-raises every
        /// dependent property and re-pushes the entity to the parts. Independently, if the entity
        /// declares that it depends on the changed key, the server function that applies the
        /// working dataset is run on it.
        /// </summary>
        public virtual async Task HandleAsync(NorrorelWorkingDatasetKey key, CancellationToken cancellationToken) {
            if (key == NorrorelWorkingDatasetKey.CurrentDataLanguageId) {
                var e = Entity;
                Entity = null;
                Entity = e;
            }
            var cont = (Entity as IDependsOnWorkingDataSet)?.GetWorkingDataSetKeys()?.Contains(key) ?? false;
            if (cont) {
                await base.ExecuteFunction(NorrorelApiFunction.ApplyWorkingDataSet, Entity);
            }

            return;
        }
        #endregion

        #region Handling Entity Notifications

        /// <summary>
        /// Ignores notifications for another domain type (compared by class name), for another
        /// entity id, or raised by this client itself. A concurrent delete or update by another
        /// user only shows an error message naming that user; the entity is not reloaded. Other
        /// actions are ignored.
        /// </summary>
        public virtual Task HandleAsync(EntityNotification entityNotification, CancellationToken cancellationToken) {
            if (entityNotification.DomainObjectType != typeof(T).Name) {
                return Task.CompletedTask;
            }

            if (entityNotification.EntityId != Entity?.Id) {
                return Task.CompletedTask;
            }

            if (entityNotification.IsSelfOriginated) {
                return Task.CompletedTask;
            }

            switch (entityNotification.Action) {
                case EntityAction.Delete:
                    DialogProvider.ShowMessageBox(this, NorrorelTranslateToken.MsgBox_ConcurrentDelete.WithParams(entityNotification.CreatedBy),
                        NorrorelTranslateToken.MsgBox_ConcurrentDeleteTitle, image: MsgBoxImage.Error);
                    break;

                case EntityAction.Update:
                    DialogProvider.ShowMessageBox(this, NorrorelTranslateToken.MsgBox_ConcurrentEdit.WithParams(entityNotification.CreatedBy),
                        NorrorelTranslateToken.MsgBox_ConcurrentEditTitle, image: MsgBoxImage.Error);
                    break;
            }
            return Task.CompletedTask;
        }
        #endregion

        #region Fallback Display stuff

        /// <summary>
        /// Chooses the tab title: a loading token without an entity, the create form for a new
        /// entity, the read form (or an empty token without read access) when update is not allowed
        /// or in view mode, and the edit form otherwise. For example, an existing entity opened in
        /// view mode with read access shows the read form.
        /// </summary>
        public virtual NorrorelTranslateToken DisplayTokenWithEntityState {
            get {
                if (Entity is not null) {
                    if (IsNewlyCreatedEntity) return DisplayTokenWithEntityStateForCreate;
                    if (!HasAccessUpdate || IsViewMode) return HasAccessRead ? DisplayTokenWithEntityStateForRead : NorrorelTranslateToken.Empty;
                    return DisplayTokenWithEntityStateForUpdate;
                }

                return NorrorelTranslateToken.BusyLoading;
            }
        }

        /// <summary>
        /// The titles use inline markup tags for bold, colour and background, with the translated
        /// type name lower-cased by the UI-language rules.
        /// </summary>
        protected virtual NorrorelTranslateToken DisplayTokenWithEntityStateForCreate => $"{"<b>"}{NorrorelTranslateToken.EntityCreateNewToken.WithParams(((Entity as IMapsToDomainType).GetMappedDomainType().TranslateToken.TokenTranslatedValue).ToLowerWithUiLanguageCapitalization()).TokenTranslatedValue}{"</b>"} {DetailLine}".AsToken();

        protected virtual NorrorelTranslateToken DisplayTokenWithEntityStateForUpdate => $"{"<b>"}{NorrorelTranslateToken.EntityEditToken.WithParams((Entity as IMapsToDomainType).GetMappedDomainType().TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()).TokenTranslatedValue}{"</b>"} {DetailLine}".AsToken();

        /// <summary>
        /// The read form puts the translated view label in white on a rounded red background before
        /// the type name.
        /// </summary>
        protected virtual NorrorelTranslateToken DisplayTokenWithEntityStateForRead => $"{"<b>"}{"<color name=\"White\">"}{"<bg name=\"Red\" rounded=\"true\">"}{NorrorelTranslateToken.EntityViewToken.WithParams(string.Empty).TokenTranslatedValue}{"</bg>"}{"</color>"} {(Entity as IMapsToDomainType).GetMappedDomainType().TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()}{"</b>"} {DetailLine}".AsToken();

        /// <summary>
        /// Shows a loading token until an entity is present.
        /// </summary>
        public override NorrorelTranslateToken DisplayToken => Entity?.DisplayToken ?? NorrorelTranslateToken.BusyLoading;

        /// <summary>
        /// Reads Entity without a null check; it is only used through the title properties, which
        /// are chosen only when an entity exists.
        /// </summary>
        protected virtual string DetailLine => string.Join(string.Empty, "<b>", Entity.DisplayValue, "</b>");

        /// <summary>
        /// Combines the domain type name and the entity's domain key into the automation id, so
        /// each open entity tab can be told apart.
        /// </summary>
        public string TabAutomationId {
            get => AutomationIdHelper.GetAutomationIdForEntityEditTab(DomainType?.Name, Entity?.DomainKey);
        }

        public override string AutomationId {
            get => AutomationIdHelper.GetAutomationIdForEditView(DomainType?.TranslateTokenPlural.TokenDefaultValue);
        }

        #endregion

        /// <summary>
        /// Disposes the validator and detaches the field-error handler that OnAfterEntityOpened
        /// attached to the current entity.
        /// </summary>
        protected override async Task OnCleanup() {
            await base.OnCleanup();

            Validator?.Dispose();
            if (Entity is IHasFieldErrors hasFieldErrors && hasFieldErrors.FieldErrors is not null)
                hasFieldErrors.FieldErrors.CollectionChanged -= FieldErrorsChanged;
        }
    }
}
