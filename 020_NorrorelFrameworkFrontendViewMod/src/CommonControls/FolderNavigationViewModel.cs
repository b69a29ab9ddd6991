/*
 * Drives a navigation pane for the entities of one domain type, offering a folder tree with a
 * separate root row, an optional lists tab of selections and query definitions, and an optional
 * hierarchical tab. The constructors fix the mode flags and build the grid contexts; OnInitialized
 * then loads the folders through ApiClient, filters them on read permission and builds the lookup
 * dictionaries that the check-state logic reads. In multi-select mode every check edit, whether on
 * a folder, selection, query definition or hierarchical node, is turned into a list of entity ids
 * and passed to HandleChangedEntities. HandleChangedEntities re-derives every other check state
 * and then notifies the owner, while _entityUpdateInProgress keeps the nested edits from being
 * handled twice. Dropping items on a folder calls the MoveToFolder API function, and folder
 * notifications for this domain type reload the tree.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Dtos;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Dtos;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.UserSettings.Controls;
using Caliburn.Micro;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Norrorel.Framework.Frontend.ViewModels.CommonControls;

/// <summary>
/// Entities are tracked by their Id throughout. Several paths cast TList to IHasFolderId, so folder
/// membership and check syncing need the list objects to carry a folder id.
/// </summary>
public class FolderNavigationViewModel<TList> : ViewModelBase, IFolderNavigationViewModel<TList>, IHandle<EntityNotification>, IHandle<NorrorelWorkingDatasetKey>, IDisposable where TList : class, IListObject
{
    /// <summary>
    /// Both filtered-entity fields are set only in multi-select, single-select-with-lists or
    /// hierarchical mode; in other modes they stay null.
    /// </summary>
    private ISet<TList> _filteredEntities;
    private ISet<int> _filteredEntityIds;
    /// <summary>
    /// When true, the folder id filter is applied in PopulateNavigationCollections even if
    /// _folderIdsToFilterOn is empty.
    /// </summary>
    private readonly bool _forceFilterOnFolderIds;
    private readonly IEnumerable<int> _folderIdsToFilterOn;
    /// <summary>
    /// When set, MoveToFolder shows the reason-for-change dialog before each move and cancels the
    /// move if the dialog is declined.
    /// </summary>
    private bool _askReasonForChange;
    /// <summary>
    /// Re-entrancy guard for check handling: each handler returns at once while it is set, so the
    /// check states that a sync writes back into the grids are not processed again as new user
    /// edits.
    /// </summary>
    private bool _entityUpdateInProgress;
    /// <summary>
    /// Blocks a second drop while a move, including its reason dialog, is still awaiting.
    /// </summary>
    private bool _isMovingFolder;
    /// <summary>
    /// Folders with no parent or parent -1, built only in multi-select mode; the root row's check
    /// state is derived from them alone.
    /// </summary>
    private List<HierarchicalSelectionValue<IFolder>> _topMostFolders;

    /// <summary>
    /// A single instance is reused for every move; the dialog edits it and its text is sent with
    /// each MoveToFolder call.
    /// </summary>
    private AuditTrailReasonForChange _reasonForChange;
    private readonly bool _singleSelectWithLists;
    /// <summary>
    /// Keyed by ParentId, with -1 for folders that have no parent. Like the by-id map below, it is
    /// rebuilt from the visible FolderSelectionValues on each populate, so folders hidden as empty
    /// are absent.
    /// </summary>
    private Dictionary<int, List<HierarchicalSelectionValue<IFolder>>> _folderSelectionValuesByImmediateParent;
    private Dictionary<int, HierarchicalSelectionValue<IFolder>> _folderSelectionValuesById;
    /// <summary>
    /// Built only when entity selection values are supplied; CalculateFolderCheckState reads the
    /// IsSelected state of each folder's entities from here.
    /// </summary>
    private Dictionary<int, List<SelectionValue<TList>>> _entitySelectionValuesByFolderId;
    private Dictionary<int, SelectionValue<TList>> _entitySelectionValuesById;
    /// <summary>
    /// Entity-to-folder and folder-to-entities maps, built only in multi-select mode from the
    /// filtered entities.
    /// </summary>
    private Dictionary<int, int> _folderIdByEntityId;
    private Dictionary<int, List<int>> _entityIdsByFolderId;
    /// <summary>
    /// Cache of query results per query definition id. Entries are added with TryAdd, so the first
    /// stored result for a query is kept and later executions do not replace it.
    /// </summary>
    private Dictionary<int, List<int>> _entityIdsByQueryDefinitionId = new();
    /// <summary>
    /// Raw entities grouped by folder id; used only to hide empty folders when no entity selection
    /// values were supplied.
    /// </summary>
    private Dictionary<int, List<TList>> _entityByFoldersId;

    /// <summary>
    /// For each selection, the filtered entity ids it contains.
    /// </summary>
    private Dictionary<SelectionSelectionValue<ISelection>, ISet<int>> _idsBySelectionSelectionValue;
    /// <summary>
    /// For each selection, the ids among those that are not currently checked. Both maps start with
    /// the same sets, so every selection begins unchecked.
    /// </summary>
    private Dictionary<SelectionSelectionValue<ISelection>, ISet<int>> _missingIdsBySelectionSelectionValue;
    /// <summary>
    /// Permits one holder at a time, so a query execution that fills _entityIdsByQueryDefinitionId
    /// never overlaps a query check edit that reads it.
    /// </summary>
    private SemaphoreSlim _queryExecutionSemaphore = new(1);
    /// <summary>
    /// Hierarchical lookups: parents are keyed by ParentId with 0 when there is none, unlike the -1
    /// used for folders; both are built only in multi-select mode.
    /// </summary>
    private Dictionary<int, List<HierarchicalSelectionValue<IDisplayHierarchical>>> _hierarchicalSelectionValuesByImmediateParent;
    private Dictionary<int, HierarchicalSelectionValue<IDisplayHierarchical>> _hierarchicalSelectionValuesById;

    // ReSharper disable once InconsistentNaming
    protected readonly int? DefaultSelectedFolderId;

    public override object GetView(object context = null)
    {
        return null;
    }

    /// <summary>
    /// Folder-only variant: no selections, query definitions or hierarchical tab.
    /// </summary>
    public FolderNavigationViewModel(IList<TList> filteredEntities, Action<NorrorelTranslateToken, IFolder, IEnumerable<int>> currentFolderChanged, IEnumerable<SelectionValue<TList>> filteredEntitySelectionValues = null, IEnumerable<int> folderIdsToFilterOn = null, bool forceFilterOnFolderIds = false, bool isMultiSelect = false, bool showImage = false, int? selectedFolderId = null, bool showEmptyFolders = true, bool singleSelectWithLists = false) :
        this(filteredEntities, isMultiSelect, currentFolderChanged, null, null, null, null, null, filteredEntitySelectionValues, folderIdsToFilterOn, forceFilterOnFolderIds, false, showImage, selectedFolderId, showEmptyFolders, singleSelectWithLists)
    {
    }

    /// <summary>
    /// Adds the lists tab; it is enabled only in multi-select or single-select-with-lists mode and
    /// when at least one selection or query definition is passed.
    /// </summary>
    public FolderNavigationViewModel(IList<TList> filteredEntities, Action<NorrorelTranslateToken, IFolder, IEnumerable<int>> currentFolderChanged, IEnumerable<ISelection> selections, Action<ISelection> currentSelectionChanged, IEnumerable<IQueryDefinition> queryDefinitions, Func<IQueryDefinition, List<int>, Task<IEnumerable<int>>> currentQueryDefinitionChanged, IEnumerable<SelectionValue<TList>> filteredEntitySelectionValues = null, IEnumerable<int> folderIdsToFilterOn = null, bool forceFilterOnFolderIds = false, bool isMultiSelect = false, bool showImage = false, int? selectedFolderId = null, bool showEmptyFolders = true, bool singleSelectWithLists = false) :
        this(filteredEntities, isMultiSelect, currentFolderChanged, selections, currentSelectionChanged, queryDefinitions, currentQueryDefinitionChanged, null, filteredEntitySelectionValues, folderIdsToFilterOn, forceFilterOnFolderIds, false, showImage, selectedFolderId, showEmptyFolders, singleSelectWithLists)
    {
    }

    /// <summary>
    /// Hierarchical variant: passes showHierarchical as true, which requires TList to implement
    /// IDisplayHierarchical.
    /// </summary>
    public FolderNavigationViewModel(IList<TList> filteredEntities, Action<NorrorelTranslateToken, IFolder, IEnumerable<int>> currentFolderChanged, Action<HierarchicalSelectionValue<IDisplayHierarchical>> currentHierarchicalChanged, IEnumerable<SelectionValue<TList>> filteredEntitySelectionValues = null, IEnumerable<int> folderIdsToFilterOn = null, bool forceFilterOnFolderIds = false, bool isMultiSelect = false, bool showImage = false, int? selectedFolderId = null, bool showEmptyFolders = true, bool singleSelectWithLists = false) :
        this(filteredEntities, isMultiSelect, currentFolderChanged, null, null, null, null, currentHierarchicalChanged, filteredEntitySelectionValues, folderIdsToFilterOn, forceFilterOnFolderIds, true, showImage, selectedFolderId, showEmptyFolders, singleSelectWithLists)
    {
    }

    /// <summary>
    /// The order of assignments matters here: PopulateEntityCollections reads IsMultiSelect,
    /// ShowEmptyFolders, _singleSelectWithLists and IsHierarchicalEnabled, so they are all set
    /// before it is called.
    /// </summary>
    protected FolderNavigationViewModel(IList<TList> filteredEntities, bool isMultiSelect, Action<NorrorelTranslateToken, IFolder, IEnumerable<int>> currentFolderChanged, IEnumerable<ISelection> selections, Action<ISelection> currentSelectionChanged, IEnumerable<IQueryDefinition> queryDefinitions, Func<IQueryDefinition, List<int>, Task<IEnumerable<int>>> currentQueryDefinitionChanged, Action<HierarchicalSelectionValue<IDisplayHierarchical>> currentHierarchicalChanged, IEnumerable<SelectionValue<TList>> filteredEntitySelectionValues, IEnumerable<int> folderIdsToFilterOn, bool forceFilterOnFolderIds, bool showHierarchical, bool showImage, int? defaultSelectedFolderId, bool showEmptyFolders, bool singleSelectWithLists)
    {
        DefaultSelectedFolderId = defaultSelectedFolderId;
        Ensure.NotNull(currentFolderChanged, "currentFolderChanged cannot be null");

        IsMultiSelect = isMultiSelect;
        IsHierarchicalEnabled = showHierarchical && !IsListTabEnabled;
        ShowEmptyFolders = showEmptyFolders;
        _singleSelectWithLists = singleSelectWithLists;
        if (IsHierarchicalEnabled)
        {
            Ensure.That(typeof(TList).Is<IDisplayHierarchical>(), "Hierarchical navigation requires TList to implement IDisplayHierarchical");
        }

        PopulateEntityCollections(filteredEntities, filteredEntitySelectionValues);

        // A list object type that represents another domain type is navigated with that type's
        // folders; for example, a variant list object that represents a product uses the product's
        // folders.
        DomainType = NorrorelDomainType.GetByType<TList>();
        if (DomainType.RepresentedDomainType != null)
        {
            DomainType = NorrorelDomainType.GetByType(DomainType.RepresentedDomainType);
        }
        // Read permission feeds the folder grid's empty-state callback below.
        HasReadPermissionForDomainType = Permissions.HasPermissionForGivenDomainType(DomainType, EntityPermission.Read);

        IsListTabEnabled = (isMultiSelect || singleSelectWithLists) && (selections.IsNotNullOrEmpty() || queryDefinitions.IsNotNullOrEmpty());

        // Selections and query definitions are enabled independently; each needs multi-select or
        // single-select-with-lists plus a non-empty input.
        IsSelectionsEnabled = (isMultiSelect || singleSelectWithLists) && selections.IsNotNullOrEmpty();
        IsQueryDefinitionsEnabled = (isMultiSelect || singleSelectWithLists) && queryDefinitions.IsNotNullOrEmpty();

        // Grid layout settings for the lists tab, shared by the selections and query definition
        // grids.
        SelectionsAndQueryDefinitionsGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey.FolderNavigationViewSelectionsAndQueryDefinitionsKey);

        CurrentFolderChanged = currentFolderChanged;
        _folderIdsToFilterOn = folderIdsToFilterOn;
        _forceFilterOnFolderIds = forceFilterOnFolderIds;
        CurrentSelectionChanged = currentSelectionChanged;
        CurrentQueryDefinitionChanged = currentQueryDefinitionChanged;
        CurrentHierarchicalChanged = currentHierarchicalChanged;
        // Exposed for view binding: node check edits and current-node changes in the hierarchical
        // tree come back into this model.
        OnHierarchicalSelectedChanged = OnHierarchicalCheckStateEdited;
        OnCurrentHierarchicalChanged = SelectedHierarchicalChanged;

        _reasonForChange = new AuditTrailReasonForChange();

        FolderSelectionValues = new NorrorelObservableCollection<HierarchicalSelectionValue<IFolder>>();

        // The root folder has its own one-row collection and grid, so it stays above the folder
        // tree and is never part of FolderSelectionValues.
        TheRootFolder = new RootFolder(DomainType);
        RootFolderSelectionValue = new HierarchicalSelectionValue<IFolder>(TheRootFolder);
        RootFolderSelectionValues = new NorrorelObservableCollection<HierarchicalSelectionValue<IFolder>>
        {
            RootFolderSelectionValue
        };

        RootFolderContext = CreateRootFolderContext();
        FolderContext = CreateFolderContext(showImage);

        SelectionSelectionValues = new NorrorelObservableCollection<SelectionSelectionValue<ISelection>>();
        QueryDefinitionSelectionValues = new NorrorelObservableCollection<QueryDefinitionSelectionValue>();
        if (IsListTabEnabled)
        {
            if (IsSelectionsEnabled)
            {
                (_filteredEntityIds != null && _filteredEntityIds.Any() ? selections.Where(x => x.EntityIds.Any(id => _filteredEntityIds.Contains(id))) : selections).Where(x => x.EntityIds.Any()).Select(s => new SelectionSelectionValue<ISelection>(s)).ForEach(SelectionSelectionValues.Add);
                // Unchecked at start to match the missing-id maps, which begin holding every id.
                SelectionSelectionValues.ForEach(x => x.Selected = false);
                // When both lists exist they share the tab and use the Combined contexts;
                // otherwise the single list uses its Standalone context. At most one context per
                // kind is ever non-null.
                if (IsQueryDefinitionsEnabled)
                {
                    CombinedSelectionsContext = CreateSelectionContext();
                }
                else
                {
                    StandaloneSelectionsContext = CreateSelectionContext();
                }
            }

            if (IsQueryDefinitionsEnabled)
            {
                queryDefinitions.ForEach(qd => QueryDefinitionSelectionValues.Add(new QueryDefinitionSelectionValue(qd)));
                QueryDefinitionSelectionValues.ForEach(x => x.Selected = false);
                if (IsSelectionsEnabled)
                {
                    CombinedQueryDefinitionsContext = CreateQueryDefinitionContext();
                }
                else
                {
                    StandaloneQueryDefinitionsContext = CreateQueryDefinitionContext();
                }
            }
        }

        // Filled only by PopulateNavigationCollections when hierarchical mode is enabled.
        HierarchicalSelectionValues = [];
    }

    public override string AutomationId => AutomationIdHelper.GetAutomationIdForFolderNavigationViewModel(DomainType.Name);

    public bool IsMultiSelect { get; }

    private NorrorelDomainType _domainType;

    public NorrorelDomainType DomainType
    {
        get => _domainType;
        // AutomationId is derived from the domain type name, so it is re-announced along with the
        // domain type.
        private set
        {
            _domainType = value;
            NotifyOfPropertyChange(nameof(AutomationId));
            NotifyOfPropertyChange(nameof(DomainType));
        }
    }

    public bool HasReadPermissionForDomainType { get; }

    public override NorrorelTranslateToken DisplayToken => NorrorelTranslateToken.Empty;

    /// <summary>
    /// Persists the folder grid state under the given key. A stored value also stops
    /// PopulateNavigationCollections from expanding all nodes.
    /// </summary>
    public void EnableUserSettings(NorrorelUserSettingKey key)
    {
        FolderContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(key);
    }

    public void SetAskReasonForChange(bool askReasonForChange)
    {
        _askReasonForChange = askReasonForChange;
    }

    private bool _isFoldersVisible;

    public bool IsFoldersVisible
    {
        get => _isFoldersVisible;
        private set
        {
            _isFoldersVisible = value;
            NotifyOfPropertyChange(() => IsFoldersVisible);
        }
    }

    private HierarchicalSelectionValue<IFolder> _selectedFolder;

    /// <summary>
    /// Setting this only stores and notifies; the folder callback is raised through
    /// SelectedFolderChanged.
    /// </summary>
    public HierarchicalSelectionValue<IFolder> SelectedFolder
    {
        get => _selectedFolder;
        set
        {
            _selectedFolder = value;
            NotifyOfPropertyChange(() => SelectedFolder);
        }
    }

    private IEnumerable<IFolder> _folders;

    public IEnumerable<IFolder> Folders
    {
        get => _folders;
        private set
        {
            _folders = value;
            NotifyOfPropertyChange(() => Folders);
        }
    }

    public NorrorelObservableCollection<HierarchicalSelectionValue<IFolder>> FolderSelectionValues { get; }

    public NorrorelGridContext<HierarchicalSelectionValue<IFolder>> FolderContext { get; }

    public virtual string FolderGridRows => "22,*";

    public RootFolder TheRootFolder { get; }

    public HierarchicalSelectionValue<IFolder> RootFolderSelectionValue { get; }

    public NorrorelObservableCollection<HierarchicalSelectionValue<IFolder>> RootFolderSelectionValues { get; }

    public NorrorelGridContext<HierarchicalSelectionValue<IFolder>> RootFolderContext { get; }

    /// <summary>
    /// A one-column grid without headers, lines or footer that shows only the root row; in
    /// multi-select mode its checkbox is bound to Selected and edits go to
    /// OnFolderCheckStateEdited, the same handler the folder tree uses.
    /// </summary>
    private NorrorelGridContext<HierarchicalSelectionValue<IFolder>> CreateRootFolderContext()
    {
        var context = new NorrorelGridContext<HierarchicalSelectionValue<IFolder>>();
        context.AddFieldLabel(NorrorelTranslateToken.NullToken,
                x => x.DisplayToken.TokenTranslatedValue)
            .WidthInStars = 1;
        context.DynamicItems = () => RootFolderSelectionValues;
        context.ShowAutoFilterRow = false;
        context.ShowColumnHeaders = false;
        context.ShowGridLines = false;
        context.IsMultiSelect = false;
        context.AlternateRowColor = NorrorelColor.None;
        // Row selection is routed into the same SelectedFolderChanged path as the folder tree.
        context.SelectedItemChanged = async f =>
        {
            await Task.CompletedTask;
            SelectedFolderChanged(f);
        };
        context.ShowFooter = false;
        context.HideTreeLines = true;
        context.IsHierarchical = IsMultiSelect;
        context.AllowSearchPanel = false;
        if (IsMultiSelect)
        {
            context.ShowCheckBoxes = true;
            context.CheckboxFieldName = "Selected";
            context.NodeCheckHandler = OnFolderCheckStateEdited;
        }
        context.AutomationId = AutomationIdHelper.GetAutomationIdForFolderNavigationRootFolderGrid();
        return context;
    }

    /// <summary>
    /// A tree over FolderSelectionValues, fixed-filtered to folders of this domain type;
    /// ItemsDropping validates a drop with CanMoveToTargetFolder and ItemsDropped performs it with
    /// MoveToFolder.
    /// </summary>
    private NorrorelGridContext<HierarchicalSelectionValue<IFolder>> CreateFolderContext(bool showImage = true)
    {
        NorrorelGridContext<HierarchicalSelectionValue<IFolder>> context = GridContextBuilder.CreateTreeContext(() => FolderSelectionValues, showImage: showImage);
        context.FixedFilter = new NorrorelFilter<HierarchicalSelectionValue<IFolder>>(x => x.Entity.DomainTypeName, DomainType.Name);
        context.SelectedItemChanged = f =>
        {
            SelectedFolderChanged(f);
            return Task.CompletedTask;
        };
        context.DragDropMode = NorrorelGridDragDropMode.Drag | NorrorelGridDragDropMode.Drop;
        context.ItemsDropped = MoveToFolder;
        context.ItemsDropping = CanMoveToTargetFolder;

        context.ShowFooter = false;
        context.AllowSearchPanel = false;
        if (IsMultiSelect)
        {
            context.ShowCheckBoxes = true;
            context.CheckboxFieldName = "Selected";
            context.NodeCheckHandler = OnFolderCheckStateEdited;
        }

        context.EmptyStatesManager.ViewSize = EEmptyStatesViewSize.Small;
        context.AutomationId = AutomationIdHelper.GetAutomationIdForFolderNavigationFolderGrid();
        return context.WithCustomDetermineStateCallback(DetermineCurrentEmptyStateCallback);
    }

    /// <summary>
    /// Passes this domain type's read permission to the shared entity-grid empty-state logic.
    /// </summary>
    private void DetermineCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
    {
        NorrorelGridControlEmptyStatesManager.DetermineEntityGridCurrentEmptyStateCallback(ctx, gridFiltersActive, HasReadPermissionForDomainType);
    }

    /// <summary>
    /// Decides whether dropped items may move into the target folder. An empty list returns true, a
    /// missing target returns false, and any source that is not an overview view model returns
    /// false. Full data permission allows the drop at once; otherwise every item needs update
    /// permission, and the user needs update permission on the FolderId property for the target
    /// folder's id. The type of the first item decides for all items whether the version-aware
    /// check is used.
    /// </summary>
    private async Task<bool> CanMoveToTargetFolder(IList<object> list, HierarchicalSelectionValue<IFolder> dropTarget, DragDropTargetMode mode, object source, bool isSelfOriginated)
    {
        await Task.CompletedTask;
        if (list.IsNullOrEmpty())
        {
            return true;
        }

        if (dropTarget == null)
        {
            return false;
        }

        if (source is IOverviewViewModel overviewViewModel)
        {
            List<IListObject> selectedEntities = overviewViewModel.GetSelectedListObjects();
            // The dragged objects and the overview's selected list objects must have the same
            // count, or this throws.
            Ensure.Equal(selectedEntities.Count, list.Count, "Detected a mismatch on selected items to move to specified folder.");
            if (Permissions.HasFullDataPermission)
            {
                return true;
            }

            Type listObjectType = selectedEntities.First().GetType();
            if (typeof(IHasPermissionVersion).IsAssignableFrom(listObjectType))
            {
                // Restricts the permission check to the permission versions named by the dragged
                // items.
                HashSet<string> domainPermissionVersionNames = new HashSet<string>(selectedEntities.Cast<IHasPermissionVersion>().Select(i => i.PermissionVersionName));
                return selectedEntities.All(i => i.HasUpdatePermission) &&
                       Permissions.HasDataPermissionForGivenDomainTypeAndSecurityProperty(DomainType, nameof(IHasFolderId.FolderId), dropTarget.EntityId.ToString(), EntityPermission.Update, specificVersionsToCheck: domainPermissionVersionNames);
            }

            return selectedEntities.All(i => i.HasUpdatePermission) && Permissions.HasDataPermissionForGivenDomainTypeAndSecurityProperty(DomainType, nameof(IHasFolderId.FolderId), dropTarget.EntityId.ToString(), EntityPermission.Update);
        }
        return false;
    }

    /// <summary>
    /// An indeterminate (null) root state counts as not checked.
    /// </summary>
    public bool RootFolderIsChecked
    {
        get
        {
            return RootFolderSelectionValue?.Selected == true;
        }
    }

    /// <summary>
    /// Untyped overload used as the grids' NodeCheckHandler; an argument of any other type becomes
    /// null and is ignored by the typed overload.
    /// </summary>
    private async Task OnFolderCheckStateEdited(object selectionValue)
    {
        await OnFolderCheckStateEdited(selectionValue as HierarchicalSelectionValue<IFolder>);
    }

    /// <summary>
    /// Turns a folder check edit into entity ids. For the root, every filtered id changes and all
    /// folders take the new state. For another folder, the changed ids are those of the folder
    /// itself plus every descendant whose cached state differs from the new one. Example: checking
    /// folder 5 when child 6 is already checked and child 7 is not changes the entities of 5 and 7.
    /// HandleChangedEntities then re-derives all folder states from these entities.
    /// </summary>
    private async Task OnFolderCheckStateEdited(HierarchicalSelectionValue<IFolder> selectionValue)
    {
        if (_entityUpdateInProgress || selectionValue == null)
        {
            return;
        }

        _entityUpdateInProgress = true;

        var selected = selectionValue.Selected == true;
        List<int> changedEntityIds;

        if (selectionValue == RootFolderSelectionValue)
        {
            changedEntityIds = _filteredEntityIds.ToList();
            FolderSelectionValues.ForEach(folder =>
            {
                folder.Selected = selected;
            });
        }
        else
        {
            var changedHierarchy = new Stack<SelectionState>();

            CollectHierarchicalDownstream(selectionValue.EntityId, changedHierarchy, _folderSelectionValuesById, _folderSelectionValuesByImmediateParent);
            // The filter runs before Prepend, so the edited folder's own entities are always
            // included; folders without entities contribute nothing through the empty fallback.
            changedEntityIds = changedHierarchy.Where(folder => folder.Selected != selected)
                .ToList()
                .Prepend(new SelectionState(selectionValue.EntityId, selected))
                .SelectMany(folder => _entityIdsByFolderId.GetValueForKey(folder.Id) ?? [])
                .ToList();
        }
        await HandleChangedEntities(changedEntityIds, selected);

        _entityUpdateInProgress = false;
    }

    /// <summary>
    /// True when the folder or any of its descendants holds at least one entity selection value;
    /// used to hide empty folders.
    /// </summary>
    private static bool FolderHasEntitiesDownStream(HierarchicalSelectionValue<IFolder> folder, Dictionary<int, List<HierarchicalSelectionValue<IFolder>>> allFolderSelectionValuesByImmediateParent, Dictionary<int, List<SelectionValue<TList>>> entitySelectionValuesByFolderId)
    {
        if (entitySelectionValuesByFolderId.ContainsKey(folder.EntityId))
        {
            return true;
        }
        return folder.GetChildrenRecursive(allFolderSelectionValuesByImmediateParent)
            .Any(subFolder => entitySelectionValuesByFolderId?.ContainsKey(subFolder.EntityId) == true);
    }

    /// <summary>
    /// Same test as above, but against raw entities grouped by folder id, for callers that passed
    /// no selection values.
    /// </summary>
    private static bool FolderHasEntitiesDownStreamByEntityFoldersId(HierarchicalSelectionValue<IFolder> folder, Dictionary<int, List<HierarchicalSelectionValue<IFolder>>> allFolderSelectionValuesByImmediateParent, Dictionary<int, List<TList>> entityFoldersId)
    {
        if (entityFoldersId.ContainsKey(folder.EntityId))
        {
            return true;
        }
        return folder.GetChildrenRecursive(allFolderSelectionValuesByImmediateParent)
            .Any(subFolder => entityFoldersId.ContainsKey(subFolder.EntityId));
    }

    /// <summary>
    /// In single-select-with-lists mode the checkbox column is left out, so only row selection
    /// matters. Checkbox edits go to OnSelectionCheckStateEdited, and row selection reaches
    /// SelectedSelectionChanged.
    /// </summary>
    private INorrorelGridContext CreateSelectionContext()
    {
        var context = new NorrorelGridContext<SelectionSelectionValue<ISelection>>();
        if (!_singleSelectWithLists)
        {
            context.AddFieldCheckBox(NorrorelTranslateToken.Empty, x => x.Selected, true, OnSelectionCheckStateEdited).WithWidthInPixels(24);
        }

        context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Entity.Code).WidthInPixels = 80;
        context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Entity.DescriptionText).WidthInStars = 1;

        context.SelectedItemChanged = async s =>
        {
            await Task.CompletedTask;
            if (s != null)
            {
                SelectedSelectionChanged(s.Entity);
            }
        };

        context.IsMultiSelect = false;
        context.DynamicItems = () => SelectionSelectionValues;
        return context;
    }

    /// <summary>
    /// Same layout as the selections grid; row selection here runs the query through
    /// SelectedQueryDefinitionChanged.
    /// </summary>
    private INorrorelGridContext CreateQueryDefinitionContext()
    {
        var context = new NorrorelGridContext<QueryDefinitionSelectionValue>();
        if (!_singleSelectWithLists)
        {
            context.AddFieldCheckBox(NorrorelTranslateToken.Empty, x => x.Selected, true, OnQueryDefinitionCheckStateEdited).WithWidthInPixels(24);
        }
        context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Entity.Code).WidthInPixels = 80;
        context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Entity.DescriptionText).WidthInStars = 1;

        context.SelectedItemChanged = async qd =>
        {
            if (qd != null)
            {
                await SelectedQueryDefinitionChanged(qd.Entity);
            }
        };

        context.IsMultiSelect = false;
        context.DynamicItems = () => QueryDefinitionSelectionValues;
        return context;
    }

    /// <summary>
    /// Checking a selection changes only its ids that are still missing, while unchecking changes
    /// all of its filtered ids. Example: for ids {1,2,3} with 2 already checked through a folder,
    /// missing is {1,3}, so checking changes {1,3} and leaves missing empty. The missing sets of
    /// all selections are updated before the entities are handled.
    /// </summary>
    private async Task OnSelectionCheckStateEdited(RowCellValue arg)
    {
        if (_entityUpdateInProgress)
        {
            return;
        }

        _entityUpdateInProgress = true;

        var selectionValue = (SelectionSelectionValue<ISelection>)arg.CurrentRow;
        var selected = (bool)arg.CellValue;
        var changedIds = selected ? _missingIdsBySelectionSelectionValue[selectionValue].ToHashSet() : _filteredEntityIds.Intersect(_idsBySelectionSelectionValue[selectionValue]).ToHashSet();

        SyncMissingIdsForSelections(changedIds, selectionValue, selected);

        await HandleChangedEntities(changedIds.ToList(), selected);

        _entityUpdateInProgress = false;
    }

    /// <summary>
    /// Works only for a query whose results are already cached from a run through
    /// SelectedQueryDefinitionChanged; for a query that has not run, the edit changes no entities.
    /// The semaphore keeps this from reading the cache while a run is filling it.
    /// </summary>
    private async Task OnQueryDefinitionCheckStateEdited(RowCellValue arg)
    {
        if (_entityUpdateInProgress)
        {
            return;
        }

        _entityUpdateInProgress = true;

        var queryDefinitionValue = (QueryDefinitionSelectionValue)arg.CurrentRow;
        var selected = (bool)arg.CellValue;

        await _queryExecutionSemaphore.WaitAsync();
        try
        {
            if (_entityIdsByQueryDefinitionId.GetValueForKey(queryDefinitionValue.Entity.Id) is { } localEntityIds)
            {
                var changedIds = _filteredEntityIds.Intersect(localEntityIds).ToHashSet();

                await HandleChangedEntities(changedIds.ToList(), selected);
            }
        }
        finally
        {
            _queryExecutionSemaphore.Release();
        }

        _entityUpdateInProgress = false;
    }

    /// <summary>
    /// When deselecting, returns the union of ids of the currently checked selections; when
    /// selecting, returns null.
    /// </summary>
    private ISet<int> CalculateEntitiesToKeep(bool selected)
    {
        ISet<int> entitiesToKeep = null;
        if (!selected)
        {
            entitiesToKeep = SelectionSelectionValues.Where(sv => sv.Selected == true).SelectMany(sv => _idsBySelectionSelectionValue[sv]).ToHashSet();
        }

        return entitiesToKeep;
    }

    /// <summary>
    /// Checking removes the changed ids from every selection's missing set, and unchecking adds
    /// back the changed ids that each selection contains. Every selection except the one passed
    /// then becomes checked exactly when its missing set is empty, so passing null updates them
    /// all. Example: B has ids {3,4}; checking {3,4} through A empties B's missing set and checks
    /// B.
    /// </summary>
    private void SyncMissingIdsForSelections(IEnumerable<int> changedIds, SelectionSelectionValue<ISelection> selectionValue, bool selected)
    {
        foreach (var currentSelectionValue in _missingIdsBySelectionSelectionValue.Keys)
        {
            var missingIds = _missingIdsBySelectionSelectionValue[currentSelectionValue];
            if (selected)
            {
                missingIds.ExceptWith(changedIds);
            }
            else
            {
                missingIds.AddRange(changedIds.Intersect(_idsBySelectionSelectionValue[currentSelectionValue]));
            }

            if (currentSelectionValue != selectionValue)
            {
                currentSelectionValue.Selected = !missingIds.Any();
            }
        }
    }

    /// <summary>
    /// A node whose EntityId is -1 is not treated as an entity; its state is only recomputed from
    /// its children. Any other node is handled as a single changed entity. The argument must be a
    /// hierarchical selection value of IDisplayHierarchical, or the cast throws.
    /// </summary>
    public async Task OnHierarchicalCheckStateEdited(object node)
    {
        if (_entityUpdateInProgress)
        {
            return;
        }

        _entityUpdateInProgress = true;

        var hierarchicalValue = (HierarchicalSelectionValue<IDisplayHierarchical>)node;
        var selected = hierarchicalValue.Selected == true;

        if (hierarchicalValue.EntityId == -1)
        {
            hierarchicalValue.Selected = CalculateHierarchicalCheckState(hierarchicalValue, _hierarchicalSelectionValuesById, _hierarchicalSelectionValuesByImmediateParent);
        }
        else
        {
            await HandleChangedEntities([hierarchicalValue.EntityId], selected);
        }

        _entityUpdateInProgress = false;
    }

    private Func<List<int>, bool, Task> _entityCheckStateChanged;

    /// <summary>
    /// Set by the owner; receives the changed entity ids and the new state after all internal check
    /// states have been synced.
    /// </summary>
    public Func<List<int>, bool, Task> EntityCheckStateChanged
    {
        get => _entityCheckStateChanged;
        set
        {
            _entityCheckStateChanged = value;
            NotifyOfPropertyChange(() => EntityCheckStateChanged);
        }
    }

    /// <summary>
    /// Does nothing outside multi-select mode or for an empty list. Folders are synced first, then
    /// selections, then either query definitions or the hierarchy, never both. With notifyExternal
    /// false the caller has already set the entity states, so the entity selection values are left
    /// as they are and the owner callback is skipped.
    /// </summary>
    private async Task HandleChangedEntities(List<int> changedEntityIds, bool selected, bool notifyExternal = true)
    {
        if (!IsMultiSelect || changedEntityIds.IsNullOrEmpty())
        {
            return;
        }

        SyncFolderCheckStates(changedEntityIds, selected, notifyExternal);

        if (IsSelectionsEnabled)
        {
            SyncSelectionsCheckStates(changedEntityIds, selected);
        }

        if (IsQueryDefinitionsEnabled)
        {
            SyncQueryDefinitionsCheckStates(selected);
        }
        else if (IsHierarchicalEnabled)
        {
            SyncHierarchicalCheckState(changedEntityIds, selected);
        }

        if (notifyExternal && EntityCheckStateChanged != null)
        {
            await EntityCheckStateChanged(changedEntityIds, selected);
        }
    }

    /// <summary>
    /// Entry point for entity check changes made outside this model. Ids outside the filtered set
    /// are dropped, and the owner is not notified back.
    /// </summary>
    public async Task UpdateNavigationCheckStates(IReadOnlyCollection<int> changedEntityIds, bool selected)
    {
        if (!IsMultiSelect || changedEntityIds.IsNullOrEmpty())
        {
            return;
        }

        _entityUpdateInProgress = true;
        var affectedEntities = _filteredEntityIds.Intersect(changedEntityIds).ToList();
        await HandleChangedEntities(affectedEntities, selected, false);

        _entityUpdateInProgress = false;
    }

    /// <summary>
    /// Keeps each distinct folder id that appears in the permission-filtered Folders, in input
    /// order. Example: [4,9,4] with only folder 4 readable gives [4]. Entities in folders that are
    /// not listed there take no part in folder syncing.
    /// </summary>
    private List<int> FilterFolderIdsOnPermission(List<int> folderIds)
    {
        var foundFolders = new List<int>();
        var folderEntities = new HashSet<int>(Folders.Select(f => f.Id));
        foreach (var folderId in folderIds.Distinct())
        {
            if (folderEntities.Contains(folderId))
            {
                foundFolders.Add(folderId);
            }
        }
        return foundFolders;
    }

    /// <param name="internalUpdateIsNeeded">Pass in false if the checkstates of the entities are set externally.</param>
    private void SyncFolderCheckStates(ICollection<int> changedEntityIds, bool selected, bool internalUpdateIsNeeded)
    {
        if (_folderIdByEntityId == null)
        {
            return;
        }
        //update the checkstates of entities in the folders
        if (internalUpdateIsNeeded)
        {
            foreach (var entityId in changedEntityIds)
            {
                if (_entitySelectionValuesById[entityId].IsSelectionNotBlocked)
                {
                    _entitySelectionValuesById[entityId].IsSelected = selected;
                }
            }
        }

        // Every changed id must be in _folderIdByEntityId, which holds only filtered entities;
        // callers intersect with the filtered ids first.
        var folderIdsAffected = changedEntityIds.Select(id => _folderIdByEntityId[id]).Distinct().ToList();
        folderIdsAffected = FilterFolderIdsOnPermission(folderIdsAffected);

        CollectAffectedHierarchy(folderIdsAffected,
            out IList<SelectionState> orderedAffectedDownstreamFolderIds,
            out IList<SelectionState> orderedAffectedUpstreamFolderIds,
            _folderSelectionValuesById,
            _folderSelectionValuesByImmediateParent);

        var downstreamSet = new HashSet<SelectionState>(orderedAffectedDownstreamFolderIds);
        // Adds the affected folders themselves, with their current states, unless they already
        // appear among the descendants of another affected folder.
        var affectedDownstreamFolderIds = folderIdsAffected.Select(id => new SelectionState(id, _folderSelectionValuesById[id].Selected)).Where(s => !downstreamSet.Contains(s)).ToList();

        // Process downstream first as upstream requires children to have accurate check states
        var orderedAffected =  orderedAffectedDownstreamFolderIds
            .Concat(affectedDownstreamFolderIds)
            .Concat(orderedAffectedUpstreamFolderIds)
            .ToList();
        foreach (SelectionState affected in orderedAffected)
        {
            var folder = _folderSelectionValuesById[affected.Id];
            
            // The child states used here come from downstreamSet when a child is listed there, and
            // from the live folder value otherwise.
            bool? newSelection = CalculateFolderCheckState(affected, downstreamSet, _entitySelectionValuesByFolderId, _folderSelectionValuesByImmediateParent);

            if (folder.Selected != newSelection)
            {
                // temporarily update the value to facilitate the upstream calculation (which assumes the new values)
                folder.Selected = newSelection;

                // assign the altered value to the downstreamset (which was orginally cached before these calculations started and may have changed while non selected), if its valued has changed and the original value was more up to date than the new value (less grayed out)
                if (affected.Selected != newSelection)
                {
                    downstreamSet.Remove(affected);
                    downstreamSet.Add(affected.WithSelected(newSelection));
                }
            }
        }

        SyncRootFolderCheckState();
    }

    /// <summary>
    /// Derives a folder's state from its entities and immediate subfolders. A leaf folder is true
    /// when all its entities are selected, false when none are, and null otherwise. With subfolders
    /// and no entities, it is true when all children are true, false when all are false, and null
    /// otherwise. With both, it is null when any child is not false unless all children are true
    /// and every entity is selected, in which case it is true. When all children are false it is
    /// null if any entity is selected, else false.
    /// </summary>
    private static bool? CalculateFolderCheckState(SelectionState folder, ISet<SelectionState> affectedHierarchy, Dictionary<int, List<SelectionValue<TList>>>  entitySelectionValuesByFolderId, Dictionary<int, List<HierarchicalSelectionValue<IFolder>>> folderSelectionValuesByImmediateParent)
    {
        bool? newSelected = folder.Selected;

        var childrenEntities = entitySelectionValuesByFolderId.GetValueForKey(folder.Id);
        var immediateSubFolders = folderSelectionValuesByImmediateParent.GetValueForKey(folder.Id) ?? [];

        // Pairs each immediate subfolder with its entries in the affected set, falling back to the
        // subfolder's live state when it has none.
        var children = immediateSubFolders.GroupJoin(affectedHierarchy, child => child.EntityId, affected => affected.Id, (child, updatedGroup) => new { child, updatedGroup })
            .SelectMany(group => group.updatedGroup.DefaultIfEmpty(new SelectionState(group.child.EntityId, group.child.Selected)), (_, selectionState) => selectionState).ToList();
                
        if (immediateSubFolders.IsNullOrEmpty())
        {
            if (childrenEntities.All(x => x.IsSelected))
            {
                newSelected = true;
            }
            else if (!childrenEntities.Any(x => x.IsSelected))
            {
                newSelected = false;
            }
            else
            {
                newSelected = null;
            }
        }
        else
        {
            var changedChildrenAreChecked = children.All(x => x.Selected == true);
            // Despite its name, this is true when any child is checked or indeterminate.
            var changedChildrenAreNotChecked = children.Any(x => x.Selected != false);

            if (childrenEntities.IsNullOrEmpty()) //No entities
            {
                if (changedChildrenAreChecked)
                {
                    newSelected = true;
                }
                else if (!changedChildrenAreNotChecked)
                {
                    newSelected = false;
                }
                else
                {
                    newSelected = null;
                }
            }
            else if (changedChildrenAreChecked) //entities && allChildrenChecked
            {
                newSelected = childrenEntities.All(x => x.IsSelected) ? true : null;
            }
            else if (changedChildrenAreNotChecked) //entities && oneChildIsChecked
            {
                newSelected = null;
            }
            else //entities && noChildrenChecked
            {
                newSelected = childrenEntities.Any(x => x.IsSelected) ? null : false;
            }
        }

        return newSelected;
    }

    /// <summary>
    /// True when all top-level folders are checked, null when any is checked or indeterminate, and
    /// false otherwise. With no top-level folders, All over the empty list yields true.
    /// </summary>
    private void SyncRootFolderCheckState()
    {
        bool? newSelected = _topMostFolders.All(x => x.Selected == true)
            ? true
            : _topMostFolders.Any(x => x.Selected != false)
                ? null
                : false;

        if (RootFolderSelectionValue.Selected != newSelected)
        {
            RootFolderSelectionValue.Selected = newSelected;
        }
    }

    /// <summary>
    /// A selection is false when none of its ids are checked (missing count equals total), true
    /// when none are missing, and null otherwise. Example: ids {1,2,3} with missing {3} gives null;
    /// a selection with no ids gives false.
    /// </summary>
    private void SyncSelectionsCheckStates(ICollection<int> affectedEntities, bool selected)
    {
        SyncMissingIdsForSelections(affectedEntities.ToHashSet(), null, selected);
        SelectionSelectionValues.ForEach(s => s.Selected = _missingIdsBySelectionSelectionValue[s].Count != _idsBySelectionSelectionValue[s].Count ? _missingIdsBySelectionSelectionValue[s].Any() ? null : true : false);
    }

    /// <summary>
    /// Unchecking any entity downgrades fully checked queries to indeterminate; checking never
    /// upgrades a query, because its results are not compared here.
    /// </summary>
    private void SyncQueryDefinitionsCheckStates(bool selected)
    {
        if (!selected)
        {
            QueryDefinitionSelectionValues.Where(x => x.Selected == true).ForEach(x => x.Selected = null);
        }
    }

    /// <summary>
    /// Sets each changed node to the new state; when unchecking a node that has children, it is
    /// recomputed to null or false from them. The ancestors, walked up to ParentId 0, are then
    /// re-evaluated with nearer ones before farther ones in each chain. A checked ancestor stays
    /// checked; any other is recomputed, so checking a child can raise its ancestors only to null,
    /// never to true.
    /// </summary>
    private void SyncHierarchicalCheckState(List<int> changedEntityIds, bool selected)
    {
        foreach (var changedEntityId in changedEntityIds)
        {
            var changedHierarchical = _hierarchicalSelectionValuesById[changedEntityId];
            changedHierarchical.Selected = selected;
            if (!selected)
            {
                changedHierarchical.Selected = CalculateHierarchicalCheckState(changedHierarchical, _hierarchicalSelectionValuesById, _hierarchicalSelectionValuesByImmediateParent);
            }
        }

        var changedHierarchy = new Stack<SelectionState>();

        foreach (var changedEntityId in changedEntityIds)
        {
            CollectHierarchicalUpstream(changedEntityId, changedHierarchy, _hierarchicalSelectionValuesById, true);
        }

        var orderingList = changedHierarchy.Distinct().ToList();
        orderingList.Reverse();

        foreach (var affectedHierarchicalState in orderingList)
        {
            var hierarchical = _hierarchicalSelectionValuesById[affectedHierarchicalState.Id];
            var newSelected = hierarchical.Selected == true
                ? true
                : CalculateHierarchicalCheckState(hierarchical, _hierarchicalSelectionValuesById, _hierarchicalSelectionValuesByImmediateParent);

            if (hierarchical.Selected != newSelected)
            {
                hierarchical.Selected = newSelected;
            }
        }
    }

    /// <summary>
    /// A leaf keeps its own state. A node with children is null if any child is checked or
    /// indeterminate and false otherwise, so a parent is never derived as true.
    /// </summary>
    private static bool? CalculateHierarchicalCheckState(HierarchicalSelectionValue<IDisplayHierarchical> hierarchical, Dictionary<int, HierarchicalSelectionValue<IDisplayHierarchical>> hierarchicalSelectionValuesById, Dictionary<int, List<HierarchicalSelectionValue<IDisplayHierarchical>>> hierarchicalSelectionValuesByImmediateParent)
    {
        var children = hierarchicalSelectionValuesByImmediateParent.GetValueForKey(hierarchical.EntityId) ?? [];
        if (children.Count == 0)
        {
            return hierarchical.Selected;
        }

        if (children.Any(x => x.Selected != false))
        {
            return null;
        }

        return false;
    }

    /// <summary>
    /// Gathers the descendants and ancestors of each changed id. Ancestors already listed among the
    /// descendants are dropped, and the rest are deduplicated and reversed, so nearer ancestors
    /// come before farther ones in each chain.
    /// </summary>
    private static void CollectAffectedHierarchy<THierarchical>(List<int> changedHierarchy, out IList<SelectionState> orderedHierarchyDownstream, out IList<SelectionState> orderedHierarchyUpstream, Dictionary<int, HierarchicalSelectionValue<THierarchical>> hierarchicalSelectionValuesById, Dictionary<int, List<HierarchicalSelectionValue<THierarchical>>> hierarchicalSelectionValuesByImmediateParent) where THierarchical : class, IDisplayHierarchical
    {
        var hierarchyDownstream = new Stack<SelectionState>();
        var hierarchyUpstream = new Stack<SelectionState>();
        foreach (var changedHierarchicalId in changedHierarchy)
        {
            CollectHierarchicalDownstream(changedHierarchicalId, hierarchyDownstream, hierarchicalSelectionValuesById, hierarchicalSelectionValuesByImmediateParent);
            CollectHierarchicalUpstream(changedHierarchicalId, hierarchyUpstream, hierarchicalSelectionValuesById);
        }

        orderedHierarchyDownstream = hierarchyDownstream.Distinct().ToList();
        var downstreamSet = new HashSet<SelectionState>(hierarchyDownstream);
        var orderingList = hierarchyUpstream.Where(h => !downstreamSet.Contains(h)).Distinct().ToList();
        orderingList.Reverse();
        orderedHierarchyUpstream = orderingList;
    }

    /// <summary>
    /// Pushes every descendant with its current state; ids not in the map add nothing.
    /// </summary>
    private static void CollectHierarchicalDownstream<THierarchical>(int changedHierarchicalId, Stack<SelectionState> ordereddHierarchy, Dictionary<int, HierarchicalSelectionValue<THierarchical>> hierarchicalSelectionValuesById, Dictionary<int, List<HierarchicalSelectionValue<THierarchical>>> hierarchicalSelectionValuesByImmediateParent) where THierarchical : class, IDisplayHierarchical
    {
        var changedHierarchical = hierarchicalSelectionValuesById.GetValueForKey(changedHierarchicalId);
        changedHierarchical?.GetChildrenRecursive(hierarchicalSelectionValuesByImmediateParent).ForEach(h => ordereddHierarchy.Push(new SelectionState(h.EntityId, h.Selected)));
    }

    /// <summary>
    /// Walks the ParentId chain until it reaches the sentinel, which is -1 for folders or 0 when
    /// includeRoot is set for hierarchical values. A missing parent also ends the walk. Example:
    /// for node 12 with parent 7 and 7 without a parent, folder mode pushes 7 and stops when the
    /// null parent maps to -1.
    /// </summary>
    private static void CollectHierarchicalUpstream<THierarchical>(int changedHierarchicalId, Stack<SelectionState> orderedHierarchy, Dictionary<int, HierarchicalSelectionValue<THierarchical>> hierarchicalSelectionValuesById, bool includeRoot = false) where THierarchical : class, IDisplayHierarchical
    {
        if (changedHierarchicalId == -1)
        {
            return;
        }
        int rootId = includeRoot ? 0 : -1;
        var changedHierarchical = hierarchicalSelectionValuesById.GetValueForKey(changedHierarchicalId);
        if (changedHierarchical != null)
        {
            var parentId = changedHierarchical.ParentId ?? rootId;
            while (parentId != rootId)
            {
                var parent = hierarchicalSelectionValuesById.GetValueForKey(parentId);
                if (parent != null)
                {
                    orderedHierarchy.Push(new SelectionState(parent.EntityId, parent.Selected));
                }

                parentId = parent?.ParentId ?? rootId;
            }
        }
    }
    /// <summary>
    /// Ignored before initialization and for null. Selecting the root clears the folder tree's
    /// selection and passes null folder ids. Selecting a folder clears the root row and passes the
    /// ids that GetChildrenRecursive yields for it. Both grids are set here so that a selection in
    /// one visibly clears the other.
    /// </summary>
    protected virtual void SelectedFolderChanged(HierarchicalSelectionValue<IFolder> folderSelection)
    {
        if (!IsInitialized)
        {
            return;
        }
        if (folderSelection == null)
        {
            return;
        }
        List<int> folderIds = null;
        if (folderSelection == RootFolderSelectionValue)
        {
            RootFolderContext.SelectedItem = RootFolderContext.CurrentItem = RootFolderSelectionValue;
            FolderContext.SelectedItem = FolderContext.CurrentItem = null;
        }
        else
        {
            RootFolderContext.SelectedItem = RootFolderContext.CurrentItem = null;
            FolderContext.SelectedItem = FolderContext.CurrentItem = folderSelection;
            folderIds = folderSelection.GetChildrenRecursive(_folderSelectionValuesByImmediateParent).Select(x => x.EntityId).ToList();
        }

        SelectedFolder = folderSelection;
        CurrentFolderChanged?.Invoke(folderSelection.DisplayToken, folderSelection.Entity, folderIds);
    }

    /// <summary>
    /// Always remembers the selection so SelectLists can replay it, but notifies the owner only
    /// while the lists tab is visible; it then clears any selected query definition so that only
    /// one list drives the result.
    /// </summary>
    private void SelectedSelectionChanged(ISelection selection)
    {
        if (selection == null)
        {
            return;
        }
        SelectedSelection = selection;
        if (IsListTabVisible)
        {
            _queryDefinitionWasLastSelected = false;
            CombinedQueryDefinitionsContext?.ResetSelectedItem();
            StandaloneQueryDefinitionsContext?.ResetSelectedItem();
            SelectedQueryDefinition = null;
            CurrentSelectionChanged?.Invoke(selection);
        }
    }

    /// <summary>
    /// Passes the cached result ids to the owner's callback, which are null on the first run, and
    /// stores the returned ids only when none are cached yet. The semaphore is held across the
    /// await so that check edits on query definitions wait for the result.
    /// </summary>
    private async Task SelectedQueryDefinitionChanged(IQueryDefinition queryDefinition)
    {
        if (queryDefinition == null)
        {
            return;
        }
        SelectedQueryDefinition = queryDefinition;
        if (IsListTabVisible)
        {
            _queryDefinitionWasLastSelected = true;
            CombinedSelectionsContext?.ResetSelectedItem();
            StandaloneSelectionsContext?.ResetSelectedItem();
            SelectedSelection = null;

            await _queryExecutionSemaphore.WaitAsync();
            try
            {
                var localEntityIds = _entityIdsByQueryDefinitionId.GetValueForKey(queryDefinition.Id);
                var folderExecutionResults = await CurrentQueryDefinitionChanged(queryDefinition, localEntityIds);
                _entityIdsByQueryDefinitionId.TryAdd(queryDefinition.Id, folderExecutionResults?.ToList());
            }
            finally
            {
                _queryExecutionSemaphore.Release();
            }
        }
    }

    /// <summary>
    /// Always stores the node, but notifies the owner only while the hierarchical tab is visible.
    /// </summary>
    private void SelectedHierarchicalChanged(HierarchicalSelectionValue<IDisplayHierarchical> hierarchicalSelection)
    {
        if (hierarchicalSelection == null)
        {
            return;
        }
        SelectedHierarchical = hierarchicalSelection;
        if (IsHierarchicalVisible)
        {
            CurrentHierarchicalChanged?.Invoke(SelectedHierarchical);
        }
    }

    /// <summary>
    /// Marks every filtered entity as unchecked without updating entity values or notifying the
    /// owner, then forces every check state in all lists to false. Being async void, its completion
    /// cannot be awaited by callers.
    /// </summary>
    public async void ClearSelection()
    {
        if (IsMultiSelect)
        {
            _entityUpdateInProgress = true;
            await HandleChangedEntities(_filteredEntityIds.ToList(), false, false);
            RootFolderSelectionValue.Selected = false;
            FolderSelectionValues.ForEach(fsv => fsv.Selected = false);
            SelectionSelectionValues.ForEach(fsv => fsv.Selected = false);
            QueryDefinitionSelectionValues.ForEach(fsv => fsv.Selected = false);
            HierarchicalSelectionValues.ForEach(fsv => fsv.Selected = false);
            _entityUpdateInProgress = false;
        }
    }

    /// <summary>
    /// Returns true without doing anything for an empty drop, a missing target or a move already in
    /// progress. A declined reason dialog returns false. The first item's type decides which
    /// overload handles all the items, and any other type throws. The moving flag is reset in
    /// finally, even on failure or cancel.
    /// </summary>
    private async Task<bool> MoveToFolder(IList<object> entities, HierarchicalSelectionValue<IFolder> target, DragDropTargetMode mode, INorrorelGridContext source)
    {
        if (entities.IsNullOrEmpty() || target == null || _isMovingFolder)
        {
            return true;
        }
        try
        {
            _isMovingFolder = true;

            #region ReasonForChange dialog
            if (_askReasonForChange)
            {
                var reasonForChangeViewModel = new ReasonForChangeViewModel(_reasonForChange);
                if (!await DialogProvider.ShowDialog(reasonForChangeViewModel, this))
                {
                    return false;
                }
            }
            #endregion ReasonForChange dialog

            // ListObjects or OverviewObjects
            if (entities.First() is IListObject)
            {
                return await MoveToFolder(entities.Cast<IListObject>().ToList(), target, mode, source);
            }
            else if (entities.First() is OverviewObject)
            {
                return await MoveToFolder(entities.Cast<OverviewObject>().ToList(), target, mode, source);
            }

            throw new ArgumentException("entities should either be a list of IListObject or a list of OverviewObject", nameof(entities));
        }
        finally
        {
            _isMovingFolder = false;
        }
    }

    private async Task<bool> MoveToFolder(IList<IListObject> listObjects, HierarchicalSelectionValue<IFolder> target, DragDropTargetMode mode, INorrorelGridContext source)
    {
        // Every dropped item must carry a folder id, and every item's domain type, or the type it
        // represents, must equal the target folder's domain type.
        if (listObjects.Any(x => x is not IHasFolderId))
        {
            throw new NorrorelException(NorrorelExceptionCode.WpfFramework, "Dropped items on a folder that don't belong in folders !");
        }
        if (listObjects.Any(x => GetFolderDomainType(x) != target.Entity.DomainType))
        {
            throw new NorrorelException(NorrorelExceptionCode.WpfFramework, "Dropped items on a folder that belong in other type of folders !");
        }

        // The argument carries the item ids, the target folder id and the reason text, in that
        // order.
        FunctionArgument argument = new FunctionArgument().WithIntList(listObjects.Select(x => x.Id)).WithInt(target.Entity.Id).WithString(_reasonForChange?.ReasonForChange);
        
        // An instance of the target folder's domain object type is passed to ExecuteFunction
        // together with the argument.
        IDomainObject domainObject = (IDomainObject)Activator.CreateInstance(target.Entity.DomainType.DomainObjectType);
        await ApiClient.ExecuteFunction(NorrorelApiFunction.MoveToFolder, domainObject, argument);

        return true;
    }

    /// <summary>
    /// Resolves to the represented domain type when there is one, matching how the constructor
    /// resolves DomainType.
    /// </summary>
    private static NorrorelDomainType GetFolderDomainType(IListObject listObject)
    {
        var domainType = NorrorelDomainType.GetByType(listObject.GetType());
        return domainType.RepresentedDomainType != null ? NorrorelDomainType.GetByType(domainType.RepresentedDomainType) : domainType;
    }

    /// <summary>
    /// Overview objects are matched on their own domain type exactly, without resolving represented
    /// types or checking for IHasFolderId; the domain object type is taken from the first item.
    /// </summary>
    private async Task<bool> MoveToFolder(IList<OverviewObject> overviewObjects, HierarchicalSelectionValue<IFolder> target, DragDropTargetMode mode, INorrorelGridContext source)
    {
        if (overviewObjects.Any(x => x.DomainType != target.Entity.DomainType))
        {
            throw new NorrorelException(NorrorelExceptionCode.WpfFramework, "Dropped items on a folder that belong in other type of folders !");
        }

        FunctionArgument argument = new FunctionArgument().WithIntList(overviewObjects.Select(x => x.Id)).WithInt(target.Entity.Id).WithString(_reasonForChange?.ReasonForChange);

        IDomainObject domainObject = (IDomainObject)Activator.CreateInstance(overviewObjects.First().DomainType.DomainObjectType);
        await ApiClient.ExecuteFunction(NorrorelApiFunction.MoveToFolder, domainObject, argument);

        return true;
    }

    private IEnumerable<IDisplayHierarchical> _hierarchy;

    public IEnumerable<IDisplayHierarchical> Hierarchy
    {
        get => _hierarchy;
        private set
        {
            _hierarchy = value;
            NotifyOfPropertyChange(() => Hierarchy);
        }
    }

    /// <summary>
    /// Switches to the folders tab and re-announces the current folder so the owner's content
    /// follows the tab.
    /// </summary>
    public void SelectFolders()
    {
        IsFoldersVisible = true;
        IsListTabVisible = false;
        IsHierarchicalVisible = false;
        SelectedFolderChanged(SelectedFolder);
    }

    public void SelectRootFolder()
    {
        SelectedFolderChanged(RootFolderSelectionValue);
    }

    /// <summary>
    /// Replays whichever list was chosen last. If nothing has been chosen yet, the value is null
    /// and the handler returns early.
    /// </summary>
    public async Task SelectLists()
    {
        IsFoldersVisible = false;
        IsListTabVisible = true;
        IsHierarchicalVisible = false;
        if (_queryDefinitionWasLastSelected)
        {
            await SelectedQueryDefinitionChanged(SelectedQueryDefinition);
        }
        else
        {
            SelectedSelectionChanged(SelectedSelection);
        }
    }

    /// <summary>
    /// Resets the folder to the root before announcing the current hierarchical node, so no folder
    /// narrows the hierarchical view.
    /// </summary>
    public void SelectHierarchical()
    {
        IsFoldersVisible = false;
        IsListTabVisible = false;
        IsHierarchicalVisible = true;
        SelectedFolderChanged(RootFolderSelectionValue);
        SelectedHierarchicalChanged(SelectedHierarchical);
    }

    /// <summary>
    /// Notifications are suspended while the folder list is filled and are raised once afterwards.
    /// Folders of every domain type are fetched, then narrowed to this domain type and to those the
    /// user may read. With ShowEmptyFolders off, only folders holding entities themselves or in a
    /// descendant are shown.
    /// </summary>
    private async Task PopulateNavigationCollections()
    {
        FolderSelectionValues.DisableNotification();
        var folders = (await ApiClient.GetListObjects(NorrorelDomainType.GetByName(Constants.FOLDERDOMAINTYPENAME).ListObjectType)).OfType<IFolder>().Where(f => f.DomainTypeName == DomainType.Name).ToList();
        Folders = Permissions.FilterFoldersForGivenDomainTypeFolderSecurityProperty(folders.ToList(), DomainType, EntityPermission.Read, listObjectCache: ApiClient.ListObjectCache).ToList();
        if (ShowEmptyFolders)
        {
            Folders.ForEach(f => FolderSelectionValues.Add(new HierarchicalSelectionValue<IFolder>(f)));
        }
        else
        {
            var allFolderSelectionValues = Folders.Select(f => new HierarchicalSelectionValue<IFolder>(f)).ToList();
            var allFolderSelectionValuesByImmediateParent = allFolderSelectionValues.GroupBy(x => x.ParentId ?? -1).ToDictionary(grouping => grouping.Key, grouping => grouping.ToList());
            if (_entitySelectionValuesByFolderId != null)
            {
                allFolderSelectionValues
                    .Where(s => FolderHasEntitiesDownStream(s, allFolderSelectionValuesByImmediateParent, _entitySelectionValuesByFolderId))
                    .ForEach(s => FolderSelectionValues.Add(s));
            }
            else
            {
                allFolderSelectionValues
                    .Where(s => FolderHasEntitiesDownStreamByEntityFoldersId(s, allFolderSelectionValuesByImmediateParent, _entityByFoldersId))
                    .ForEach(s => FolderSelectionValues.Add(s));
            }
        }
        FolderSelectionValues.EnableNotification(true);

        // Keeps the current folder when it survived the reload, matched by entity id; otherwise
        // falls back to the root.
        var selectedFolder = FolderSelectionValues.FirstOrDefault(x => SelectedFolder?.EntityId == x.EntityId);
        if (selectedFolder == null)
        {
            SelectedFolderChanged(RootFolderSelectionValue);
        }
        else
        {
            SelectedFolderChanged(selectedFolder);
        }

        // ToDictionary throws on duplicate HierarchicalId values, and the map holds only folders
        // that are shown.
        _folderSelectionValuesById = FolderSelectionValues.ToDictionary(x => x.HierarchicalId);
        _folderSelectionValuesByImmediateParent = FolderSelectionValues.GroupBy(x => x.ParentId ?? -1).ToDictionary(grouping => grouping.Key, grouping => grouping.ToList());

        if (IsMultiSelect)
        {
            // Each filtered entity must implement IHasFolderId and have a unique Id, or these maps
            // cannot be built.
            _folderIdByEntityId = _filteredEntities.ToDictionary(entity => entity.Id, entity => ((IHasFolderId)entity).FolderId);
            _entityIdsByFolderId = _filteredEntities.GroupBy(x => ((IHasFolderId)x).FolderId).ToDictionary(grouping => grouping.Key, grouping => grouping.Select(e => e.Id).ToList());
            _topMostFolders = FolderSelectionValues.Where(x => !x.ParentId.HasValue || x.ParentId == -1).ToList();
        }

        if (!_folderIdsToFilterOn.IsNullOrEmpty() || _forceFilterOnFolderIds)
        {
            // The id filter is combined with AND into the existing domain-type filter instead of
            // replacing it.
            NorrorelFilter<HierarchicalSelectionValue<IFolder>> filter = new(x => x.HierarchicalId, HierarchicalHelper.FillAndOrderHierarchy(Folders, _folderIdsToFilterOn).Select(x => x.HierarchicalId).ToList(), _forceFilterOnFolderIds);

            FolderContext.FixedFilter = new NorrorelFilter<HierarchicalSelectionValue<IFolder>>(NorrorelBooleanOperator.And, FolderContext.FixedFilter, filter);
        }

        // This is a fix for selection values out of view on initial selection (e.g. Variants in an archived version)
        if (FolderContext?.UserSettings?.SerializedValue == null)
        {
            FolderContext?.ExpandAllNodes?.Invoke();
        }

        if (IsSelectionsEnabled)
        {
            _idsBySelectionSelectionValue = new Dictionary<SelectionSelectionValue<ISelection>, ISet<int>>();
            // Each selection maps to its ids within the filtered set, or an empty set when it has
            // no ids; the missing sets below start as copies, meaning nothing is checked.
            SelectionSelectionValues.ForEach(x => _idsBySelectionSelectionValue.Add(x, x.Entity.EntityIds.IsNullOrEmpty() ? Enumerable.Empty<int>().ToHashSet() : _filteredEntityIds.Intersect(x.Entity.EntityIds).ToHashSet()));
            _missingIdsBySelectionSelectionValue = new Dictionary<SelectionSelectionValue<ISelection>, ISet<int>>();
            foreach (var selectionSelectionValue in _idsBySelectionSelectionValue.Keys)
            {
                _missingIdsBySelectionSelectionValue.Add(selectionSelectionValue, new HashSet<int>(_idsBySelectionSelectionValue[selectionSelectionValue]));
            }
        }

        if (IsHierarchicalEnabled && typeof(TList).Is<IDisplayHierarchical>())
        {
            // Databind to all entities
            IList<TList> allEntities = await ApiClient.GetListObjects<TList>();
            // The tree is bound to every entity of the type, while selection values are created
            // only for the filtered ones.
            Hierarchy = allEntities.OfType<IDisplayHierarchical>().ToList();

            var actualEntitiesHash = _filteredEntities.Select(e => e.Id).ToHashSet();

            Hierarchy
                .Where(h => actualEntitiesHash.Contains(h.Id))
                .ToList()
                .ForEach(h => HierarchicalSelectionValues.Add(new HierarchicalSelectionValue<IDisplayHierarchical>(h)));

            if (IsMultiSelect)
            {
                // Parent keys use 0 for nodes without a parent, matching the includeRoot sentinel
                // of CollectHierarchicalUpstream.
                _hierarchicalSelectionValuesByImmediateParent = HierarchicalSelectionValues.GroupBy(x => x.Entity.ParentId ?? 0).ToDictionary(grouping => grouping.Key, grouping => grouping.ToList());
                _hierarchicalSelectionValuesById = HierarchicalSelectionValues.ToDictionary(x => x.Entity.HierarchicalId);
            }
        }
    }

    /// <summary>
    /// Loads the collections first, then applies the default folder, then switches to the folders
    /// tab, which announces that folder to the owner.
    /// </summary>
    public override async Task OnInitialized()
    {
        await PopulateNavigationCollections();
        SetSelectedFolder();
        SelectFolders();
    }

    /// <summary>
    /// Falls back to the root when no default is given or the default folder is not among the shown
    /// folders. Example: a default id of 42 that was filtered out selects the root.
    /// </summary>
    protected virtual void SetSelectedFolder()
    {
        SelectedFolder = DefaultSelectedFolderId.HasValue ? FolderSelectionValues.FirstOrDefault(sv => sv.EntityId == DefaultSelectedFolderId) ?? RootFolderSelectionValue : RootFolderSelectionValue;
    }

    /// <summary>
    /// Entity maps must be rebuilt before the folders are reloaded, because the empty-folder test
    /// and the multi-select maps read them.
    /// </summary>
    public async Task Repopulate(IList<TList> filteredEntities, IEnumerable<SelectionValue<TList>> filteredEntitySelectionValues = null)
    {
        PopulateEntityCollections(filteredEntities, filteredEntitySelectionValues);
        FolderSelectionValues.Clear();
        await PopulateNavigationCollections();
    }

    /// <summary>
    /// Filtered sets are kept only in modes that track check states or lists. Folder-grouped maps
    /// are built only when empty folders are hidden or selection values are supplied, preferring
    /// the selection values when present.
    /// </summary>
    private void PopulateEntityCollections(IList<TList> filteredEntities, IEnumerable<SelectionValue<TList>> filteredEntitySelectionValues)
    {
        if (IsMultiSelect || _singleSelectWithLists || IsHierarchicalEnabled)
        {
            Ensure.NotNull(filteredEntities, "filteredEntities cannot be null in MultiSelectMode");
            _filteredEntities = filteredEntities.ToHashSet();
            _filteredEntityIds = _filteredEntities.Select(e => e.Id).ToHashSet();
        }
        if (!ShowEmptyFolders || filteredEntitySelectionValues != null)
        {
            if (filteredEntitySelectionValues != null)
            {
                Ensure.NotNull(filteredEntitySelectionValues, "filteredEntitySelectionValues cannot be null in MultiSelectMode");
                // These maps exist only when entity selection values are supplied.
                // SyncFolderCheckStates reads _entitySelectionValuesById.
                _entitySelectionValuesById = filteredEntitySelectionValues.ToDictionary(selectionValue => selectionValue.Value.Id);
                _entitySelectionValuesByFolderId = filteredEntitySelectionValues
                    .GroupBy(x => ((IHasFolderId)x.Value).FolderId)
                    .ToDictionary(grouping => grouping.Key, grouping => grouping.ToList());
            }
            else
            {
                if (filteredEntities != null)
                {
                    _entityByFoldersId = filteredEntities.GroupBy(x => ((IHasFolderId)x).FolderId).ToDictionary(grouping => grouping.Key, grouping => grouping.ToList());
                }
            }
        }
    }

    #region IHandle
    /// <summary>
    /// A folder notification triggers a full reload only when the changed folder belongs to this
    /// domain type; the type names are compared case-insensitively. An inserted entity of another
    /// type only re-announces the current folder so the owner can refresh.
    /// </summary>
    public async Task HandleAsync(EntityNotification notification, CancellationToken cancellationToken)
    {
        if (notification?.DomainObjectType?.ToUpperInvariant() == Constants.FOLDERDOMAINTYPENAME.ToUpperInvariant())
        {
            Type listObjectType = NorrorelDomainType.GetByName(notification.DomainObjectType).ListObjectType;
            if ((notification.EntityJson.Unzip().FromJson(listObjectType) as IHasDomainType)?.DomainTypeName == DomainType.Name)
            {
                SelectedFolderChanged(SelectedFolder);
                FolderSelectionValues.Clear();
                await PopulateNavigationCollections();
            }
        }
        else if (notification.Action == EntityAction.Inserted)
        {
            SelectedFolderChanged(SelectedFolder);
        }
    }

    /// <summary>
    /// A data language change re-announces the current folder so the owner reloads content in the
    /// new language.
    /// </summary>
    public Task HandleAsync(NorrorelWorkingDatasetKey key, CancellationToken cancellationToken)
    {
        if (key == NorrorelWorkingDatasetKey.CurrentDataLanguageId)
        {
            SelectedFolderChanged(SelectedFolder);
        }

        return Task.CompletedTask;
    }
    #endregion IHandle

    #region Activation
    /// <summary>
    /// Re-announces the current folder each time the model is activated.
    /// </summary>
    public override Task OnActivated()
    {
        SelectedFolderChanged(SelectedFolder);
        return base.OnActivated();
    }

    protected override Task OnCleanup()
    {
        Dispose();
        return base.OnCleanup();
    }

    /// <summary>
    /// Detaches from the parent and the event aggregator, disposes all grid contexts and clears the
    /// owner callbacks, so the owner's delegates are no longer referenced.
    /// </summary>
    public void Dispose()
    {
        Parent = null;
        EventAggregator.Unsubscribe(this);
        RootFolderContext?.Dispose();
        FolderContext?.Dispose();
        CurrentFolderChanged = null;
        CombinedSelectionsContext?.Dispose();
        StandaloneSelectionsContext?.Dispose();
        CurrentSelectionChanged = null;
        CombinedQueryDefinitionsContext?.Dispose();
        StandaloneQueryDefinitionsContext?.Dispose();
        CurrentQueryDefinitionChanged = null;
        EntityCheckStateChanged = null;
        CurrentHierarchicalChanged = null;
        _entityIdsByFolderId = null;
    }
    #endregion Activation

    private INorrorelGridContext _standaloneSelectionsContext;

    /// <summary>
    /// The Standalone and Combined context properties below are set once in the constructor
    /// according to which lists are enabled; Dispose disposes whichever exist.
    /// </summary>
    public INorrorelGridContext StandaloneSelectionsContext
    {
        get => _standaloneSelectionsContext;
        set
        {
            _standaloneSelectionsContext = value;
            NotifyOfPropertyChange(() => StandaloneSelectionsContext);
        }
    }

    private INorrorelGridContext _combinedSelectionsContext;

    public INorrorelGridContext CombinedSelectionsContext
    {
        get => _combinedSelectionsContext;
        set
        {
            _combinedSelectionsContext = value;
            NotifyOfPropertyChange(() => CombinedSelectionsContext);
        }
    }

    private INorrorelGridContext _standaloneQueryDefinitionsContext;

    public INorrorelGridContext StandaloneQueryDefinitionsContext
    {
        get => _standaloneQueryDefinitionsContext;
        set
        {
            _standaloneQueryDefinitionsContext = value;
            NotifyOfPropertyChange(() => StandaloneQueryDefinitionsContext);
        }
    }

    private INorrorelGridContext _combinedQueryDefinitionsContext;

    public INorrorelGridContext CombinedQueryDefinitionsContext
    {
        get => _combinedQueryDefinitionsContext;
        set
        {
            _combinedQueryDefinitionsContext = value;
            NotifyOfPropertyChange(() => CombinedQueryDefinitionsContext);
        }
    }

    public IControlUserSetting SelectionsAndQueryDefinitionsGridUserSettings { get; }
    private Action<ISelection> _currentSelectionChanged;

    private Action<ISelection> CurrentSelectionChanged
    {
        get => _currentSelectionChanged;
        set
        {
            _currentSelectionChanged = value;
            NotifyOfPropertyChange(() => CurrentSelectionChanged);
        }
    }

    private Func<IQueryDefinition, List<int>, Task<IEnumerable<int>>> _currentQueryDefinitionChanged;

    private Func<IQueryDefinition, List<int>, Task<IEnumerable<int>>> CurrentQueryDefinitionChanged
    {
        get => _currentQueryDefinitionChanged;
        set
        {
            _currentQueryDefinitionChanged = value;
            NotifyOfPropertyChange(() => CurrentQueryDefinitionChanged);
        }
    }

    private ISelection _selectedSelection;

    public ISelection SelectedSelection
    {
        get => _selectedSelection;
        set
        {
            _selectedSelection = value;
            NotifyOfPropertyChange(() => SelectedSelection);
        }
    }

    private IQueryDefinition _selectedQueryDefinition;

    public IQueryDefinition SelectedQueryDefinition
    {
        get => _selectedQueryDefinition;
        set
        {
            _selectedQueryDefinition = value;
            NotifyOfPropertyChange(() => SelectedQueryDefinition);
        }
    }

    /// <summary>
    /// Records whether a query definition or a selection was chosen last, so SelectLists can replay
    /// the right one.
    /// </summary>
    private bool _queryDefinitionWasLastSelected;

    private bool _isListTabVisible;

    /// <summary>
    /// The three layout flags depend on tab visibility, so they are re-announced with it.
    /// </summary>
    public bool IsListTabVisible
    {
        get => _isListTabVisible;
        private set
        {
            _isListTabVisible = value;
            NotifyOfPropertyChange(() => AreBothSelectionsAndQueryDefinitionsEnabled);
            NotifyOfPropertyChange(() => AreSelectionsEnabledAndQueryDefinitionsDisabled);
            NotifyOfPropertyChange(() => AreSelectionsDisabledAndQueryDefinitionsEnabled);
            NotifyOfPropertyChange(() => IsListTabVisible);
        }
    }

    public bool IsListTabEnabled { get; }

    public bool IsSelectionsEnabled { get; }

    public bool IsQueryDefinitionsEnabled { get; }

    /// <summary>
    /// The three layout flags tell the view which arrangement of the lists tab to show; they are
    /// false whenever the lists tab is hidden.
    /// </summary>
    public bool AreBothSelectionsAndQueryDefinitionsEnabled => IsListTabVisible && IsSelectionsEnabled && IsQueryDefinitionsEnabled;

    public bool AreSelectionsEnabledAndQueryDefinitionsDisabled => IsListTabVisible && IsSelectionsEnabled && IsQueryDefinitionsEnabled == false;

    public bool AreSelectionsDisabledAndQueryDefinitionsEnabled => IsListTabVisible && IsSelectionsEnabled == false && IsQueryDefinitionsEnabled;

    public IEnumerable<ISelection> Selections { get; }

    public IEnumerable<IQueryDefinition> QueryDefinitions { get; }

    public NorrorelObservableCollection<SelectionSelectionValue<ISelection>> SelectionSelectionValues { get; }

    public NorrorelObservableCollection<QueryDefinitionSelectionValue> QueryDefinitionSelectionValues { get; }

    public bool IsHierarchicalEnabled { get; }

    public bool ShowEmptyFolders { get; }

    private bool _isHierarchicalVisible;

    public bool IsHierarchicalVisible
    {
        get => _isHierarchicalVisible;
        private set
        {
            _isHierarchicalVisible = value;
            NotifyOfPropertyChange(() => IsHierarchicalVisible);
        }
    }

    private HierarchicalSelectionValue<IDisplayHierarchical> _selectedHierarchical;
    public HierarchicalSelectionValue<IDisplayHierarchical> SelectedHierarchical
    {
        get => _selectedHierarchical;
        set
        {
            _selectedHierarchical = value;
            NotifyOfPropertyChange(() => SelectedHierarchical);
        }
    }

    private Action<HierarchicalSelectionValue<IDisplayHierarchical>> _currentHierarchicalChanged;

    private Action<HierarchicalSelectionValue<IDisplayHierarchical>> CurrentHierarchicalChanged
    {
        get => _currentHierarchicalChanged;
        set
        {
            _currentHierarchicalChanged = value;
            NotifyOfPropertyChange(() => CurrentHierarchicalChanged);
        }
    }

    public NorrorelObservableCollection<HierarchicalSelectionValue<IDisplayHierarchical>> HierarchicalSelectionValues { get; }

    /// <summary>
    /// The separator is shown only when neither the hierarchical tab nor the lists tab is enabled.
    /// </summary>
    public bool IsSeparatorEnabled => !IsHierarchicalEnabled && !IsListTabEnabled;

    public Func<object, Task> OnHierarchicalSelectedChanged { get; }

    public Action<HierarchicalSelectionValue<IDisplayHierarchical>> OnCurrentHierarchicalChanged { get; }

    /// <summary>
    /// Matches on the entity's domain key; when nothing matches, the current node becomes null. The
    /// owner callback is not raised.
    /// </summary>
    public void SetCurrentHierarchical(string domainKey)
    {
        if (HierarchicalSelectionValues == null || HierarchicalSelectionValues.Count == 0)
        {
            return;
        }

        SelectedHierarchical = HierarchicalSelectionValues.FirstOrDefault(x => (x.Entity as IHasDomainKey)?.DomainKey == domainKey);
    }


    private Action<NorrorelTranslateToken, IFolder, IEnumerable<int>> _currentFolderChanged;

    /// <summary>
    /// Protected so that subclasses overriding SelectedFolderChanged can raise the same callback.
    /// </summary>
    protected Action<NorrorelTranslateToken, IFolder, IEnumerable<int>> CurrentFolderChanged
    {
        get => _currentFolderChanged;
        set
        {
            _currentFolderChanged = value;
            NotifyOfPropertyChange(() => CurrentFolderChanged);
        }
    }
}
