/*
 * Backs the edit screen of an allergen selection table, which has a general form tab, a flat
 * ordered list of allergens and a two-level allergen tree. After the entity opens, both grid
 * contexts are built first and then both row collections are filled from
 * Entity.AllergenSelectionValues: the list is sorted by Sequence, and the tree gets an extra
 * synthetic root row. Adding or removing allergens calls API functions at once and then refills
 * both collections, while dragging rows in either grid only sets a changed flag. Save sends the
 * tree as JSON when that flag is set, then runs the base save.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using NorrorelEnums = Bestmix.Domain.NorrorelEnums;
using DomainObjectFunctionPermissions = Bestmix.Domain.DomainObjectFunctionPermissions;

namespace Bestmix.Frontend.ViewModels.Management;

public class AllergenSelectionTableEditViewModel
    :
    EditViewModelBase<AllergenSelectionTable>,
    IHasTabIndexValidation
{
    /// <summary>
    /// Indexes of the general, allergens and hierarchy tabs, compared against SelectedTabIndex in
    /// the command guards and in GetFieldsOnTab.
    /// </summary>
    private const int TabIndexGeneral = 0;
    private const int TabIndexAllergens = 1;
    private const int TabIndexHierarchy = 2;
    /// <summary>
    /// Built by ApplyNewSequencers from the current list order and handed to the list grid; it is
    /// replaced whenever the list is renumbered.
    /// </summary>
    private INorrorelSequencer _contextSequencer;
    private int _selectedTabIndex;
    private WorkingDataSet _wds;
    private readonly NorrorelMenuItemCollection _allergenContextMenuItems;
    private NorrorelMenuItemCollection _lookupButtons;
    private NorrorelGridContext<AllergenSelectionValue> _allergenSelectionContext;
    private NorrorelGridContext<AllergenSelectionValue> _allergenHierarchyContext;
    /// <summary>
    /// Set by drops in either grid and cleared only after Save has sent the tree; HasPendingChanges
    /// and Save both read it.
    /// </summary>
    private bool _isHierarchyOrSelectionChanged;
    private NorrorelObservableCollection<AllergenSelectionValue> _allergenSelectionValues;
    private NorrorelObservableCollection<AllergenSelectionValue> _allergenHierarchyValues;
    /// <summary>
    /// Starts as the very same collection as AllergenSelectionValues. The move commands stay
    /// disabled whenever its count differs, that is, while the auto filter row hides some rows.
    /// </summary>
    private IList _filteredAllergens;

    public int SelectedTabIndex
    {
        get => _selectedTabIndex;
        set => SetProperty(ref _selectedTabIndex, value);
    }

    public bool IsAllergensVisible => Permissions.HasFunctionPermission(
        DomainObjectFunctionPermissions.BestmixFunctionPermission.AllergenSelectionTableEdit_Tab_Allergens);

    /// <summary>
    /// The hierarchy tab needs both the tab permission and the ShowHidden feature; either one alone
    /// keeps it hidden.
    /// </summary>
    public bool IsHierarchyVisible => Permissions.HasFunctionPermission(
            DomainObjectFunctionPermissions.BestmixFunctionPermission.AllergenSelectionTableEdit_Tab_Hierarchy)
        && Permissions.HasFeature(NorrorelEnums.BestmixFeature.ShowHidden)
            ;

    protected WorkingDataSet Wds
    {
        get => _wds;
        set => SetProperty(ref _wds, value);
    }

    public NorrorelMenuItemCollection LookupButtons
    {
        get => _lookupButtons;
        set => SetProperty(ref _lookupButtons, value);
    }

    public NorrorelGridContext<AllergenSelectionValue> AllergenSelectionContext
    {
        get => _allergenSelectionContext;
        private set => SetProperty(ref _allergenSelectionContext, value);
    }
    /// <summary>
    /// One error flag per tab index, sized 10, well above the three tab indexes used here.
    /// </summary>
    public bool[] TabErrors { get; } = new bool[10];

    public NorrorelGridContext<AllergenSelectionValue> AllergenHierarchyContext
    {
        get => _allergenHierarchyContext;
        private set => SetProperty(ref _allergenHierarchyContext, value);
    }

    private bool IsHierarchyOrSelectionChanged
    {
        get => _isHierarchyOrSelectionChanged;
        set => SetProperty(ref _isHierarchyOrSelectionChanged, value);
    }

    public NorrorelObservableCollection<AllergenSelectionValue> AllergenSelectionValues
    {
        get => _allergenSelectionValues;
        set => SetProperty(ref _allergenSelectionValues, value);
    }

    public NorrorelObservableCollection<AllergenSelectionValue> AllergenHierarchyValues
    {
        get => _allergenHierarchyValues;
        set => SetProperty(ref _allergenHierarchyValues, value);
    }

    public IList FilteredAllergens
    {
        get => _filteredAllergens;
        set => SetProperty(ref _filteredAllergens, value);
    }

    public AllergenSelectionTableEditViewModel()
    {
        // Created here so the grids' DynamicItems delegates and the command guards have a
        // collection before any entity is opened; later they are only cleared and refilled, never
        // replaced.
        AllergenSelectionValues = [];
        AllergenHierarchyValues = [];
        // Context menu for the list grid. Remove is bound to the Delete key and is enabled only on
        // the allergens tab with at least one row selected. Every button is shown only with read
        // access.
        _allergenContextMenuItems =
        [
            new NorrorelMenuButton(
                BestmixToken.Button_RemoveAllergens,
                NorrorelImage.Delete,
                CommandBuilder.CreateAsync(
                    async _ => await RemoveAllergens(),
                    _ => SelectedTabIndex == TabIndexAllergens
                         && HasItemsSelected(AllergenSelectionContext),
                    Key.Delete),
                () => HasAccessRead),
            new NorrorelMenuButton(
                BestmixToken.Button_MoveAllergensUp,
                NorrorelImage.MoveUp,
                CommandBuilder.CreateAsync(() => MoveItemsHelper.MoveItemsUp(AllergenSelectionContext, AllergenSelectionValues), () =>
                {
                    // Moving requires the allergens tab, a contiguous selection as MoveItemsHelper
                    // judges it, and no hidden rows. With 10 rows and a filter showing 4, moving
                    // is off, because positions among visible rows would not match positions in
                    // the full list.
                    if (SelectedTabIndex == TabIndexAllergens
                        && MoveItemsHelper.IsAdjacent(AllergenSelectionContext?.SelectedItems)
                        && FilteredAllergens.Count == AllergenSelectionValues.Count)
                    {
                        return true;
                    }

                    return false;
                }),
                () => HasAccessRead),
            new NorrorelMenuButton(
                BestmixToken.Button_MoveAllergensDown,
                NorrorelImage.MoveDown,
                CommandBuilder.CreateAsync(() => MoveItemsHelper.MoveItemsDown(AllergenSelectionContext, AllergenSelectionValues), () =>
                {
                    if (SelectedTabIndex == TabIndexAllergens
                        && MoveItemsHelper.IsAdjacent(AllergenSelectionContext?.SelectedItems)
                        && FilteredAllergens.Count == AllergenSelectionValues.Count)
                    {
                        return true;
                    }

                    return false;
                }),
                () => HasAccessRead)
        ];
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        Wds = new WorkingDataSet(ClientContext);

        // A new entity, or a user without the allergens tab, starts on the general tab (0);
        // everyone else starts on the allergens tab (1).
        SelectedTabIndex = IsNewlyCreatedEntity || !IsAllergensVisible ? 0 : 1;
        FilteredAllergens = AllergenSelectionValues;
    }

    public override async Task OnAfterEntityOpened()
    {
        await base.OnAfterEntityOpened();
        // The contexts must exist before the rows are filled: filling the list applies a sequencer
        // to AllergenSelectionContext, and filling the tree calls ExpandAllNodes on
        // AllergenHierarchyContext.
        AllergenSelectionContext = CreateAllergenSelectionContext();
        AllergenHierarchyContext = CreateAllergenHierarchyContext();
        LookupButtons = CreateLookupButtons();
        await PopulateAllergenSelectionValueRows();
        await PopulateAllergenHierarchyValueRows();
    }

    public override async Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
    {
        await base.CustomizeGroupedButtonBar(buttonGroupsCollection);

        // Adds the same move up and move down commands to button bar group 30. These are new
        // button instances, separate from the context menu items built in the constructor.
        buttonGroupsCollection.AddToSpecificGroup(30,
        [
            new NorrorelMenuButton(
                BestmixToken.Button_MoveAllergensUp,
                NorrorelImage.MoveUp,
                CommandBuilder.CreateAsync(() => MoveItemsHelper.MoveItemsUp(AllergenSelectionContext, AllergenSelectionValues), () =>
                {
                    if (SelectedTabIndex == TabIndexAllergens
                        && MoveItemsHelper.IsAdjacent(AllergenSelectionContext?.SelectedItems)
                        && FilteredAllergens.Count == AllergenSelectionValues.Count)
                    {
                        return true;
                    }

                    return false;
                }),
                () => HasAccessRead)
        ]);

        buttonGroupsCollection.AddToSpecificGroup(30,
        [
            new NorrorelMenuButton(
                BestmixToken.Button_MoveAllergensDown,
                NorrorelImage.MoveDown,
                CommandBuilder.CreateAsync(() => MoveItemsHelper.MoveItemsDown(AllergenSelectionContext, AllergenSelectionValues), () =>
                {
                    if (SelectedTabIndex == TabIndexAllergens
                        && MoveItemsHelper.IsAdjacent(AllergenSelectionContext?.SelectedItems)
                        && FilteredAllergens.Count == AllergenSelectionValues.Count)
                    {
                        return true;
                    }

                    return false;
                }),
                () => HasAccessRead)
        ]);
    }

    public override async Task<bool> HasPendingChanges()
    {
        // A pending tree or order change counts only for users with update access. Without it,
        // only the base entity's changes keep the screen dirty.
        return await base.HasPendingChanges() || (HasAccessUpdate && IsHierarchyOrSelectionChanged);
    }

    public override async Task<bool> Save()
    {
        if (IsHierarchyOrSelectionChanged)
        {
            // The whole tree collection, including the synthetic root row, is serialized and sent
            // before the base save.
            await ExecuteFunction(
                ApiFunction.SetHierarchicalStructureForAllergenSelection,
                Entity,
                new FunctionArgument().WithJsonObject(AllergenHierarchyValues));
            // If the function call throws, this line is not reached: the flag stays set and the
            // base save is skipped.
            IsHierarchyOrSelectionChanged = false;
        }

        return await base.Save();
    }

    private NorrorelGridContext<AllergenSelectionValue> CreateAllergenSelectionContext()
    {
        NorrorelGridContext<AllergenSelectionValue> context = new();
        context.AddSubEntityLookupEditFields<AllergenSelectionValue, ListAllergen>(
            s => s.Allergen,
            null,
            true);
        context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(
            NorrorelEnums.UserSettingKey.AllergenSelectionTable_Edit_AllergensGrid);
        // Sorting is turned off on every column, so the displayed order is always the collection
        // order that the sequencer renumbers.
        context.GridFields.ForEach(f => f.IsSortable = false);
        context.DynamicItems = () => AllergenSelectionValues;
        context.ContextMenuItems = _allergenContextMenuItems;
        // Rows can only be moved among siblings under their current parent. Together with
        // AllergensDropping, this limits the list grid to reordering its own rows.
        context.DragDropMode =
            NorrorelGridDragDropMode.DragDropCurrentParentOnly |
            NorrorelGridDragDropMode.DragDropSiblings |
            NorrorelGridDragDropMode.DragDropSamePosition;
        // The grid moves the rows itself; AllergensAfterDropped only renumbers afterwards.
        context.DragDropRelocationHandledByGridControl = true;
        context.ItemsStartDrag = AllergensStartDrag;
        context.ItemsAfterDropped = AllergensAfterDropped;
        context.ItemsDropping = AllergensDropping;
        context.ShowAutoFilterRow = true;
        return context;
    }

    private static bool HasItemsSelected(INorrorelGridContext<AllergenSelectionValue> context)
    {
        // A null context or a null selection both count as nothing selected.
        return context?.SelectedItems != null && context.SelectedItems.Any();
    }

    private async Task RemoveAllergens()
    {
        var selectedAllergenSelectionValues = AllergenSelectionContext?.SelectedItems;
        // IsNullOrEmpty also covers a null context, because the null-conditional access above
        // yields null.
        if (selectedAllergenSelectionValues.IsNullOrEmpty())
        {
            return; // for if someone tries to be extra sneaky.
        }

        // Children are looked up in the tree collection. An allergen that is a parent in the
        // hierarchy cannot be removed until its children are moved elsewhere.
        var containsAllergenWithChildren = selectedAllergenSelectionValues.Any(x => HasChildren(x));
        if (containsAllergenWithChildren)
        {
            DialogProvider.ShowMessageBox(
                this,
                BestmixToken.MsgBox_MainAllergensCanNotBeDeleted,
                BestmixToken.Button_RemoveAllergens);
            return;
        }

        // GetValueOrDefault turns a dialog closed without an answer into false, which is treated
        // like No.
        var doRemove = DialogProvider.ShowMessageBox(
            this,
            BestmixToken.MsgBox_RemoveSelectedAllergens,
            BestmixToken.MsgBox_RemoveSelectedAllergensTitle,
            MsgBoxButton.YesNo,
            MsgBoxImage.Question).GetValueOrDefault();
        if (doRemove)
        {
            // The server receives allergen ids, not selection row ids. Both collections are then
            // rebuilt from Entity, and the list is renumbered once more.
            var allergenIds = selectedAllergenSelectionValues.Select(x => x.AllergenId).ToList();
            await ExecuteFunction(
                ApiFunction.RemoveAllergensFromAllergenSelection,
                Entity,
                new FunctionArgument().WithIntList(allergenIds));
            await PopulateAllergenSelectionValueRows();
            await PopulateAllergenHierarchyValueRows();
            ApplyNewSequencers();
        }
    }

    private async Task AllergensStartDrag()
    {
        // Removing the sequencer during a drag leaves the grid free to relocate rows;
        // AllergensAfterDropped installs a new one from the resulting order.
        AllergenSelectionContext.Sequencer = null;
        await Task.CompletedTask;
    }

    private Task AllergensAfterDropped(
        IList<object> objects,
        AllergenSelectionValue row,
        DragDropTargetMode mode,
        INorrorelGridContext sourceContext)
    {
        // Renumbers rows by their new positions and marks the change, so the new order is saved
        // with the tree.
        ApplyNewSequencers();
        IsHierarchyOrSelectionChanged = true;
        return Task.CompletedTask;
    }

    private Task<bool> AllergensDropping(
        IList<object> objects,
        AllergenSelectionValue row,
        DragDropTargetMode mode,
        object sourceDataContext,
        bool isSelfOriginated)
    {
        // Only drops from this same grid are accepted; rows dragged in from any other source are
        // refused.
        return Task.FromResult(isSelfOriginated);
    }

    private NorrorelMenuItemCollection CreateLookupButtons()
    {
        var result = new NorrorelMenuItemCollection();

        result.Add(CreatePlusButton());

        return result;
    }

    private NorrorelMenuFlyoutButton CreatePlusButton()
    {
        var token = BestmixToken.UiLabel_AddAllergen;
        // Opens a searchable flyout of allergens. When the selection is confirmed, the chosen ids
        // are added on the server and both collections are rebuilt.
        var searchAndSelect = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListAllergen>();

        // Being async void, this handler is not awaited by whatever raises EntitiesSelected, and
        // an exception inside it cannot reach the caller.
        async void EntitiesSelectedAsync(object sender, EntitiesSelectedEventArgs args)
        {
            await ExecuteFunction(
                ApiFunction.AddAllergensToAllergenSelection,
                Entity,
                new FunctionArgument().WithIntList(args.Entities.Select(x => x.Id)));
            await PopulateAllergenSelectionValueRows();
            await PopulateAllergenHierarchyValueRows();
        }

        searchAndSelect.EntitiesSelected += EntitiesSelectedAsync;

        return NorrorelPlusButtonBuilder.Create(token, searchAndSelect);
    }

    private Task PopulateAllergenSelectionValueRows()
    {
        // Cleared and refilled in place rather than replaced, so the DynamicItems delegate and
        // FilteredAllergens keep pointing to the same instance.
        AllergenSelectionValues.Clear();
        Entity.AllergenSelectionValues
            .OrderBy(x => x.Sequence)
            .ForEach(x => AllergenSelectionValues.Add(x));
        ApplyNewSequencers();

        return Task.CompletedTask;
    }

    private void ApplyNewSequencers()
    {
        // Renumbers every row from its current position. A fresh sequencer is then built from that
        // order and pushed to the list grid.
        AllergenSelectionValues.ResequenceAllByOrder();
        _contextSequencer = AllergenSelectionValues.CreateSequencer();
        ApplyNewSequencerToContext(AllergenSelectionContext, _contextSequencer);
    }

    private static void ApplyNewSequencerToContext(INorrorelGridContext<AllergenSelectionValue> context, INorrorelSequencer sequencer)
    {
        context.ForceSequencerOnSortingCleared = true;
        context.Sequencer = sequencer;
    }
    private NorrorelGridContext<AllergenSelectionValue> CreateAllergenHierarchyContext()
    {
        NorrorelGridContext<AllergenSelectionValue> context = new();
        // A single column showing each row's DisplayValue across the full grid width.
        context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.DisplayValue).WidthInStars = 1;

        context.DynamicItems = () => AllergenHierarchyValues;
        context.ShowGridLines = false;
        context.ShowIndicator = false;
        context.ShowAutoFilterRow = false;
        context.ShowColumnHeaders = false;
        context.AlternateRowColor = NorrorelColor.None;
        context.ShowSelectedOnFooter = true;
        context.ShowTotalOnFooter = true;
        context.DragDropRelocationHandledByGridControl = true;
        context.DragDropMode =
            NorrorelGridDragDropMode.DragDropSiblings |
            NorrorelGridDragDropMode.DragDropCurrentParentOnly |
            NorrorelGridDragDropMode.DragDropSamePosition;
        // Handlers are attached with += here, while the list grid assigns its drag handlers
        // directly.
        context.ItemsDropping += ItemsDropping;
        context.ItemsDropped += ItemsDropped;
        context.IsHierarchical = true;
        return context;
    }

    /// <summary>
    /// Allows only a two-level tree below the synthetic root: top-level allergens at depth 1 and
    /// their children at depth 2. A row with children may only move among depth-1 rows or into the
    /// root. The base row itself is never movable.
    /// </summary>
    private async Task<bool> ItemsDropping(
        IList<object> draggedRows,
        AllergenSelectionValue dropTarget,
        DragDropTargetMode mode,
        object sourceDataContext,
        bool isSelfOriginated)
    {
        await Task.CompletedTask;
        var baseAllergen = GetBaseAllergen();
        var containsAllergenWithChildren = draggedRows.OfType<AllergenSelectionValue>()
									.Any(x => HasChildren(x));
        // Depth counts parent steps up to a row whose ParentId is 0. The root row has depth 0, a
        // row whose parent is the root has depth 1, and a child of such a row has depth 2.
        var droptargetNestingDepthIsGreaterThanFirstLevel = GetDepthLevel(dropTarget) > 1;
        var droptargetNestingDepthIsFirstLevel = GetDepthLevel(dropTarget) == 1;

        if (draggedRows.Contains(baseAllergen)) { return false; } // Cannot drag base allergen
        if (dropTarget == null) { return false; } // Prevents dragging an item out of grid (nulling it)
        if (dropTarget == baseAllergen && mode != DragDropTargetMode.Into) { return false; } // Prevents dragging an item above/below the base allergen
        if (mode == DragDropTargetMode.Into && droptargetNestingDepthIsGreaterThanFirstLevel) { return false; } // Restricts item from dragging too deep into the drop targets children.
        // Example: a parent with one child dropped into a depth-1 row would put the child at depth
        // 3, so it is refused. Dropping the same parent beside a depth-1 row, or into the root, is
        // allowed.
        if (containsAllergenWithChildren)
        {
            if (mode == DragDropTargetMode.Into && droptargetNestingDepthIsFirstLevel) { return false; } // Prevents dragging an allergen holding children into another of the same level.
            if (droptargetNestingDepthIsGreaterThanFirstLevel) { return false; } // Restricts item from dragging too deep into the drop target's children.
        }
        return true;
    }

    private Task<bool> ItemsDropped(
        IList<object> draggedRows,
        AllergenSelectionValue dropTarget,
        DragDropTargetMode mode,
        INorrorelGridContext source)
    {
        // Marks the tree as changed so that Save sends it. The rows themselves are moved by the
        // grid control.
        IsHierarchyOrSelectionChanged = true;
        return Task.FromResult(false);
    }

    private bool HasChildren(AllergenSelectionValue allergen)
    {
        // A row has children when any tree row's ParentId equals this row's Id.
        return AllergenHierarchyValues.Any(x => allergen.Id == x.ParentId);
    }

    private AllergenSelectionValue GetBaseAllergen()
    {
        // Single throws unless exactly one tree row has Id -1.
        return AllergenHierarchyValues.Single(x => x.Id == -1);
    }

    /// <summary>
    /// Walks up the tree recursively, adding one per step. For a row with ParentId -1: the parent
    /// found is the root (AllergenId -1), depth becomes 1, and the root's ParentId of 0 ends the
    /// walk with 1.
    /// </summary>
    private int GetDepthLevel(AllergenSelectionValue value, int startDepth = 0)
    {
        var depth = startDepth;
        if (value == null || value.ParentId == 0) { return depth; }
        // First throws if no tree row has an AllergenId equal to the parent id.
        var parent = AllergenHierarchyValues.First(x => x.AllergenId == value.ParentId!.Value);
        return GetDepthLevel(parent, ++depth);
    }

    private Task PopulateAllergenHierarchyValueRows()
    {
        AllergenHierarchyValues.Clear();
        // Synthetic root that is never saved as an allergen. ParentId 0 makes it the point where
        // GetDepthLevel stops.
        var baseAllergen = new AllergenSelectionValue
        {
            AllergenId = -1,
            CustomDisplayValue = BestmixToken.UILabel_AllergensTopLevelDisplayValue,
            ParentId = 0,
        };
        AllergenHierarchyValues.Add(baseAllergen);
        // Entity rows are appended in entity order, not by Sequence; the tree shape comes from
        // their parent ids.
        Entity.AllergenSelectionValues.ForEach(x => AllergenHierarchyValues.Add(x));
        AllergenHierarchyContext.ExpandAllNodes();
        return Task.CompletedTask;
    }

    public List<string> GetFieldsOnTab(int tabIndex)
    {
        // Only the general tab maps bound header fields for validation; every other tab index gets
        // an empty list.
        if (tabIndex == TabIndexGeneral)
        {
            return TabValidator.GetBoundFields(HeaderFormContext);
        }

        return [];
	}
}
