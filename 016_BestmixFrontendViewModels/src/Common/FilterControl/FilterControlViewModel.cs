/*
 * Keeps an ordered list of filter items for one domain type (clause view models followed by an
 * add-filter button), stores the clauses as JSON under a user setting key, and runs a query whose
 * integer results are exposed as QueryResult. Initialize must be awaited first: it stores the
 * helper that every other method uses to build clauses, serialize and deserialize filters and run
 * the query, then rebuilds the list and may restore saved clauses. Adding, removing or editing a
 * clause saves the setting, and most of these paths also rerun the query. ExecuteQuery calls the
 * supplied callback only when the result set changes or an applied clause forces execution, and
 * _creatingFilterItems silences OnFilterChanged while the list is rebuilt.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.FilterControl;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common.FilterControl.ClauseViewModels;
using Bestmix.Frontend.ViewModels.Common.FilterControl.Helpers;
using Norrorel.Framework.Helpers;
namespace Bestmix.Frontend.ViewModels.Common.FilterControl;

public class FilterControlViewModel : ViewModelBase, IFilterControlViewModel
{
    #region Private Fields
    /// <summary>
    /// Called by ExecuteQuery when the result changed or execution was forced; it is invoked
    /// without a null check.
    /// </summary>
    private readonly Action _onQueryResultChanged;
    private readonly NorrorelUserSettingKey _userSettingsKey;
    /// <summary>
    /// When false, SaveFilterInUserSettings returns at once and nothing is written; whether saved
    /// filters are read back is decided separately by _restoreFromUserSettings.
    /// </summary>
    private readonly bool _updateUserSettings;

    private readonly bool _restoreFromUserSettings;
    
    /// <summary>
    /// Null means the last query had no applied clause, which is distinct from a query that
    /// returned an empty collection.
    /// </summary>
    private IReadOnlyCollection<int>? _queryResult;
    
    /// <summary>
    /// Assigned only in Initialize; every method that builds, saves or queries filters dereferences
    /// it, so none of them may run before Initialize.
    /// </summary>
    private IFilterControlHelper _filterControlHelper;

    /// <summary>
    /// True while RefreshFilterItems rebuilds the list, so that OnFilterChanged neither saves nor
    /// requeries for clauses being restored.
    /// </summary>
    private bool _creatingFilterItems;

    private NorrorelDomainType _domainType;
    #endregion Private Fields

    #region Public Properties
    /// <summary>
    /// Skips the add button and any other item that is not a clause.
    /// </summary>
    public IEnumerable<IFilterControlClauseViewModel> FilterControlClauseViewModels => FilterItems.OfType<IFilterControlClauseViewModel>();

    public NorrorelTranslateToken SearchText => NorrorelTranslateToken.SearchLabel;
    public NorrorelTranslateToken SearchTagsText => NorrorelTranslateToken.Tags;
    public NorrorelTranslateToken SearchStatusText => NorrorelTranslateToken.Statuses;
    public NorrorelTranslateToken SearchParametersText => NorrorelTranslateToken.Values;

    public NorrorelDomainType DomainType => _domainType;
    
    /// <summary>
    /// Clauses in display order with the add button kept last; InsertFilterClause relies on that
    /// order.
    /// </summary>
    public NorrorelObservableCollection<object> FilterItems { get; } = [];

    #endregion Public Properties

    #region Constructors
    
    public FilterControlViewModel(NorrorelDomainType domainType, Action onQueryResultChanged, NorrorelUserSettingKey userSettingsKey, bool updateUserSettings, bool restoreFromUserSettings)
    {
        _onQueryResultChanged = onQueryResultChanged;
        _userSettingsKey = userSettingsKey;
        _updateUserSettings = updateUserSettings;
        _domainType = domainType;
        _restoreFromUserSettings = restoreFromUserSettings;
    }

    #endregion Constructors
    
    #region Public Methods
    
    /// <summary>
    /// Runs the rebuild in initialization mode, so every saved clause is restored and restored
    /// version filters are marked initialized.
    /// </summary>
    public async Task Initialize(IFilterControlHelper filterControlHelper)
    {
        _filterControlHelper = filterControlHelper;

        await RefreshFilterItems(true);
    }
    
    /// <summary>
    /// Rebuilds outside initialization mode: only clauses flagged ShouldAlwaysRevertToUserSettings
    /// are dropped and read back from the saved setting.
    /// </summary>
    public async Task RefreshFilterItems()
    {
        await RefreshFilterItems(false);
    }
    
    
    private async Task RefreshFilterItems(bool initialization)
    {
        _creatingFilterItems = true;

        // The count before the rebuild; a different count afterwards makes the query run.
        var numberOfFilterItems = FilterItems.Count;
        
        // Drops every non-clause item, including the previous add button, plus each clause flagged
        // to revert. Example: [Tag, Status(revert), Add] becomes [Tag], then [Tag, Add]; if Status
        // is restored, it becomes [Tag, Status, Add]. The count is 3 both times, so the query runs
        // only if a clause forces execution.
        FilterItems.RemoveAll(ShouldRemoveFilterItem);

        var addFilterButtonViewModel = _filterControlHelper.CreateAddButtonViewModel();
        
        // The button is added before restoring so that InsertFilterClause places restored clauses
        // in front of it.
        FilterItems.Add(addFilterButtonViewModel);

        if (_restoreFromUserSettings)
        {
            await RestoreFiltersSavedInUserSettings(initialization);
        }

        //if we removed or added some filter items, execute the query
        var execute = FilterItems.OfType<IFilterControlClauseViewModel>().Any(x => x.ForceExecution);

        // The force flag is passed on so the callback fires even when the result itself is
        // unchanged.
        if (numberOfFilterItems != FilterItems.Count || execute)
        {
            ExecuteQuery(execute);
        }

        _creatingFilterItems = false;
    }

    public IReadOnlyCollection<int>? QueryResult
    {
        get => _queryResult;
        set
        {
            // This only decides whether PropertyChanged is raised; whether the callback runs is
            // decided in ExecuteQuery by comparing the sorted contents.
            if (Equals(_queryResult, value))
            {
                return;
            }

            _queryResult = value;
            OnPropertyChanged(nameof(QueryResult));
        }
    }

    /// <summary>
    /// Dispatches on the runtime type. Objects of any other type are ignored, and only the
    /// query-definition path is awaited.
    /// </summary>
    public async Task AddFilter(object filter)
    {
        switch (filter)
        {
            case ListParameter parameter:
                AddFilter(parameter);
                break;
            case BestmixCreatedByFilter createdBy:
                AddFilter(createdBy);
                break;
            case ListQueryDefinition queryDefinition:
                await AddFilter(queryDefinition);
                break;
        }
    }

    public void ClearFilters()
    {
        // Keeps every add button and drops every clause. It neither saves the setting nor reruns
        // the query.
        var addFilterButtonViewModels = FilterItems.Where(x => x is AddFilterButtonViewModel).ToArray();

        FilterItems.Clear();

        FilterItems.AddRange(addFilterButtonViewModels);
    }

    /// <summary>
    /// Parameter clauses are not deduplicated, so adding the same parameter twice yields two
    /// clauses. This path does not run the query.
    /// </summary>
    public void AddFilter(ListParameter parameter)
    {
        var filterClauseViewModel = _filterControlHelper.CreateFilterClauseViewModel(new ParametersFieldListFilter
        {
            ParameterId = parameter.Id
        });

        InsertFilterClause(filterClauseViewModel);
        
        SaveFilterInUserSettings();
    }

    public void AddFilter(BestmixCreatedByFilter createdBy)
    {
        // At most one created-by clause is allowed; if one exists, the call does nothing and keeps
        // the existing name.
        var createdByFilter = (CreatedByFilterViewModel)FilterItems.FirstOrDefault(x => x is CreatedByFilterViewModel);

        if (createdByFilter == null)
        {
            var filterClauseViewModel = _filterControlHelper.CreateFilterClauseViewModel(new CreatedByFilter
            {
                CreatedByFilterName = createdBy.Name
            });

            InsertFilterClause(filterClauseViewModel);
            
            SaveFilterInUserSettings();
        }
    }

    /// <summary>
    /// Loads the query definition from the domain object cache by id before building the clause.
    /// Unlike most adders, it runs the query immediately.
    /// </summary>
    public async Task AddFilter(ListQueryDefinition queryDefinition)
    {
        var cachedObject =
            await SharedBusinessServices.DomainObjectCache.Cache<Bestmix.Domain.DomainObjects.QueryDefinition>(
                queryDefinition.Id);

        var filterClauseViewModel =
            _filterControlHelper.CreateFilterClauseViewModel(new QueryDefinitionFilter(cachedObject));

        InsertFilterClause(filterClauseViewModel);
        
        SaveFilterInUserSettings();

        ExecuteQuery();
    }

    public void AddTagFilter()
    {
        var tagFilter = FilterItems.FirstOrDefault(x => x is TagFilterViewModel);

        if (tagFilter == null)
        {
            var filterClauseViewModel =
                _filterControlHelper.CreateFilterClauseViewModel(new TagFilter());
            InsertFilterClause(filterClauseViewModel);
            
            SaveFilterInUserSettings();
        }
    }
   
    public void AddStatusFilter()
    {
        var statusFilter = FilterItems.FirstOrDefault(x => x is StatusFilterViewModel);

        if (statusFilter == null)
        {
            var filterClauseViewModel = _filterControlHelper.CreateFilterClauseViewModel(new StatusFilter());
            InsertFilterClause(filterClauseViewModel);
            
            SaveFilterInUserSettings();
        }
    }

    public void AddCustomerFilter()
    {
        // Unlike the other adders, this builds the view model directly with this instance as owner
        // instead of going through the helper, and it starts in the All mode.
        if (FilterItems.OfType<CustomerFilterViewModel>().Any())
        {
            return;
        }

        var customerFilterViewModel = new CustomerFilterViewModel(this, new CustomerFilter
        {
            CustomerFilterName = BestmixCustomerFilterMode.All.Name
        });

        InsertFilterClause(customerFilterViewModel);
        
        SaveFilterInUserSettings();
    }

    public void AddCreatedBeforeFilter()
    {
        var createdBeforeFilter = FilterItems.FirstOrDefault(x => x is CreatedBeforeFilterViewModel);

        if (createdBeforeFilter == null)
        {
            var filterClauseViewModel =
                _filterControlHelper.CreateFilterClauseViewModel(new CreatedBeforeFilter());

            InsertFilterClause(filterClauseViewModel);

            SaveFilterInUserSettings();
        }
    }

    public void AddCreatedAfterFilter()
    {
        var createdAfterFilter = FilterItems.FirstOrDefault(x => x is CreatedAfterFilterViewModel);

        if (createdAfterFilter == null)
        {
            var filterClauseViewModel =
                _filterControlHelper.CreateFilterClauseViewModel(new CreatedAfterFilter());

            InsertFilterClause(filterClauseViewModel);

            SaveFilterInUserSettings();
        }
    }

    public void AddValidOnFilter()
    {
        var validOnFilter = FilterItems.FirstOrDefault(x => x is ValidOnFilterViewModel);

        if (validOnFilter == null)
        {
            var filterClauseViewModel =
                _filterControlHelper.CreateFilterClauseViewModel(new ValidOnFilter());

            InsertFilterClause(filterClauseViewModel);

            SaveFilterInUserSettings();
        }
    }

    /// <summary>
    /// Among the single-instance adders, only this one also reruns the query right away.
    /// </summary>
    public void AddValidNowFilter()
    {
        var validNowFilter = FilterItems.FirstOrDefault(x => x is ValidNowFilterViewModel);

        if (validNowFilter == null)
        {
            var filterClauseViewModel =
                _filterControlHelper.CreateFilterClauseViewModel(new ValidNowFilter());

            InsertFilterClause(filterClauseViewModel);

            SaveFilterInUserSettings();
            
            ExecuteQuery();
        }
    }
    #endregion Public Methods

    #region Private Methods

    /// <summary>
    /// Reads the stored JSON under the key's name. When nothing is stored, restoration is skipped,
    /// but OnAfterFilterRestore still runs.
    /// </summary>
    private async Task RestoreFiltersSavedInUserSettings(bool initialization)
    {
        var filterJson = UserSettingsService.Data.GetValueForKey(_userSettingsKey.Name);

        if (filterJson != null)
        {
            var rootFilter  =_filterControlHelper.DeserializeFilter(filterJson);

            // An empty saved group leaves the list unchanged but still reaches the after-restore
            // hook.
            if (rootFilter.FilterGroup.FiltersToUse.Count != 0)
            {
                // Entries are collected here and inserted only after the whole saved group has
                // been read, in the order they were read.
                var filterControlClauseViewModels = new List<IFilterControlClauseViewModel>();

                //first restore all filter items
                foreach (var filtersToUse in rootFilter.FilterGroup.FiltersToUse)
                {
                    switch (filtersToUse)
                    {
                        case IFilterClause filterClause:
                        {
                            var filterControlClauseViewModel = _filterControlHelper.CreateFilterClauseViewModel(filterClause);

                            // During initialization every non-null clause is restored. Later
                            // refreshes restore only clauses flagged to revert, which matches what
                            // ShouldRemoveFilterItem dropped.
                            if (ShouldUseFilterItem(filterControlClauseViewModel, initialization))
                            {
                                if (initialization)
                                {
                                    if (filterControlClauseViewModel is VersionFilterViewModel versionFilterViewModel)
                                    {
                                        // This branch runs only when initialization is true, so
                                        // IsInitialized is set to true.
                                        versionFilterViewModel.IsInitialized = initialization;
                                    }
                                }

                                filterControlClauseViewModels.Add(filterControlClauseViewModel);
                            }
                            break;
                        }
                        // Inside a nested group, only QueryDefinitionFilter entries are restored;
                        // entries of other kinds are skipped.
                        case IFilterGroup filterGroup:
                        {
                            //special handling for QueryDefinitionFilter, because it has to be converted to a domain object
                            foreach (var queryDefinitionFilter in filterGroup.FiltersToUse.OfType<QueryDefinitionFilter>())
                            {
                                var cachedObject = await SharedBusinessServices.DomainObjectCache.Cache<Bestmix.Domain.DomainObjects.QueryDefinition>(queryDefinitionFilter.QueryDefinitionId);

                                // A definition that the cache does not return is dropped without
                                // notice.
                                if (cachedObject != null)
                                {
                                    var queryDefinitionFilterToUse = new QueryDefinitionFilter(cachedObject);
                                    
                                    var filterControlClauseViewModel = _filterControlHelper.CreateFilterClauseViewModel(queryDefinitionFilterToUse);
                                    if (ShouldUseFilterItem(filterControlClauseViewModel, initialization))
                                    {
                                        filterControlClauseViewModels.Add(filterControlClauseViewModel);    
                                    }    
                                }
                            }
                            break;
                        }
                    }
                }
                
                //insert them at the right position
                foreach (var filterControlClauseViewModel in filterControlClauseViewModels)
                {
                    InsertFilterClause(filterControlClauseViewModel);
                }    
            }
        }
        
        // Receives the full item list and the mode, whether or not anything was restored.
        _filterControlHelper.OnAfterFilterRestore(FilterItems, initialization);
    }

    private bool ShouldRemoveFilterItem(object filterItem)
    {
        // True for the add button and any other non-clause item, and for clauses flagged to revert
        // to the saved setting.
        return filterItem is not IFilterControlClauseViewModel filterControlClauseViewModel ||
               filterControlClauseViewModel.ShouldAlwaysRevertToUserSettings;
    }

    private bool ShouldUseFilterItem(IFilterControlClauseViewModel filterItem, bool initialization)
    {
        // The null check covers a helper that yields no view model for a restored clause.
        return filterItem != null && (initialization || filterItem.ShouldAlwaysRevertToUserSettings);
    }

    private void InsertFilterClause(IFilterControlClauseViewModel filterClauseViewModel)
    {
        // Inserts before the last item, which is the add button while the list order holds; an
        // empty list inserts at 0. Example: [Tag, Add] has count 2, so the index is 1 and the
        // result is [Tag, New, Add].
        FilterItems.Insert(FilterItems.Count == 0 ? 0 : FilterItems.Count - 1, filterClauseViewModel);
    }

    /// <summary>
    /// Ignored during a rebuild; otherwise it saves the setting and then reruns the query.
    /// </summary>
    public void OnFilterChanged()
    {
        if (_creatingFilterItems)
        {
            return;
        }

        SaveFilterInUserSettings();
        ExecuteQuery();
    }

    public void RemoveFilterClause(IFilterControlClauseViewModel filterControlClauseViewModel)
    {
        // The setting is saved after removal so the removed clause is left out. Its force flag is
        // passed explicitly because ExecuteQuery can no longer see that clause.
        FilterItems.Remove(filterControlClauseViewModel);
        
        SaveFilterInUserSettings();

        ExecuteQuery(filterControlClauseViewModel.ForceExecution);
    }

    private void SaveFilterInUserSettings()
    {
        if (!_updateUserSettings)
        {
            return;
        }
        
        // Every clause is saved, including those not currently applied, whereas ExecuteQuery uses
        // only clauses with ShouldBeApplied.
        var filterControlClauseViewModels = FilterItems.OfType<IFilterControlClauseViewModel>().ToList();

        var rootFilter = _filterControlHelper.CreateFilter(filterControlClauseViewModels);

        UserSettingsService.Data.SetValueForKey(_userSettingsKey.Name, rootFilter.ToJson());

        _filterControlHelper.OnAfterFilterSave();
    }

    /// <summary>
    /// Async void, so callers cannot await it; any exception is caught and passed to
    /// ExceptionHandler.
    /// </summary>
    public async void ExecuteQuery(bool forceExecution = false)
    {
        try
        {
            // Captured before QueryResult is overwritten, for the change check below.
            var previousResult = QueryResult;

            var validViewModels = FilterItems.OfType<IFilterControlClauseViewModel>()
                .Where(x => x.ShouldBeApplied).ToList();

            // With no applied clause the result becomes null, meaning unfiltered, rather than an
            // empty collection.
            if (validViewModels.Any())
            {
                var filter = _filterControlHelper.CreateFilter(validViewModels);

                QueryResult = await _filterControlHelper.ExecuteQuery(filter);
            }
            else
            {
                QueryResult = null;
            }

            if (!forceExecution)
            {
                // check if any applied filter forces the execution
                forceExecution = validViewModels.Any(x => x.ForceExecution);
            }
            
            // A forced execution notifies regardless of whether the result changed.
            if (forceExecution)
            {
                _onQueryResultChanged();
                return;
            }

            // When both results are non-null, both are sorted before comparing, so only the set of
            // ids matters. Example: [3,1] then [1,3] gives no callback, while [1,3] then [1,3,4]
            // gives one.
            if (previousResult != null && QueryResult != null)
            {
                //is the queryResult different
                if (!previousResult.OrderBy(x => x).SequenceEqual(QueryResult.OrderBy(x => x)))
                {
                    _onQueryResultChanged();
                }
            }
            else if (previousResult != QueryResult)
            {
                // When at least one side is null this is a reference comparison: a change from
                // null to a result or back notifies, but null to null does not.
                _onQueryResultChanged();
            }
        }
        catch (Exception ex)
        {
            ExceptionHandler.Handle(ex);
        }
    }

    #endregion Private Methods
}
