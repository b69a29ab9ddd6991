/*
 * Abstract view model for a list-picking control. It shows TRow rows, each wrapped in a
 * SelectionValue, in a grid, keeps a set of selected rows, and can mirror check states into a
 * folder navigation pane built over TList entities. Derived classes fill the rows, react to
 * folder, selection and query changes, map changed rows to affected entity ids and apply checked
 * state. This base builds the filters, the grid context, the commands and the navigation pane.
 * Checkbox, Select, Deselect, paste, clear and load-previous all end the same way: Refresh
 * reconciles SelectedItems with the IsSelected flags, then the EntitySelectionUpdated callback is
 * awaited, then OnSelectedItemsChanged is invoked.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Dtos;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Caliburn.Micro;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid.Native;
using Newtonsoft.Json;
using System.Collections;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Input;

namespace Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
/// <summary>
/// TRow is the grid row type, TList is the entity type shown in folder navigation, and TKey is the
/// row identity returned by RowToUniqueIdentifier, which is used to match rows between
/// SelectionValues and SelectedItems.
/// </summary>
public abstract class SelectFromListControlViewModelBase<TList, TRow, TKey> : ViewModelBase,
    IViewModelWithSelectedItem,
    INorrorelGridPasteContentHandler
    where TList : class, IListObject
    where TRow : class, IHasDomainKey, IHasDisplayValue
    where TKey : IEquatable<TKey>
{
    /// <summary>
    /// ApplyFilter reads this field by reflection using its name, so renaming it makes the field
    /// lookup there fail.
    /// </summary>
    protected readonly Func<TRow, TList> RowToEntity;
    /// <summary>
    /// Row identity for every match made in Deselect and RefreshSelectedItems; two rows with equal
    /// keys count as the same selection.
    /// </summary>
    protected readonly Func<TRow, TKey> RowToUniqueIdentifier;
    /// <summary>
    /// The constructor filter wrapped in an And group, evaluated against TRow rows in ApplyFilter.
    /// </summary>
    protected readonly NorrorelFilter<TRow> FixedFilter;
    /// <summary>
    /// The same filter with each field path prefixed by Value, so it can be evaluated against
    /// SelectionValue wrappers.
    /// </summary>
    protected readonly NorrorelFilter<SelectionValue<TRow>> FixedSelectionValueFilter;
    protected readonly bool HideFolderNavigation;
    protected readonly bool HideSelectedItemsPane;
    /// <summary>
    /// The constructor always overwrites this initializer with its argument.
    /// </summary>
    protected readonly bool HideEntitiesBlockedBySecurity = true;
    /// <summary>
    /// Created once and passed to FolderNavigation at creation and on Repopulate, so both sides
    /// work on the same collection instance.
    /// </summary>
    protected readonly NorrorelObservableCollection<SelectionValue<TList>> EntitySelectionValues;
    protected Dictionary<int, SelectionValue<TList>> EntitySelectionValuesById;
    
    private IList<SelectionValue<TRow>> _selectedSelectionValues;
    private NorrorelObservableCollection<SelectionValue<TRow>> _selectionValues;
    private List<TList> _entities;
    private string _gridLayoutColumns;
    private IUserSetting _gridLayoutSetting;
    /// <summary>
    /// No-op defaults let every selection path await or invoke these callbacks without a null
    /// check.
    /// </summary>
    private Func<Task> _entitySelectionUpdated = () => Task.CompletedTask;
    private Action<IReadOnlyCollection<SelectionValue<TRow>>> _onSelectedItemsChanged = _ => { };
    private IFolderNavigationViewModel<TList> _folderNavigation;
    private INorrorelGridContext<SelectionValue<TRow>> _itemsContext;
    private string _focusedAutoFilterCell;

    protected SelectFromListControlViewModelBase(
        bool multiSelectMode,
        Func<TRow, TList> rowToEntity,
        Func<TRow, TKey> rowToUniqueIdentifier,
        IEnumerable<ISelection> selections,
        IEnumerable<IQueryDefinition> queryDefinitions,
        Func<int, Task<IEnumerable<int>>> queryExecutor,
        INorrorelFilter filter,
        bool hideFolderNavigationPane,
        bool hideSelectedItemsPane,
        bool hideEntitiesBlockedBySecurity)
    {
        Ensure.NotNull(rowToEntity, "rowToEntity cannot be null");
        Ensure.NotNull(rowToUniqueIdentifier, "rowToUniqueIdentifier cannot be null");
        Ensure.NotNull(rowToUniqueIdentifier, "rowToUniqueIdentifier cannot be null");

        // When any selections or query definitions are supplied, both panes must stay visible,
        // otherwise the Ensure checks fail.
        if (selections.IsNotNullOrEmpty() || queryDefinitions.IsNotNullOrEmpty())
        {
            Ensure.That(!hideFolderNavigationPane, "Cannot hideFolderNavigationPane when there are selections or queryDefinitions");
            Ensure.That(!hideSelectedItemsPane, "Cannot hideSelectedItemsPane when there are selections or queryDefinitions");
        }

        this.MultiSelectMode = multiSelectMode;
        this.RowToEntity = rowToEntity;
        this.RowToUniqueIdentifier = rowToUniqueIdentifier;
        this.HideFolderNavigation = hideFolderNavigationPane;
        // Single-select mode always hides the selected items pane, whatever the argument says.
        this.HideSelectedItemsPane = !this.MultiSelectMode || hideSelectedItemsPane;
        this.HideEntitiesBlockedBySecurity = hideEntitiesBlockedBySecurity;
        // The filter is extended before FixedFilter and FixedSelectionValueFilter are built, so
        // both carry the security clause.
        if (hideEntitiesBlockedBySecurity) filter = filter.WithEntitiesBlockedBySecurityHidden(typeof(TRow));

        this.FixedFilter = new NorrorelFilter<TRow>(NorrorelBooleanOperator.And, filter);
        this.FixedSelectionValueFilter = this.ToSelectionValueFilter(filter);
        // Folder navigation is shown only when the pane is not hidden and TList implements
        // IHasFolderId.
        this.IsFolderNavigationShown = !hideFolderNavigationPane && typeof(TList).Is<IHasFolderId>();
        this.Selections = selections;
        this.QueryDefinitions = queryDefinitions;
        this.QueryExecutor = queryExecutor;
        this.EntitySelectionValues = new NorrorelObservableCollection<SelectionValue<TList>>();
        this.SelectedSelectionValues = new NorrorelObservableCollection<SelectionValue<TRow>>();
        this.SelectionValues = new NorrorelObservableCollection<SelectionValue<TRow>>();
        this.SelectedItems = new NorrorelObservableCollection<TRow>();
        // Five column widths: the first two become 0 when folder navigation is not shown, the last
        // two become 0 when the selected items pane is hidden, and the middle column always takes
        // star space (3* when the selected pane is visible, * otherwise).
        this.GridLayoutColumns = this.IsFolderNavigationShown
                                 ? (this.HideSelectedItemsPane ? "200,Auto,*,0,0" : "200,Auto,3*,Auto,*")
                                 : (this.HideSelectedItemsPane ? "0,0,*,0,0" : "0,0,3*,Auto,*");
        // The key includes the mode and both pane flags, so each layout variant keeps its own
        // stored layout.
        var settingKey = NorrorelUserSettingKey.GetOrCreateKeyForSelectFromListGridLayout<TRow>(multiSelectMode, null, this.HideFolderNavigation, this.HideSelectedItemsPane);
        this.GridLayoutSetting = this.UserSettingsService.Controls.GetOrCreateUserSetting(settingKey);

        // The command parameter is cast to SelectionValue<TRow>; any other parameter type throws
        // InvalidCastException.
        this.DeselectCommand = this.CommandBuilder.Create(o => this.Deselect((TRow)((SelectionValue<TRow>) o).Value));
        this.ClearSelectionCommand = this.CommandBuilder.Create(this.OnClearSelectionCommand);
        this.LoadPreviousSelectionCommand = this.CommandBuilder.CreateAsync(this.ExecuteLoadPreviousSelectionCommand);
    }

    protected abstract void CurrentFolderChanged(NorrorelTranslateToken token, IFolder selectedFolder, IEnumerable<int> subFolderIds);
    protected abstract void CurrentSelectionChanged(ISelection selection);
    protected abstract Task<IEnumerable<int>> CurrentQueryDefinitionChanged(IQueryDefinition queryDefinition, List<int> cachedIds = null);
    protected abstract Task EntityCheckStateChanged(List<int> changedEntityIds, bool selected);
    protected abstract List<int> UpdatedRowSelectionToAffectedEntityIds(List<SelectionValue<TRow>> rowSelection);
    protected abstract void Populate(List<TRow> rows);

    /// <summary>
    /// Copies each filter field unchanged except the field name, which gains a Value prefix: a
    /// field Name becomes Value.Name and is then resolved through SelectionValue.Value. A null
    /// input filter yields null.
    /// </summary>
    protected NorrorelFilter<SelectionValue<TRow>> ToSelectionValueFilter(INorrorelFilter originalFilter)
    {
        if (originalFilter == null) return null;
        NorrorelFilter<SelectionValue<TRow>> filter = new();
        originalFilter.FilterFields.ForEach(f => filter.FilterFields.Add(new NorrorelFilterField(
                                                                             f.AndOr,
                                                                             $"{nameof(SelectionValue<TRow>.Value)}.{f.FieldName}",
                                                                             f.FieldType,
                                                                             f.Operation,
                                                                             string.Empty,
                                                                             f.ParenthesisMode)
                                                                         {
                                                                             ParenthesisCounter = f.ParenthesisCounter,
                                                                             IsDynamicFilterValueRequired = f.IsDynamicFilterValueRequired,
                                                                             Values = f.Values
                                                                         }));
        return filter;
    }

    /// <summary>
    /// Without a filter expression, every row is mapped to its entity. Otherwise a Dynamic LINQ
    /// Where runs over the rows before the mapping. Distinct then collapses rows that map to equal
    /// entities, using TList equality.
    /// </summary>
    protected virtual List<TList> ApplyFilter(List<TRow> allItems)
    {
        string filterExpression = this.FixedFilter?.ToDynamicLinqString();
        if (string.IsNullOrEmpty(filterExpression))
            return allItems.Select(row => this.RowToEntity(row)).Distinct().ToList();
        
        var filteredItems = allItems.AsQueryable().Where(filterExpression);
        // Select on an IQueryable needs an expression tree, so the RowToEntity delegate is invoked
        // through an Invoke expression over this instance's field instead of being passed
        // directly.
        ParameterExpression param = Expression.Parameter(typeof(TRow), "row");
        Expression<Func<TRow, TList>> expression = Expression.Lambda<Func<TRow, TList>>(
            Expression.Invoke(
                Expression.Field(Expression.Constant(this), typeof(SelectFromListControlViewModelBase<TList, TRow, TKey>).GetField(nameof(this.RowToEntity), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance)!),
                param
            ),
            param
        );
        var temp = filteredItems.Select(expression)
                                .Distinct();
        return temp.ToList();
    }

    /// <summary>
    /// The helper picks, among the visible rows, those matched by the pasted text. An empty result
    /// returns before any refresh or callback. Otherwise folder check states are updated, selection
    /// is reconciled and callbacks fire, and the parent is notified if it implements
    /// IHandleCopyPaste.
    /// </summary>
    public async Task HandlePasteContent(INorrorelGridContext ctx, string pasteContent, IList visibleRows, IEnumerable<string> visibleColumns)
    {
        var provider = this.DialogProvider;
        var rowIds = SelectFromListPasteContentHelper.SelectFromPastedClipboard(pasteContent, visibleRows.Cast<SelectionValue<TRow>>().ToList(), provider, this, this.DomainType);
        if (!rowIds.Any()) return;
        if (this.IsFolderNavigationShown)
            if (rowIds.Any())
                await this.FolderNavigation.UpdateNavigationCheckStates(rowIds, true);
        this.Refresh();
        await this.EntitySelectionUpdated();
        this.OnSelectedItemsChanged(this.SelectionValues);
        await ((this.Parent as IHandleCopyPaste)?.OnAfterCopyPaste() ?? Task.CompletedTask);
    }

    /// <summary>
    /// Configures a grid context for this control; the derived class is expected to assign the
    /// result to ItemsContext, because Select and the sorting path read from it.
    /// </summary>
    protected void HydrateGridContext(NorrorelGridContext<SelectionValue<TRow>> gridContext, SelectFromListContext<TRow> selectContext)
    {
        gridContext.IsMultiSelect = this.MultiSelectMode;
        gridContext.ShowIndicator = false;
        gridContext.ShowSelectedOnFooter = false;
        gridContext.ShowTotalOnFooter = false;
        gridContext.EnableCustomRowColoring = true;
        // The lambda reads SelectionValues each time it runs, so a collection assigned later
        // through the setter is still picked up.
        gridContext.DynamicItems = () => this.SelectionValues;
        gridContext.GridFields.Add(new NorrorelGridField(NorrorelGridFieldType.Numeric, NorrorelTranslateToken.NullToken, nameof(IHasId.Id),
                                                      false)
                                              .WithName("Id"));
        NorrorelMenuItemCollection menuItems = new();
        // Multi-select adds a Space-bound Select menu button, an optional load-previous button and
        // a 60-pixel checkbox column at index 0 with a header checkbox. Rows whose selection is
        // blocked are read-only in that column.
        if (this.MultiSelectMode)
        {
            menuItems.Add(new NorrorelMenuButton(NorrorelTranslateToken.Select,
                                              NorrorelImage.CreateNew,
                                              this.CommandBuilder.Create(_ => this.Select(), null, Key.Space, ModifierKeys.None), () => true, IsToggleButton: false));
            if (IsPreviousSelectionSupported)
                menuItems.Add(new NorrorelMenuButton(NorrorelTranslateToken.Button_LoadPreviousSelection,
                                                  NorrorelImage.None,
                                                  this.CommandBuilder.CreateAsync(this.ExecuteLoadPreviousSelectionCommand), () => true, IsToggleButton: false));
            gridContext.AddFieldCheckBox(NorrorelTranslateToken.Select, x => x.IsSelected, true, this.RowSelected, false, null,
                                          0)
                       .WithWidthInPixels(60)
                       .WithShowHeaderCheckBox(true)
                       .WithHeaderCheckboxChanged(this.HeaderCheckBoxChanged)
                       .WithDynamicIsReadonly<SelectionValue<TRow>>(x => x.IsSelectionBlocked)
                ;
            // Paste handling is registered only in multi-select mode.
            gridContext.PasteContentHandler = this;
        }

        if (!this.MultiSelectMode)
        {
            // In single-select mode the grid selection replaces SelectedItems with that one row. A
            // null row leaves SelectedItems as it was, but the folder sync still runs.
            gridContext.SelectedItemChanged = (SelectionValue<TRow> sv) =>
            {
                if (sv != null)
                {
                    this.SelectedItems.Clear();
                    this.SelectedItems.Add(sv.Value);
                }

                this.SynCurrentHierarchicalOnCurrentItemChanged();
                
                return Task.CompletedTask;
            };

            gridContext.RowDoubleClicked = async (SelectionValue<TRow> sv) =>
            {
                if (sv != null)
                    this.Select();
                await Task.CompletedTask;
            };
        }

        if (selectContext != null)
        {
            // Custom items are populated before the field list is reshaped below.
            if (selectContext.CustomItems != null) this.Populate(selectContext.CustomItems.ToList());
            // Invalidator column should always be created before custom columns to avoid them being after the created on column
            if (selectContext.ItemsInvalidator != null)
            {
                var invalidatorOptions = selectContext.ItemsInvalidator;
                // If no Created On field exists, FirstOrDefault gives null, Contains is false,
                // IndexOf gives -1, and the column is inserted at index 0. If the field exists,
                // the insert index is Count - 2.
                var createdField = gridContext.GridFields.FirstOrDefault(x => x.HeaderTokenName == NorrorelTranslateToken.Field_CreatedOn.Name);
                int createdIndex = gridContext.GridFields.IndexOf(createdField);
                gridContext.AddFieldCalculated(invalidatorOptions.InvalidColumnheaderToken,
                                               invalidatorOptions.CalculatedInvalidFieldPath, invalidatorOptions.InvalidFieldConverter,
                                               gridContext.GridFields.Contains(createdField) ? gridContext.GridFields.Count - 2 : createdIndex + 1);
            }

            // OnlyHeaders keeps just the named headers plus the Select checkbox column.
            // ExcludeHeaders runs afterwards, so a header named in both lists ends up removed.
            if (selectContext.GridOptions?.OnlyHeaders?.Any() == true)
            {
                HashSet<string> namesToKeep = selectContext.GridOptions.OnlyHeaders.ToHashSet();
                namesToKeep.Add(NorrorelTranslateToken.Select.Name);
                var toRemove = gridContext.GridFields.Where(field => !namesToKeep.Contains(field.HeaderTokenName)).ToList();
                gridContext.GridFields.RemoveRange(toRemove);
            }

            if (selectContext.GridOptions?.ExcludeHeaders?.Any() == true)
            {
                HashSet<string> namesToRemove = selectContext.GridOptions.ExcludeHeaders.ToHashSet();
                var toRemove = gridContext.GridFields.Where(field => namesToRemove.Contains(field.HeaderTokenName)).ToList();
                gridContext.GridFields.RemoveRange(toRemove);
            }

            // The auto-filter row is enabled only when a select context is supplied.
            gridContext.ShowAutoFilterRow = true;
        }

        gridContext.ContextMenuItems = menuItems;
        // Without a custom setting, the grid settings key is the TRow type name plus
        // _SelectFromList_Grid, stored under the domain's user setting category.
        gridContext.UserSettings = selectContext?.GridOptions?.CustomUserSetting ?? this.UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey.GetOrCreateKey(this.DomainType?.UserSettingCategory, typeof(TRow).Name+ "_SelectFromList_Grid"));
    }

    /// <summary>
    /// Forwards header checkbox changes to SetSelectAll, which does nothing unless a derived class
    /// overrides it.
    /// </summary>
    private async void HeaderCheckBoxChanged(bool selected) => await this.SetSelectAll(selected);
    public virtual async Task SetSelectAll(bool select) => await Task.CompletedTask;

    /// <summary>
    /// Builds the navigation pane from the current Entities, so Populate should set Entities before
    /// this runs. It uses the selection/query constructor when either collection is non-null.
    /// Otherwise it uses the hierarchical constructor when TList is IDisplayHierarchical and the
    /// user has full permission, and the plain constructor in all other cases.
    /// </summary>
    protected void InitializeFolderNavigation()
    {
        var IsFolderNavigationTypeHierarchical = typeof(TList).Is<IDisplayHierarchical>()
                                                 && this.Permissions.HasAccessCrudOrAccessFeature(NorrorelDomainType.ListObjectTypeMapper.GetValueForKey(typeof(TList)), EntityPermission.Full);
        // Multi-select mode is passed on as the pane's isMultiSelect flag.
        var isExpanded = this.MultiSelectMode;
        this.FolderNavigation = this.Selections != null || this.QueryDefinitions != null
                                    ? new FolderNavigationViewModel<TList>(
                                        this.Entities,
                                        this.CurrentFolderChanged,
                                        this.Selections, this.CurrentSelectionChanged, this.QueryDefinitions, this.CurrentQueryDefinitionChanged,
                                        this.EntitySelectionValues, null,
                                        isMultiSelect: isExpanded)
                                    : IsFolderNavigationTypeHierarchical
                                        ? new FolderNavigationViewModel<TList>(
                                            this.Entities,
                                            this.CurrentFolderChanged,
                                            this.SyncCurrentItemOnCurrentHierarchicalChanged,
                                            this.EntitySelectionValues, null,
                                            isMultiSelect: isExpanded)
                                        : new FolderNavigationViewModel<TList>(this.Entities,
                                                                               this.CurrentFolderChanged,
                                                                               this.EntitySelectionValues, null,
                                                                               isMultiSelect: isExpanded);
        this.FolderNavigation.SetParentConductor(this);
        // Check changes made in the pane are routed to the derived EntityCheckStateChanged.
        this.FolderNavigation.EntityCheckStateChanged = this.EntityCheckStateChanged;
    }

    private void SyncCurrentItemOnCurrentHierarchicalChanged(HierarchicalSelectionValue<IDisplayHierarchical> obj)
    {
        // Syncs the grid's current item from the tree by DomainKey. An entity without a domain key
        // leaves the grid untouched, and no matching row sets CurrentItem to null.
        string domainKeyOfCurrentHierarchical = obj.Entity is IHasDomainKey entity ? entity.DomainKey : null;
        if (domainKeyOfCurrentHierarchical == null) return;
        if (this.SelectionValues == null) return;
        this.ItemsContext.CurrentItem = this.SelectionValues.FirstOrDefault(x => ((IHasDomainKey)x.Value).DomainKey == domainKeyOfCurrentHierarchical);
    }

    /// <summary>
    /// sync FolderNavigation CurrentHierarchical from Grid CurrentItem, if Grid holds 1 selected item.
    /// </summary>
    private void SynCurrentHierarchicalOnCurrentItemChanged()
    {
        // Only a single selected row can be mapped to one tree node, so any other count leaves the
        // tree as it is.
        if (this.SelectedItems.Count != 1) return;
        if (this.IsFolderNavigationShown)
        {
            var currentHierarchicalDomainKey = this.SelectedItems.Single().DomainKey;
            this.FolderNavigation.SetCurrentHierarchical(currentHierarchicalDomainKey);
        }
    }

    public bool MultiSelectMode { get; }
    public bool IsFolderNavigationShown { get; }

    public List<TList> Entities
    {
        get => this._entities;
        protected set
        {
            this._entities = value;
            this.OnPropertyChanged();
        }
    }

    /// <summary>
    /// Looked up from the TList type on every access.
    /// </summary>
    public NorrorelDomainType DomainType => NorrorelDomainType.GetByType(typeof(TList));

    public IList<SelectionValue<TRow>> SelectedSelectionValues
    {
        get => this._selectedSelectionValues;
        private set
        {
            this._selectedSelectionValues = value;
            this.OnPropertyChanged();
        }
    }

    public NorrorelObservableCollection<SelectionValue<TRow>> SelectionValues
    {
        get => this._selectionValues;
        set
        {
            this._selectionValues = value;
            this.OnPropertyChanged();
        }
    }

    public ICommand ClearSelectionCommand { get; }
    public ICommand LoadPreviousSelectionCommand { get; }
    /// <summary>
    /// False when no navigation pane exists; the FolderNavigation setter raises the change for this
    /// property.
    /// </summary>
    public bool RootFolderIsChecked => this.FolderNavigation?.RootFolderIsChecked ?? false;
    /// <summary>
    /// Previous selections are stored as int ids, so TKey must be int and TRow must expose IHasId.
    /// The feature also needs multi-select mode and a TList that implements
    /// ISupportPreviousSelection.
    /// </summary>
    public bool IsPreviousSelectionSupported => this.MultiSelectMode && typeof(TList).Is<ISupportPreviousSelection>() && typeof(TKey).Is<int>() && typeof(TRow).Is<IHasId>();

    public string GridLayoutColumns
    {
        get => this._gridLayoutColumns;
        private set
        {
            this._gridLayoutColumns = value;
            this.OnPropertyChanged();
        }
    }

    public IUserSetting GridLayoutSetting
    {
        get => this._gridLayoutSetting;
        set
        {
            this._gridLayoutSetting = value;
            this.OnPropertyChanged();
        }
    }

    /// <summary>
    /// Clears the selection, lets the derived class rebuild rows and Entities, and then pushes
    /// Entities into the pane. FolderNavigation must already be initialized here, because it is
    /// used without a null check.
    /// </summary>
    public void Repopulate(List<TRow> rows)
    {
        this.ClearSelection();
        this.Populate(rows);
        this.FolderNavigation.Repopulate(this.Entities, this.EntitySelectionValues);
    }

    public Func<Task> EntitySelectionUpdated
    {
        get => this._entitySelectionUpdated;
        set
        {
            this._entitySelectionUpdated = value;
            this.OnPropertyChanged();
        }
    }

    public Action<IReadOnlyCollection<SelectionValue<TRow>>> OnSelectedItemsChanged
    {
        get => this._onSelectedItemsChanged;
        set
        {
            this._onSelectedItemsChanged = value;
            this.OnPropertyChanged();
        }
    }

    public IFolderNavigationViewModel<TList> FolderNavigation
    {
        get => this._folderNavigation;
        private set
        {
            this._folderNavigation = value;
            this.OnPropertyChanged(nameof(this.RootFolderIsChecked));
            this.OnPropertyChanged();
        }
    }

    public IEnumerable<ISelection> Selections { get; }

    public IEnumerable<IQueryDefinition> QueryDefinitions { get; }

    public Func<int, Task<IEnumerable<int>>> QueryExecutor { get; }
    public INorrorelGridContext<SelectionValue<TRow>> ItemsContext
    {
        get => this._itemsContext;
        protected set
        {
            this._itemsContext = value;
            this.OnPropertyChanged();
        }
    }

    public string FocusedAutoFilterCell
    {
        get => this._focusedAutoFilterCell;
        protected set
        {
            this._focusedAutoFilterCell = value;
            this.OnPropertyChanged();
        }
    }

    /// <summary>
    /// Rebuilt from the current SelectedItems count each time it is read.
    /// </summary>
    public NorrorelTranslateToken SelectedItemsToken => NorrorelTranslateToken.UILabel_SelectedEntities.WithParams(this.SelectedItems.Count());

    /// <summary>
    /// Called when a row checkbox changes. Refresh runs first, so SelectedItems reflect the new
    /// IsSelected flag before folder check states and callbacks see it.
    /// </summary>
    protected async Task RowSelected(RowCellValue arg)
    {
        var sv = (SelectionValue<TRow>)arg.CurrentRow;
        var selected = (bool)arg.CellValue;
        this.Refresh();
        if (this.IsFolderNavigationShown)
        {
            var ids = this.UpdatedRowSelectionToAffectedEntityIds(new() { sv });
            if (ids.Any())
                await this.FolderNavigation.UpdateNavigationCheckStates(ids, selected);
        }

        await this.EntitySelectionUpdated();
        this.OnSelectedItemsChanged(this.SelectionValues);
    }

    /// <summary>
    /// Does nothing when the grid has no selected rows. Otherwise it maps the selected rows to keys
    /// for the derived ApplyCheckedStateForSelection, then reports the grid's focused SelectedItem
    /// through OnItemSelected.
    /// </summary>
    protected async void Select()
    {
        if (this.ItemsContext.SelectedItems.Any() == false) return;

        List<TKey> selectedItemIds = this.ItemsContext.SelectedItems.Select(item => this.RowToUniqueIdentifier(item.Value)).ToList();
        await this.ApplyCheckedStateForSelection(selectedItemIds);

        // Assumes a focused item exists whenever the grid's SelectedItems is non-empty.
        var selectedSv = this.ItemsContext.SelectedItem;
        this.OnItemSelected(selectedSv.Value);
        await this.EntitySelectionUpdated();
        this.OnSelectedItemsChanged(this.SelectionValues);
    }

    public abstract Task ApplyCheckedStateForSelection(IReadOnlyCollection<TKey> selection);

    public ICommand DeselectCommand { get; }

    /// <summary>
    /// Deselects a row by key. A null item is ignored, and a row absent from SelectionValues makes
    /// First throw InvalidOperationException. OnItemSelected receives null to signal that no item
    /// is chosen.
    /// </summary>
    protected async void Deselect(TRow item)
    {
        if (item == null) return;
        
        var sv = this.SelectionValues.First(sv => this.RowToUniqueIdentifier(sv.Value).Equals(this.RowToUniqueIdentifier(item)));
        sv.IsSelected = false;
        this.SelectedItems.Remove(item);
        this.SelectedSelectionValues.Remove(sv);
        this.Refresh();
        if (this.IsFolderNavigationShown)
        {
            var ids = this.UpdatedRowSelectionToAffectedEntityIds(new() { sv });
            if (ids.Any()) await this.FolderNavigation.UpdateNavigationCheckStates(ids, false);
        }

        this.OnItemSelected.Invoke(null);
        await this.EntitySelectionUpdated();
        this.OnSelectedItemsChanged(this.SelectionValues);
    }

    /// <summary>
    /// Clears what can be cleared and then fires both callbacks, even when nothing was selected.
    /// </summary>
    public void OnClearSelectionCommand()
    {
        this.ClearSelection();
        this.EntitySelectionUpdated();
        this.OnSelectedItemsChanged(this.SelectionValues);
    }

    private async Task ExecuteLoadPreviousSelectionCommand()
    {
        await this.LoadPreviousSelection();
        await this.EntitySelectionUpdated();
        this.OnSelectedItemsChanged(this.SelectionValues);
    }

    /// <summary>
    /// Only selected rows whose selection is not blocked are unchecked, so blocked selections
    /// survive. When there is nothing to clear, the pane is not cleared and no refresh happens.
    /// </summary>
    public virtual void ClearSelection()
    {
        var toClear = this.SelectionValues.Where(sv => sv.IsSelected && sv.IsSelectionNotBlocked).ToList();
        if (toClear.Any())
        {
            toClear.ForEach(sv => sv.IsSelected = false);
            this.FolderNavigation?.ClearSelection();
            var svs = this.SelectedSelectionValues.Where(sv => sv.IsSelectionNotBlocked).ToList();
            svs.ForEach(x => this.SelectedItems.Remove(x.Value));
            svs.ForEach(x => this.SelectedSelectionValues.Remove(x));
            this.Refresh();
        }
    }

    public void SaveSelectionInUserSettings()
    {
        if (this.IsPreviousSelectionSupported)
        {
            var key = NorrorelUserSettingKey.GetOrCreateKey(this.DomainType.UserSettingCategory, NorrorelUserSettingKey.LastEntitiesSelection.Name);
            // Stores the selected ids as a JSON list under a per-category key; rows that are not
            // IHasId contribute null entries.
            var value = this.SelectedItems?.Select(x => (x as IHasId)?.Id).ToList().ToJson();
            this.UserSettingsService.Data.SetValueForKey(key.Name, value);
        }
    }

    /// <summary>
    /// A missing stored value leaves the current selection untouched. Otherwise the clearable
    /// selection is cleared and the stored ids are applied as TKey, which is int whenever this
    /// feature is supported.
    /// </summary>
    private async Task LoadPreviousSelection()
    {
        if (this.IsPreviousSelectionSupported)
        {
            var key = NorrorelUserSettingKey.GetOrCreateKey(this.DomainType.UserSettingCategory, NorrorelUserSettingKey.LastEntitiesSelection.Name);
            var selectedEntityIdsJson = this.UserSettingsService.Data.GetValueForKey(key.Name);
            if (selectedEntityIdsJson != null)
            {
                this.ClearSelection();
                await this.ApplyCheckedStateForSelection(selectedEntityIdsJson.FromJson<List<TKey>>());
            }
        }
    }

    public NorrorelObservableCollection<TRow> SelectedItems { get; }
    object IHasSelectedItem.SelectedItem { get => this.SelectedItem; }
    /// <summary>
    /// In single-select mode this is the one chosen row; in multi-select mode it is the first row
    /// in SelectedItems.
    /// </summary>
    public TRow SelectedItem => this.SelectedItems?.FirstOrDefault();
    private Action<TRow> _onItemSelected = _ => { };
    public Action<TRow> OnItemSelected { get => this._onItemSelected; set { this._onItemSelected = value; this.OnPropertyChanged(); } }
    /// <summary>
    /// The setter stores the Action&lt;object&gt; as Action&lt;TRow&gt; through delegate
    /// contravariance. The getter wraps the typed action, so an argument that is not a TRow arrives
    /// as null.
    /// </summary>
    Action<object> IHasSelectedItem.OnItemSelected { get => x => this.OnItemSelected?.Invoke(x as TRow); set { this.OnItemSelected = value; this.OnPropertyChanged(); } }

    /// <summary>
    /// Reconciles SelectedItems, refreshes bindings, then refreshes the parent only if it
    /// implements both interfaces.
    /// </summary>
    public override void Refresh()
    {
        this.RefreshSelectedItems();
        base.Refresh();
        ((this.Parent as INorrorelViewModel) as INotifyPropertyChangedEx)?.Refresh();
    }

    /// <summary>
    /// Same as Refresh, but in batch mode newly checked rows are first ordered by the grid's sorted
    /// fields.
    /// </summary>
    public void RefreshWithGridSortingApplied(bool isBatchSelect = false)
    {
        this.RefreshSelectedItems(isBatchSelect);
        base.Refresh();
        ((this.Parent as INorrorelViewModel) as INotifyPropertyChangedEx)?.Refresh();
    }

    /// <summary>
    /// Compares only counts. For example, 3 checked rows against 1 in SelectedItems adds the 2 rows
    /// whose keys are missing, while 1 checked row against 3 removes the 2 rows whose keys are not
    /// checked. Equal counts return at once, even if the members differ.
    /// </summary>
    protected void RefreshSelectedItems(bool isBatchSelect = false)
    {
        HashSet<SelectionValue<TRow>> currentlyVisibleSelectionValues = this.SelectionValues.Where(sv => sv.IsSelected).ToHashSet();
        
        if (isBatchSelect)
        {
            var sortedFields = this.ItemsContext?.SortedFields ?? new NorrorelSortedFields();
            if (sortedFields.IsNotNullOrEmpty())
            {
                var sortingExpression = sortedFields.ToDynamicLinqString();
                // Sorts with a Dynamic LINQ OrderBy string built from the grid's sorted fields;
                // with no sorted fields the set stays unsorted.
                currentlyVisibleSelectionValues = currentlyVisibleSelectionValues.AsQueryable().ToList().AsQueryable().OrderBy(sortingExpression).ToHashSet();
            }
        }

        if (currentlyVisibleSelectionValues.Count == this.SelectedItems.Count)
            return;

        if (currentlyVisibleSelectionValues.Count < this.SelectedItems.Count)
        {
            // RemoveItems
            var gridItemKeys = new HashSet<TKey>(currentlyVisibleSelectionValues.Select(x => this.RowToUniqueIdentifier(x.Value)));
            // Removal walks SelectedSelectionValues, so SelectedItems and SelectedSelectionValues
            // are trimmed together by key.
            var toRemove = this.SelectedSelectionValues.Where(x => !gridItemKeys.Contains(this.RowToUniqueIdentifier(x.Value))).ToList();
            toRemove.ForEach(x => this.SelectedItems.Remove(x.Value));
            toRemove.ForEach(x => _ = this.SelectedSelectionValues.Remove(x));
        }
        else
        {
            // Add missing items
            var selectedItemKeys = new HashSet<TKey>(this.SelectedItems.Select(x => this.RowToUniqueIdentifier(x)));
            var toAdd = currentlyVisibleSelectionValues.Where(x => !selectedItemKeys.Contains(this.RowToUniqueIdentifier(x.Value))).ToList();
            this.SelectedItems.AddRange(toAdd.Select(x => x.Value));
            this.SelectedSelectionValues.AddRange(toAdd);
        }
    }

    /// <summary>
    /// Disposes the navigation pane and the grid context before base cleanup runs.
    /// </summary>
    protected override Task OnCleanup()
    {
        this.FolderNavigation?.Dispose();
        this.ItemsContext?.Dispose();
        return base.OnCleanup();
    }

    /// <summary>
    /// Exposes the conductor's child screens through the INorrorelViewModel interface.
    /// </summary>
    IObservableCollection<IScreen> INorrorelViewModel.Items => base.Items;
}
