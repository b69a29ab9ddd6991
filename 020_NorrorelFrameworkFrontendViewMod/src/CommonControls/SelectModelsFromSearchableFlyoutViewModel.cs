/*
 * Presents the items of one list-object type in a searchable flyout and raises EntitiesSelected
 * when the user picks one item from the list view or several from a select-from-list dialog. The
 * constructor stores the providers for items, selections, query definitions and the query
 * executor. OnInitialized loads the items and passes them through the fixed filter, a security
 * filter and the flyout filter. It then sorts them into SortedMappedList, which backs
 * CollectionView, and the view is narrowed by the search text. The filters, ListViewInvalidator
 * and the flyout provider are read later, so they have to be set before OnInitialized or the
 * command runs. Entity and working-dataset notifications rebuild all lists from scratch.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Data;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.ListView.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Caliburn.Micro;

namespace Norrorel.Framework.Frontend.ViewModels.CommonControls;

public class SelectModelsFromSearchableFlyoutViewModel<TList> :
    ViewModelBase,
    IFlyoutAware,
    ISelectModelsFromSearchableFlyoutViewModel,
    IHandle<NorrorelWorkingDatasetKey>,
    IHandle<List<EntityNotification>>
    where TList : class, IListObject
{
    /// <summary>
    /// Called again on every OnInitialized, and again by the select-from-list command when its
    /// captured item list is empty.
    /// </summary>
    private readonly Func<Task<IEnumerable<TList>>> _listItemsProvider;
    private readonly Func<Task<IEnumerable<ISelection>>> _selectionsProvider;
    private readonly Func<Task<IEnumerable<IQueryDefinition>>> _queryDefinitionsProvider;
    private readonly Func<int, Task<IEnumerable<int>>> _queryExecutor;
    /// <summary>
    /// Applies to the initial items and to the dialog. The flyout filter applies only to the
    /// visible list, after the security filter. The select-from-list filter applies only in the
    /// dialog, where it is ANDed with the fixed filter.
    /// </summary>
    private NorrorelFilter<TList> _fixedFilter;
    private NorrorelFilter<TList> _flyoutFilter;
    private NorrorelFilter<TList> _selectFromListFilter;
    private IFlyoutProvider _flyoutProvider;
    private string _filterText;
    /// <summary>
    /// When true, items keep the provider's order after filtering instead of going through
    /// SortListBySettings.
    /// </summary>
    private bool _isSortedList;

    /// <summary>
    /// Passed unchanged to the select-from-list dialog context.
    /// </summary>
    private readonly SelectGridOptions _selectGridOptions;

    /// <summary>
    /// F() to invalidate a list view item. F(item.Expandable() ? true : false)
    /// f(item) should return null if status is unknown
    /// </summary>
    private Func<object, object> _listViewInvalidator;
    /// <summary>
    /// F() to invalidate the list view invalidator cache. Used when wanting to make a new call to the server for the
    /// next invalidate.
    /// </summary>
    private Action _refreshListViewInvalidatorCache;

    #region SelectFromList

    /// <summary>
    /// Gets the token for the select from list button.
    /// </summary>
    public NorrorelTranslateToken SelectFromList => NorrorelTranslateToken.Button_SelectFromList;

    public NorrorelImage SelectFromListImage => NorrorelImage.SelectFromList;

    #endregion

    #region Properties

    /// <summary>
    /// Default view over the current SortedMappedList instance, filtered by CollectionViewFilter
    /// against _filterText.
    /// </summary>
    public ICollectionView CollectionView
    {
        get => _collectionView;
        private set
        {
            _collectionView = value;
            OnPropertyChanged();
        }
    }

    public TList SelectedItemFromSearchBox
    {
        get => _selectedItemFromSearchBox;
        set
        {
            _selectedItemFromSearchBox = value;
            OnPropertyChanged();
        }
    }

    public bool WithCustomImage
    {
        get => _withCustomImage;
        set
        {
            _withCustomImage = value;
            OnPropertyChanged();
        }
    }

    public bool WithSelectFromList
    {
        get => _withSelectFromList;
        set
        {
            _withSelectFromList = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Holds the items after the fixed filter only, without the security or flyout filter. The list
    /// context's select-from-list command is built over this list.
    /// </summary>
    public List<TList> CustomMappedList
    {
        get => _customMappedList;
        set
        {
            _customMappedList = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// What the list shows: items after the fixed, security and flyout filters, in sorted order.
    /// </summary>
    public List<TList> SortedMappedList
    {
        get => _sortedMappedList;
        set
        {
            _sortedMappedList = value;
            OnPropertyChanged();
        }
    }

    public ICommand ExtraCommand
    {
        get => _extraCommand;
        set
        {
            _extraCommand = value;
            OnPropertyChanged();
        }
    }

    public override NorrorelImage Image { get; }
    public override NorrorelTranslateToken DisplayToken { get; }
    /// <summary>
    /// Inserts the display name, lower-cased according to the UI language, into the entity search
    /// text.
    /// </summary>
    public NorrorelTranslateToken SearchBarToken => NorrorelTranslateToken.EntitySearchToken.WithParams(
        DisplayToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());

    #endregion
    #region Private properties

    /// <summary>
    /// Computed once in the constructor against the represented domain type, so a permission change
    /// needs a new instance to show up.
    /// </summary>
    private bool HasAccessReadForDomainType { get; }
    private NorrorelDomainType DomainType { get; }

    #endregion

    #region Private fields

    private ICollectionView _collectionView;

    private TList _selectedItemFromSearchBox;
    private bool _withCustomImage;
    private bool _withSelectFromList;
    private List<TList> _customMappedList = [];
    private List<TList> _sortedMappedList = [];

    private ICommand _extraCommand;

    private string _searchedText;
    private NorrorelGridContext<TList> _listContext;
    private bool _actOnAsyncNotification;
    private NorrorelListViewEmptyStatesManager _statesManager;
    private MetaModelBindingPathFieldInfos _listViewFieldInfos;

    #endregion

    /// <summary>
    /// Carries a single entity when raised from the list view, and the dialog's SelectedItems when
    /// raised from select-from-list.
    /// </summary>
    public event EventHandler<EntitiesSelectedEventArgs> EntitiesSelected;

    public NorrorelGridContext<TList> ListContext
    {
        get => _listContext;
        private set
        {
            _listContext = value;
            OnPropertyChanged();
        }
    }

    public SelectModelsFromSearchableFlyoutViewModel(Func<Task<IEnumerable<TList>>> listItemsProvider, Func<Task<IEnumerable<ISelection>>> selectionsProvider,
        Func<Task<IEnumerable<IQueryDefinition>>> queryDefinitionsProvider, Func<int, Task<IEnumerable<int>>> queryExecutor,
        NorrorelImage image = null, NorrorelTranslateToken displayToken = null, bool sortedList = false, bool withCustomImage = false,
        SelectGridOptions selectGridOptions = null, bool withSelectFromList = true)
    {
        // Display token and image are taken from TList's own domain type before DomainType is
        // swapped for the represented type. Permission checks and notification matching then use
        // the represented type.
        DomainType = NorrorelDomainType.GetByType<TList>();
        DisplayToken = displayToken ?? DomainType.TranslateToken;
        Image = image ?? DomainType.Image;

        _listItemsProvider = listItemsProvider;
        _selectionsProvider = selectionsProvider;
        _queryDefinitionsProvider = queryDefinitionsProvider;
        _queryExecutor = queryExecutor;

        CustomMappedList = [];
        SortedMappedList = [];

        // Captures this list instance. Because OnInitialized fills it in place with AddRange, the
        // command sees the loaded items; if it is still empty when run, the command fetches items
        // itself.
        ExtraCommand = CreateSelectFromListCommand(CustomMappedList);

        // The default view wraps this specific list instance, which is why RebuildSelectionList
        // has to create a new view after replacing SortedMappedList.
        CollectionView = CollectionViewSource.GetDefaultView(SortedMappedList);
        CollectionView.Filter += CollectionViewFilter;
        _isSortedList = sortedList;
        _selectGridOptions = selectGridOptions;
        WithCustomImage = withCustomImage;

        if (DomainType.RepresentedDomainType != null)
        {
            DomainType = NorrorelDomainType.GetByType(DomainType.RepresentedDomainType);
        }

        HasAccessReadForDomainType = Permissions.HasPermissionForGivenDomainType(DomainType, EntityPermission.Read);

        EmptyStatesManager = NorrorelListViewEmptyStatesManager.WithAllDefaultStatesConfigured(
            DetermineCurrentEmptyStateCallback);
        WithSelectFromList = withSelectFromList;
    }

    public override object GetView(object context = null)
    {
        return null;
    }

    /// <summary>
    /// States are checked in order: a held state is kept, missing read access gives Blocked, a
    /// non-empty list whose items are all hidden by the search gives NoResults, and otherwise
    /// Empty.
    /// </summary>
    private void DetermineCurrentEmptyStateCallback()
    {
        if (EmptyStatesManager.HoldCurrentState) return;

        if (!HasAccessReadForDomainType)
        {
            EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Blocked);
            return;
        }

        if (!SortedMappedList.IsNullOrEmpty())
        {
            EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
            return;
        }

        EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
    }

    /// <summary>
    /// Appends to CustomMappedList and SortedMappedList rather than replacing them, so a second
    /// call without clearing them would duplicate items.
    /// </summary>
    public override async Task OnInitialized()
    {
        var providedItems = await _listItemsProvider();
        // Reuses the provider's list when it already implements IList. FilterListObjects accepts
        // only List and NorrorelObservableCollection, so the provider's concrete type matters once
        // a fixed filter is set.
        var listItems = providedItems as IList<TList> ?? providedItems.ToList();

        // Replaces the constructor's command with one over every provided item, before any filter
        // runs.
        ExtraCommand = CreateSelectFromListCommand(listItems);

        // With WithCustomImage set, the invalidator is called for every provided item, so
        // ListViewInvalidator must be assigned before this runs.
        if (WithCustomImage) GetStatusToImage(listItems);

        // Fixed filter to gather the initial items.
        var filterListItems = _fixedFilter != null
            ? FilterListObjects(listItems, _fixedFilter)
            : listItems;

        CustomMappedList.AddRange(filterListItems);

        // Filter policy
        filterListItems = FilterBySecurity(filterListItems);

        // Additional filter
        filterListItems = _flyoutFilter != null
            ? FilterListObjects(filterListItems, _flyoutFilter)
            : filterListItems;

        // Example: three items, "B", "a" and "C", with no customer or site interfaces. They are
        // ordered by ListViewDisplayValue with the default string comparer. With _isSortedList
        // set, they stay in provider order.
        if (!_isSortedList)
            SortListBySettings(filterListItems);
        else
            SortedMappedList.AddRange(filterListItems);

        // The list context is built over the fixed-filtered items, not over the security- or
        // flyout-filtered list that is displayed.
        var listContext = await CreateListContext(CustomMappedList);

        ListContext = listContext;
        // The hook is set after ListContext is assigned, because SearchTextChangedMethod drives
        // both the search box selection and the view filter.
        ListContext.SearchTextChanged = SearchTextChangedMethod;

        ListViewFieldInfos = NorrorelMetaModel.GetClassInfo(typeof(TList)).GetGridFieldInfos(MetaModelGridFieldType.ListviewField);

        // A plain List raises no change notifications, so the view has to be refreshed to pick up
        // the items added above.
        CollectionView.Refresh();
    }

    /// <summary>
    /// The invalidator returns null when the status is unknown, and then the item's image is left
    /// unchanged. Otherwise true maps to the available image and false to the unavailable image.
    /// </summary>
    private void GetStatusToImage(IEnumerable<TList> filterListItems)
    {
        foreach (var item in filterListItems)
        {
            var result = _listViewInvalidator(item);

            if (result != null)
            {
                item.OverrideImage = (bool)result ? NorrorelImage.AvailableStatus : NorrorelImage.UnAvailableStatus;
            }
        }
    }

    #region Filter

    /// <summary>
    /// Filters the list based on the overview filter
    /// </summary>
    public IList<TList> FilterListObjects(IList<TList> listObjects, INorrorelFilter overviewFilter)
    {
        // Dispatches on the runtime list type so that the matching Apply overload is used. Any
        // other IList implementation throws NotImplementedException.
        switch (listObjects)
        {
            case NorrorelObservableCollection<TList> collection:
                return overviewFilter.Apply(collection);
            case List<TList> lst:
                return overviewFilter.Apply(lst);
            default:
                throw new NotImplementedException(
                    $"Not implemented list type {listObjects.GetType()}. Please add to the switch block. Also when {nameof(Filter)} is in use, the type needs to derive from IList.");
        }
    }

    /// <summary>
    /// Filters a list based on the READ of WRITE property of ISecurityItem.
    /// </summary>
    public IList<TList> FilterBySecurity(IEnumerable<TList> listObjects)
    {
        // Creates an empty list of the same runtime type as the input, so that type needs a public
        // parameterless constructor. Items whose Permission is None are dropped.
        var resultList = (IList<TList>)Activator.CreateInstance(listObjects.GetType())!;

        resultList.AddRange(listObjects.Where(x => x.Permission != EntityPermission.None));

        return resultList;
    }

    /// <summary>
    /// Sorts the list based on the sort settings. Can be used to extract from reducing overloading on creating the initial list
    /// </summary>
    public void SortListBySettings(IEnumerable<TList> listItems)
    {
        // Once any item implements an interface, the casts below assume every item does; a mixed
        // list would throw InvalidCastException during sorting.
        if (listItems.Any(x => x is IHasCustomerIdDescription))
        {
            if (listItems.Any(x => x is IHasSiteDescription))
            {
                // OrderByDescending on a bool puts true first. Example: items with CustomerId 5,
                // -1 and 3 come out as 5 and 3, ordered by customer description, then site, then
                // display value, and finally -1.
                SortedMappedList.AddRange(listItems
                    .OrderByDescending(x => ((IHasCustomerIdDescription)x).CustomerId != -1)
                    .ThenBy(x => ((IHasCustomerIdDescription)x).CustomerDescription)
                    .ThenBy(x => ((IHasSiteDescription)x).SiteDescription)
                    .ThenBy(x => x.ListViewDisplayValue));

                return;
            }
        }

        // Reached only when items carry customer data but none carry site data.
        if (listItems.Any(x => x is IHasCustomerIdDescription))
        {
            SortedMappedList.AddRange(listItems
                .OrderByDescending(x => ((IHasCustomerIdDescription)x).CustomerId != -1)
                .ThenBy(x => ((IHasCustomerIdDescription)x).CustomerDescription)
                .ThenBy(x => x.ListViewDisplayValue));

            return;
        }

        if (listItems.Any(x => x is IHasSiteDescription))
        {
            SortedMappedList.AddRange(listItems
                .OrderBy(x => ((IHasSiteDescription)x).SiteDescription)
                .ThenBy(x => x.ListViewDisplayValue));

            return;
        }

        // Fallback when items carry neither customer nor site data.
        SortedMappedList.AddRange(listItems
            .OrderBy(x => x.ListViewDisplayValue));
    }

    #endregion Filter

    #region Meta & ListView

    /// <summary>
    /// Key = propertyName; Value = info
    /// </summary>
    public MetaModelBindingPathFieldInfos ListViewFieldInfos
    {
        get => _listViewFieldInfos;
        set
        {
            _listViewFieldInfos = value;
            OnPropertyChanged();
        }
    }


    /// <summary>
    /// Write-only. It is read by GetStatusToImage during OnInitialized.
    /// </summary>
    public Func<object, object> ListViewInvalidator
    {
        set
        {
            _listViewInvalidator = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Invoked at the start of RebuildSelectionList so that the next invalidator call fetches fresh
    /// status.
    /// </summary>
    public Action RefreshListViewInvalidatorCache
    {
        set
        {
            _refreshListViewInvalidatorCache = value;
            OnPropertyChanged();
        }
    }

    #endregion Meta & ListView

    #region Search & filter

    public string SearchedText
    {
        get => _searchedText;
        set
        {
            _searchedText = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Case-insensitive through ToUpper on both sides. A null filter text shows every item, and an
    /// empty string also matches every item.
    /// </summary>
    private bool CollectionViewFilter(object sender)
    {
        if (_filterText == null) return true;

        return ((TList)sender).ListViewDisplayValue.ToUpper().Contains(_filterText.ToUpper());
    }

    #endregion

    /// <summary>
    /// The fixed and flyout filters are ANDed when both are set. Otherwise whichever one is set is
    /// used, and with neither set an empty filter is used. The context is built synchronously and
    /// wrapped in a completed task.
    /// </summary>
    private Task<NorrorelGridContext<TList>> CreateListContext(IList<TList> listItems)
    {
        var context = new NorrorelGridContext<TList>
        {
            SynchronizeSingleSelectFromListWithLookupSelectedItem = false,
            FixedFilter = (_fixedFilter != null && _flyoutFilter != null)
                              ? new NorrorelFilter<TList>(NorrorelBooleanOperator.And, _fixedFilter, _flyoutFilter)
                              : _flyoutFilter ??
                                _fixedFilter ??
                                new NorrorelFilter<TList>(),
            SelectedItemChanged = ListViewSelectedItemChanged,
            SelectFromListCommand = CreateSelectFromListCommand(listItems),
        };

        return Task.FromResult(context);
    }

    /// <summary>
    /// The flyout filter is not used here: the dialog sees the fixed filter, the select-from-list
    /// filter, both ANDed, or null when neither is set.
    /// </summary>
    private ICommand CreateSelectFromListCommand(IEnumerable<TList> listItems)
    {
        return CommandBuilder.CreateAsync(async () =>
        {
            var domainType = NorrorelDomainType.GetByType<TList>();

            if (domainType.RepresentedDomainType != null)
            {
                domainType = NorrorelDomainType.GetByType(domainType.RepresentedDomainType);
            }

            // Keeps only the selections and query definitions of the represented domain type that
            // have read permission.
            var selections = (await _selectionsProvider())
                .Where(x => x.DomainType == domainType && ((ISecurityItem)x).HasReadPermission)
                .ToList();

            var queryDefinitions = (await _queryDefinitionsProvider())
                .Where(x => x.DomainType == domainType && ((ISecurityItem)x).HasReadPermission)
                .ToList();

            // The dialog receives null rather than an empty list when nothing qualifies.
            if (selections.IsNullOrEmpty()) selections = null;
            if (queryDefinitions.IsNullOrEmpty()) queryDefinitions = null;

            // Reassigning the captured parameter changes the closure's variable, so items loaded
            // here are reused on later runs of the same command.
            if (!listItems.Any())
            {
                var providedItems = await _listItemsProvider();
                listItems = providedItems as IList<TList> ?? providedItems.ToList();
            }

            var filter = (_fixedFilter != null && _selectFromListFilter != null)
                             ? new NorrorelFilter<TList>(NorrorelBooleanOperator.And, _fixedFilter, _selectFromListFilter)
                             : _selectFromListFilter ?? (INorrorelFilter)_fixedFilter;

            var selectFromListModel = new SelectFromListDialogViewModel<TList>(
                multiSelectMode: true,
                dynamicFilter: () => filter,
                itemsOverride: (IList<TList>)listItems,
                selections: selections,
                queryDefinitions: queryDefinitions,
                queryExecutor: _queryExecutor,
                selectContext: new SelectFromListContext<TList> { GridOptions = _selectGridOptions });

            // The flyout is closed after the dialog in both branches. SetFlyoutProvider must
            // therefore have been called before the command runs.
            var result = await DialogProvider.ShowDialog(selectFromListModel, this);

            if (result)
            {
                EntitiesSelected?.Invoke(this, new EntitiesSelectedEventArgs
                {
                    Entities = selectFromListModel.SelectedItems,
                });

                _flyoutProvider.GetFlyout().Close();
            }
            else
            {
                _flyoutProvider.GetFlyout().Close();
            }
        });
    }

    /// <summary>
    /// A null item raises no event, but the searched text is still cleared.
    /// </summary>
    public Task ListViewSelectedItemChanged(TList listItem)
    {
        if (listItem != null)
        {
            EntitiesSelected?.Invoke(this, new EntitiesSelectedEventArgs
            {
                Entities = [listItem],
            });
        }

        SearchedText = null;

        return Task.CompletedTask;
    }

    /// <summary>
    /// Example: with items "Base" and "Premix A" and the text "mix", the first case-insensitive
    /// match, "Premix A", is selected and becomes SearchedText. With no match, SearchedText keeps
    /// the typed text and the selection becomes null.
    /// </summary>
    public Task SearchTextChangedMethod(string searchText)
    {
        _filterText = searchText;

        if (searchText != null)
        {
            SelectedItemFromSearchBox = SortedMappedList
                ?.FirstOrDefault(x =>
                    x.ListViewDisplayValue.ToUpper().Contains(searchText.ToUpper()));

            SearchedText = SelectedItemFromSearchBox?.ListViewDisplayValue ?? searchText;
        }
        else
        {
            SelectedItemFromSearchBox = null;
            SearchedText = null;
        }

        // Reapplies CollectionViewFilter with the new _filterText.
        CollectionView.Refresh();

        return Task.CompletedTask;
    }

    /// <summary>
    /// Needed before the select-from-list command runs, since that command closes the flyout
    /// through this provider.
    /// </summary>
    public void SetFlyoutProvider(IFlyoutProvider flyoutProvider)
    {
        _flyoutProvider = flyoutProvider;
    }

    #region Data Query

    /// <summary>
    /// Set a permanent override filter for the items. This filter is always applied when the
    /// list view gets its data
    /// </summary>
    public INorrorelFilter Filter
    {
        // Accepts only NorrorelFilter<TList> or null. Any other INorrorelFilter implementation
        // throws InvalidCastException. The value is read on the next OnInitialized or command run.
        set => _fixedFilter = (NorrorelFilter<TList>)value;
    }

    /// <summary>
    /// Sets the filter when using a flyout. Can also be set when opening the flyout from a command
    /// using CommandAndViewProvider.OpenCommandAndFlyout to overwrite.
    /// </summary>
    public INorrorelFilter FlyoutFilter
    {
        set => _flyoutFilter = (NorrorelFilter<TList>)value;
    }

    /// <summary>
    /// Sets the filter used when adding items through the SelectFromList action.
    /// </summary>
    public INorrorelFilter SelectFromListFilter
    {
        set => _selectFromListFilter = (NorrorelFilter<TList>)value;
    }

    #endregion

    /// <summary>
    /// Gates only the working-dataset handler; entity notifications rebuild regardless of this
    /// flag.
    /// </summary>
    public bool ActOnAsyncNotification
    {
        get => _actOnAsyncNotification;
        set
        {
            _actOnAsyncNotification = value;
            OnPropertyChanged();
        }
    }

    #region ListView: States

    public NorrorelListViewEmptyStatesManager EmptyStatesManager
    {
        get => _statesManager;
        set
        {
            _statesManager = value;
            OnPropertyChanged();
        }
    }

    #endregion

    /// <summary>
    /// Rebuilds only when the handler is opted in, the changed key is the site id and the domain
    /// type is the ingredient type.
    /// </summary>
    public async Task HandleAsync(NorrorelWorkingDatasetKey key, CancellationToken cancellationToken)
    {
        if (ActOnAsyncNotification && key == BestmixWorkingDatasetKey.SiteId && DomainType.Name == BestmixDomainType.Ingredient.Name)
        {
            await RebuildSelectionList();
        }
    }


    /// <summary>
    /// Rebuilds once if any notification in the batch concerns this view model's domain type.
    /// </summary>
    public async Task HandleAsync(List<EntityNotification> entityNotifications, CancellationToken cancellationToken)
    {
        // Notification type names are resolved through NorrorelDomainType so they are compared in
        // the same form as DomainType.Name.
        if (entityNotifications
            .Select(entityNotification => NorrorelDomainType.GetByName(entityNotification.DomainObjectType).Name)
            .ToHashSet()
            .Contains(DomainType.Name))
        {
            await RebuildSelectionList();
        }
    }

    /// <summary>
    /// Replaces both lists and reruns the full OnInitialized pipeline. That pipeline also recreates
    /// the list context and both select-from-list commands.
    /// </summary>
    private async Task RebuildSelectionList()
    {
        // Cleared first so that GetStatusToImage inside OnInitialized gets fresh results.
        _refreshListViewInvalidatorCache?.Invoke();

        CustomMappedList = [];
        SortedMappedList = [];

        await OnInitialized();

        // OnInitialized refreshed the old view, which still wraps the discarded list. A new
        // default view over the new SortedMappedList is required, and its filter has to be
        // attached again.
        CollectionView = CollectionViewSource.GetDefaultView(SortedMappedList);
        CollectionView.Filter += CollectionViewFilter;
    }
}
