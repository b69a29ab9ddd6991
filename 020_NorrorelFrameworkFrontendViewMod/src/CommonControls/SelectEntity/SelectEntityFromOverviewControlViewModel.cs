/*
 * Lets the user pick one or many list objects of type TList from an overview grid, with an
 * optional navigation pane on the left (folders, saved selections, query definitions or a
 * hierarchy), an optional selected-items pane on the right, and an optional filter control. The
 * constructor stores the options, fixes the column layout and builds the static entity filter.
 * OnInitialized then creates the grid context and its adapter, loads the objects and passes them
 * to Populate, and afterwards builds the navigation and filter control. Populate produces Entities
 * and one shared SelectionValue per id. The rows shown are Entities narrowed first by the
 * navigation and then by the filter-control result, and they are pushed to the adapter through
 * UpdateSelectionValues. The grid and the navigation change the checked flags on those
 * SelectionValue objects, and Refresh copies the flags into SelectedItems and
 * SelectedSelectionValues before most change paths call EntitySelectionUpdated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.Interfaces.FilterControl;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.ListObjects.Formulas;
using Caliburn.Micro;

namespace Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;

/// <summary>
/// TList must be a reference type implementing IListObject, because every lookup in this class is
/// keyed by its Id. Implementing INorrorelGridPasteContentHandler lets the grid send clipboard
/// pastes to HandlePasteContent in multi-select mode.
/// </summary>
public class SelectEntityFromOverviewControlViewModel<TList> : ViewModelBase, ISelectEntityViewModel<TList>, INorrorelGridPasteContentHandler where TList : class, IListObject
{
    private readonly IOverviewFactory _overviewFactory;

    /// <summary>
    /// Both the grid context and its adapter are created in OnInitialized. Any member that reads
    /// rows or pushes SelectionValues through the adapter needs initialization to have finished
    /// first.
    /// </summary>
    private INorrorelGridContext _overviewGridContext;
    private IOverviewGridContextAdapter<TList> _overviewGridContextAdapter;

    /// <summary>
    /// True only when the caller did not hide the navigation and TList implements IHasFolderId.
    /// FolderNavigation is created only in that case, so this flag guards the calls into it.
    /// </summary>
    private readonly bool _showFolderNavigation;
    private readonly bool _hideSystemEntities;
    /// <summary>
    /// True when the user lacks Read permission on the represented domain type.
    /// DetermineCurrentEmptyStateCallback checks it before any other empty-state condition.
    /// </summary>
    private readonly bool _showNoPermissionForContent;
    private readonly bool _isMultiSelect;
    private readonly bool _showFilterControl;
    private readonly IEnumerable<ISelection> _selections;
    private readonly IEnumerable<IQueryDefinition> _queryDefinitions;
    /// <summary>
    /// Maps a query definition id to the ids of the entities it matches.
    /// CurrentQueryDefinitionChanged treats a null result as missing permission for the query's
    /// clauses.
    /// </summary>
    private readonly Func<int, Task<IEnumerable<int>>> _queryExecutor;
    private readonly IFilterControlViewModelFactory _filterControlViewModelFactory;
    /// <summary>
    /// _defaultSelected and _preselectedIds set the initial IsSelected of each new SelectionValue
    /// in Populate, so a Repopulate applies them again.
    /// </summary>
    private readonly bool _defaultSelected;
    private readonly IEnumerable<int> _preselectedIds;
    /// <summary>
    /// When this is non-null it replaces the call to ApiClient.GetListObjects as the source of the
    /// rows.
    /// </summary>
    private readonly IEnumerable<TList> _itemsOverride;
    private readonly SelectGridOptions _selectGridOptions;
    private readonly bool _singleSelectWithLists;
    private readonly NorrorelDomainType _representedDomainType;

    /// <summary>
    /// Set by CurrentQueryDefinitionChanged when the query returns null. Reset by folder and
    /// selection changes so that the blocked empty state appears only while that query is active.
    /// </summary>
    private bool _showNoPermissionForQueryDefinitionClauses;
    private INorrorelFilter _entitiesFilter;
    /// <summary>
    /// The last list passed to Populate. ApplyFilter filters it again under a new filter.
    /// </summary>
    private List<TList> _unfilteredEntities;
    /// <summary>
    /// Holds one SelectionValue per entity in Entities, keyed by Id. It is rebuilt on each
    /// Populate, so the new instances must be handed to FolderNavigation again, which Repopulate
    /// does. ToDictionary throws if two entities share an Id.
    /// </summary>
    private Dictionary<int, SelectionValue<TList>> _entitySelectionValues;
    /// <summary>
    /// The part of Entities that matches the current folder, selection or query definition.
    /// Populate sets it to all of Entities when the navigation is hidden; otherwise the navigation
    /// callbacks set it.
    /// </summary>
    private List<TList> _listObjectsFilteredByLeftNavigation;
    /// <summary>
    /// Entity ids returned by the filter control. Null means no restriction; a set restricts the
    /// grid to the intersection with the navigation subset.
    /// </summary>
    private HashSet<int> _filterControlQueryResult;

    private List<TList> _entities;

    /// <summary>
    /// Starts as a no-op so the double-click handler can invoke it without a null check.
    /// </summary>
    private Action<TList> _onItemSelected = _ => { };

    /// <summary>
    /// In single-select mode this is the one row put into SelectedItems. In multi-select mode it is
    /// the first checked item in the collection's current order.
    /// </summary>
    public TList SelectedItem => SelectedItems?.FirstOrDefault();
    object IHasSelectedItem.SelectedItem => SelectedItem;

    public List<TList> Entities
    {
        get => _entities;
        private set
        {
            _entities = value;
            OnPropertyChanged(nameof(Entities));
        }
    }

    public IFilterControlViewModel FilterControlViewModel
    {
        get;
        set
        {
            field = value;
            OnPropertyChanged(nameof(FilterControlViewModel));
        }
    }

    public Action<TList> OnItemSelected
    {
        get => _onItemSelected;
        set
        {
            _onItemSelected = value;
            OnPropertyChanged(nameof(OnItemSelected));
        }
    }

    Action<object> IHasSelectedItem.OnItemSelected
    {
        // Wraps the typed delegate so that non-generic callers can pass an object. The cast throws
        // InvalidCastException for a non-null value that is not a TList.
        get => o => OnItemSelected((TList)o);
        set
        {
            // An Action<object> can be assigned to Action<TList> because Action is contravariant
            // in its parameter.
            OnItemSelected = value;
            OnPropertyChanged(nameof(IHasSelectedItem.OnItemSelected));
        }
    }

    /// <summary>
    /// Defaults to a completed task so every await site can call it without a null check.
    /// </summary>
    private Func<Task> _entitySelectionUpdated = () => Task.CompletedTask;

    public Func<Task> EntitySelectionUpdated
    {
        get => _entitySelectionUpdated;
        set
        {
            _entitySelectionUpdated = value;
            OnPropertyChanged(nameof(EntitySelectionUpdated));
        }
    }

    /// <summary>
    /// A comma-separated list of five column widths computed in the constructor, from the
    /// folder-navigation and selected-items-pane visibility.
    /// </summary>
    public string GridLayoutColumns { get; }

    public ControlUserSetting GridLayoutSetting
    {
        get;
        set
        {
            field = value;
            OnPropertyChanged(nameof(GridLayoutSetting));
        }
    }

    private IFolderNavigationViewModel<TList> _folderNavigation;
    public IFolderNavigationViewModel<TList> FolderNavigation
    {
        get => _folderNavigation;
        private set
        {
            _folderNavigation = value;
            OnPropertyChanged(nameof(FolderNavigation));
        }
    }

    public INorrorelGridContext OverviewContext => _overviewGridContext;

    /// <summary>
    /// Produces the label text from the current count of checked items, for example three checked
    /// items give the token with parameter 3.
    /// </summary>
    public NorrorelTranslateToken SelectedItemsToken => NorrorelTranslateToken.UILabel_SelectedEntities.WithParams(SelectedItems.Count());
    public ICommand ClearSelectionCommand { get; }

    public ICommand LoadPreviousSelectionCommand { get; }
    public ICommand DeselectCommand { get; }
    
    /// <summary>
    /// Storing and reloading a previous selection requires multi-select mode and a TList that
    /// implements ISupportPreviousSelection.
    /// </summary>
    public bool IsPreviousSelectionSupported => _isMultiSelect && typeof(TList).Is<ISupportPreviousSelection>();

    /// <summary>
    /// SelectedItems and SelectedSelectionValues are mirrors kept in step by
    /// UpdateSelectedItemCollections. In single-select mode SelectedListObjectChanged also writes
    /// SelectedItems directly.
    /// </summary>
    public NorrorelObservableCollection<TList> SelectedItems { get; } = new NorrorelObservableCollection<TList>();
    public NorrorelObservableCollection<SelectionValue<TList>> SelectedSelectionValues { get; } = new NorrorelObservableCollection<SelectionValue<TList>>();

    public SelectEntityFromOverviewControlViewModel(
        bool isMultiSelect,
        INorrorelFilter filter,
        IEnumerable<ISelection> selections,
        IEnumerable<IQueryDefinition> queryDefinitions,
        Func<int, Task<IEnumerable<int>>> queryExecutor,
        IFilterControlViewModelFactory filterControlViewModelFactory,
        bool defaultSelected,
        IEnumerable<int> preselectedIds,
        bool hideSystemEntities,
        bool hideFolderNavigation,
        bool hideSelectedItemsPane,
        IEnumerable<TList> itemsOverride,
        SelectGridOptions selectGridOptions,
        bool singleSelectWithLists,
        bool showFilterControl = true)
    {
        _isMultiSelect = isMultiSelect;
        _selections = selections;
        _queryDefinitions = queryDefinitions;
        _queryExecutor = queryExecutor;
        _filterControlViewModelFactory = filterControlViewModelFactory;
        _defaultSelected = defaultSelected;
        _preselectedIds = preselectedIds;
        _itemsOverride = itemsOverride;
        _hideSystemEntities = hideSystemEntities;
        _selectGridOptions = selectGridOptions;
        _singleSelectWithLists = singleSelectWithLists;
        _showFilterControl = showFilterControl;
        // If TList's domain type declares a represented domain type, permissions and the filter
        // control use that type instead of TList's own.
        _representedDomainType = DomainType.RepresentedDomainType != null ? NorrorelDomainType.GetByType(DomainType.RepresentedDomainType) : DomainType;
        _showNoPermissionForContent = !Permissions.HasPermissionForGivenDomainType(_representedDomainType, EntityPermission.Read);

        _overviewFactory = ApplicationServices?.OverviewFactory;

        // only use selected items pane if it makes sense - can be hidden externally if users just want to select one item from a very flat list
        hideSelectedItemsPane = !isMultiSelect || hideSelectedItemsPane;

        _showFolderNavigation = !hideFolderNavigation && typeof(TList).Is<IHasFolderId>();

        // tweak the grid definition depending on the existence of the left and right group boxes
        GridLayoutColumns = _showFolderNavigation
            ? hideSelectedItemsPane
                ? "200,Auto,*,0,0"
                : "200,Auto,3*,Auto,*"
            : hideSelectedItemsPane
                ? "0,0,*,0,0"
                : "0,0,3*,Auto,*";

        // The key includes multi-select and both visibility flags, so each combination keeps its
        // own stored layout. It uses the caller's hideFolderNavigation, not the type-dependent
        // _showFolderNavigation.
        var key = NorrorelUserSettingKey.GetOrCreateKeyForSelectFromOverviewGridLayout<TList>(isMultiSelect, folderNavHidden: hideFolderNavigation, selectedItemsHidden: hideSelectedItemsPane);
        GridLayoutSetting = UserSettingsService.Controls.GetOrCreateUserSetting(key);

        // The command parameter must be a SelectionValue<TList>. Its wrapped Value is the entity
        // to uncheck.
        DeselectCommand = CommandBuilder.CreateAsync(o => ExecuteDeselectCommand(((SelectionValue<TList>)o).Value));
        ClearSelectionCommand = CommandBuilder.Create(ExecuteClearSelectionCommand);
        LoadPreviousSelectionCommand = CommandBuilder.CreateAsync(ExecuteLoadPreviousSelectionCommand);

        // Built here so the static filter is ready before OnInitialized calls Populate.
        _entitiesFilter = CreateEntitiesFilter(filter);
    }

    public override async Task OnInitialized()
    {
        using (WaitCursor.CreateWaitCursor())
        {
            // The context must exist, and the adapter must be bound to it, before Populate runs.
            // With navigation hidden, Populate pushes rows straight through the adapter.
            _overviewGridContext = CreateGridContext();

            _overviewGridContextAdapter = _overviewFactory.CreateGidContextAdapter<TList>();
            _overviewGridContextAdapter.SetGridContext(_overviewGridContext);

            // create context
            var overviewObjects = _itemsOverride ?? await ApiClient.GetListObjects<TList>();
            // Populate needs a List<TList>, so an existing List instance is reused and any other
            // sequence is copied. A null result stays null, and FilterListObjects turns it into an
            // empty list.
            Populate(overviewObjects as List<TList> ?? overviewObjects?.ToList());

            // process
            base.Refresh();

            // left pane
            if (_showFolderNavigation)
            {
                // Built after Populate because the navigation receives Entities and the
                // SelectionValue instances that Populate produced.
                FolderNavigation = CreateFolderNavigationViewModel();
            }

            // filter
            if (_showFilterControl)
            {
                var includeOwn = !typeof(TList).Is<ListProduct>();
                // Registers FilterControlQueryResultChanged so each new filter result narrows the
                // visible rows again.
                FilterControlViewModel = await _filterControlViewModelFactory.CreateFilterControl(_representedDomainType, FilterControlQueryResultChanged, false, "Overview", includeOwn);
            }
        }
    }

    /// <summary>
    /// The selection and query-definition form takes priority over the hierarchical form, and plain
    /// folder navigation is the fallback. Each form shares the same SelectionValue instances, so a
    /// check in the navigation and in the grid change the same flags.
    /// </summary>
    private FolderNavigationViewModel<TList> CreateFolderNavigationViewModel()
    {
        FolderNavigationViewModel<TList> folderNavigation;
        // Hierarchical navigation needs TList to implement IDisplayHierarchical and the user to
        // have CRUD or feature access for TList's domain type.
        var showHierarchicalNavigation = typeof(TList).Is<IDisplayHierarchical>() && Permissions.HasAccessCrudOrAccessFeature(NorrorelDomainType.ListObjectTypeMapper.GetValueForKey(typeof(TList)));
        if (_selections != null || _queryDefinitions != null)
        {
            folderNavigation = new FolderNavigationViewModel<TList>(
                Entities,
                CurrentFolderChanged,
                _selections,
                CurrentSelectionChanged,
                _queryDefinitions,
                CurrentQueryDefinitionChanged,
                _entitySelectionValues.Values,
                isMultiSelect: _isMultiSelect,
                singleSelectWithLists: _singleSelectWithLists);
        }
        else if (showHierarchicalNavigation)
        {
            folderNavigation = new FolderNavigationViewModel<TList>(
                Entities,
                CurrentFolderChanged,
                CurrentHierarchicalChanged,
                _entitySelectionValues.Values,
                isMultiSelect: _isMultiSelect,
                singleSelectWithLists: _singleSelectWithLists);
        }
        else
        {
            folderNavigation = new FolderNavigationViewModel<TList>(
                Entities,
                CurrentFolderChanged,
                _entitySelectionValues.Values,
                isMultiSelect: _isMultiSelect,
                singleSelectWithLists: _singleSelectWithLists);
        }

        folderNavigation.SetParentConductor(this);
        // Check changes made in the navigation come back through FolderEntityCheckStateChanged,
        // which updates the SelectionValues.
        folderNavigation.EntityCheckStateChanged = FolderEntityCheckStateChanged;

        // user settings
        var key = NorrorelUserSettingKey.GetOrCreateKey(DomainType.UserSettingCategory, $"{NorrorelUserSettingKey.FolderNavigationViewFolderContext.Name}_SelectEntityFromOverviewControlViewModel");
        folderNavigation.EnableUserSettings(key);

        return folderNavigation;
    }

    private INorrorelGridContext CreateGridContext()
    {
        var overviewContextBuilder = _overviewFactory.CreateOverviewGridContextBuilder(typeof(TList));
        overviewContextBuilder.BuildContext();
        // Single select adds only row selection, while multi select adds a checkbox column whose
        // row and header changes are routed to this class.
        if (!_isMultiSelect)
        {
            overviewContextBuilder.AddFieldsForSingleSelectView();
        }
        else
        {
            overviewContextBuilder.AddFieldsForMultiSelectView(
                SelectCheckboxChanged,
                SelectHeaderCheckBoxChanged);
        }

        // The debug field is added only when the application runs in internal scope.
        if (NorrorelApplication.CurrentApplication.IsInternalScope)
        {
            overviewContextBuilder.AddDebugField();
        }

        // A custom user setting from the options replaces the default per-type grid setting keyed
        // "{TList name}_SelectFromList_Grid".
        var userSetting = _selectGridOptions?.CustomUserSetting ?? UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey.GetOrCreateKey(DomainType?.UserSettingCategory, $"{typeof(TList).Name}_SelectFromList_Grid"));
        overviewContextBuilder.SetUserSettings(userSetting);

        if (_isMultiSelect)
        {
            var contextMenu = new NorrorelMenuItemCollection();
            contextMenu.Add(
                new NorrorelMenuButton(
                    NorrorelTranslateToken.Select,
                    NorrorelImage.CreateNew,
                    CommandBuilder.Create(_ => CheckSelectedListObjects(), null, Key.Space),
                    () => true));
            
            if (IsPreviousSelectionSupported)
            {
                contextMenu.Add(
                    new NorrorelMenuButton(
                        NorrorelTranslateToken.Button_LoadPreviousSelection,
                        NorrorelImage.None,
                        CommandBuilder.CreateAsync(ExecuteLoadPreviousSelectionCommand),
                        () => true));
            }

            overviewContextBuilder.SetContextMenuItems(contextMenu);
        }

        // In single-select mode a highlight change replaces SelectedItems. A double click on a
        // non-null row passes the first highlighted object to OnItemSelected.
        if (!_isMultiSelect)
        {
            overviewContextBuilder.SetSelectedItemChanged(SelectedListObjectChanged);
            overviewContextBuilder.SetRowDoubleClicked(overviewObject =>
            {
                if (overviewObject != null)
                {
                    var checkedItems = _overviewGridContextAdapter.GetSelectedListObjects(true);
                    if (checkedItems.Any())
                    {
                        OnItemSelected(checkedItems.First());
                    }
                }

                return Task.CompletedTask;
            });
        }

        // The empty-states manager calls DetermineCurrentEmptyStateCallback to pick what an empty
        // grid shows.
        var overviewContext = overviewContextBuilder.GetContext().WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(DetermineCurrentEmptyStateCallback));

        overviewContext.HideSystemEntities = _hideSystemEntities;
        overviewContext.HideEntitiesBlockedBySecurity = true;
        overviewContext.IsMultiSelect = _isMultiSelect;
        if (_isMultiSelect)
        {
            // Only multi-select mode handles pastes, because a paste checks rows through their
            // checkboxes.
            overviewContext.PasteContentHandler = this;
        }

        // OnlyHeaders keeps the listed header token names plus the Select checkbox column. For
        // example, ["Name"] leaves only the Name and Select columns.
        if (_selectGridOptions?.OnlyHeaders?.Any() is true)
        {
            // keep the onlyHeaders fields and the select checkbox column.
            var namesToKeep = _selectGridOptions.OnlyHeaders.ToHashSet();
            namesToKeep.Add(NorrorelTranslateToken.Select.Name);

            var fieldsToRemove = overviewContext.GridFields.Where(field => !namesToKeep.Contains(field.HeaderTokenName)).ToList();
            overviewContext.GridFields.RemoveRange(fieldsToRemove);
        }

        // Runs after OnlyHeaders, so a header named in both lists is removed.
        if (_selectGridOptions?.ExcludeHeaders?.Any() is true)
        {
            var namesToRemove = _selectGridOptions.ExcludeHeaders.ToHashSet();

            var fieldsToRemove = overviewContext.GridFields.Where(field => namesToRemove.Contains(field.HeaderTokenName)).ToList();
            overviewContext.GridFields.RemoveRange(fieldsToRemove);
        }

        // Extra fields are added last, so neither trimming step can remove them. Each one goes
        // into the box given by its index.
        if (_selectGridOptions?.ExtraGridFields?.Any() is true)
        {
            foreach (var (field, boxIndex) in _selectGridOptions.ExtraGridFields)
            {
                overviewContext.GridFields.Add(field, boxIndex);
            }
        }

        return overviewContext;
    }

    /// <summary>
    /// Checks each given id that exists in the current SelectionValues and silently skips the
    /// others. Null or empty input causes no refresh. It does not call EntitySelectionUpdated; the
    /// callers do that.
    /// </summary>
    public async Task ApplyCheckedStateForSelection(IReadOnlyCollection<int> selection)
    {
        if (selection?.Any() == true)
        {
            foreach (var id in selection)
            {
                if (_entitySelectionValues.TryGetValue(id, out var v))
                {
                    v.IsSelected = true;
                }
            }

            Refresh();
            if (_showFolderNavigation)
            {
                await FolderNavigation.UpdateNavigationCheckStates(selection, true);
            }
        }
    }

    /// <summary>
    /// Unchecks only the selections that are not blocked, so blocked checked items stay checked. It
    /// refreshes only when something actually changed and does not raise EntitySelectionUpdated.
    /// </summary>
    public void ClearSelection()
    {
        var selectedList = _entitySelectionValues.Values.Where(sv => sv.IsSelected && sv.IsSelectionNotBlocked).ToList();
        if (selectedList.Any())
        {
            selectedList.ForEach(sv => sv.IsSelected = false);
            FolderNavigation?.ClearSelection();
            Refresh();
        }
    }
    
    /// <summary>
    /// Stores the ids of SelectedItems as JSON under the LastEntitiesSelection key for the domain
    /// type's category. LoadPreviousSelection reads the same key.
    /// </summary>
    public void SaveSelectionInUserSettings()
    {
        if(!IsPreviousSelectionSupported) 
            return;
        
        var key = NorrorelUserSettingKey.GetOrCreateKey(DomainType.UserSettingCategory, NorrorelUserSettingKey.LastEntitiesSelection.Name);
        var serializedIds = SelectedItems?.Select(x => x.Id).ToList().ToJson();
        UserSettingsService.Data.SetValueForKey(key.Name, serializedIds!);
    }
    
    private async Task LoadPreviousSelection()
    {
        if(!IsPreviousSelectionSupported)
            return;
        
        var key = NorrorelUserSettingKey.GetOrCreateKey(DomainType.UserSettingCategory, NorrorelUserSettingKey.LastEntitiesSelection.Name);
        var idsSerialized = UserSettingsService.Data.GetValueForKey(key.Name);
        if (idsSerialized == null)
            return;

        // The current selection is cleared before the stored ids are applied. Stored ids that no
        // longer have a row are skipped by ApplyCheckedStateForSelection.
        ClearSelection();
        
        var ids = idsSerialized.FromJson<List<int>>();
        await ApplyCheckedStateForSelection(ids);
    }
    
    private async Task ExecuteDeselectCommand(TList item)
    {
        if (item == null)
        {
            return;
        }

        // First throws InvalidOperationException when no current SelectionValue has the item's id.
        var selection = _entitySelectionValues.Values.First(sv => sv.Value.Id.Equals(item.Id));
        selection.IsSelected = false;

        Refresh();

        if (_showFolderNavigation)
        {
            // The navigation gets the single unchecked id so its own check marks match the grid.
            await FolderNavigation.UpdateNavigationCheckStates([selection.Id], false);
        }

        await EntitySelectionUpdated();
    }
    
    private void ExecuteClearSelectionCommand()
    {
        ClearSelection();
        EntitySelectionUpdated();
    }


    private async Task ExecuteLoadPreviousSelectionCommand()
    {
        await LoadPreviousSelection();
        await EntitySelectionUpdated();
    }

    /// <summary>
    /// CreateEntitiesFilter adds the domain-type and security parts back around the new filter. The
    /// unfiltered list is then repopulated, which clears the selection.
    /// </summary>
    public void ApplyFilter(NorrorelFilter<TList> filter)
    {
        _entitiesFilter = CreateEntitiesFilter(filter);
        Repopulate(_unfilteredEntities);
    }

    /// <summary>
    /// Returns true for an empty input. An id without a row, or with an unchecked row, makes the
    /// result false.
    /// </summary>
    public bool VerifyCheckedStateForSelection(IEnumerable<int> idsToVerify) => idsToVerify.All(id => _entitySelectionValues.TryGetValue(id, out var sv) && sv.IsSelected);

    /// <summary>
    /// ClearSelection runs on the old SelectionValues before Populate replaces them. The navigation
    /// then receives the new Entities and the new values so that both sides share instances again.
    /// </summary>
    public void Repopulate(List<TList> entities)
    {
        ClearSelection();
        Populate(entities);
        FolderNavigation?.Repopulate(Entities, _entitySelectionValues.Values);
    }

    /// <summary>
    /// Applies the static filter and rebuilds one SelectionValue per remaining entity.
    /// </summary>
    private void Populate(List<TList> entities)
    {
        _unfilteredEntities = entities;

        // Apply static filter
        Entities = FilterListObjects(_unfilteredEntities, _entitiesFilter);

        // For example, with _preselectedIds [3, 7] only entities 3 and 7 start checked, while
        // _defaultSelected starts every row checked.
        _entitySelectionValues = Entities.ToDictionary(
            x => x.Id,
            x => new SelectionValue<TList>(x)
            {
                IsSelected = _defaultSelected || (_preselectedIds?.Contains(x.Id) ?? false)
            });

        // With navigation hidden every filtered entity is visible and is pushed at once. With
        // navigation shown, the first push waits for a navigation callback.
        if (!_showFolderNavigation)
        {
            _listObjectsFilteredByLeftNavigation = Entities.ToList();
            UpdateSelectionValues();
        }

        // Copies the initial checked state into the selected collections.
        UpdateSelectedItemCollections();
    }

    /// <summary>
    /// Starts from an empty filter, ANDs the caller's filter, then a domain-type restriction where
    /// it applies, and finally hides entities blocked by security.
    /// </summary>
    private INorrorelFilter CreateEntitiesFilter(INorrorelFilter customFilter)
    {
        INorrorelFilter entitiesFilter = new NorrorelFilter<TList>();

        if (customFilter != null)
        {
            entitiesFilter = new NorrorelFilter<TList>(NorrorelBooleanOperator.And, entitiesFilter, customFilter);
        }

        // The restriction applies only when TList carries a domain type name and is not a
        // selection, folder or query definition. It keeps rows whose DomainTypeName equals the
        // current domain type's Name.
        if (DomainType != null && typeof(TList).Is<IHasDomainType>() && !typeof(TList).Is<ISelection>() && !typeof(TList).Is<IFolder>() && !typeof(TList).Is<IQueryDefinition>())
        {
            var domainTypeFilter = new NorrorelFilter<TList>();
            domainTypeFilter.AddFilterField(NorrorelBooleanOperator.And, o => ((IHasDomainType)o).DomainTypeName, NorrorelFilterOperator.Equals, DomainType.Name);
            entitiesFilter = new NorrorelFilter<TList>(NorrorelBooleanOperator.And, entitiesFilter, domainTypeFilter);
        }

        entitiesFilter = entitiesFilter.WithEntitiesBlockedBySecurityHidden(typeof(TList));
        return entitiesFilter;
    }

    /// <summary>
    /// Narrows Entities to the chosen folder tree, pushes the result to the grid and clears the
    /// query-permission flag.
    /// </summary>
    private void CurrentFolderChanged(NorrorelTranslateToken token, IFolder selectedFolder, IEnumerable<int> subFolderIds)
    {
        Func<TList, bool> folderFilter = CreateFolderFilter(selectedFolder, subFolderIds);

        _listObjectsFilteredByLeftNavigation = Entities.Where(x => folderFilter(x)).ToList();
        UpdateSelectionValues();

        _showNoPermissionForQueryDefinitionClauses = false;
    }

    /// <summary>
    /// A null folder, or one whose HierarchicalId is -1, shows every entity. Otherwise a row
    /// matches its folder or any listed subfolder; for example, folder 5 with subfolders [8, 9]
    /// keeps rows whose FolderId is 5, 8 or 9. Folder predicates are added only when folder
    /// navigation is shown, which is the only case in which this is reached.
    /// </summary>
    private Func<TList, bool> CreateFolderFilter(IFolder selectedFolder, IEnumerable<int> subFolderIds)
    {
        if (selectedFolder == null || ((IHierarchical)selectedFolder).HierarchicalId == -1)
        {
            return _ => true;
        }

        var folderPredicates = new List<Func<TList, bool>>();
        if (_showFolderNavigation)
        {
            folderPredicates.Add(x => ((IHasFolderId)x).FolderId == selectedFolder.Id);
            foreach (var subFolderId in subFolderIds ?? Enumerable.Empty<int>())
            {
                folderPredicates.Add(x => ((IHasFolderId)x).FolderId == subFolderId);
            }
        }

        return x => folderPredicates.Any(predicate => predicate(x));
    }

    /// <summary>
    /// A null selection yields a null id set, so no rows pass. Otherwise only entities whose ids
    /// the selection lists stay visible.
    /// </summary>
    private void CurrentSelectionChanged(ISelection selection)
    {
        var selectionEntities = selection?.EntityIds.ToHashSet();

        _listObjectsFilteredByLeftNavigation = Entities.Where(x => selectionEntities?.Contains(x.Id) ?? false).ToList();
        UpdateSelectionValues();

        _showNoPermissionForQueryDefinitionClauses = false;
    }
    
    /// <summary>
    /// Ids passed in as cachedIds are used instead of running the query. A null query result means
    /// the clauses could not be evaluated: the grid then shows no rows and the blocked empty state.
    /// The id set is returned to the caller.
    /// </summary>
    private async Task<IEnumerable<int>> CurrentQueryDefinitionChanged(IQueryDefinition queryDefinition, List<int> cachedIds)
    {
        var currentlyBusyService = _overviewGridContext.BusyStatus;
        currentlyBusyService.SetBusy(NorrorelTranslateToken.UILabel_RunningQueryDefinition);
        
        try
        {
            var queryResult = cachedIds?.ToHashSet() ?? (await _queryExecutor(queryDefinition.Id))?.ToHashSet();
            _showNoPermissionForQueryDefinitionClauses = queryResult == null;

            _listObjectsFilteredByLeftNavigation = Entities.Where(x => queryResult?.Contains(x.Id) ?? false).ToList();
            UpdateSelectionValues();

            return queryResult;
        }
        finally
        {
            // SetIdle in the finally block is reached also when the executor throws.
            currentlyBusyService.SetIdle();
        }
    }

    /// <summary>
    /// A null QueryResult removes the filter-control restriction, and the grid is recomputed from
    /// the navigation subset.
    /// </summary>
    private void FilterControlQueryResultChanged()
    {
        if (FilterControlViewModel == null)
            return;

        _filterControlQueryResult = FilterControlViewModel.QueryResult?.ToHashSet();
        UpdateSelectionValues();
    }

    /// <summary>
    /// Intersects the navigation subset with the filter-control result while keeping the navigation
    /// order. For example, navigation ids {1, 2, 3} and filter ids {2, 3, 4} show rows 2 and 3. The
    /// dictionary lookup works because every navigation subset is drawn from Entities.
    /// </summary>
    private void UpdateSelectionValues()
    {
        List<SelectionValue<TList>> selectionValues;

        if (_filterControlQueryResult != null)
        {
            selectionValues = _listObjectsFilteredByLeftNavigation
                .Where(x => _filterControlQueryResult.Contains(x.Id))
                .Select(x => _entitySelectionValues[x.Id]).ToList();
        }
        else
        {
            selectionValues = _listObjectsFilteredByLeftNavigation.Select(x => _entitySelectionValues[x.Id]).ToList();
        }
        
        _overviewGridContextAdapter.UpdateSelectionValues(selectionValues);
    }

    /// <summary>
    /// A hierarchy node click moves the grid's highlight to the matching entity.
    /// </summary>
    private void CurrentHierarchicalChanged(HierarchicalSelectionValue<IDisplayHierarchical> selectionValue)
    {
        _overviewGridContextAdapter.SelectItem(selectionValue.EntityId);
    }

    /// <summary>
    /// Replaces SelectedItems with the row the adapter reports as selected. When exactly one item
    /// results and folder navigation is shown, the navigation moves to that item's domain key.
    /// </summary>
    private Task SelectedListObjectChanged(object overviewObject)
    {
        var selectedListObject = _overviewGridContextAdapter.GetSelectedListObject();
        if (overviewObject != null)
        {
            SelectedItems.Clear();
            SelectedItems.Add(selectedListObject);
        }

        if (SelectedItems.Count == 1 && _showFolderNavigation)
        {
            var domainKey = ((IHasDomainKey)SelectedItems.Single()).DomainKey;
            FolderNavigation.SetCurrentHierarchical(domainKey);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Ids of -1 and blocked selections are skipped. The refresh keeps the grid's sort order for
    /// the newly checked items, and the callback runs only after the flags are set.
    /// </summary>
    private async Task FolderEntityCheckStateChanged(List<int> changedEntityIds, bool selected)
    {
        using (WaitCursor.CreateWaitCursor())
        {
            if (changedEntityIds.IsNullOrEmpty())
            {
                return;
            }

            changedEntityIds
                .Where(id => id != -1)
                .Select(id => _entitySelectionValues[id])
                .Where(x => x.IsSelectionNotBlocked)
                .ForEach(se => se.IsSelected = selected);

            RefreshWithGridSortingApplied(selected);
            await EntitySelectionUpdated();
        }
    }

    /// <summary>
    /// Null input gives an empty list. Only NorrorelObservableCollection and List are accepted; an
    /// array, for example, throws.
    /// </summary>
    private List<TList> FilterListObjects(IEnumerable<TList> listObjects, INorrorelFilter overviewFilter)
    {
        if (listObjects == null)
        {
            return new List<TList>();
        }

        switch (listObjects)
        {
            case NorrorelObservableCollection<TList> norrorelObservableCollection:
            {
                var filteredListObjects = overviewFilter.Apply(norrorelObservableCollection);
                if (filteredListObjects == null)
                {
                    return null;
                }
                return filteredListObjects.ToList();
            }
            case List<TList> list:
            {
                var filteredListObjects = overviewFilter.Apply(list);
                return filteredListObjects;
            }
            default:
                throw new Exception($"Unexpected list type {listObjects.GetType()}");
        }
    }

    /// <summary>
    /// Only the rows currently visible are offered to the paste helper, which returns the ids it
    /// matched from the clipboard. An empty match ends the paste without a refresh.
    /// </summary>
    public async Task HandlePasteContent(INorrorelGridContext ctx, string pasteContent, IList visibleRows, IEnumerable<string> visibleColumns)
    {
        var selectionValues = visibleRows.Cast<OverviewObject>().Select(x => x.SelectionValue).Cast<SelectionValue<TList>>().ToList();
        var selectedIds = SelectFromListPasteContentHelper.SelectFromPastedClipboard(pasteContent, selectionValues, DialogProvider, this, DomainType);

        if (!selectedIds.Any())
            return;

        if (_showFolderNavigation && selectedIds.Any())
        {
            await FolderNavigation.UpdateNavigationCheckStates(selectedIds, true);
        }
        
        Refresh();

        // Lets a parent that implements IHandleCopyPaste react after the paste. Otherwise a
        // completed task is awaited.
        await ((Parent as IHandleCopyPaste)?.OnAfterCopyPaste() ?? Task.CompletedTask);
    }

    /// <summary>
    /// Refresh rebuilds the selected collections from the SelectionValue flags, and the new cell
    /// value is sent to the navigation for this one row.
    /// </summary>
    private async Task SelectCheckboxChanged(RowCellValue arg)
    {
        var overviewObject = (OverviewObject)arg.CurrentRow;
        var isSelected = (bool)arg.CellValue;

        Refresh();
        if (_showFolderNavigation)
        {
            await FolderNavigation.UpdateNavigationCheckStates([overviewObject.Id], isSelected);
        }

        await EntitySelectionUpdated();
    }
    
    /// <summary>
    /// async void so it can act as a plain callback. Because nothing awaits it, exceptions are
    /// caught here and passed to ExceptionHandler.
    /// </summary>
    private async void SelectHeaderCheckBoxChanged(bool selected)
    {
        try
        {
            await SelectHeaderCheckBoxChangedAsync(selected);
        }
        catch (Exception exception)
        {
            ExceptionHandler.Handle(exception);
        }
    }
    
    /// <summary>
    /// Flips only the visible, not-blocked rows whose state differs. For example, with 10 visible
    /// rows of which 4 are already checked, checking the header changes 6 rows and sends those 6
    /// ids to the navigation.
    /// </summary>
    private async Task SelectHeaderCheckBoxChangedAsync(bool selected)
    {
        var visibleListObjects = _overviewGridContextAdapter.GetVisibleListObjects();
        var selectionValues = visibleListObjects == null
            ? null
            : _entitySelectionValues.Values
                .Where(sv => sv.IsSelected != selected && sv.IsSelectionNotBlocked && visibleListObjects.Contains(sv.Value))
                .ToList();

        // A null visible list or an empty change set stops here, without a refresh or a callback.
        if (selectionValues is not { Count: not 0 })
        {
            return;
        }

        selectionValues.ForEach(v => v.IsSelected = selected);
        
        RefreshWithGridSortingApplied(selected);

        if (_showFolderNavigation)
        {
            await FolderNavigation.UpdateNavigationCheckStates(selectionValues.Select(v => v.Id).ToList(), selected);
        }

        await EntitySelectionUpdated();
    }
    
    /// <summary>
    /// The same async void wrapper as for the header checkbox, used by the Space-key menu command.
    /// </summary>
    private async void CheckSelectedListObjects()
    {
        try
        {
            await CheckSelectedListObjectsAsync();
        }
        catch (Exception exception)
        {
            ExceptionHandler.Handle(exception);
        }
    }
    
    /// <summary>
    /// Turns the rows highlighted in the grid into checked rows, then notifies
    /// EntitySelectionUpdated.
    /// </summary>
    private async Task CheckSelectedListObjectsAsync()
    {
        var selectedListObjects = _overviewGridContextAdapter.GetSelectedListObjects(true);

        if (selectedListObjects.Any())
        {
            var ids = selectedListObjects.Select(x => x.Id).ToList();
            await ApplyCheckedStateForSelection(ids);
            await EntitySelectionUpdated();
        }
    }

    /// <summary>
    /// The order sets priority: a held state is kept, then missing read permission, then a failed
    /// query definition, then NoResults when grid filters are active, and otherwise Empty.
    /// </summary>
    private void DetermineCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
    {
        if (ctx.EmptyStatesManager.HoldCurrentState)
        {
            // don't update state as long as an empty state is shown
            return;
        }

        if (_showNoPermissionForContent)
        {
            ctx.EmptyStatesManager.WithPropertiesForState(NorrorelViewEmptyState.Blocked.Name, NorrorelTranslateToken.ContentBlocked, NorrorelTranslateToken.NoPermissionForContent);
            ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Blocked);
            return;
        }

        if (_showNoPermissionForQueryDefinitionClauses)
        {
            ctx.EmptyStatesManager.WithPropertiesForState(NorrorelViewEmptyState.Blocked.Name, NorrorelTranslateToken.ContentBlocked, NorrorelTranslateToken.NoPermissionForQueryDefinitionClauses);
            ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Blocked);
            return;
        }

        if (gridFiltersActive)
        {
            ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
            return;
        }

        ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
    }

    /// <summary>
    /// Looked up from TList on each access.
    /// </summary>
    private NorrorelDomainType DomainType => NorrorelDomainType.GetByType<TList>();

    /// <summary>
    /// The collections are updated before the base refresh and the parent's refresh, so both see
    /// the current selection.
    /// </summary>
    public override void Refresh()
    {
        UpdateSelectedItemCollections();
        base.Refresh();
        (Parent as INorrorelViewModel)?.Refresh();
    }

    /// <summary>
    /// Same as Refresh, except that newly checked items can be ordered by the grid's current sort.
    /// </summary>
    public void RefreshWithGridSortingApplied(bool isBatchSelect = false)
    {
        UpdateSelectedItemCollections(isBatchSelect);
        base.Refresh();
        (Parent as INorrorelViewModel)?.Refresh();
    }

    /// <summary>
    /// Updates by difference: unchecked items are removed, and newly checked items are appended.
    /// Existing entries keep their place, so the collections follow check order.
    /// </summary>
    private void UpdateSelectedItemCollections(bool isBatchSelect = false)
    {
        var checkedItems = _entitySelectionValues.Values.Where(sv => sv.IsSelected).ToList();
        var checkedItemIds = checkedItems.Select(x => x.Id).ToHashSet();

        // special case for the bulk selecting: ensure that we keep the order from the grid ui (sorting) when applying selection
        if(isBatchSelect)
        {
            // For example, a UI order of [5, 2, 9] with checked items {9, 2} puts 2 before 9. Ids
            // missing from the UI order get index -1 and sort first.
            var sortInfo = _overviewGridContextAdapter.GetItemsInOrderFromUI().ToList();
            if (sortInfo.IsNotNullOrEmpty())
                checkedItems = checkedItems.OrderBy(s => sortInfo.IndexOf(s.Id)).ToList();
        }

        UpdateCollection(SelectedSelectionValues, x => x);
        UpdateCollection(SelectedItems, x => x.Value);

        void UpdateCollection<T>(NorrorelObservableCollection<T> collection, Func<SelectionValue<TList>, T> valueSelector) where T : IHasId
        {
            var currentIds = collection.Select(x => x.Id).ToHashSet();
            var itemsToAdd = checkedItems.Where(x => !currentIds.Contains(x.Id)).Select(valueSelector).ToList();

            // Per-item notifications are suppressed during the batch and turned back on when it
            // ends.
            collection.DisableNotification();
            collection.RemoveAll(x => !checkedItemIds.Contains(x.Id));
            itemsToAdd.ForEach(x => collection.Add(x));
            collection.EnableNotification(true);
        }
    }

    protected override Task OnCleanup()
    {
        // Disposes the navigation and the grid context created in OnInitialized.
        FolderNavigation?.Dispose();
        OverviewContext?.Dispose();

        return base.OnCleanup();
    }
    
    /// <summary>
    /// Exposes the conductor's child screens through INorrorelViewModel.
    /// </summary>
    IObservableCollection<IScreen> INorrorelViewModel.Items => base.Items;
}
