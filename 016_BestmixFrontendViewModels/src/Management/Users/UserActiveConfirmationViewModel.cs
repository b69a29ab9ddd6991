/*
 * Shows, for a set of users about to be activated, which other data references each one, and lets
 * the dialog be confirmed only when every user passes. Construction wraps each list object in a
 * UserToActivateRow keyed by entity id. OnInitialized builds the relation-type selector, the users
 * grid and the initial filter, and OnViewLoaded must follow it because it fills that grid and runs
 * the reference search. The search asks the server for each user's relations, follows cascading
 * relations recursively, stores the cleaned list per user in ReferencesPerEntity and sets each
 * row's CanBeActivated. Selecting a user rebuilds the references grid from that dictionary,
 * filtered by the chosen relation type, and ConfirmAll reduces all rows to Confirmed.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.Delete;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Notifications.Interfaces;
using Newtonsoft.Json.Linq;
using Bestmix.Domain.DomainTypes;
using Norrorel.Framework.UserSettings.Controls;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Management.Users
{
    /// <summary>
    /// Closed through TryCloseAsync: ConfirmSelected passes true when every row can be activated,
    /// and Cancel closes without a result.
    /// </summary>
    public class UserActiveConfirmationViewModel : ViewModelBase
    {
        #region Properties, Fields, Constructors

        /// <summary>
        /// Relations found per user, keyed by entity id. SearchWhereReferencedAll replaces the
        /// whole dictionary before each run, and SearchWhereReferencedSingle fills one entry per
        /// row. Like the other setters here, it raises PropertyChanged only when the new value
        /// differs, so assigning the same instance is silent.
        /// </summary>
        protected Dictionary<int, List<RefMapRelationDto>> ReferencesPerEntity
        {
            get { return _referencesPerEntity; }
            set
            {
                if (Equals(_referencesPerEntity, value))
                {
                    return;
                }
                _referencesPerEntity = value;
                OnPropertyChanged(nameof(ReferencesPerEntity));
            }
        }
        private Dictionary<int, List<RefMapRelationDto>> _referencesPerEntity = new Dictionary<int, List<RefMapRelationDto>>();

        /// <summary>
        /// Read while building the users grid to decide whether the status column is kept.
        /// </summary>
        private ApplicationSettings _appSettings;
        public IControlUserSetting LayoutControlUserSetting
        {
            get { return _LayoutControlUserSetting; }
            set
            {
                if (Equals(_LayoutControlUserSetting, value))
                {
                    return;
                }
                _LayoutControlUserSetting = value;
                OnPropertyChanged(nameof(LayoutControlUserSetting));
            }
        }
        private IControlUserSetting _LayoutControlUserSetting;

        public NorrorelUserSettingKey LayoutControlSettingKey
        {
            get { return _LayoutControlUserSettingKey; }
            set
            {
                if (Equals(_LayoutControlUserSettingKey, value))
                {
                    return;
                }
                _LayoutControlUserSettingKey = value;
                OnPropertyChanged(nameof(LayoutControlSettingKey));
            }
        }
        private NorrorelUserSettingKey _LayoutControlUserSettingKey;

        /// <summary>
        /// Taken from the user domain type and used as the category of every user-setting key
        /// created here, so this dialog's layouts are stored under that category.
        /// </summary>
        public NorrorelUserSettingCategory EntityUserSettingCategory
        {
            get { return EntityDomainType.UserSettingCategory; }
        }

        public NorrorelFormContext<UserActiveConfirmationViewModel> RelationTypeFormContext
        {
            get { return _RelationTypeFormContext; }
            set
            {
                if (Equals(_RelationTypeFormContext, value))
                {
                    return;
                }
                _RelationTypeFormContext = value;
                OnPropertyChanged(nameof(RelationTypeFormContext));
            }
        }
        private NorrorelFormContext<UserActiveConfirmationViewModel> _RelationTypeFormContext;


        public NorrorelGridContext<UserToActivateRow> EntitiesContext
        {
            get { return _EntitiesContext; }
            set
            {
                if (Equals(_EntitiesContext, value))
                {
                    return;
                }
                _EntitiesContext = value;
                OnPropertyChanged(nameof(EntitiesContext));
            }
        }
        private NorrorelGridContext<UserToActivateRow> _EntitiesContext;

        public NorrorelGridContext<RefMapRelationDto> ReferencesContext
        {
            get { return _ReferencesContext; }
            set
            {
                if (Equals(_ReferencesContext, value))
                {
                    return;
                }
                _ReferencesContext = value;
                OnPropertyChanged(nameof(ReferencesContext));
            }
        }
        private NorrorelGridContext<RefMapRelationDto> _ReferencesContext;


        /// <summary>
        /// One row per passed entity, keyed by Entity.Id. It is built once in the constructor and
        /// never replaced, so the grid, the search and ConfirmAll all work on the same rows.
        /// </summary>
        public Dictionary<int, UserToActivateRow> RowsDict { get; }

        public UserToActivateRow CurrentRow
        {
            get { return _CurrentRow; }
            set
            {
                if (Equals(_CurrentRow, value))
                {
                    return;
                }
                _CurrentRow = value;
                OnPropertyChanged(nameof(CurrentRow));
            }
        }
        private UserToActivateRow _CurrentRow;

        public bool Confirmed
        {
            get { return _Confirmed; }
            set
            {
                if (_Confirmed == value)
                {
                    return;
                }
                _Confirmed = value;
                OnPropertyChanged(nameof(Confirmed));
            }
        }
        private bool _Confirmed;

        /// <summary>
        /// True only when no search is running and every row has CanBeActivated exactly true; with
        /// no rows, All returns true. A row changing CanBeActivated raises no change for this
        /// property, but the IsProcessing setter does, so the value is re-read once the search
        /// finishes.
        /// </summary>
        public bool ConfirmEnabled => !IsProcessing && RowsDict.Values.All(x => x.CanBeActivated == true);

        public bool CancelEnabled => !IsProcessing;

        /// <summary>
        /// Holds the Name of a NorrorelDeleteRelationType; ApplyRelationTypeFilter compares it by
        /// name.
        /// </summary>
        public string SelectedRelationTypeName
        {
            get { return _selectedRelationTypeName; }
            set
            {
                if (string.Equals(_selectedRelationTypeName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _selectedRelationTypeName = value;
                OnPropertyChanged(nameof(SelectedRelationTypeName));
            }
        }
        private string _selectedRelationTypeName;

        /// <summary>
        /// Read by the references grid through its DynamicFixedFilter; null means no filtering.
        /// </summary>
        public NorrorelFilter<RefMapRelationDto> RelationTypeFilter
        {
            get { return _relationTypeFilter; }
            set
            {
                if (Equals(_relationTypeFilter, value))
                {
                    return;
                }
                _relationTypeFilter = value;
                OnPropertyChanged(nameof(RelationTypeFilter));
            }
        }
        private NorrorelFilter<RefMapRelationDto> _relationTypeFilter;

        public override NorrorelImage Image => NorrorelImage.BestmixLogo;

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Field_Active;

        /// <summary>
        /// Label token whose parameter is the lower-cased translated name of the user domain type.
        /// </summary>
        public NorrorelTranslateToken UsersToActivateToken => NorrorelTranslateToken.UILabel_UsersToBeDeactivated.WithParams(EntityDomainType.TranslateToken.TokenTranslatedValue?.ToLowerWithUiLanguageCapitalization());

        /// <summary>
        /// Header text for the references grid. It is emptied when the view loads and set per
        /// selected user by EntitySelectedHandler.
        /// </summary>
        public NorrorelTranslateToken ReferencedByToken
        {
            get { return _referencedByToken; }
            private set
            {
                if (Equals(_referencedByToken, value))
                {
                    return;
                }
                _referencedByToken = value;
                OnPropertyChanged(nameof(ReferencedByToken));
            }
        }
        private NorrorelTranslateToken _referencedByToken;


        public WindowUserSetting WindowUserSetting
        {
            get { return _windowUserSetting; }
            set
            {
                if (Equals(_windowUserSetting, value))
                {
                    return;
                }
                _windowUserSetting = value;
                OnPropertyChanged(nameof(WindowUserSetting));
            }
        }
        private WindowUserSetting _windowUserSetting;

        /// <summary>
        /// Closes the dialog without passing a result, so it counts as not confirmed.
        /// </summary>
        public Task Cancel()
        {
            return TryCloseAsync();
        }

        /// <summary>
        /// Fixed to the user domain type; the grids, setting keys and labels all take it from here.
        /// </summary>
        public NorrorelDomainType EntityDomainType { get; } = BestmixDomainType.User;

        /// <summary>
        /// entities must not be null. ToDictionary throws if two entities share an Id, so each user
        /// may appear only once.
        /// </summary>
        public UserActiveConfirmationViewModel(
            ITabManager tabmanager,
            IEnumerable<IListObject> entities)
        {
            Ensure.NotNull(entities, "");
            RowsDict = entities.Select(x => new UserToActivateRow(x)).ToDictionary(x => x.Entity.Id);
            TabManager = tabmanager;
            // The window layout is stored under the delete-confirmation window key rather than a
            // key of its own.
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(NorrorelUserSettingKey.DeleteConfirmation_Window, 800, 600);
            _appSettings = new ApplicationSettings(ApplicationServices.ClientContext);

        }


        /// <summary>
        /// Order matters. The layout key and setting are resolved first. SelectedRelationTypeName
        /// is set to Blocking before the form is built, so the combo box starts on that value.
        /// ApplyRelationTypeFilter runs last, so the filter matches that initial choice.
        /// EntitiesContext must exist before OnViewLoaded uses it.
        /// </summary>
        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            // The key name is the domain type name, an underscore and the shared layout-control
            // key name, so each domain type gets its own layout.
            LayoutControlSettingKey = NorrorelUserSettingKey.GetOrCreateKey(EntityUserSettingCategory, EntityDomainType.Name + "_" + NorrorelUserSettingKey.DeleteConfirmationLayoutControl.Name);
            LayoutControlUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(LayoutControlSettingKey);
            SelectedRelationTypeName = NorrorelDeleteRelationType.Blocking.Name;
            CreateRelationTypeSelectionForm();
            CreateEntitiesContext();
            ApplyRelationTypeFilter();
        }

        public async override Task OnViewLoaded()
        {
            EntitiesContext.Items = RowsDict.Values;
            // No references grid exists while the search runs, and the header is emptied with it.
            ReferencesContext = null;
            ReferencedByToken = NorrorelTranslateToken.Empty;
            // Awaited so that ReferencesPerEntity and every row's CanBeActivated are complete
            // before the first row is selected.
            await SearchWhereReferencedAll();
            // Resetting to null first means the next assignment differs from the current selection
            // even when the first row was already selected. EntitySelectedHandler ignores the null
            // step, and with no rows both assignments are null.
            EntitiesContext.SelectedItem = null;
            EntitiesContext.SelectedItem = RowsDict.Values.FirstOrDefault();
        }

        /// <summary>
        /// Builds the users grid: two result columns read from the row itself, followed by the
        /// columns of the standard lookup grid for the user list object type, rebound through the
        /// row's Entity property.
        /// </summary>
        private void CreateEntitiesContext()
        {
            var currentGridContext = GridContextBuilder.CreateLookupEditContext(EntityDomainType.ListObjectType);
            var tempGridContext = new NorrorelGridContext<UserToActivateRow>
            {
                SelectedItemChanged = EntitySelectedHandler,
                UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey.GetOrCreateKeyForDeleteConfirmationGrid(EntityDomainType))
            };
            // The result image with its tooltip and the result text come first, ahead of the
            // entity columns.
            tempGridContext.AddFieldImage(NorrorelTranslateToken.Field_Result, x => x.Image, x => x.Tooltip).WithWidthInPixels(60);
            tempGridContext.AddFieldLabel(NorrorelTranslateToken.Field_ResultDetail, x => x.Result).WithWidthInPixels(100);
            foreach (var field in currentGridContext.GridFields)
            {
                // The status column is dropped unless the application uses statuses; every other
                // field is kept.
                if (field.HeaderTokenName != BestmixToken.Field_Status.Name || _appSettings.UseStatuses)
                {
                    // Rows wrap the entity, so each binding path gets a prefix: a field bound to
                    // Code becomes Entity.Code.
                    field.FieldOverrideBindingPath = "Entity." + field.FieldBindingPath;
                    tempGridContext.GridFields.Add(field);
                }
            }
            // The user settings finally kept use the domain type name plus the entities-grid key
            // name, so column layouts are stored per domain type.
            var settingToken = NorrorelUserSettingKey.GetOrCreateKey(EntityUserSettingCategory, EntityDomainType.Name + "_" + NorrorelUserSettingKey.DeleteConfirmationEntitiesGrid.Name);
            tempGridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(settingToken);
            EntitiesContext = tempGridContext;
        }

        /// <summary>
        /// Rebuilds the references grid for the selected user. A null row, as set during
        /// OnViewLoaded, leaves the current grid untouched. The previous references context is
        /// disposed before the new one replaces it.
        /// </summary>
        private async Task EntitySelectedHandler(UserToActivateRow row)
        {
            // Completes at once; the method does no real asynchronous work.
            await Task.FromResult(true);
            if (row == null)
            {
                return;
            }
            ReferencesContext?.Dispose();
            CurrentRow = row;
            var tempGridContext = new NorrorelGridContext<RefMapRelationDto>();

            tempGridContext.AddFieldImage(NorrorelTranslateToken.Field_Result, x => x.StatusImage, x => x.StatusToken).WithWidthInPixels(60);
            tempGridContext.AddFieldImage(NorrorelTranslateToken.Field_Relation, x => x.Image, x => x.SourceDomainTypeName).WithWidthInPixels(60);
            tempGridContext.AddFieldText(NorrorelTranslateToken.Field_Reason, x => x.Reason, false);
            tempGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
            tempGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            tempGridContext.AddFieldLabel(NorrorelTranslateToken.Field_DetailInfo, x => x.RelationDisplay);

            // Do not use Grid Fields as we override the items.
            tempGridContext.Items = ReferencesPerEntity.GetValueForKey(row.Entity.Id);
            tempGridContext.IsMultiSelect = false;

            // A delegate, not a snapshot: it returns whatever filter ApplyRelationTypeFilter last
            // set, without this context being rebuilt.
            tempGridContext.DynamicFixedFilter = () => RelationTypeFilter;

            var settingToken = NorrorelUserSettingKey.GetOrCreateKey(EntityUserSettingCategory, EntityDomainType.Name + "_" + NorrorelUserSettingKey.DeleteConfirmationRelationsGrid.Name);
            tempGridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(settingToken);
            ReferencesContext = tempGridContext;

            // The header names the domain type and the selected user's display value.
            ReferencedByToken = NorrorelTranslateToken.UILabel_EntityIsReferencedBy.WithParams(EntityDomainType.DisplayValue, CurrentRow.Entity.DisplayValue);
        }

        /// <summary>
        /// Builds a form with one combo box bound to SelectedRelationTypeName. The choices are
        /// every NorrorelDeleteRelationType except CascadeDelete, showing DisplayValue and storing
        /// Name. Clearing and null input are disabled, so the property always keeps a value once
        /// set.
        /// </summary>
        private void CreateRelationTypeSelectionForm()
        {
            var relationTypeControlForm = new NorrorelFormContext<UserActiveConfirmationViewModel>();
            var gridContextRelationType = GridContextBuilder.CreateComboBoxContext(() => NorrorelDeleteRelationType.GetAll().Where(x => x != NorrorelDeleteRelationType.CascadeDelete), null, x => x.DisplayValue, x => x.Name);
            relationTypeControlForm.AddFieldLookupedit<string>(NorrorelTranslateToken.UILabel_Show, vm => vm.SelectedRelationTypeName, gridContextRelationType, displayWidth: DisplayWidth.W300, onFieldUserEdited: RelationTypeChanged)
                .WithHideClear()
                .WithAllowNullInput(false)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.BestmixLogo, NorrorelTranslateToken.Field_ShowRelations, NorrorelTranslateToken.Field_ShowRelationsInfo, this));
            relationTypeControlForm.Entity = this;
            RelationTypeFormContext = relationTypeControlForm;
        }

        /// <summary>
        /// Runs when the user edits the combo box. It stores the new name and rebuilds
        /// RelationTypeFilter, which the references grid reads through its dynamic filter.
        /// </summary>
        private async Task RelationTypeChanged(string arg)
        {
            await Task.CompletedTask;
            SelectedRelationTypeName = arg;
            ApplyRelationTypeFilter();
        }

        /// <summary>
        /// Maps the selected relation type name to a filter on relation rows. All gives null, so
        /// nothing is filtered. Blocking keeps rows with IsBlocked true, and NonBlocking keeps rows
        /// with IsBlocked false. The CascadeDelete branch filters on IsCascadeDelete, though the
        /// combo box does not offer that value. Any other name ends with a filter that has no
        /// fields.
        /// </summary>
        private void ApplyRelationTypeFilter()
        {
            // Cleared first, so the All case leaves no earlier filter in place.
            RelationTypeFilter = null;
            if (SelectedRelationTypeName == NorrorelDeleteRelationType.All.Name)
            {
                return;
            }
            var filter = new NorrorelFilter<RefMapRelationDto>();
            if (SelectedRelationTypeName == NorrorelDeleteRelationType.CascadeDelete.Name)
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsCascadeDelete, NorrorelFilterOperator.Equal, true);
            }
            if (SelectedRelationTypeName == NorrorelDeleteRelationType.Blocking.Name)
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsBlocked, NorrorelFilterOperator.Equal, true);
            }
            else if (SelectedRelationTypeName == NorrorelDeleteRelationType.NonBlocking.Name)
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsBlocked, NorrorelFilterOperator.Equal, false);
            }
            RelationTypeFilter = filter;
        }

        /// <summary>
        /// Runs the reference check for every row in turn, inside a busy indicator over the grids.
        /// IsProcessing disables Confirm and Cancel meanwhile, and resetting it afterwards makes
        /// ConfirmEnabled re-evaluate. ReferencesPerEntity starts empty, so results of an earlier
        /// run do not remain.
        /// </summary>
        protected virtual async Task SearchWhereReferencedAll()
        {
            IsProcessing = true;
            ShowProgressBar = false;
            ReferencesPerEntity = new Dictionary<int, List<RefMapRelationDto>>();
            using (new BusyIndicator(this, EntitiesContext, ReferencesContext))
            {
                var counter = 0;
                var totalcount = RowsDict.Values.Count();
                foreach (var row in RowsDict.Values)
                {
                    // Progress text gets the user's display value, the rows done and the rows left
                    // including this one: with three rows, the second shows 1 and 2.
                    var token = NorrorelTranslateToken.CheckingPermissionsProgress.WithParams(row.Entity.DisplayValue, counter, totalcount - counter);
                    EntitiesContext.BusyStatus.DisplayToken = token;
                    // Awaited in turn, so only one user is searched at a time.
                    await SearchWhereReferencedSingle(row);
                    counter++;
                }
            }
            IsProcessing = false;
            ShowProgressBar = false;
            // Clears the done/total text written through CurrentProgressInfo during the search.
            ElapsedTime = string.Empty;
        }

        /// <summary>
        /// Collects the relations of one user, expands the cascading ones, cleans the list and
        /// stores it under the user's id. CanBeActivated requires delete data permission on the
        /// entity and no relation with IsBlocked set. The two counts split the final list into
        /// cascade and non-cascade relations.
        /// </summary>
        protected virtual async Task SearchWhereReferencedSingle(UserToActivateRow row)
        {
            var entity = row.Entity;
            var result = await GetRefMapRelationsForEntity(entity.GetTypedId());

            // Process all Cascaded refmapRelations and add all underlying relations. (Cascading just adds more and more relations
            var cascadedRelations = result.Where(x => x.IsCascadeDelete).ToList();
            // Each top-level cascade relation is expanded with its own fresh visited set, so one
            // source entity can be reached from several of them; the next loop removes those
            // repeats.
            foreach (var refmap in cascadedRelations)
            {
                result.AddRange(await GetCascadedRefMapRelationsRecursive(refmap));
            }

            // Remove duplicate entries of the same type, otherwise we will get the same provider multiple times in the RefMapRelations.
            var processedEntities = new HashSet<NorrorelTypedId>();
            // Iterates over a copy so entries can be removed from result. Cascade relations are
            // keyed by source domain type and source id, and a key already seen is dropped.
            // Example: if sources B, C, B appear in that order, one B entry is removed and B and C
            // stay.
            foreach (var refmap in result.Where(x => x.IsCascadeDelete).ToList())
            {
                var typedid = NorrorelTypedId.Create(refmap.SourceDomainTypeName, refmap.SourceEntityId);
                if (processedEntities.Contains(typedid))
                {
                    result.Remove(refmap);
                }
                else
                {
                    processedEntities.Add(typedid);
                }
            }

            // Drops relations of the user to itself: the same domain type and the same id on both
            // ends, where that id is the user's.
            result.RemoveAll(x => x.SourceDomainTypeName == x.TargetDomainTypeName && x.SourceEntityId == x.TargetEntityId && x.SourceEntityId == entity.Id);

            // Example: if the permission is granted but one remaining relation has IsBlocked true,
            // the row cannot be activated.
            row.CanBeActivated = Permissions.HasDataPermission(row.Entity, EntityPermission.Delete, false) && !result.Any(x => x.IsBlocked);
            row.NumCascadedDeleteEntities = result.Count(x => x.IsCascadeDelete);
            row.NumNonCascadeDeleteRelations = result.Count(x => !x.IsCascadeDelete);

            // Cascade relations come first, and within each group blocked ones come first. OrderBy
            // is stable, so the server order is otherwise kept.
            var returnlist = result.OrderByDescending(x => x.IsCascadeDelete).ThenByDescending(x => x.IsBlocked).ToList();

            ReferencesPerEntity[entity.Id] = returnlist;
        }

        /// <summary>
        /// Fetches every relation of one entity from the server in rounds. The progress object is
        /// sent as a JSON argument, and the returned one replaces it. Its relations are collected,
        /// and the loop stops once the object reports IsFinished.
        /// </summary>
        private async Task<List<RefMapRelationDto>> GetRefMapRelationsForEntity(NorrorelTypedId typedId)
        {
            var result = new List<RefMapRelationDto>();
            var domainType = typedId.DomainType;
            // The handler is given ProgressPercentage and CurrentProgressInfo, and its
            // long-running task id is put into the request object.
            using (var handler = new ProgressNotificationHandler(this, () => ProgressPercentage, null, null, () => CurrentProgressInfo))
            {
                var progressInfo = new SearchWhereReferencedProgressInfo(domainType, typedId.Id) { LongRunningTaskId = handler.LongRunningTaskId };

                while (!progressInfo.IsFinished)
                {
                    progressInfo = (await ApiClient.ExecuteFunction(NorrorelApiFunction.SearchWhereReferencedBeforeDelete, domainType, typedId.Id, new FunctionArgument().WithJsonObject(progressInfo), handler)).Result.Json.FromJson<SearchWhereReferencedProgressInfo>();
                    result.AddRange(progressInfo.RefMapRelations);
                    // Collected relations and counters are reset before the object is sent again,
                    // so the next request does not carry back what was already received.
                    progressInfo.RefMapRelations = new List<RefMapRelationDto>();
                    progressInfo.NumberOfBlockingReferences = 0;
                    progressInfo.NumberOfNonBlockingReferences = 0;
                }
            }
            return result;
        }

        /// <summary>
        /// Depth-first walk over cascading relations, starting from the source entity of
        /// parentRefmap. processedEntities is shared down one call tree and stops revisits, so a
        /// cycle B to C to B ends when B comes up again. Returns every cascade relation found
        /// below, in visit order, but not parentRefmap itself.
        /// </summary>
        private async Task<List<RefMapRelationDto>> GetCascadedRefMapRelationsRecursive(RefMapRelationDto parentRefmap, HashSet<NorrorelTypedId> processedEntities = null)
        {
            processedEntities ??= new HashSet<NorrorelTypedId>();
            var result = new List<RefMapRelationDto>();

            // The visited set is keyed by the source entity of the relation being expanded.
            var typeId = NorrorelTypedId.Create(parentRefmap.SourceDomainTypeName, parentRefmap.SourceEntityId);
            if (processedEntities.Contains(typeId))
            {
                return result;
            }
            processedEntities.Add(typeId);

            var parentRefmaps = await GetRefMapRelationsForEntity(typeId);
            // Only cascade relations are followed; the entity's other relations only feed the
            // blocked check below.
            foreach (var refmaprelation in parentRefmaps.Where(x => x.IsCascadeDelete))
            {
                result.Add(refmaprelation);
                var subResult = await GetCascadedRefMapRelationsRecursive(refmaprelation, processedEntities);
                result.AddRange(subResult);
            }

            // When the entity has any blocked relation, the parent relation is flagged as blocked
            // by the cascade. IsCascadeBlockedByWorkingCopy is true only when every blocked
            // relation points from an entity to itself; one blocked relation to a different entity
            // makes it false.
            if (parentRefmaps.Any(x => x.IsBlocked))
            {
                parentRefmap.IsBlockedByCascadeDelete = true;
                parentRefmap.IsCascadeBlockedByWorkingCopy = parentRefmaps.Where(x => x.IsBlocked).All(x => x.SourceDomainTypeName == x.TargetDomainTypeName && x.SourceEntityId == x.TargetEntityId);
            }

            return result;
        }


        #endregion

        #region Progress

        public double ProgressPercentage
        {
            get { return _ProgressPercentage; }
            set
            {
                if (_ProgressPercentage == value)
                {
                    return;
                }
                _ProgressPercentage = value;
                OnPropertyChanged(nameof(ProgressPercentage));
            }
        }
        private double _ProgressPercentage;

        /// <summary>
        /// Set false both when a search starts and when it ends.
        /// </summary>
        public bool ShowProgressBar
        {
            get { return _ShowProgressBar; }
            set
            {
                if (_ShowProgressBar == value)
                {
                    return;
                }
                _ShowProgressBar = value;
                OnPropertyChanged(nameof(ShowProgressBar));
            }
        }
        private bool _ShowProgressBar;

        /// <summary>
        /// Starts as 0s, holds done/total text while a search runs and is emptied afterwards.
        /// </summary>
        public string ElapsedTime
        {
            get { return _elapsedTime; }
            set
            {
                if (string.Equals(_elapsedTime, value, StringComparison.Ordinal))
                {
                    return;
                }
                _elapsedTime = value;
                OnPropertyChanged(nameof(ElapsedTime));
            }
        }
        private string _elapsedTime = "0s";

        /// <summary>
        /// Besides its own change, it raises changes for ConfirmEnabled and CancelEnabled, which
        /// are computed from it, so buttons bound to them update.
        /// </summary>
        public bool IsProcessing
        {
            get { return _IsProcessing; }
            set
            {
                if (_IsProcessing == value)
                {
                    return;
                }
                _IsProcessing = value;
                OnPropertyChanged(nameof(ConfirmEnabled));
                OnPropertyChanged(nameof(CancelEnabled));
                OnPropertyChanged(nameof(IsProcessing));
            }
        }
        private bool _IsProcessing;

        /// <summary>
        /// The getter always returns an empty string, so the equality check skips only an empty
        /// value and every other value is parsed again. The value is read as DeleteProgressInfo
        /// JSON and turned into ElapsedTime. Example: total 120, remaining 20 and 3.46 seconds give
        /// 100/120 in 3.5 sec, using the current culture's decimal separator. Unparseable text or
        /// null leaves ElapsedTime unchanged, but the change notification is still raised.
        /// </summary>
        public string CurrentProgressInfo
        {
            get { return ""; }
            set
            {
                if (string.Equals(CurrentProgressInfo, value, StringComparison.Ordinal))
                {
                    return;
                }
                try
                {
                    var progressInfo = value?.FromJson<DeleteProgressInfo>();

                    if (progressInfo != null)
                    {
                        ElapsedTime = $"{progressInfo.TotalNumberOfReferences - progressInfo.RemainingNumberOfReferences}/{progressInfo.TotalNumberOfReferences} in {progressInfo.DurationInSeconds:F1} sec.";
                    }

                }
                catch
                {
                }
                OnPropertyChanged(nameof(CurrentProgressInfo));
            }
        }
        #endregion

        #region Subclasses

        #endregion

        #region Commands

        /// <summary>
        /// Command handler: it runs ConfirmAll and closes the dialog with true only when Confirmed
        /// was set; otherwise the dialog stays open. Being async void, it cannot be awaited by its
        /// caller.
        /// </summary>
        public async void ConfirmSelected()
        {
            await ConfirmAll();
            if (Confirmed)
            {
                await TryCloseAsync(Confirmed);
            }
        }

        #endregion

        /// <summary>
        /// Sets Confirmed from the current rows with the same rule as ConfirmEnabled, minus the
        /// IsProcessing part. It is virtual, so a derived view model can replace the check.
        /// </summary>
        public virtual async Task ConfirmAll()
        {
            Confirmed = RowsDict.Values.All(x => x.CanBeActivated == true);

            await Task.CompletedTask;
        }
    }
}
