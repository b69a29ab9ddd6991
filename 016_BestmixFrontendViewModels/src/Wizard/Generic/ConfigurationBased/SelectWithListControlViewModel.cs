/*
 * Lets the user pick `TList` list objects in a wizard page and keeps the shared configuration's
 * entity id collection at `ObjectIndex` matching the grid's checked items. `OnInitialized` builds
 * the select control, with or without saved selections and query definitions. `OnViewLoaded` and
 * later activations apply configuration-driven filters and restore the checked ids. Each selection
 * change copies the checked ids into the configuration and notifies the wizard. `EvaluatePage`,
 * run from `CanFinish`, checks permissions, entity locks, the mandatory rule, ration mixing and
 * optional custom validation, using flags that `OnLeave` sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Wizard.ImportExport;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

[Obsolete("This class is obsolete and should not be used anymore for new SelectWithListControl view models!")]
public class SelectWithListControlViewModel<TList> : WizardIntermediateFinisherViewModel, IHasSelection, IHandleCopyPaste where TList : class, IListObject, new()
{
    #region Fields & Properties

    /// <summary>
    /// Shared wizard state: its `Configuration` stores the selected ids under `ObjectIndex`, and
    /// its `HasPendingChanges` flag is raised on every selection change and read on reactivation.
    /// </summary>
    protected readonly ISharedConfiguration _sharedState;
    
    /// <summary>
    /// Inverted from the constructor's `multiSelectFolderNavigation`; it picks the plain select
    /// control and becomes part of the grid user-setting key.
    /// </summary>
    private readonly bool _singleSelectFolderNavigation;

    /// <summary>
    /// Optional fixed item list for the grid; when null and no list control exists, `EvaluatePage`
    /// loads every `TList` from the API instead.
    /// </summary>
    private readonly IEnumerable<TList> _entities;

    private readonly NorrorelFilter<TList> _filter;

    private readonly INorrorelGridContext<TList> _overrideContext;

    /// <summary>
    /// `EntityPermission.None` skips the permission filtering in `EvaluatePage`.
    /// </summary>
    private readonly EntityPermission _configurationEntitiesDataPermission;

    private readonly bool _initializeOnEmptyList;

    /// <summary>
    /// When true, `EvaluatePage` requires at least one selected id, except for import
    /// configurations.
    /// </summary>
    private readonly bool _mandatory;

    /// <summary>
    /// When null, `EvaluatePage` skips all locking and `_noLockingEntities` keeps its initial true.
    /// </summary>
    private readonly EntityLockHelper _entityLockHelper;

    /// <summary>
    /// Builds an extra filter from the current configuration; `ApplyFiltersFromConfiguration` ANDs
    /// it with `_filter`.
    /// </summary>
    private readonly Func<Configuration, NorrorelFilter<TList>> _getFilterAfterConfigurationSelected;

    /// <summary>
    /// When true, checked state is never restored from the configuration, and `EvaluatePage` copies
    /// the view's selection into it instead.
    /// </summary>
    private readonly bool _ignoreConfigurationSelections;

    /// <summary>
    /// Receives the shared state, the selected items and the `Errors` list it may add to; returning
    /// false blocks the page. It is only called while a list control exists.
    /// </summary>
    protected Func<ISharedConfiguration, NorrorelObservableCollection<TList>, IList<NorrorelTranslateToken>, bool> ExecuteCustomValidation { get; }

    protected readonly ConfigurationSelectViaHelper _configurationSelectViaHelper;

    /// <summary>
    /// Set by `EntitySelectionUpdated` and cleared by `UpdateState` after it syncs the
    /// configuration.
    /// </summary>
    private bool _isDirty;

    /// <summary>
    /// Set by a forward `OnLeave` when locking is active, and reset after the lock step in
    /// `EvaluatePage`, so the multi-user dialog is requested at most once per forward leave.
    /// </summary>
    private bool _showMultiUserDataControl;
    
    private bool _saveSelectionInUserSettings;

    /// <summary>
    /// Stays false until `OnViewLoaded` finishes, so `OnActivated` does nothing before the first
    /// load.
    /// </summary>
    protected bool IsViewLoaded;

    #endregion

    #region ctor
    
    public SelectWithListControlViewModel(ISharedConfiguration sharedState, ConfigurationObjectIndex index,
        EntityPermission configurationEntitiesDataPermission, bool multiSelectFolderNavigation,
        IEnumerable<TList> entities = null, NorrorelFilter<TList> filter = null, INorrorelGridContext<TList> contextOverride = null,
        bool mandatory = true,
        NorrorelTranslateToken domainTypeDisplayTokenOverwrite = null,
        bool initializeOnEmptyList = false, EntityLockHelper entityLockHelper = null,
        Func<Configuration, NorrorelFilter<TList>> getFilterAfterConfigurationSelected = null, bool ignoreConfigurationSelections = false,
        SelectGridOptions gridOptions = null,
        bool showFilterControl = true,
        Func<ISharedConfiguration, NorrorelObservableCollection<TList>, IList<NorrorelTranslateToken>, bool>
            executeCustomValidation = null,
        Configuration defaultConfiguration = null)
        : base(sharedState, defaultConfiguration)
    {
        _configurationEntitiesDataPermission = configurationEntitiesDataPermission;
        _sharedState = sharedState ?? throw new ArgumentNullException(nameof(sharedState));
        ObjectIndex = index;
        _singleSelectFolderNavigation = !multiSelectFolderNavigation;
        _entities = entities;
        _filter = filter;
        _overrideContext = contextOverride;
        _mandatory = mandatory;
        _initializeOnEmptyList = initializeOnEmptyList;
        _entityLockHelper = entityLockHelper;
        _getFilterAfterConfigurationSelected = getFilterAfterConfigurationSelected;
        _ignoreConfigurationSelections = ignoreConfigurationSelections;
        _gridOptions = gridOptions ?? new SelectGridOptions();
        // Builds a separate grid settings key per list type and navigation mode, e.g. `TList` =
        // `ListRation` with single navigation gives the `BatchProcessingEntityGrid` name followed
        // by `ListRation_SingleNav`.
        _gridOptions.WithUserSettings(UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey.GetOrCreateKey($"{UserSettingKey.BatchProcessingEntityGrid.Name}{typeof(TList).Name}{(_singleSelectFolderNavigation ? "_SingleNav" : "_MultiNav")}")));
        _showFilterControl = showFilterControl;

        // The header always names the domain type's plural token, even when a display-token
        // override is supplied.
        var domainTypeDisplayToken = NorrorelDomainType.GetByType<TList>().TranslateTokenPlural;

        DisplayToken = domainTypeDisplayTokenOverwrite ?? domainTypeDisplayToken;
        Header = BestmixToken.UILabel_SelectTheItems.WithParamsToLower(domainTypeDisplayToken);

        ExecuteCustomValidation = executeCustomValidation;

        _configurationSelectViaHelper = new ConfigurationSelectViaHelper(ApiClient);
    }

    #endregion 

    #region Base overrides

    public override NorrorelTranslateToken DisplayToken { get; }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        //Select control model
        var selectContext = new SelectFromListContext<TList>
        {
            CustomItems = _entities,
            CustomContext = _overrideContext,
            GridOptions = _gridOptions
        };

        // A plain control without saved selections or query definitions is used for single-select
        // navigation, for types without selection support and for hierarchical types.
        if (_singleSelectFolderNavigation || !BestmixSelectionType.HasSelectionsFor<TList>() ||
            typeof(TList).Is<IDisplayHierarchical>(false))
        {
            ListControlViewModel = SelectEntityViewModelFactory.CreateInstance<TList>(true, _filter, null, null, null,
                null, selectContext, _initializeOnEmptyList, _ignoreConfigurationSelections, null, null, false, null,
                false, _showFilterControl);
        }
        else
        {
            // The lambda runs to completion here, so `ListControlViewModel` is assigned in both
            // branches before the callback wiring below.
            Norrorel.Framework.Helpers.AsyncHelpers.RunSync(async () =>
            {
                var selections = await GetSelections();
                var queryDefinitions = await GetQueryDefinitions();
                var queryDefinitionSelectionHelper = new QueryDefinitionSelectionHelper(ApiClient);
                ListControlViewModel = SelectEntityViewModelFactory.CreateInstance<TList>(true, _filter, selections,
                    queryDefinitions, queryDefinitionSelectionHelper.QueryExecutor, null, selectContext,
                    _initializeOnEmptyList, _ignoreConfigurationSelections, null, null, false, null, false,
                    _showFilterControl);
            });
        }

        // Every selection change in the grid now runs `EntitySelectionUpdated`, which writes the
        // ids into the configuration.
        ListControlViewModel.EntitySelectionUpdated = EntitySelectionUpdated;
        ListControlViewModel.SetParentConductor(this);
    }

    /// <summary>
    /// Called when the associated view is loaded.
    /// </summary>
    /// <returns>An awaitable <see cref="Task"/>.</returns>
    public override async Task OnViewLoaded()
    {
        await base.OnViewLoaded();

        // Filters go first so the checked state is applied to the already filtered list.
        ApplyFiltersFromConfiguration();

        await ApplyCheckedStateForConfiguration(initialActivation: true);

        IsViewLoaded = true;
    }

    public override async Task OnActivated()
    {
        if (IsViewLoaded)
        {
            // Reapplies filters and checked ids only when this page or another page changed
            // something. Only the local flag is cleared; the shared one is left set.
            if (HasPendingChanges || _sharedState.HasPendingChanges)
            {
                //Reset filters from configuration!
                ApplyFiltersFromConfiguration();

                await ApplyCheckedStateForConfiguration(false);

                HasPendingChanges = false;
            }
        }
    }

    public async Task ApplyCheckedStateForConfiguration(bool initialActivation)
    {
        if (!_ignoreConfigurationSelections)
        {
            if (ListControlViewModel != null)
            {
                // The control must be initialized before its selection can be cleared and
                // re-checked.
                if (!ListControlViewModel.IsInitialized)
                    await ListControlViewModel.OnInitialized();

                //Clear selection
                ListControlViewModel.ClearSelection();

                //Load selection from configuration
                IEnumerable<int> selIds;
                // On first load the helper determines the ids; later activations reuse the ids
                // already stored in the configuration, which `SyncConfigurationWithView` keeps
                // current.
                if (initialActivation)
                {
                    selIds = await _configurationSelectViaHelper.DetermineSelectedEntityIds(_sharedState.Configuration,
                        ObjectIndex,
                        GetDomainType().Name);
                }
                else
                    selIds = _sharedState.Configuration.GetEntityIdCollection(ObjectIndex).EntityIds;

                await ListControlViewModel.ApplyCheckedStateForSelection(selIds.ToList());
            }
        }
    }

    /// <summary>
    /// Needs `ListControlViewModel` to be set, so it runs only after `OnInitialized`; without a
    /// configuration filter factory nothing changes.
    /// </summary>
    public void ApplyFiltersFromConfiguration()
    {
        if (_getFilterAfterConfigurationSelected != null)
        {
            var filter = _getFilterAfterConfigurationSelected(_sharedState.Configuration);
            if (_filter != null)
            {
                var filters = new List<INorrorelFilter> { _filter, filter };
                var totalFilter = new NorrorelFilter<TList>(NorrorelBooleanOperator.And, filters.ToArray());
                ListControlViewModel.ApplyFilter(totalFilter);
            }
            else
            {
                ListControlViewModel.ApplyFilter(filter);
            }
        }
    }

    public virtual async Task EntitySelectionUpdated()
    {
        // The chained assignment marks both this page (for `UpdateState`) and the shared state
        // (for other pages' `OnActivated`) as changed.
        _isDirty = _sharedState.HasPendingChanges = true; //Shared and/or local changes!

        // During an import preview, any selection change requests the preview to be rebuilt.
        if (_sharedState is ISharedImportExport importExport2 && importExport2.IsPreviewImport)
        {
            importExport2.RefreshPreviewImport = true;
        }

        SyncConfigurationWithView();

        await Wizard.TriggerPendingChanges(null);
    }

    protected void SyncConfigurationWithView()
    {
        // The collection is cleared and refilled in place rather than replaced, and the set
        // removes duplicates, e.g. checked ids 4, 7, 7 become {4, 7}.
        var selectedIds = ListControlViewModel.SelectedItems.Select(x => x.Id).ToHashSet();
        var entityIdCollection = _sharedState.Configuration.GetEntityIdCollection(ObjectIndex).EntityIds;
        entityIdCollection.Clear();
        entityIdCollection.AddRange(selectedIds);
    }

    #endregion

    #region private methods

    /// <summary>
    /// Filters by the name from `GetDomainType`, so a type with a represented domain type matches
    /// that type's selections.
    /// </summary>
    private async Task<IEnumerable<ISelection>> GetSelections()
    {
        var domainType = GetDomainType();

        return (await this.ApiClient.GetListObjects<ListSelection>())
            .Where(x => x.DomainType.Name == domainType.Name);
    }

    private async Task<IEnumerable<IQueryDefinition>> GetQueryDefinitions()
    {
        var domainType = GetDomainType();

        return (await this.ApiClient.GetListObjects<ListQueryDefinition>())
            .Where(x => x.DomainType.Name == domainType.Name);
    } 

    /// <summary>
    /// Validates the current selection against the configuration, permissions, locks and the domain type's rules.
    /// </summary>
    public override async Task<bool> EvaluatePage()
    {
        //Errors
        Errors.Clear();

        // Candidate ids are only computed without a list control: the fixed items or all items
        // from the API, narrowed by `_filter`.
        IEnumerable<int> customListIds = null;

        if (ListControlViewModel == null)
        {
            //Evaluate new defined filters!
            var customList = (_entities ?? await ApiClient.GetListObjects<TList>()).ToList();
            if (_filter != null)
                customList = _filter.Apply(customList);
            customListIds = customList.Select(x => x.Id);
        }

        //Initial config selection
        await _configurationSelectViaHelper.UpdateConfigurationSelection(_sharedState.Configuration,
            ObjectIndex, GetDomainType().Name, ListControlViewModel != null);

        // Candidate ids come from the grid's entities when present, otherwise from
        // `customListIds`; only production orders also pass `_entities` as the selectable items.
        if (_configurationEntitiesDataPermission != EntityPermission.None)
        {
            var selectableItemIds =
                GetDomainType().Name == BestmixDomainType.ProductionOrder.Name
                    ? _entities
                    : null;
            ConfigurationHelper.FilterAllowedConfigurationEntities(_sharedState.Configuration,
                ObjectIndex, _configurationEntitiesDataPermission,
                ListControlViewModel?.Entities?.Select(x => x.Id) ?? customListIds,
                selectableItemIds);
        }

        //Mdc for already selected items during initialization
        //To show the MultiUserDataControl for previously selected recipes we need to define 
        //which RecipeDimensionId's are selected in advance.
        if (_entityLockHelper != null)
        {
            // Reset before locking so a previous successful run cannot let the page pass if this
            // lock attempt returns early; it becomes true again only after locks were added, the
            // user accepted the multi-user dialog, or there was nothing to lock.
            _noLockingEntities = false;
            // Locking is attempted for saved configurations or when something is checked; a new
            // configuration with nothing checked has nothing to lock.
            if (_sharedState.Configuration.IsNotNew || (ListControlViewModel?.SelectedItems.Any() ?? false))
            {
                // The ids to lock are read from the configuration's
                // `Selections.ObjectCollection1`, not from the collection at `ObjectIndex`.
                var recipeDimensionIdsToLock = _sharedState.Configuration.Selections.ObjectCollection1.ListObjects
                    .Select(x => x.GetTypedId()).ToList();
                await _entityLockHelper.HydrateRecipeDimensionsToLockForBatch(recipeDimensionIdsToLock);
                // If the user cancels because of locks, the page fails at once and
                // `_noLockingEntities` stays false.
                if (await _entityLockHelper.AddLocksToGroupOrShowMdc(
                        EntityLockActionType.SelectingItems,
                        recipeDimensionIdsToLock, this,
                        _showMultiUserDataControl) == LockResult.CancelCurrentAction)
                {
                    Errors.Add(BestmixToken.UILabel_ASelectedItemIsLocked);
                    return false;
                }

                _noLockingEntities = true;
            }
            else
            {
                // A new configuration without selected items has nothing to lock.
                _noLockingEntities = true;
            }

            _showMultiUserDataControl = false;
        }

        var cfgEntityCollection = _sharedState.Configuration.GetEntityIdCollection(ObjectIndex);

        var allowStep = true;
        // The customer and site filter checks below apply only when the configured collection
        // holds formulas.
        if (typeof(Formula).IsAssignableFrom(cfgEntityCollection.DomainType.DomainObjectType))
        {
            var formulaCustomerIds = cfgEntityCollection.ListObjects
                .Cast<IHasCustomerId>().Select(x => x.CustomerId);

            var formulaSiteIds = cfgEntityCollection.ListObjects
                .Cast<IHasSite>().Select(x => x.SiteId);


            //Filter-Filterung
            var cfSearchCustomerIds = _filter?.FilterFields.Where(x => x.FieldName == "CustomerId")
                .SelectMany(x => x.Values).Select(x => int.Parse(x)).ToList();
            // Filter values are parsed with `int.Parse`, so a non-numeric `SiteId` or `CustomerId`
            // value throws `FormatException`.
            var cfSearchSiteIds = _filter?.FilterFields.Where(x => x.FieldName == "SiteId").SelectMany(x => x.Values).Select(x => int.Parse(x)).ToList();

            // Whenever the grid has entities, the step is allowed. Otherwise at least one formula
            // must match each filter, e.g. filter `CustomerId` 5 with formula customers {3, 5}
            // intersects and passes.
            if (!cfSearchCustomerIds.IsNullOrEmpty() && !cfSearchSiteIds.IsNullOrEmpty())
            {
                allowStep = ListControlViewModel?.Entities != null ||
                            (!cfSearchCustomerIds.Any() || formulaCustomerIds.Intersect(cfSearchCustomerIds).Any()) &&
                            (!cfSearchSiteIds.Any() || formulaSiteIds.Intersect(cfSearchSiteIds).Any());
                //EntityIds stimmen mit Filter nicht überein, aber das ist VM Intern definiert, daher möglicherweise nicht übereinstimmt da vm hier, andere oder keinen Filter hat  
            }
            else if (!cfSearchCustomerIds.IsNullOrEmpty())
            {
                allowStep = ListControlViewModel?.Entities != null || (!cfSearchCustomerIds.Any() || formulaCustomerIds.Intersect(cfSearchCustomerIds).Any());
            }
            else if (!cfSearchSiteIds.IsNullOrEmpty())
            {
                allowStep = ListControlViewModel?.Entities != null || (!cfSearchSiteIds.Any() || formulaSiteIds.Intersect(cfSearchSiteIds).Any());
            }
            else if (ListControlViewModel != null)
            {
                // With no customer or site filter, the step needs a grid that has entities;
                // without a list control `allowStep` stays true.
                allowStep = ListControlViewModel.Entities != null;
            }
        }

        // The view's selection is still written into the configuration even though it was never
        // restored from it.
        if (_ignoreConfigurationSelections && ListControlViewModel != null)
        {
            //Backup selected items even if not
            SyncConfigurationWithView();
        }

        // Example: mandatory, no ids and a non-import configuration gives false and adds the
        // "select at least one item" error.
        var allowStepAll = allowStep && (!_mandatory || cfgEntityCollection.EntityIds.Any() ||
                                         _sharedState.Configuration.ConfigurationTypeName ==
                                         BestmixConfigurationType.Import.Name);

        if (!allowStepAll)
        {
            Errors.Add(BestmixToken.UILabel_YouNeedToSelectAtLeastOneItem.WithParamsToLower(NorrorelDomainType.GetByType<TList>().TranslateToken));
        } 

        if (_sharedState.Configuration.ConfigurationComposedTypeName ==
            BestmixConfigurationComposedType.BatchProcessingRationsDetail.Name)
        {
            //Percentual + Absolute Selection not allowed
            var rations = ListControlViewModel == null
                ? (!cfgEntityCollection.EntityIds.IsNotNullOrEmpty()
            ? null
            : _sharedState.Configuration.GetEntityIdCollection(ObjectIndex).GetEntityDictionary()?
                    .Values.Cast<ListRation>().ToList())
                : ListControlViewModel.SelectedItems as IEnumerable<ListRation>;
            if (rations != null)
            {
                // A selection mixing percentual and absolute rations fails the page.
                if (rations.Any(e => e.DomainSubType == BestmixRationSubType.PercentualRation))
                {
                    if (rations.Any(e => e.DomainSubType == BestmixRationSubType.AbsoluteRation))
                    {
                        allowStepAll = false;
                        Errors.Add(BestmixToken.UILabel_NotAllowedBothPercentualAndAbsoluteRations);
                    }
                }
            }
        }

        // Already-failed validation short-circuits, so the custom callback is not called then.
        if (ExecuteCustomValidation != null && ListControlViewModel != null)
        {
            allowStepAll = allowStepAll &&
                           ExecuteCustomValidation(_sharedState, ListControlViewModel.SelectedItems, Errors);
        }

        // Saves only after a valid result with locks resolved and a forward leave; it dereferences
        // `ListControlViewModel` directly.
        if (allowStepAll && _noLockingEntities && _saveSelectionInUserSettings)
        {
            //When everything is valid -> Save selection to user settings
            ListControlViewModel.SaveSelectionInUserSettings();
        }

        // Returns true only when both validation and locking succeeded.
        return !allowStepAll || !_noLockingEntities ? false : allowStepAll;
    }

    /// <summary>
    /// Substitutes the represented domain type when one is set, so selections, query definitions
    /// and configuration lookups use that type's name.
    /// </summary>
    protected NorrorelDomainType GetDomainType()
    {
        var domainType = NorrorelDomainType.GetByType<TList>();
        if (domainType.RepresentedDomainType != null)
            domainType = NorrorelDomainType.GetByType(domainType.RepresentedDomainType);
        return domainType;
    }

    #endregion

    #region interface implementations

    /// <summary>
    /// Updates the state of the object when changes occur.
    /// </summary>
    public override Task UpdateState()
    {
        // Defers the configuration sync until the wizard asks for a state update, and skips it
        // when nothing changed.
        if (_isDirty)
        {
            SyncConfigurationWithView();
            _isDirty = false;
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Starts true so pages without a lock helper pass the final check in `EvaluatePage`.
    /// </summary>
    private bool _noLockingEntities = true;

    /// <summary>
    /// Never blocks leaving; it only records the direction for the next `EvaluatePage`, which does
    /// the actual validation.
    /// </summary>
    public override Task<bool> OnLeave(WizardPageDirection direction)
    {
        _showMultiUserDataControl = direction == WizardPageDirection.Forward && _entityLockHelper != null;
        _saveSelectionInUserSettings = direction == WizardPageDirection.Forward;
        return Task.FromResult(true);
    }

    protected override async Task<bool> CanFinish()
    {
        return await EvaluatePage();
    }

    /// <summary>
    /// A paste is handled exactly like a manual selection change.
    /// </summary>
    public Task OnAfterCopyPaste()
    {
        return EntitySelectionUpdated();
    }

    #endregion

    #region serialization stuff

    public ConfigurationObjectIndex ObjectIndex { get; }
    #endregion

    #region Properties


    ISelectEntityViewModel<TList> _listControlViewModel;
    private readonly bool _showFilterControl;
    private readonly SelectGridOptions _gridOptions;

    public ISelectEntityViewModel<TList> ListControlViewModel
    {
        get => _listControlViewModel;
        protected set
        {
            // Skips the property-changed notification when the same control is assigned again.
            if (Equals(_listControlViewModel, value)) return;
            _listControlViewModel = value;
            OnPropertyChanged();
        }
    }
    #endregion
}
