/*
 * A wizard page that lets the user check entities of type TList in a grid and writes the checked
 * ids into the shared configuration under ObjectIndex. OnInitialized builds the grid view model,
 * loading saved selections and query definitions when multi-select folder navigation applies.
 * OnViewLoaded, and OnActivated when changes are pending, apply configuration-derived filters and
 * restore checked items. Every grid change flows through EntitySelectionUpdated into
 * SyncConfigurationWithView, which refills the configuration's id collection. EvaluatePage
 * validates the page, filters by permission, optionally takes entity locks and runs domain checks,
 * using flags that OnLeave sets just before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Generic;

public class SelectWithListControlPerfViewModel<TList> : WizardIntermediateFinisherViewModel, IHasSelection, IHandleCopyPaste
    where TList : class, IListObject, new()
{
    /// <summary>
    /// Inverse of the constructor's multiSelectFolderNavigation flag; true sends OnInitialized down
    /// the plain grid path and puts "_SingleNav" into the user-setting key.
    /// </summary>
    private readonly bool _singleSelectFolderNavigation;
    /// <summary>
    /// Optional fixed item list given to the grid as custom items; EvaluatePage also uses it,
    /// instead of loading every TList from the API, when no grid exists.
    /// </summary>
    private readonly IEnumerable<TList> _entities;
    private readonly NorrorelFilter<TList> _filter;
    private readonly INorrorelGridContext<TList> _overrideContext;
    /// <summary>
    /// EntityPermission.None makes EvaluatePage skip permission filtering of the configuration
    /// entities.
    /// </summary>
    private readonly EntityPermission _configurationEntitiesDataPermission;
    private readonly bool _initializeOnEmptyList;
    private readonly bool _mandatory;
    private readonly EntityLockHelper _entityLockHelper;
    /// <summary>
    /// Builds a filter from the current configuration; ApplyFiltersFromConfiguration AND-combines
    /// it with _filter when both exist.
    /// </summary>
    private readonly Func<Configuration, NorrorelFilter<TList>> _getFilterAfterConfigurationSelected;
    /// <summary>
    /// When true, checked state is never restored from the configuration, the grid is created with
    /// defaultSelected true, and EvaluatePage syncs the selection by hand.
    /// </summary>
    private readonly bool _ignoreConfigurationSelections;
    private readonly bool _hideFolderNavigationPane;
    private readonly ApplicationSettings _applicationSettings;
    /// <summary>
    /// Set by EntitySelectionUpdated and cleared by UpdateState after it re-syncs the
    /// configuration.
    /// </summary>
    private bool _isDirty;
    private readonly ConfigurationSelectViaHelper _configurationSelectViaHelper;
    private bool _showMultiUserDataControl;
    /// <summary>
    /// Starts true so pages without a lock helper can pass; EvaluatePage sets it false while
    /// locking and back to true only when locks succeed or are skipped, and its result is ANDed
    /// with it.
    /// </summary>
    private bool _noLockingEntities = true;
    /// <summary>
    /// True only after leaving forward; gates saving the grid selection into user settings at the
    /// end of EvaluatePage.
    /// </summary>
    private bool _saveSelectionInUserSettings;
    private readonly SelectGridOptions _gridOptions;

    protected ISharedConfiguration SharedState { get; }

    /// <summary>
    /// Becomes true after the first OnViewLoaded; until then OnActivated does nothing, so the first
    /// restore of filters and checks happens in OnViewLoaded.
    /// </summary>
    protected bool IsViewLoaded
    {
        get;
        set
        {
            if (field == value)
                return;
            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Optional callback that gets the shared state, the selected items and the Errors list to
    /// append messages to; EvaluatePage ANDs its result in only when a grid exists.
    /// </summary>
    protected Func<ISharedConfiguration, NorrorelObservableCollection<TList>, IList<NorrorelTranslateToken>, bool>
        ExecuteCustomValidation { get; }

    public override NorrorelTranslateToken DisplayToken { get; }

    public ConfigurationObjectIndex ObjectIndex { get; }

    /// <summary>
    /// Null until OnInitialized creates it; several members test for null and fall back to
    /// configuration data or the fallback id list.
    /// </summary>
    public ISelectEntityViewModel<TList> ListControlViewModel
    {
        get;
        protected set
        {
            if (Equals(field, value))
                return;
            field = value;
            OnPropertyChanged();
        }
    }

    public SelectWithListControlPerfViewModel(
        ISharedConfiguration sharedState,
        ConfigurationObjectIndex objectIndex,
        EntityPermission configurationEntitiesDataPermission,
        bool multiSelectFolderNavigation,
        IEnumerable<TList> entities = null,
        NorrorelFilter<TList> filter = null,
        INorrorelGridContext<TList> overrideContext = null,
        NorrorelTranslateToken domainTypeDisplayTokenOverwrite = null,
        bool mandatory = true,
        bool initializeOnEmptyList = false,
        EntityLockHelper entityLockHelper = null,
        Func<Configuration, NorrorelFilter<TList>> getFilterAfterConfigurationSelected = null,
        bool ignoreConfigurationSelections = false,
        bool hideFolderNavigationPane = false,
        NorrorelTranslateToken customHeader = null,
        SelectGridOptions gridOptions = null,
        Func<ISharedConfiguration, NorrorelObservableCollection<TList>, IList<NorrorelTranslateToken>, bool>
            executeCustomValidation = null,
        Configuration defaultConfiguration = null
    ) : base(sharedState, defaultConfiguration)
    {
        _singleSelectFolderNavigation = !multiSelectFolderNavigation;
        _entities = entities;
        _filter = filter;
        _overrideContext = overrideContext;
        _configurationEntitiesDataPermission = configurationEntitiesDataPermission;
        _initializeOnEmptyList = initializeOnEmptyList;
        _mandatory = mandatory;
        _entityLockHelper = entityLockHelper;
        _getFilterAfterConfigurationSelected = getFilterAfterConfigurationSelected;
        _ignoreConfigurationSelections = ignoreConfigurationSelections;
        _hideFolderNavigationPane = hideFolderNavigationPane;
        // A caller-supplied options object is changed in place by WithUserSettings below.
        _gridOptions = gridOptions ?? new SelectGridOptions();
        // The key joins the batch grid setting name, the list type name and the navigation suffix,
        // so a type named ListRecipe with multi-select ends in "ListRecipe_MultiNav" and each type
        // and mode keeps its own grid settings.
        var userSettingKey = NorrorelUserSettingKey.GetOrCreateKey(
            UserSettingKey.BatchProcessingEntityGrid.Name + typeof(TList).Name +
            (_singleSelectFolderNavigation ? "_SingleNav" : "_MultiNav"));
        _gridOptions.WithUserSettings(UserSettingsService.Controls.GetOrCreateUserSetting(userSettingKey));
        _applicationSettings = new ApplicationSettings(ApplicationServices.ClientContext);

        // The base constructor has already received sharedState; a null value still throws here
        // before any further setup.
        SharedState = sharedState ?? throw new ArgumentNullException(nameof(sharedState));

        ObjectIndex = objectIndex;
        var domainType = NorrorelDomainType.GetByType<TList>();
        DisplayToken = domainTypeDisplayTokenOverwrite ?? domainType.TranslateTokenPlural;

        // Without a custom header, the label is filled with the lowercased plural name of the
        // domain type.
        Header = customHeader ?? BestmixToken.UILabel_SelectTheItems.WithParamsToLower(domainType.TranslateTokenPlural);

        ExecuteCustomValidation = executeCustomValidation;

        _configurationSelectViaHelper = new ConfigurationSelectViaHelper(ApiClient);
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // One select context is shared by both grid-creation branches below.
        var selectContext = new SelectFromListContext<TList>
        {
            CustomItems = _entities,
            CustomContext = _overrideContext,
            GridOptions = _gridOptions,
            HideFolderNavigationPane = _hideFolderNavigationPane
        };

        // The plain grid is used for single-select navigation, for types without saved-selection
        // support, or for hierarchical types; only the other case loads saved selections and query
        // definitions.
        if (_singleSelectFolderNavigation ||
            !BestmixSelectionType.HasSelectionsFor<TList>() ||
            typeof(TList).Is<IDisplayHierarchical>())
        {
            ListControlViewModel = SelectEntityViewModelFactory.CreateInstance(true, _filter, selectContext:
                selectContext, initializeOnEmptyList: _initializeOnEmptyList,
                defaultSelected: _ignoreConfigurationSelections);
        }
        else
        {
            // RunSync blocks until both API loads finish, so ListControlViewModel is assigned
            // before the callback is hooked up below.
            AsyncHelpers.RunSync(async () =>
            {
                var selections = await GetSelections();
                var queryDefinitions = await GetQueryDefinitions();
                var queryDefinitionSelectionHelper = new QueryDefinitionSelectionHelper(ApiClient);

                this.ListControlViewModel = SelectEntityViewModelFactory.CreateInstance(true, _filter, selections,
                    queryDefinitions, queryExecutor: queryDefinitionSelectionHelper.QueryExecutor,
                    selectContext: selectContext, initializeOnEmptyList: _initializeOnEmptyList,
                    defaultSelected: _ignoreConfigurationSelections);
            });
        }

        // Hooking the callback routes every checkbox change in the grid into
        // EntitySelectionUpdated.
        ListControlViewModel.EntitySelectionUpdated = EntitySelectionUpdated;
    }

    public override async Task OnViewLoaded()
    {
        await base.OnViewLoaded();

        // Filters go in before the checked state is restored; passing true makes the ids come from
        // the selection helper instead of the raw collection.
        ApplyFiltersFromConfiguration();
        await ApplyCheckedStateForConfiguration(true);
        IsViewLoaded = true;
    }

    public override async Task OnActivated()
    {
        if (IsViewLoaded)
        {
            // Re-applies only when this page or the shared state reports changes; only this page's
            // flag is reset afterwards.
            if (HasPendingChanges || SharedState.HasPendingChanges)
            {
                ApplyFiltersFromConfiguration();
                await ApplyCheckedStateForConfiguration(false);
                HasPendingChanges = false;
            }
        }
    }

    /// <summary>
    /// Does nothing when configuration selections are ignored or no grid exists; otherwise
    /// initializes the grid if needed, clears it and checks the configured ids.
    /// </summary>
    public async Task ApplyCheckedStateForConfiguration(bool initialActivation)
    {
        if (!_ignoreConfigurationSelections && ListControlViewModel != null)
        {
            if (!ListControlViewModel.IsInitialized)
                await ListControlViewModel.OnInitialized();

            // Clearing first keeps ids from an earlier configuration from staying checked.
            ListControlViewModel.ClearSelection();
            IEnumerable<int> selectedEntityIds;
            // The first activation asks the helper for ids by configuration, object index and
            // domain type name; later activations read the collection that
            // SyncConfigurationWithView keeps current.
            if (initialActivation)
            {
                selectedEntityIds = await _configurationSelectViaHelper.DetermineSelectedEntityIds(
                    SharedState.Configuration, ObjectIndex, GetDomainType().Name);
            }
            else
            {
                selectedEntityIds = SharedState.Configuration.GetEntityIdCollection(ObjectIndex).EntityIds;
            }

            await ListControlViewModel.ApplyCheckedStateForSelection(selectedEntityIds.ToList());
        }
    }

    /// <summary>
    /// Without a filter factory this is a no-op; with a factory and _filter both filters are ANDed,
    /// and with a factory alone its filter is applied by itself.
    /// </summary>
    public void ApplyFiltersFromConfiguration()
    {
        if (_getFilterAfterConfigurationSelected != null)
        {
            var filterAfterConfigurationSelected = _getFilterAfterConfigurationSelected(SharedState.Configuration);

            if (_filter != null)
            {
                var filters = new List<INorrorelFilter> { _filter, filterAfterConfigurationSelected };
                var combinedFilter = new NorrorelFilter<TList>(NorrorelBooleanOperator.And, filters.ToArray());
                ListControlViewModel.ApplyFilter(combinedFilter);
                return;
            }
            ListControlViewModel.ApplyFilter(filterAfterConfigurationSelected);
        }
    }

    /// <summary>
    /// Marks the page and the shared state dirty, writes the selection into the configuration at
    /// once, then tells the wizard about pending changes.
    /// </summary>
    public virtual async Task EntitySelectionUpdated()
    {
        _isDirty = SharedState.HasPendingChanges = true;
        SyncConfigurationWithView();
        await Wizard.TriggerPendingChanges();
    }

    /// <summary>
    /// Selected ids go through a HashSet, so duplicates collapse; the existing collection is
    /// cleared and refilled rather than replaced, and an empty selection leaves it empty.
    /// </summary>
    protected void SyncConfigurationWithView()
    {
        var entityIds = ListControlViewModel.SelectedItems.Select(x => x.Id).ToHashSet();

        var targetCollection = SharedState.Configuration.GetEntityIdCollection(ObjectIndex).EntityIds;

        targetCollection.Clear();
        targetCollection.AddRange(entityIds);
    }

    /// <summary>
    /// Saved selections are matched by the name from GetDomainType, so a list type that represents
    /// another domain type sees that type's selections.
    /// </summary>
    private async Task<IEnumerable<ISelection>> GetSelections()
    {
        var domainType = GetDomainType();
        return (await ApiClient.GetListObjects<ListSelection>()).Where(x => x.DomainType.Name == domainType.Name);
    }

    private async Task<IEnumerable<IQueryDefinition>> GetQueryDefinitions()
    {
        var domainType = GetDomainType();
        return (await ApiClient.GetListObjects<ListQueryDefinition>()).Where(x => x.DomainType.Name == domainType.Name);
    }

    /// <summary>
    /// Resolves to the represented domain type when one is set, so selections, query definitions
    /// and the selection helper all use the same type name.
    /// </summary>
    private NorrorelDomainType GetDomainType()
    {
        var domainType = NorrorelDomainType.GetByType<TList>();
        if (domainType.RepresentedDomainType != null)
            domainType = NorrorelDomainType.GetByType(domainType.RepresentedDomainType);

        return domainType;
    }

    /// <summary>
    /// Re-syncs only if a grid change happened since the last sync.
    /// </summary>
    public override Task UpdateState()
    {
        if (_isDirty)
        {
            SyncConfigurationWithView();
            _isDirty = false;
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Leaving is always allowed; going backward clears both flags, going forward sets the save
    /// flag and, when a lock helper exists, the lock-dialog flag.
    /// </summary>
    public override Task<bool> OnLeave(WizardPageDirection direction)
    {
        _showMultiUserDataControl = direction == WizardPageDirection.Forward && _entityLockHelper != null;
        _saveSelectionInUserSettings = direction == WizardPageDirection.Forward;
        return Task.FromResult(true);
    }

    public override async Task<bool> EvaluatePage()
    {
        // Errors are cleared so each evaluation reports only its own failures.
        Errors.Clear();

        IEnumerable<int> entityIds = null;
        // Without a grid, the candidate ids come from _entities or all TList objects, narrowed by
        // _filter; they serve only as the fallback for the permission filter.
        if (ListControlViewModel == null)
        {
            var listObjects = _entities ?? await ApiClient.GetListObjects<TList>();
            var entities = listObjects.ToList();
            if (_filter != null)
                entities = _filter.Apply(entities);

            entityIds = entities.Select(x => x.Id);
        }

        // The last argument tells the helper whether a grid is present.
        await _configurationSelectViaHelper.UpdateConfigurationSelection(SharedState.Configuration, ObjectIndex,
            GetDomainType().Name, ListControlViewModel != null);

        // Permission filtering uses the grid's entities when present and the fallback ids
        // otherwise.
        if (_configurationEntitiesDataPermission != EntityPermission.None)
        {
            SharedState.Configuration.FilterAllowedConfigurationEntities(ObjectIndex,
                _configurationEntitiesDataPermission,
                ListControlViewModel?.Entities?.Select(x => x.Id) ?? entityIds);
        }

        if (_entityLockHelper is not null)
        {
            _noLockingEntities = false;

            List<NorrorelTypedId> entitiesToLock = null;

            // Locks are only taken for a saved configuration or when the grid has checked items. A
            // new configuration with nothing picked skips locking and sets the flag to true.
            if (SharedState.Configuration.IsNotNew || ListControlViewModel?.SelectedItems.Any() is true)
            {
                // With recipe versions, the lock set is every grid version of the selected
                // formulas; otherwise it is the typed ids of ObjectCollection1, with recipe
                // dimensions added by the helper.
                if (_applicationSettings.UseRecipeVersions)
                    entitiesToLock = GetAllVersions();
                else
                {
                    entitiesToLock = SharedState.Configuration.Selections.ObjectCollection1.ListObjects
                        .Select(x => x.GetTypedId()).ToList();

                    await _entityLockHelper.HydrateRecipeDimensionsToLockForBatch(entitiesToLock);
                }

                // The dialog flag set in OnLeave is passed here and reset below.
                var lockResult = await _entityLockHelper.AddLocksToGroupOrShowMdc(
                    EntityLockActionType.SelectingItems, entitiesToLock, this, _showMultiUserDataControl);

                // A cancelled lock adds an error and returns false at once, leaving
                // _noLockingEntities false.
                if (lockResult == LockResult.CancelCurrentAction)
                {
                    Errors.Add(BestmixToken.UILabel_ASelectedItemIsLocked);
                    return false;
                }

                _noLockingEntities = true;
                entitiesToLock = null;                
            }
            else
                _noLockingEntities = true;

            // Resetting keeps the dialog flag from carrying over to a later evaluation that did
            // not follow a forward leave.
            _showMultiUserDataControl = false;
        }

        var dictionary = SharedState.Configuration.GetEntityIdCollection(ObjectIndex);

        var idsAreValid = true;
        // For formula-derived domain types, customer and site ids in the page filter must overlap
        // the selected ones.
        if (typeof(Formula).IsAssignableFrom(dictionary.DomainType.DomainObjectType))
        {
            var selectedCustomerIds = dictionary.ListObjects.Cast<IHasCustomerId>().Select(x => x.CustomerId);
            var selectedSiteIds = dictionary.ListObjects.Cast<IHasSite>().Select(x => x.SiteId);

            //From the filter.
            var filteredCustomerIds = _filter?.FilterFields
                .Where(x => x.FieldName == nameof(IHasCustomerId.CustomerId))
                .SelectMany(x => x.Values).Select(x => int.Parse(x)).ToList();

            var filteredSiteIds = _filter?.FilterFields.Where(x => x.FieldName == nameof(IHasSite.SiteId))
                .SelectMany(x => x.Values).Select(x => int.Parse(x)).ToList();

            // Once the grid has entities the check passes; otherwise each filter must share an id
            // with the selection, e.g. filter site ids {3} against selected {3, 5} is valid,
            // against {5} it is not.
            if (!filteredCustomerIds.IsNullOrEmpty() && !filteredSiteIds.IsNullOrEmpty())
            {
                idsAreValid = ListControlViewModel?.Entities != null ||
                              ((!filteredCustomerIds.Any() || filteredCustomerIds.Intersect(selectedCustomerIds).Any()) &&
                               (!filteredSiteIds.Any() || filteredSiteIds.Intersect(selectedSiteIds).Any()));
            }
            else if (!filteredCustomerIds.IsNullOrEmpty())
            {
                // customer only
                idsAreValid = ListControlViewModel?.Entities != null ||
                              (!filteredCustomerIds.Any() || filteredCustomerIds.Intersect(selectedCustomerIds).Any());
            }
            else if (!filteredSiteIds.IsNullOrEmpty())
            {
                // site only
                idsAreValid = ListControlViewModel?.Entities != null ||
                              (!filteredSiteIds.Any() || filteredSiteIds.Intersect(selectedSiteIds).Any());
            }
            else
            {
                // With no customer or site filter, the page is valid when there is no grid or the
                // grid has entities.
                idsAreValid = ListControlViewModel == null || ListControlViewModel.Entities != null;
            }
        }

        if (_ignoreConfigurationSelections && ListControlViewModel != null)
        {
            //Ignore selected items will break normal selection.
            //Therefore, when ignoring the selection, we manually sync the selection before allowing progress to the next selection dialog.
            //This happens because the normal selection process checks items within the list and assigns ObjectCollection1.ListObjects with Prio 1 then. At this point, the SelectionListControl does not know about the ignored items so it yields an empty list, overwriting the ignored entities in the collection. When then the next control operates based on ObjectCollection1 the selection is empty.
            SyncConfigurationWithView();
        }

        // Valid ids are required, plus at least one selected id unless the page is optional or the
        // configuration type is Import.
        var result = idsAreValid && (!_mandatory ||
                                     dictionary.EntityIds.Any() ||
                                     SharedState.Configuration.ConfigurationTypeName ==
                                     BestmixConfigurationType.Import
                                         .Name); //Import must handle self the validation due to different types of Entities to import
        if (!result)
        {
            Errors.Add(BestmixToken.UILabel_YouNeedToSelectAtLeastOneItem.WithParamsToLower(
                NorrorelDomainType.GetByType<TList>().TranslateToken));
        }

        if (SharedState.Configuration.ConfigurationComposedTypeName ==
            BestmixConfigurationComposedType.BatchProcessingRationsDetail.Name)
        {
            // With a grid, `as` yields null when SelectedItems is not a sequence of ListRation,
            // and the check is skipped; without a grid the configuration's entities are used if
            // any ids exist.
            var ids = ListControlViewModel != null
                ? ListControlViewModel.SelectedItems as IEnumerable<ListRation>
                : (dictionary.EntityIds.Any()
                    ? dictionary.GetEntityDictionary()?.Values.Cast<ListRation>().ToList()
                    : null);

            if (ids is not null)
            {
                // A selection holding both percentual and absolute rations fails.
                if (ids.Any(e => e.DomainSubType == BestmixRationSubType.PercentualRation))
                {
                    if (ids.Any(e => e.DomainSubType == BestmixRationSubType.AbsoluteRation))
                    {
                        result = false;
                        Errors.Add(BestmixToken.UILabel_NotAllowedBothPercentualAndAbsoluteRations);
                    }
                }
            }
        }

        // Runs only for flash report recipes on the main index with a grid present.
        if (SharedState.Configuration.ConfigurationComposedTypeName ==
                BestmixConfigurationComposedType.FlashReportRecipes.Name && ListControlViewModel != null &&
            ObjectIndex == ConfigurationObjectIndex.Main)
        {
            // A server function receives the selected ids and reports whether multi-level recipes
            // are involved.
            var hasMultiLevelInvolved = await ExecuteTypedFunction<IEnumerable<int>, bool>(
                ApiFunction.RecipeValidateMultiLevel,
                new Recipe(), dictionary.EntityIds);

            if (hasMultiLevelInvolved)
            {
                Errors.Add(BestmixToken.ErrMsg_FlashReports_CannotPrintFlashReportsMultiLevel);
                result = false;
            }

            // Each selected item is cast with `as`, so an item that is not a ListRecipe is passed
            // to the status check as null.
            if (ListControlViewModel.SelectedItems.Any(x =>
                    !StatusSettingsHelper.CanPrintItemReport(x as ListRecipe)))
            {
                Errors.Add(BestmixToken.ErrMsg_NotEnabledStatusSetting_CannotPrintFlashReports);
                result = false;
            }
        }

        // Because of the short-circuit AND, the callback is not invoked when the result is already
        // false.
        if (ExecuteCustomValidation is not null && ListControlViewModel != null)
            result = result && ExecuteCustomValidation(SharedState, ListControlViewModel.SelectedItems, Errors);

        // Selection is saved only for a valid page with no lock outcome pending that is being left
        // forward.
        if (result && _noLockingEntities && _saveSelectionInUserSettings)
            ListControlViewModel.SaveSelectionInUserSettings();

        return result && _noLockingEntities;
    }

    /// <summary>
    /// On a fast finish this page may never have been shown, so the list is initialized first. This
    /// call is awaited.
    /// </summary>
    protected override async Task<bool> CanFinish()
    {
        // Initialization happens only when this page is the wizard's finisher, a fast finish is
        // requested and the grid was never initialized.
        if (ListControlViewModel != null && Wizard.Finisher == this && FinishFast &&
            !ListControlViewModel.IsInitialized)
            await ListControlViewModel.OnInitialized();

        return await EvaluatePage();
    }

    /// <summary>
    /// A paste is handled like a selection change, so the configuration and wizard state update the
    /// same way.
    /// </summary>
    public Task OnAfterCopyPaste()
    {
        return EntitySelectionUpdated();
    }
    
    /// <summary>
    /// Returns an empty list unless the grid has selected items and the domain type has a formula
    /// master guid. Otherwise it collects the guids of the configuration's entities and returns
    /// every grid entity sharing one, so a selected recipe with guid G and three grid versions of G
    /// yields three typed ids.
    /// </summary>
    private List<NorrorelTypedId> GetAllVersions()
    {
        var entityCollection = SharedState.Configuration.GetEntityIdCollection(ObjectIndex);
        List<NorrorelTypedId> entitiesToLock = [];
        if (ListControlViewModel?.SelectedItems.Count() > 0 &&
            typeof(IHasFormulaMasterGuid).IsAssignableFrom(entityCollection.DomainType.DomainObjectType))
        {
            var formulaMasterGuids = entityCollection.ListObjects.Cast<IHasFormulaMasterGuid>()
                .Select(x => x.FormulaMasterGuid)
                .ToHashSet();
            entitiesToLock =  ListControlViewModel?.Entities.Cast<ListRecipe>()
                .Where(x => formulaMasterGuids.Contains(x.FormulaMasterGuid))
                .Select(x => x.GetTypedId()).ToList();
            
        }

        return entitiesToLock;
    }
}
