/*
 * Holds the configuration and runtime state that a grid control binds to for rows of type T. That
 * state covers the row sources, selection, fixed filter, sequencer, display flags, callbacks and
 * the ordered column definitions built by the many AddField overloads. Expression-based overloads
 * reduce each member selector to a property path string and forward to a string overload. That
 * overload constructs a NorrorelGridField, sets its kind-specific options and adds it to
 * GridFields. Typed members are mirrored by explicit INorrorelGridContext members that cast object
 * arguments to T and substitute defaults when no handler is set. A grid control plugs its own
 * operations in through AttachDelegatedMethods and removes them through DetachDelegatedMethods,
 * and Dispose saves user settings before releasing callbacks, the sub-context and every field's
 * nested context and menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.UserSettings.Controls;
using PropertyChanged;

namespace Norrorel.Framework.Frontend.Classes.Grid;

/// <summary>
/// The PropertyChanged weaver implements INotifyPropertyChanged and raises change notifications
/// from the auto-property setters. Plain assignments such as those in the constructor and in
/// ApplyDefaultsForLookUp therefore reach any bound grid without hand-written notification code.
/// </summary>
[AddINotifyPropertyChangedInterface]
public class NorrorelGridContext<T> : INorrorelGridContext<T>
{
    /// <summary>
    /// The parameterless form is the only constructor that supplies an empty-states manager by
    /// itself: one with all default states configured and the non-entity callback to pick the
    /// current state. It chains through the manager-only constructor into the main one, so fields
    /// and context menu start empty.
    /// </summary>
    public NorrorelGridContext() : this(emptyStatesManager: NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(
        determineCurrentStateCallback: NorrorelGridControlEmptyStatesManager
            .DetermineNonEntityGridCurrentEmptyStateCallback))
    {
    }

    /// <summary>
    /// Forwards to the main constructor with no fields and no menu items. The caller's manager is
    /// kept exactly as given, and a null manager is stored as null.
    /// </summary>
    public NorrorelGridContext(IManageGridControlEmptyStates emptyStatesManager) :
        this(emptyStatesManager: emptyStatesManager, gridfields: null, contextMenuItems: null)
    {
    }

    /// <summary>
    /// The main constructor does all initialisation, and the other two constructors end up here. A
    /// context built through this overload without an emptyStatesManager has EmptyStatesManager
    /// null, so WithCustomDetermineStateCallback throws until WithEmptyStatesManager sets one.
    /// </summary>
    public NorrorelGridContext(NorrorelGridFieldCollection? gridfields,
        NorrorelMenuItemCollection? contextMenuItems = null,
        IManageGridControlEmptyStates? emptyStatesManager = null)
    {
        // The selection collection, fixed filter and band collection are created up front, so
        // bindings and the explicit interface getters never start from a null object.
        SelectedItems = new NorrorelObservableCollection<T>();
        FixedFilter = new NorrorelFilter<T>();
        // BusyStatus receives this context and is exposed through a get-only property, so it stays
        // the same instance for the context's whole life.
        BusyStatus = new BusyStatus(this);
        GridBands = new NorrorelObservableCollection<NorrorelGridBand>();

        // A null field collection becomes an empty one, which lets every AddField method call
        // GridFields.Add without a null check until Dispose sets GridFields to null.
        GridFields = gridfields ?? [];
        ContextMenuItems = contextMenuItems ?? new NorrorelMenuItemCollection();

        // These expressions capture this rather than the current values, so compiling and invoking
        // one later reads whatever Items, TopItems, BottomItems, FixedFilter or Sequencer holds at
        // that moment. Select depends on this because it evaluates DynamicItems at call time.
        DynamicItems = () => Items;
        DynamicTopItems = () => TopItems;
        DynamicBottomItems = () => BottomItems;
        DynamicFixedFilter = () => FixedFilter;
        DynamicSequencer = () => Sequencer;

        // The defaults favour a full data grid: headers, auto-filter row, grid lines, footer,
        // sorting, search panel, column menu and column filtering on, multi-selection allowed, and
        // the indicator, group panel and footer counts off. ApplyDefaultsForLookUp overrides a
        // subset of these for lookups.
        ImmediateUpdateRowPosition = false;
        ShowColumnHeaders = true;
        ShowAutoFilterRow = true;
        EnableHideUnhideAutoFilterRow = false;
        ShowIndicator = false;
        ShowGroupPanel = false;
        ShowGridLines = true;
        ShowFooter = true;
        ShowSelectedOnFooter = false;
        ShowTotalOnFooter = false;
        IsMultiSelect = true;

        // Alternate and background row colours default to the grid palette entries;
        // ApplyDefaultsForLookUp sets AlternateRowColor to NorrorelColor.None for a simple lookup.
        AlternateRowColor = NorrorelColor.Grid_AlternateRow;
        BackgroundRowColor = NorrorelColor.Grid_RowBackground;

        HighlightItemOnHover = false;

        DisableConditionalFormatting = false;
        AllowSorting = true;
        AllowSearchPanel = true;
        EnableColumnMenu = true;
        AllowColumnFiltering = true;

        // With ShowEmptyStates true from the start, whatever EmptyStatesManager ends up set is
        // active without a separate opt-in.
        ShowEmptyStates = true;

        AllowCopyColumnTo = true;

        // Row validation stays off until EnableRowValidation is set, and its exception mode
        // defaults to Ignore.
        RowValidationExceptionMode = NorrorelRowValidationExceptionMode.Ignore;

        // Stored as given, including null, which is the case for the main constructor when no
        // manager is passed.
        EmptyStatesManager = emptyStatesManager;

        // Every context gets the helper's default automation id; callers that need distinct ids
        // for several grids on one screen assign AutomationId afterwards.
        AutomationId = AutomationIdHelper.GetDefaultAutomationIdForNorrorelGridControl();
        // The watermark brush is built from a fixed hex colour string through ColorConverter and
        // cast to Color, and a new SolidColorBrush is created for each context.
        WatermarkTokenForeground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#9D9D9F"));
    }

    /// <summary>
    /// Reconfigures the grid as a lookup popup. In both modes the auto-filter row, its hide toggle,
    /// the group panel, grid lines, footer, footer totals and immediate row positioning are
    /// switched off, selection becomes single and rows highlight on hover. A simple lookup also
    /// hides column headers and drops the alternate row colour, while a full lookup keeps headers
    /// and the grid's alternate row colour. Flags not named here, such as ShowSelectedOnFooter or
    /// AllowSorting, keep their current values.
    /// </summary>
    public void ApplyDefaultsForLookUp(bool simpleLookUp = false)
    {
        ShowColumnHeaders = !simpleLookUp;
        ShowAutoFilterRow = simpleLookUp ? false : false;
        EnableHideUnhideAutoFilterRow = simpleLookUp ? false : false;
        ShowGroupPanel = false;
        ShowGridLines = simpleLookUp ? false : false;
        ShowFooter = false;
        ShowTotalOnFooter = false;
        AlternateRowColor = simpleLookUp ? NorrorelColor.None : NorrorelColor.Grid_AlternateRow;
        ImmediateUpdateRowPosition = simpleLookUp ? false : false;
        IsMultiSelect = false;
        HighlightItemOnHover = true;
    }
    
    /// <summary>
    /// Main row source; the null! initialiser only satisfies nullability analysis, so Items is null
    /// until a caller assigns it. DynamicItems reads it lazily.
    /// </summary>
    public IEnumerable<T> Items { get; set; } = null!;
    /// <summary>
    /// Expression form of the row source, by default () =&gt; Items. The explicit interface member
    /// rebuilds it with a different delegate type, and Select compiles it on every call.
    /// </summary>
    public Expression<Func<IEnumerable<T>>> DynamicItems { get; set; } = null!;

    /// <summary>
    /// Rows pinned above and below the main rows; both are null until assigned and are read through
    /// DynamicTopItems and DynamicBottomItems.
    /// </summary>
    public IList<T> TopItems { get; set; } = null!;
    public IList<T> BottomItems { get; set; } = null!;
    public Expression<Func<IList<T>>> DynamicTopItems { get; set; } = null!;
    public Expression<Func<IList<T>>> DynamicBottomItems { get; set; } = null!;

    /// <summary>
    /// SelectedItem and CurrentItem use default!, so for reference types both start as null.
    /// ResetSelectedItem puts SelectedItem back to that value.
    /// </summary>
    public T SelectedItem { get; set; } = default!;
    public T CurrentItem { get; set; } = default!;
    /// <summary>
    /// Multi-selection list, replaced with a fresh collection in the constructor; the explicit
    /// interface setter replaces the instance rather than filling the existing one.
    /// </summary>
    public NorrorelObservableCollection<T> SelectedItems { get; set; } = null!;

    /// <summary>
    /// Typed callbacks that callers assign; the grid reaches them through the explicit interface
    /// wrappers, which cast from object and treat a missing callback as a completed task.
    /// </summary>
    public Func<T, Task>? SelectedItemChanged { get; set; }
    public Func<IList<T>, Task>? SelectedItemsChanged { get; set; }
    public Func<T, Task>? RowDoubleClicked { get; set; }

    /// <summary>
    /// Returns an optional decoration for a row's scrollbar marker; a null callback or a null
    /// result means no decoration for that row.
    /// </summary>
    public Func<T, NorrorelGridScrollbarDecoration?>? OnScrollbarDecorating { get; set; }

    public bool IsDragging { get; set; }
    /// <summary>
    /// ItemsStartDrag and CanDragItems are optional; when CanDragItems is unset, the interface
    /// wrapper answers true, so dragging is allowed by default.
    /// </summary>
    public Func<Task>? ItemsStartDrag { get; set; }
    public Func<Task<bool>>? CanDragItems { get; set; }
    /// <summary>
    /// The drop handlers receive the dragged objects, the target row cast to T, the target mode and
    /// the source context. For ItemsDropping, a missing handler counts as accepting the drop.
    /// </summary>
    public Func<IList<object>, T, DragDropTargetMode, object, bool, Task<bool>>? ItemsDropping { get; set; }
    public Func<IList<object>, T, DragDropTargetMode, INorrorelGridContext, Task>? ItemsDropped { get; set; }
    public Func<IList<object>, T, DragDropTargetMode, INorrorelGridContext, Task>? ItemsAfterDropped { get; set; }
    public bool DragDropRelocationHandledByGridControl { get; set; }

    public bool ShowAutoFilterRow { get; set; }
    public bool EnableHideUnhideAutoFilterRow { get; set; }

    public bool ImmediateUpdateRowPosition { get; set; }

    public bool ShowColumnHeaders { get; set; }

    public IControlUserSetting? UserSettings { get; set; }
    /// <summary>
    /// Ordered column definitions that every AddField method appends to. It is non-null from
    /// construction until Dispose, which clears each field's handlers and then sets it to null.
    /// </summary>
    public NorrorelGridFieldCollection GridFields { get; set; } = null!;
    public NorrorelObservableCollection<NorrorelGridBand> GridBands { get; set; } = null!;

    public NorrorelGridField? SelectedColumn { get; set; }

    public NorrorelMenuItemCollection? ContextMenuItems { get; set; }
    public bool SearchVisible { get; set; }
    public bool AllowSearchPanel { get; set; }

    public bool EnableCascadeUpdateScrolling { get; set; }

    /// <summary>
    /// Static filter instance created empty in the constructor. DynamicFixedFilter returns it
    /// lazily unless replaced, and Dispose clears DynamicFixedFilter but not this instance.
    /// </summary>
    public NorrorelFilter<T> FixedFilter { get; set; } = null!;
    public Expression<Func<INorrorelFilter>>? DynamicFixedFilter { get; set; }
    public Expression<Func<List<object>>>? DynamicFixedFilterValues { get; set; }
    public INorrorelSequencer? Sequencer { get; set; }
    public Expression<Func<INorrorelSequencer>>? DynamicSequencer { get; set; }
    public bool DisableAllCellDecoration { get; set; }
    public NorrorelGridDragDropMode DragDropMode { get; set; }

    public bool IsUsedInLookupEditGridField { get; set; }

    public bool IsUsedInStandaloneLookupEdit { get; set; }

    // If we have a grid with custom per-column grid layouts, we need a separate setting for the enclosing lookupedit popup.
    public IControlUserSetting? UserSettingsForLookupEdit { get; set; }

    /// <summary>
    /// Get-only, so the BusyStatus created with this context cannot be swapped out.
    /// </summary>
    public BusyStatus BusyStatus { get; }

    public int TopRowIndex { get; set; }

    public bool ShowGroupPanel { get; set; }
    public bool ShowCheckBoxes { get; set; }
    public string? CheckboxFieldName { get; set; }
    public Func<object, Task>? NodeCheckHandler { get; set; }

    /// <summary>
    /// If true, selecting a checkbox selects or deselects all children
    /// If false, only the node itself is selected
    /// </summary>
    public bool CheckBoxRecurseSelection { get; set; }

    public bool ShowGridLines { get; set; }
    public bool HideTreeLines { get; set; }
    public bool ShowIndicator { get; set; }
    public bool ShowFooter { get; set; }
    public bool ShowSelectedOnFooter { get; set; }
    public bool ShowTotalOnFooter { get; set; }
    public bool ShowEditorButtonsAlways { get; set; }
    public NorrorelColor AlternateRowColor { get; set; }
    public NorrorelColor BackgroundRowColor { get; set; }
    public bool IsMultiSelect { get; set; }

    public NorrorelTranslateToken WatermarkToken { get; set; }
    public Brush? WatermarkTokenForeground { get; set; }

    public string? LookupDisplayMember { get; set; }
    public string? LookupValueMember { get; set; }
    public bool HideLookupEditValueWhenNoPermission { get; set; }

    /// <summary>
    /// Stores the selected member's property path as the lookup value member, and returns this so
    /// calls can be chained. A null expression stores null because of the null-conditional call.
    /// </summary>
    public NorrorelGridContext<T> WithLookupValueMember(Expression<Func<T, object>> member)
    {
        LookupValueMember = member?.PropertyPath();
        return this;
    }

    /// <summary>
    /// String form used through the interface, which stores the name as given with no validation
    /// against T.
    /// </summary>
    INorrorelGridContext INorrorelGridContext.WithLookupValueMember(string m)
    {
        LookupValueMember = m;
        return this;
    }

    /// <summary>
    /// Same pattern as WithLookupValueMember, but for the member whose text the lookup displays.
    /// </summary>
    public NorrorelGridContext<T> WithLookupDisplayMember(Expression<Func<T, object>> member)
    {
        LookupDisplayMember = member?.PropertyPath();
        return this;
    }

    INorrorelGridContext INorrorelGridContext.WithLookupDisplayMember(string m)
    {
        LookupDisplayMember = m;
        return this;
    }

    public Func<IList>? VisibleItems { get; set; }
    public NorrorelSortedFields? SortedFields { get; set; }
    public bool DisableConditionalFormatting { get; set; }
    public bool AllowSorting { get; set; }
    public NorrorelGridSortEqualValueTieBreaker GridSortEqualValueTieBreaker { get; set; }

    public bool AllowCopyColumnTo { get; set; }


    #region Manual implementation of INorrorelGridContext

    // Because this class should implement INorrorelGridContext because of field bindings,
    // we need to perform a manual mapping of those properties to an auto-implementation

    object INorrorelGridContext.SelectedItem
    {
        // Bridges the object-typed interface to the typed property. Reads return SelectedItem
        // boxed, and writes cast the incoming object to T, so passing an object of another type
        // throws InvalidCastException.
        get => SelectedItem!;
        set => SelectedItem = (T)(value ?? default!);
    }

    object INorrorelGridContext.CurrentItem
    {
        // Same bridge as SelectedItem, applied to the row the grid currently has focus on.
        get => CurrentItem!;
        set => CurrentItem = (T)(value ?? default!);
    }

    IList? INorrorelGridContext.Items
    {
        // Exposes Items only when it already is an IList; a sequence that does not implement
        // IList, such as a deferred LINQ query, reads back as null here even though Items is set.
        get => Items as IList;
        // Writes go through ConvertTo with IList<T>/List<T> type arguments, so the typed Items is
        // assigned from the converted result, not from the incoming list object itself.
        set => Items = value!.ConvertTo<IList<T>, List<T>, T>();
    }

    Expression<Func<IEnumerable>>? INorrorelGridContext.DynamicItems
    {
        // Rebuilds the stored lambda with the same body and no parameters under the non-generic
        // delegate type. This works because IEnumerable<T> is assignable to IEnumerable, and it
        // needs DynamicItems to be non-null, which stops being true after Dispose.
        get => Expression.Lambda<Func<IEnumerable>>(DynamicItems!.Body, DynamicItems.Parameters);
        // The reverse rebuild requires the incoming body's type to be assignable to
        // IEnumerable<T>, otherwise Expression.Lambda throws ArgumentException. A body typed only
        // as IEnumerable cannot be stored this way.
        set => DynamicItems = Expression.Lambda<Func<IEnumerable<T>>>(value!.Body, value.Parameters);
    }


    IList? INorrorelGridContext.TopItems
    {
        // Top rows follow the same IList bridge as Items: readable only if the typed list is also
        // a non-generic IList, and written through ConvertTo.
        get => TopItems as IList;
        set => TopItems = value!.ConvertTo<IList<T>, List<T>, T>();
    }

    Expression<Func<IEnumerable>>? INorrorelGridContext.DynamicTopItems
    {
        // The read re-types IList<T> as IEnumerable, and the write needs a body assignable to
        // IList<T>, not merely to IEnumerable<T>.
        get => Expression.Lambda<Func<IEnumerable>>(DynamicTopItems!.Body, DynamicTopItems.Parameters);
        set => DynamicTopItems = Expression.Lambda<Func<IList<T>>>(value!.Body, value.Parameters);
    }

    Expression<Func<IEnumerable>> INorrorelGridContext.DynamicBottomItems
    {
        // Bottom rows mirror the top-row bridge, including the requirement that a written body be
        // assignable to IList<T>.
        get => Expression.Lambda<Func<IEnumerable>>(DynamicBottomItems!.Body, DynamicBottomItems.Parameters);
        set => DynamicBottomItems = Expression.Lambda<Func<IList<T>>>(value.Body, value.Parameters);
    }

    IList? INorrorelGridContext.SelectedItems
    {
        // NorrorelObservableCollection<T> is returned directly as IList, so the grid works on the
        // same instance that typed code sees.
        get => SelectedItems;
        // Writes replace SelectedItems with the ConvertTo result instead of updating the existing
        // collection, so anything holding the old instance no longer sees selection changes.
        set => SelectedItems = value!.ConvertTo<NorrorelObservableCollection<T>, NorrorelObservableCollection<T>, T>();
    }

    /// <summary>
    /// Each read of this member builds a new lambda that looks up SelectedItemChanged only when
    /// invoked, so a handler assigned later still takes effect through a wrapper obtained earlier.
    /// </summary>
    Func<object, Task>? INorrorelGridContext.SelectedItemChanged => async o =>
    {
        // A null argument is forwarded only when T can be null. For T = string, default(T) == null
        // holds, so null is passed on; for T = int, the boxed 0 is not null, so a null argument is
        // skipped instead of failing the cast to int.
        if (o != null || default(T) == null)
        {
            // With no handler set, the wrapper awaits an already completed task and does nothing.
            await (SelectedItemChanged?.Invoke((T)o!) ?? Task.FromResult(true));
        }
    };

    Func<IEnumerable, Task>? INorrorelGridContext.SelectedItemsChanged => async o =>
    {
        // The non-generic sequence goes through ConvertTo into a List<T> shape before the typed
        // handler sees it; the handler is never given the grid's original collection object.
        await (SelectedItemsChanged?.Invoke(o!.ConvertTo<IList<T>, List<T>, T>()) ?? Task.FromResult(true));
    };

    /// <summary>
    /// Uses the same null rule as SelectedItemChanged: null is passed on only when T allows null.
    /// </summary>
    Func<object, Task>? INorrorelGridContext.RowDoubleClicked => async o =>
    {
        if (o != null || default(T) == null)
        {
            await (RowDoubleClicked?.Invoke((T)o!) ?? Task.FromResult(true));
        }
    };

    /// <summary>
    /// Returns null, meaning no scrollbar decoration, when the row is null and T cannot hold null,
    /// or when no OnScrollbarDecorating callback is set.
    /// </summary>
    Func<object, NorrorelGridScrollbarDecoration?>? INorrorelGridContext.OnScrollbarDecorating => o =>
    {
        if (o != null || default(T) == null)
        {
            return OnScrollbarDecorating?.Invoke((T)o!);
        }
        else
        {
            return null;
        }
    };

    /// <summary>
    /// FixedFilter and Sequencer are exposed read-only through the interface; changing them goes
    /// through the typed properties.
    /// </summary>
    INorrorelFilter? INorrorelGridContext.FixedFilter => FixedFilter;
    INorrorelSequencer? INorrorelGridContext.Sequencer => Sequencer;

    /// <summary>
    /// Looks a field up by an expression over another type T1. GridFields?. makes the result null
    /// once Dispose has cleared the collection.
    /// </summary>
    NorrorelGridField? INorrorelGridContext.GetField<T1>(Expression<Func<T1, object>> fieldBindingPath) =>
        GridFields?.GetField<T1>(fieldBindingPath);

    #endregion


    public Func<string, Task>? SearchTextChanged { get; set; }

    /// <summary>
    /// Typed lookup by binding expression, delegated to the field collection; it is null after
    /// Dispose for the same reason.
    /// </summary>
    public NorrorelGridField? GetField(
        Expression<Func<T, object>> fieldBindingPath) =>
        GridFields?.GetField(fieldBindingPath);


    /// <summary>
    /// Awaits the typed start-drag callback, or a completed task when none is set.
    /// </summary>
    Func<Task>? INorrorelGridContext.ItemsStartDrag => async () =>
    {
        await (ItemsStartDrag?.Invoke() ?? Task.CompletedTask);
    };

    /// <summary>
    /// When no CanDragItems callback is set, this answers true, so any grid using this context lets
    /// rows be dragged.
    /// </summary>
    Func<Task<bool>>? INorrorelGridContext.CanDragItems => async () =>
    {
        return await (CanDragItems?.Invoke() ?? Task.FromResult(true));
    };

    /// <summary>
    /// The target row arrives as object and is cast to T before the typed handler runs, so a parent
    /// node of another type throws InvalidCastException. Without a handler, the drop is accepted.
    /// </summary>
    Func<IList<object>, object, DragDropTargetMode, object, bool, Task<bool>>? INorrorelGridContext.ItemsDropping =>
        async (items, parentnode, mode, sourceDataContext, isSelfOriginated) =>
        {
            return await (ItemsDropping?.Invoke(items, (T)parentnode, mode, sourceDataContext, isSelfOriginated) ??
                          Task.FromResult(true));
        };

    /// <summary>
    /// Dropped and after-dropped notifications use the same cast of the target row to T, and
    /// complete at once when unset.
    /// </summary>
    Func<IList<object>, object, DragDropTargetMode, INorrorelGridContext, Task>? INorrorelGridContext.ItemsDropped =>
        async (items, parentnode, mode, ctx) =>
        {
            await (ItemsDropped?.Invoke(items, (T)parentnode, mode, ctx) ?? Task.FromResult(true));
        };

    Func<IList<object>, object, DragDropTargetMode, INorrorelGridContext, Task>? INorrorelGridContext.ItemsAfterDropped =>
        async (items, parentnode, mode, ctx) =>
        {
            await (ItemsAfterDropped?.Invoke(items, (T)parentnode, mode, ctx) ?? Task.FromResult(true));
        };


    /// <summary>
    /// Nests a child grid under each row. The child is flagged as a sub-context with its
    /// auto-filter row and toggle switched off, and the path selected by itemsBindingPath tells the
    /// grid which row collection feeds it. One sub-context is held at a time, so a second call
    /// replaces the first, and Dispose disposes it.
    /// </summary>
    public void AddSubContext<TSub>(
        NorrorelGridContext<TSub> gridcontext,
        Expression<Func<T, IEnumerable>> itemsBindingPath)
    {
        gridcontext.IsSubContext = true;

        gridcontext.ShowAutoFilterRow = false;
        gridcontext.EnableHideUnhideAutoFilterRow = false;

        // SubContext and SubItemsBindingPath have private setters, so this method and Dispose are
        // the only ways to change them.
        SubContext = gridcontext;
        SubItemsBindingPath = itemsBindingPath.PropertyPath();
    }


    public string? SubItemsBindingPath { get; private set; }
    public INorrorelGridContext? SubContext { get; private set; }
    public bool IsSubContext { get; set; }
    public bool IsHierarchical { get; set; }

    /// <summary>
    /// Looks a row up by its id among the current DynamicItems. For rows with ids 3 and 7,
    /// Select(7) selects the row with id 7, while Select(9) or a non-IHasId row resets SelectedItem
    /// to default. Two rows with id 7 make SingleOrDefault throw InvalidOperationException.
    /// </summary>
    public void Select(int id)
    {
        // The expression is compiled on every call, so Select always reads the current row source.
        // A null DynamicItems or a null sequence falls through the null-conditional chain and
        // leaves SelectedItem at default.
        SelectedItem = DynamicItems?.Compile()()
            ?.AsEnumerable().Cast<object>()
            .SingleOrDefault(x =>
                (x is IHasId o && o.Id == id)
            ) is T f
            ? f
            : default!;
    }

    /// <summary>
    /// These delegate slots start as no-op lambdas so callers can invoke them before a grid control
    /// is attached. Several are replaced by AttachDelegatedMethods, while ExpandAllNodes and
    /// CollapseAllNodes are set to null by Dispose.
    /// </summary>
    public Action? ClearFilters { get; set; } = () => { };

    public Action? ExpandAllNodes { get; set; } = () => { };

    public Action<object>? ExpandHierarchicalNodes { get; set; } = _ => { };

    public Action? CollapseAllNodes { get; set; } = () => { };

    public Action? RestoreNodeState { get; set; } = () => { };

    public Action? SaveNodeState { get; set; } = () => { };

    public ICommand? SelectFromListCommand { get; set; }

    public bool SynchronizeSingleSelectFromListWithLookupSelectedItem { get; set; }

    /// <summary>
    /// Starts as a no-op; Dispose invokes it before replacing it with a fresh no-op, so a second
    /// Dispose never saves settings twice.
    /// </summary>
    public Action? SaveUserSettings { get; set; } = () => { };

    public Action? ClearUserSorting { get; set; } = () => { };

    /// <summary>
    /// Brackets a data change with the attached grid's begin and end update calls. The finally
    /// block ensures the end call runs even when dataUpdate throws. Before AttachDelegatedMethods
    /// or after DetachDelegatedMethods both hooks are null, so dataUpdate runs unbracketed.
    /// </summary>
    public void DoDataUpdate(Action dataUpdate)
    {
        try
        {
            _beginDataUpdate?.Invoke();
            dataUpdate();
        }
        finally
        {
            _endDataUpdate?.Invoke();
        }
    }


    /// <summary>
    /// Defaults to true; the context only stores it, and whatever reads it decides how the
    /// sequencer and cleared sorting interact.
    /// </summary>
    public bool ForceSequencerOnSortingCleared { get; set; } = true;

    public Action? Focus { get; set; } = () => { };
    public Action? ForceGridFieldChange { get; set; } = () => { };
    public Action? ScrollSelectedItemIntoView { get; set; } = () => { };


    /// <summary>
    ///     When the contents are bound to a smart list, highlighting of the grid can have a severe impact on performance when
    ///     true
    /// </summary>
    public bool HighlightItemOnHover { get; set; }

    public bool EnableCustomRowColoring { get; set; }

    public bool AllowBandMultiRow { get; set; }
    public bool AddBandSeparator { get; set; }


    public bool EnableRowValidation { get; set; }
    public NorrorelRowValidationExceptionMode RowValidationExceptionMode { get; set; }
    public Func<object, Task<(bool IsValid, string Message)>>? ValidateRow { get; set; }

    /// <summary>
    /// Returns the typed validator's result, or (false, null) when no ValidateRow is set, so an
    /// unset validator reports every row as invalid with no message.
    /// </summary>
    Func<object, Task<(bool IsValid, string Message)>>? INorrorelGridContext.ValidateRow => async o =>
    {
        return await (ValidateRow?.Invoke(o) ??
                      Task.FromResult<(bool IsValid, string Message)>((false, null!)));
    };

    public INorrorelGridSortHandler? CustomSortHandler { get; set; }

    /// <summary>
    /// Entities blocked by security are hidden unless a caller sets this to false; system entities
    /// are shown unless HideSystemEntities is set.
    /// </summary>
    public bool HideEntitiesBlockedBySecurity { get; set; } = true;

    public bool HideSystemEntities { get; set; }

    /// <summary>
    ///     Replaces the original columns field path with a new one, if original path exists.
    /// </summary>
    /// <returns>false if original field path doesn't exists.</returns>
    public bool ReplaceFieldBindingPath(
        Expression<Func<T, object>> originalfieldBindingPath,
        Expression<Func<T, object>> newfieldBindingPath)
    {
        // Both selectors are turned into path strings first, so the match is by text, not by
        // expression identity.
        var oldpath = originalfieldBindingPath.PropertyPath();
        var newpath = newfieldBindingPath.PropertyPath();

        // A field whose override already equals the old path wins over one whose original path
        // matches, so replacements chain. For a column bound to Name, replacing Name with
        // DisplayName sets the override, and a later call replacing DisplayName with FullName
        // finds it through that override.
        var col
            = GridFields.FirstOrDefault(x => x.FieldOverrideBindingPath == oldpath) ??
              GridFields.FirstOrDefault(x => x.FieldBindingPath == oldpath);


        if (col == null)
        {
            return false;
        }

        // Only the override path changes; FieldBindingPath keeps the original, which is what the
        // second lookup above matches against.
        col.FieldOverrideBindingPath = newpath;
        return true;
    }


    /// <summary>
    /// Chooses the column kind from T's property of that name. NorrorelImage maps to Image, string
    /// to editable Text or read-only Label, bool to Checkbox, DateTime to Date, double and int to
    /// Numeric, and anything else to Label. The field is then added with the caller's header,
    /// editability and optional position.
    /// </summary>
    public NorrorelGridField AddFieldAutoGenerate(
        NorrorelTranslateToken headerToken,
        string fieldBindingPath,
        bool isEditable = false,
        int? forcePosition = null!)
    {
        // Determine type from class properties
        var type = typeof(T);
        // GetProperty takes a single property name, so a dotted path such as a nested member finds
        // nothing and falls back to a Label column.
        var property = type.GetProperty(fieldBindingPath);
        NorrorelGridFieldType gridFieldType;
        // If we can't determine it, just use a label
        if (property == null)
        {
            gridFieldType = NorrorelGridFieldType.Label;
        }
        else
        {
            // Types are compared exactly: int? or decimal match none of these branches and become
            // Label, as do derived types.
            if (property.PropertyType == typeof(NorrorelImage))
            {
                gridFieldType = NorrorelGridFieldType.Image;
            }
            else if (property.PropertyType == typeof(string))
            {
                // For strings, editability decides the kind: isEditable true gives Text and false
                // gives Label.
                gridFieldType = isEditable ? NorrorelGridFieldType.Text : NorrorelGridFieldType.Label;
            }
            else if (property.PropertyType == typeof(bool))
            {
                gridFieldType = NorrorelGridFieldType.Checkbox;
            }
            else if (property.PropertyType == typeof(DateTime))
            {
                gridFieldType = NorrorelGridFieldType.Date;
            }
            else if (property.PropertyType == typeof(double))
            {
                gridFieldType = NorrorelGridFieldType.Numeric;
            }
            else if (property.PropertyType == typeof(int))
            {
                gridFieldType = NorrorelGridFieldType.Numeric;
            }
            else
            {
                gridFieldType = NorrorelGridFieldType.Label;
            }
        }


        // isEditable is passed to the field for every chosen kind, not only for Text.
        var field = new NorrorelGridField(gridFieldType, headerToken, fieldBindingPath, isEditable);
        // The optional forcePosition is handed to GridFields.Add, which decides where the new
        // field lands.
        GridFields.Add(field, forcePosition);
        return field;
    }

    /// <summary>
    /// Converts the selector to a path and forwards to the string overload.
    /// </summary>
    public NorrorelGridField AddFieldCalculated(NorrorelTranslateToken headerToken,
        Expression<Func<T, object>> fieldPath,
        Func<object, object>? converter,
        int? forcePosition = null!)
        => AddFieldCalculated(headerToken, fieldPath?.PropertyPath<T, object>(), converter, forcePosition);

    /// <summary>
    /// Builds a read-only, non-sortable Calculated column whose cell value is the converter's
    /// result for the bound value.
    /// </summary>
    public NorrorelGridField AddFieldCalculated(NorrorelTranslateToken headerToken,
        string? fieldPath,
        Func<object, object>? converter,
        int? forcePosition = null!)
    {
        var fieldRead = new NorrorelGridField(NorrorelGridFieldType.Calculated,
            headerToken, fieldPath, false)
        {
            IsSortable = false,
            GridCellValueConverter = s => converter?.Invoke(s)!
        };
        GridFields.Add(fieldRead, forcePosition);
        return fieldRead;
    }

    /// <summary>
    /// Adds an invisible, sortable Label column with a null header token, for example to keep a
    /// value available for sorting without showing it.
    /// </summary>
    public NorrorelGridField AddFieldHiddenLabel(Expression<Func<T, object>>? fieldBindingPath)
        => AddFieldHiddenLabel(fieldBindingPath?.PropertyPath());

    public NorrorelGridField AddFieldHiddenLabel(string fieldPath)
    {
        // Hidden fields use NullToken as header and are appended with no forcePosition.
        var fieldRead = new NorrorelGridField(NorrorelGridFieldType.Label,
            NorrorelTranslateToken.NullToken, fieldPath, false)
        {
            IsHiddenColumn = true, IsSortable = true,
        };
        GridFields.Add(fieldRead);
        return fieldRead;
    }

    /// <summary>
    /// Hidden numeric column with zero decimals, otherwise built like the hidden label.
    /// </summary>
    public NorrorelGridField AddFieldHiddenNumeric(Expression<Func<T, object>>? fieldBindingPath)
        => AddFieldHiddenNumeric(fieldBindingPath?.PropertyPath());

    public NorrorelGridField AddFieldHiddenNumeric(string fieldPath)
    {
        // NumberOfDecimals 0 is fixed here, and the column is hidden, sortable and not editable.
        var fieldRead = new NorrorelGridField(NorrorelGridFieldType.Numeric,
            NorrorelTranslateToken.NullToken, fieldPath, false)
        {
            NumberOfDecimals = 0, IsHiddenColumn = true, IsSortable = true,
        };
        GridFields.Add(fieldRead);
        return fieldRead;
    }


    /// <summary>
    /// Image column whose header is an image rather than a token; both selectors become paths for
    /// the string overload.
    /// </summary>
    public NorrorelGridField AddFieldImage(NorrorelImage headerimage,
        Expression<Func<T, object>> imageBindingPath,
        Expression<Func<T, object>>? toolTipBindingPath = null!,
        int? forcePosition = null!)
        => AddFieldImage(headerimage,
            imageBindingPath?.PropertyPath(),
            toolTipBindingPath?.PropertyPath(),
            forcePosition);

    public NorrorelGridField AddFieldImage(NorrorelImage headerimage,
        string? imageBindingPath,
        string? toolTipBindingPath = null!,
        int? forcePosition = null!)
    {
        // Header image columns are centred and fixed at 40 pixels wide, with a null header token
        // and no editing.
        var fieldImage = new NorrorelGridField(NorrorelGridFieldType.Image,
            NorrorelTranslateToken.NullToken, imageBindingPath, false)
        {
            HeaderImage = headerimage, TooltipBindingPath = toolTipBindingPath,
            HorizontalAlignment = NorrorelGridFieldAlignment.Center, WidthInPixels = 40
        };

        GridFields.Add(fieldImage, forcePosition);
        return fieldImage;
    }

    /// <summary>
    /// Token-headed image column whose image and tooltip come from mapping delegates applied to the
    /// bound value; it forwards positionally to the core overload.
    /// </summary>
    public NorrorelGridField AddFieldImage(NorrorelTranslateToken headerToken,
        Expression<Func<T, object>> fieldBindingPath,
        Func<object, NorrorelImage> imageMapper,
        Func<object, string> tooltipMapper,
        Expression<Func<T, object>>? toolTipBindingPath = null!,
        int? forcePosition = null!)
        => AddFieldImage(headerToken,
            fieldBindingPath?.PropertyPath(),
            toolTipBindingPath?.PropertyPath(),
            forcePosition, imageMapper, tooltipMapper);

    /// <summary>
    /// Token-headed image column with an optional tooltip path and no mappers or converter.
    /// </summary>
    public NorrorelGridField AddFieldImage(NorrorelTranslateToken headerToken,
        Expression<Func<T, object>> fieldBindingPath,
        Expression<Func<T, object>>? toolTipBindingPath = null!,
        int? forcePosition = null!)
        => AddFieldImage(headerToken,
            fieldBindingPath?.PropertyPath(),
            toolTipBindingPath?.PropertyPath(),
            forcePosition);

    /// <summary>
    /// The tooltip selector returns a translate token, so its path is extended with
    /// .TokenTranslatedValue to bind the translated text. For a tooltip path P the field binds
    /// P.TokenTranslatedValue.
    /// </summary>
    public NorrorelGridField AddFieldImage(NorrorelTranslateToken headerToken,
        Expression<Func<T, object>> fieldBindingPath,
        Expression<Func<T, NorrorelTranslateToken>> toolTipBindingPath,
        int? forcePosition = null!)
        => AddFieldImage(headerToken,
            fieldBindingPath?.PropertyPath(),
            toolTipBindingPath?.PropertyPath() + ".TokenTranslatedValue",
            forcePosition);

    /// <summary>
    /// Same tooltip extension, but the image comes from a custom IValueConverter and no position is
    /// forced.
    /// </summary>
    public NorrorelGridField AddFieldImage(NorrorelTranslateToken headerToken,
        Expression<Func<T, object>> fieldBindingPath,
        Expression<Func<T, NorrorelTranslateToken>> toolTipBindingPath,
        IValueConverter customImageConverter)
        => AddFieldImage(headerToken,
            fieldBindingPath?.PropertyPath(),
            toolTipBindingPath?.PropertyPath() + ".TokenTranslatedValue",
            null, null, null, customImageConverter);

    /// <summary>
    /// Core token-headed image builder: centred and read-only, carrying whichever tooltip path,
    /// mappers and converter the calling overload supplied, with unused ones left null.
    /// </summary>
    public NorrorelGridField AddFieldImage(NorrorelTranslateToken headerToken,
        string? fieldBindingPath,
        string? toolTipBindingPath = null!,
        int? forcePosition = null!,
        Func<object, NorrorelImage>? imageMapper = null,
        Func<object, string>? tooltipMapper = null,
        IValueConverter? customImageConverter = null)

    {
        var fieldImage = new NorrorelGridField(NorrorelGridFieldType.Image,
            headerToken, fieldBindingPath, false)
        {
            TooltipBindingPath = toolTipBindingPath,
            HorizontalAlignment = NorrorelGridFieldAlignment.Center,
            ImageMapper = imageMapper, TooltipMapper = tooltipMapper,
            CustomImageConverter = customImageConverter
        };

        GridFields.Add(fieldImage, forcePosition);
        return fieldImage;
    }


    /// <summary>
    /// Key-based image column; it forwards to the key core overload, which has no mapper or
    /// converter support.
    /// </summary>
    public NorrorelGridField AddFieldImage(NorrorelGridFieldKey gridKey,
        Expression<Func<T, object>> fieldBindingPath,
        Expression<Func<T, object>>? toolTipBindingPath = null!,
        int? forcePosition = null!)
        => AddFieldImage(gridKey,
            fieldBindingPath?.PropertyPath(),
            toolTipBindingPath?.PropertyPath(),
            forcePosition);

    /// <summary>
    /// Key-based variant whose tooltip is a translate token, extended with .TokenTranslatedValue as
    /// in the token-headed overload.
    /// </summary>
    public NorrorelGridField AddFieldImage(NorrorelGridFieldKey gridKey,
        Expression<Func<T, object>> fieldBindingPath,
        Expression<Func<T, NorrorelTranslateToken>> toolTipBindingPath,
        int? forcePosition = null!)
        => AddFieldImage(gridKey,
            fieldBindingPath?.PropertyPath(),
            toolTipBindingPath?.PropertyPath() + ".TokenTranslatedValue",
            forcePosition);

    /// <summary>
    /// Key-identified image column that is centred and read-only and carries only a tooltip path.
    /// </summary>
    public NorrorelGridField AddFieldImage(NorrorelGridFieldKey gridKey,
        string? fieldBindingPath,
        string? toolTipBindingPath = null!,
        int? forcePosition = null!)
    {
        var fieldImage = new NorrorelGridField(NorrorelGridFieldType.Image,
            gridKey, fieldBindingPath, false)
        {
            TooltipBindingPath = toolTipBindingPath,
            HorizontalAlignment = NorrorelGridFieldAlignment.Center
        };

        GridFields.Add(fieldImage, forcePosition);
        return fieldImage;
    }

    /// <summary>
    /// Label bound to a string with a rich-text style applied; WithIsLabelTextBound(true) marks the
    /// label text itself as bound, which the token overload below does not set.
    /// </summary>
    public NorrorelGridField AddFieldLabelRichText(NorrorelTranslateToken headerToken,
        Expression<Func<T, string>> fieldBindingPath,
        NorrorelTextStyle richTextStyle,
        int? forcePosition = null!)
        => AddFieldLabel(headerToken,
            fieldBindingPath?.PropertyPath(),
            forcePosition)
            .WithApplyRichTextStyle(richTextStyle)
            .WithIsLabelTextBound(true);

    /// <summary>
    /// Rich-text label over a translate token; only the style is applied.
    /// </summary>
    public NorrorelGridField AddFieldLabelRichText(NorrorelTranslateToken headerToken,
        Expression<Func<T, NorrorelTranslateToken>> fieldBindingPath,
        NorrorelTextStyle richTextStyle,
        int? forcePosition = null!)
        => AddFieldLabel(headerToken,
            fieldBindingPath?.PropertyPath(),
            forcePosition)
            .WithApplyRichTextStyle(richTextStyle);

    /// <summary>
    /// Selector typed to IComparable, forwarded to the string label builder like the object-typed
    /// overload.
    /// </summary>
    public NorrorelGridField AddFieldLabel(NorrorelTranslateToken headerToken,
        Expression<Func<T, IComparable>> fieldBindingPath,
        int? forcePosition = null!)
        => AddFieldLabel(headerToken,
            fieldBindingPath?.PropertyPath(),
            forcePosition);

    public NorrorelGridField AddFieldLabel(NorrorelTranslateToken headerToken,
        Expression<Func<T, object>> fieldBindingPath,
        int? forcePosition = null!)
        => AddFieldLabel(headerToken,
            fieldBindingPath?.PropertyPath(),
            forcePosition);

    /// <summary>
    /// Core label builder: a read-only Label field added at the optional position.
    /// </summary>
    public NorrorelGridField AddFieldLabel(NorrorelTranslateToken headerToken,
        string fieldBindingPath,
        int? forcePosition = null!)
    {
        var fieldText = new NorrorelGridField(NorrorelGridFieldType.Label,
            headerToken, fieldBindingPath, false);
        GridFields.Add(fieldText, forcePosition);
        return fieldText;
    }

    /// <summary>
    /// Key-identified label column, with the selector reduced to a path.
    /// </summary>
    public NorrorelGridField AddFieldLabel(NorrorelGridFieldKey gridFieldKey,
        Expression<Func<T, object>> fieldBindingPath,
        int? forcePosition = null!)
        => AddFieldLabel(gridFieldKey,
            fieldBindingPath?.PropertyPath(),
            forcePosition);

    /// <summary>
    /// Key-identified counterpart of the core label builder.
    /// </summary>
    public NorrorelGridField AddFieldLabel(NorrorelGridFieldKey gridFieldKey,
        string fieldBindingPath,
        int? forcePosition = null!)
    {
        var fieldText = new NorrorelGridField(NorrorelGridFieldType.Label,
            gridFieldKey, fieldBindingPath, false);
        GridFields.Add(fieldText, forcePosition);
        return fieldText;
    }

    /// <summary>
    /// Boolean shown as one of two images: it reuses the checkbox builder with editing off, no edit
    /// handler, no header checkbox and the given true and false images.
    /// </summary>
    public NorrorelGridField AddFieldImageBoolean(NorrorelTranslateToken headerToken,
        Expression<Func<T, object>> fieldBindingPath, NorrorelImage imageTrue,
        NorrorelImage imageFalse,
        int? forcePosition = null!)
        => AddFieldCheckBox(headerToken,
            fieldBindingPath?.PropertyPath(),
            false, null!, false, null!,
            imageTrue, imageFalse, forcePosition);

    /// <summary>
    /// String-path form of the image boolean, with the same fixed checkbox arguments.
    /// </summary>
    public NorrorelGridField AddFieldImageBoolean(NorrorelTranslateToken headerToken,
        string fieldBindingPath, NorrorelImage imageTrue,
        NorrorelImage imageFalse,
        int? forcePosition = null!) =>
        AddFieldCheckBox(headerToken, fieldBindingPath, false, null!, false, null!,
            imageTrue, imageFalse, forcePosition);

    /// <summary>
    /// Checkbox column editable by default, optionally with a header checkbox whose changes go to
    /// checkboxChanged; no custom images are passed.
    /// </summary>
    public NorrorelGridField AddFieldCheckBox(NorrorelTranslateToken headerToken,
        Expression<Func<T, object>> fieldBindingPath, bool isEditable = true,
        Func<RowCellValue, Task> onGridCellUserEdited = null!,
        bool showHeaderCheckbox = false,
        Action<bool> checkboxChanged = null!,
        int? forcePosition = null!)
        => AddFieldCheckBox(headerToken,
            fieldBindingPath?.PropertyPath(),
            isEditable, onGridCellUserEdited, showHeaderCheckbox, checkboxChanged,
            null, null, forcePosition);

    /// <summary>
    /// Core checkbox builder: centred, with one edit handler per cell change.
    /// </summary>
    public NorrorelGridField AddFieldCheckBox(NorrorelTranslateToken headerToken,
        string? fieldBindingPath, bool isEditable = true,
        Func<RowCellValue, Task> onGridCellUserEdited = null!,
        bool showHeaderCheckbox = false,
        Action<bool> checkboxChanged = null!,
        NorrorelImage imageTrue = null!, NorrorelImage imageFalse = null!,
        int? forcePosition = null!)
    {
        var fieldCheckBox = new NorrorelGridField(NorrorelGridFieldType.Checkbox,
            headerToken, fieldBindingPath, isEditable)
        {
            OnGridCellUserEdited = onGridCellUserEdited,
            HorizontalAlignment = NorrorelGridFieldAlignment.Center,
            ShowHeaderCheckBox = showHeaderCheckbox,
            HeaderCheckboxChanged = checkboxChanged,
            CheckboxImageTrue = imageTrue ?? NorrorelImage.Checked,
            CheckboxImageFalse = imageFalse ?? NorrorelImage.Unchecked
        };

        GridFields.Add(fieldCheckBox, forcePosition);
        return fieldCheckBox;
    }

    /// <summary>
    /// Key-identified image boolean; it passes the same fixed arguments to the key checkbox
    /// builder.
    /// </summary>
    public NorrorelGridField AddFieldImageBoolean(NorrorelGridFieldKey gridFieldKey,
        Expression<Func<T, object>> fieldBindingPath, NorrorelImage imageTrue,
        NorrorelImage imageFalse,
        int? forcePosition = null!)
        => AddFieldCheckBox(gridFieldKey,
            fieldBindingPath?.PropertyPath()
            , false, null!, false, null!,
            imageTrue, imageFalse, forcePosition);

    public NorrorelGridField AddFieldImageBoolean(NorrorelGridFieldKey gridFieldKey,
        string fieldBindingPath, NorrorelImage imageTrue,
        NorrorelImage imageFalse,
        int? forcePosition = null!)
        => AddFieldCheckBox(gridFieldKey,
            fieldBindingPath
            , false, null!, false, null!,
            imageTrue, imageFalse, forcePosition);

    /// <summary>
    /// Key-identified checkbox column that forwards to the key core builder without custom images.
    /// </summary>
    public NorrorelGridField AddFieldCheckBox(NorrorelGridFieldKey gridFieldKey,
        Expression<Func<T, object>> fieldBindingPath, bool isEditable = true,
        Func<RowCellValue, Task> onGridCellUserEdited = null!,
        bool showHeaderCheckbox = false,
        Action<bool> checkboxChanged = null!,
        int? forcePosition = null!)
        => AddFieldCheckBox(gridFieldKey,
            fieldBindingPath?.PropertyPath(),
            isEditable, onGridCellUserEdited, showHeaderCheckbox, checkboxChanged,
            null, null, forcePosition);

    /// <summary>
    /// Key core checkbox builder, matching the token version field for field.
    /// </summary>
    public NorrorelGridField AddFieldCheckBox(NorrorelGridFieldKey gridFieldKey,
        string? fieldBindingPath, bool isEditable = true,
        Func<RowCellValue, Task> onGridCellUserEdited = null!,
        bool showHeaderCheckbox = false,
        Action<bool> checkboxChanged = null!,
        NorrorelImage imageTrue = null!, NorrorelImage imageFalse = null!,
        int? forcePosition = null!)
    {
        var fieldCheckBox = new NorrorelGridField(NorrorelGridFieldType.Checkbox,
            gridFieldKey, fieldBindingPath, isEditable)
        {
            OnGridCellUserEdited = onGridCellUserEdited,
            HorizontalAlignment = NorrorelGridFieldAlignment.Center,
            ShowHeaderCheckBox = showHeaderCheckbox,
            HeaderCheckboxChanged = checkboxChanged,
            CheckboxImageTrue = imageTrue ?? NorrorelImage.Checked,
            CheckboxImageFalse = imageFalse ?? NorrorelImage.Unchecked
        };

        GridFields.Add(fieldCheckBox, forcePosition);
        return fieldCheckBox;
    }

    /// <summary>
    /// Checkbox variant whose handler receives a list of edited cells through
    /// OnGridCellsUserEdited. In this overload isEditable and the list handler carry no defaults,
    /// which keeps it apart from the single-cell overload.
    /// </summary>
    public NorrorelGridField AddFieldCheckBox(NorrorelGridFieldKey gridFieldKey,
        Expression<Func<T, object>> fieldBindingPath, bool isEditable,
        Func<List<RowCellValue>, Task> onGridCellsUserEdited,
        bool showHeaderCheckbox = false,
        Action<bool> checkboxChanged = null!,
        NorrorelImage imageTrue = null!, NorrorelImage imageFalse = null!,
        int? forcePosition = null!)
    {
        var fieldCheckBox = new NorrorelGridField(NorrorelGridFieldType.Checkbox,
            gridFieldKey, fieldBindingPath?.PropertyPath(), isEditable)
        {
            OnGridCellsUserEdited = onGridCellsUserEdited,
            HorizontalAlignment = NorrorelGridFieldAlignment.Center,
            ShowHeaderCheckBox = showHeaderCheckbox,
            HeaderCheckboxChanged = checkboxChanged,
            CheckboxImageTrue = imageTrue ?? NorrorelImage.Checked,
            CheckboxImageFalse = imageFalse ?? NorrorelImage.Unchecked
        };

        GridFields.Add(fieldCheckBox, forcePosition);
        return fieldCheckBox;
    }


    /// <summary>
    /// Numeric column whose decimal count comes from a per-row path, with no edit handlers;
    /// overload resolution picks the private builder that takes the decimals path as a string.
    /// </summary>
    public NorrorelGridField AddFieldNumeric(NorrorelTranslateToken headerToken,
        string fieldBindingPath, bool isEditable, string numberOfDecimalsBindingPath)
        => AddFieldNumeric(headerToken, fieldBindingPath, isEditable,
            numberOfDecimalsBindingPath, null!, null!);

    /// <summary>
    /// Expression form of the decimals-path column, with both selectors reduced to paths.
    /// </summary>
    public NorrorelGridField AddFieldNumeric(NorrorelTranslateToken headerToken,
        Expression<Func<T, object>> fieldBindingPath, bool isEditable,
        Expression<Func<T, int?>> numberOfDecimalsBindingPath)
        => AddFieldNumeric(headerToken,
            fieldBindingPath?.PropertyPath(), isEditable,
            numberOfDecimalsBindingPath?.PropertyPath(), null!,
            null!);

    /// <summary>
    /// Single-cell handlers are adapted with ToListHandler into the list-handler shape the
    /// path-based builder stores.
    /// </summary>
    public NorrorelGridField AddFieldNumeric(NorrorelTranslateToken headerToken,
        Expression<Func<T, object>> fieldBindingPath, bool isEditable, Expression<Func<T, int?>> numberOfDecimalsBindingPath,
        Func<RowCellValue, Task> onGridCellUserEdited,
        Func<RowCellValue, Task> onGridCellUserEditing = null!,
        int? forcePosition = null!)
        => AddFieldNumeric(headerToken,
            fieldBindingPath?.PropertyPath(),
            isEditable, numberOfDecimalsBindingPath?.PropertyPath(),
            onGridCellUserEdited?.ToListHandler(),
            onGridCellUserEditing?.ToListHandler(),
            forcePosition);


    /// <summary>
    /// Same column taking list handlers directly, so no adaptation is needed.
    /// </summary>
    public NorrorelGridField AddFieldNumeric(NorrorelTranslateToken headerToken,
        Expression<Func<T, object>> fieldBindingPath, bool isEditable, Expression<Func<T, int?>> numberOfDecimalsBindingPath,
        Func<List<RowCellValue>, Task> onGridCellsUserEdited,
        Func<List<RowCellValue>, Task> onGridCellUserEditing = null!,
        int? forcePosition = null!)
        => AddFieldNumeric(headerToken,
            fieldBindingPath?.PropertyPath(),
            isEditable, numberOfDecimalsBindingPath?.PropertyPath(),
            onGridCellsUserEdited,
            onGridCellUserEditing,
            forcePosition);

    /// <summary>
    /// Private builder for token-headed numeric columns with a per-row decimals path:
    /// right-aligned, not integer-only, storing list handlers for edited and editing.
    /// </summary>
    private NorrorelGridField AddFieldNumeric(NorrorelTranslateToken headerToken,
        string? fieldBindingPath, bool isEditable, string numberOfDecimalsBindingPath,
        Func<List<RowCellValue>, Task> onGridCellsUserEdited = null!,
        Func<List<RowCellValue>, Task> onGridCellUserEditing = null!,
        int? forcePosition = null!)
    {
        var fieldNumeric = new NorrorelGridField(NorrorelGridFieldType.Numeric,
            headerToken, fieldBindingPath,
            isEditable)
        {
            OnGridCellsUserEdited = onGridCellsUserEdited,
            OnGridCellsUserEditing = onGridCellUserEditing,
            IsInteger = false, HorizontalAlignment = NorrorelGridFieldAlignment.Right,
            NumberOfDecimalsBindingPath = numberOfDecimalsBindingPath
        };

        GridFields.Add(fieldNumeric, forcePosition);
        return fieldNumeric;
    }

    /// <summary>
    /// Key-identified decimals-path column with no handlers.
    /// </summary>
    public NorrorelGridField AddFieldNumeric(NorrorelGridFieldKey gridFieldKey,
        Expression<Func<T, object>> fieldBindingPath, bool isEditable,
        Expression<Func<T, int?>> numberOfDecimalsBindingPath)
        => AddFieldNumeric(gridFieldKey,
            fieldBindingPath?.PropertyPath(),
            isEditable, numberOfDecimalsBindingPath?.PropertyPath(),
            null!, null!);

    /// <summary>
    /// Key-identified decimals-path column with single-cell handlers adapted through ToListHandler.
    /// </summary>
    public NorrorelGridField AddFieldNumeric(NorrorelGridFieldKey gridFieldKey,
        Expression<Func<T, object>> fieldBindingPath, bool isEditable, Expression<Func<T, int?>> numberOfDecimalsBindingPath,
        Func<RowCellValue, Task> onGridCellUserEdited,
        Func<RowCellValue, Task> onGridCellUserEditing = null!,
        int? forcePosition = null!)
        => AddFieldNumeric(gridFieldKey,
            fieldBindingPath?.PropertyPath(),
            isEditable, numberOfDecimalsBindingPath?.PropertyPath(),
            onGridCellUserEdited?.ToListHandler(),
            onGridCellUserEditing?.ToListHandler(),
            forcePosition);


    /// <summary>
    /// Key-identified decimals-path column with list handlers passed straight through.
    /// </summary>
    public NorrorelGridField AddFieldNumeric(NorrorelGridFieldKey gridFieldKey,
        Expression<Func<T, object>> fieldBindingPath, bool isEditable, Expression<Func<T, int?>> numberOfDecimalsBindingPath,
        Func<List<RowCellValue>, Task> onGridCellsUserEdited,
        Func<List<RowCellValue>, Task> onGridCellUserEditing = null!,
        int? forcePosition = null!)
        => AddFieldNumeric(gridFieldKey,
            fieldBindingPath?.PropertyPath(),
            isEditable, numberOfDecimalsBindingPath?.PropertyPath(),
            onGridCellsUserEdited,
            onGridCellUserEditing,
            forcePosition);

    /// <summary>
    /// Private key counterpart of the token decimals-path builder.
    /// </summary>
    private NorrorelGridField AddFieldNumeric(NorrorelGridFieldKey gridFieldKey,
        string? fieldBindingPath, bool isEditable, string numberOfDecimalsBindingPath,
        Func<List<RowCellValue>, Task> onGridCellsUserEdited = null!,
        Func<List<RowCellValue>, Task> onGridCellUserEditing = null!,
        int? forcePosition = null!)
    {
        var fieldNumeric = new NorrorelGridField(NorrorelGridFieldType.Numeric,
            gridFieldKey,
            fieldBindingPath, isEditable)
        {
            OnGridCellsUserEdited = onGridCellsUserEdited,
            OnGridCellsUserEditing = onGridCellUserEditing,
            IsInteger = false, HorizontalAlignment = NorrorelGridFieldAlignment.Right,
            NumberOfDecimalsBindingPath = numberOfDecimalsBindingPath
        };

        GridFields.Add(fieldNumeric, forcePosition);
        return fieldNumeric;
    }

    /// <summary>
    /// The (int?)null cast and the typed null handlers steer overload resolution to the
    /// fixed-decimals builder, leaving NumberOfDecimals unset.
    /// </summary>
    public NorrorelGridField AddFieldNumeric(
        NorrorelTranslateToken headerToken,
        Expression<Func<T, object>> fieldBindingPath,
        bool isEditable)
        => AddFieldNumeric(headerToken,
            fieldBindingPath?.PropertyPath(), isEditable, (int?)null,
            (Func<List<RowCellValue>, Task>)null!, (Func<List<RowCellValue>, Task>)null!);

    /// <summary>
    /// isSorting: false builds the column as not sortable.
    /// </summary>
    public NorrorelGridField AddFieldNumeric(
        NorrorelTranslateToken headerToken,
        Expression<Func<T, object>> fieldBindingPath,
        bool isEditable = false,
        int? numberOfDecimals = null,
        int? forcePosition = null!,
        bool isSorting = true)
        => AddFieldNumeric(headerToken,
            fieldBindingPath?.PropertyPath(), isEditable, numberOfDecimals,
            (Func<List<RowCellValue>, Task>)null!, (Func<List<RowCellValue>, Task>)null!,
            forcePosition).WithIsSortable(isSorting);

    /// <summary>
    /// Read-only numeric column whose decimals come from the row. hideIfEmptyColumn says whether
    /// the column may be hidden when every row is empty; false keeps it shown.
    /// </summary>
    public NorrorelGridField AddFieldNumeric(NorrorelTranslateToken headerToken,
        Expression<Func<T, object>> fieldBindingPath, bool? hideIfEmptyColumn,
        Expression<Func<T, int?>> numberOfDecimalsBindingPath)
    {
        // Read-only column with per-row decimals; no handlers are attached.
        var field = AddFieldNumeric(headerToken,
            fieldBindingPath?.PropertyPath(), false,
            numberOfDecimalsBindingPath?.PropertyPath(), null!,
            null!);
        // A null hideIfEmptyColumn is stored as false.
        field.HideIfEmptyColumn = hideIfEmptyColumn ?? false;
        return field;
    }

    /// <summary>
    /// Read-only numeric column with a fixed number of decimals. hideIfEmptyColumn as above.
    /// </summary>
    public NorrorelGridField AddFieldNumeric(NorrorelTranslateToken headerToken,
        Expression<Func<T, object>> fieldBindingPath, bool? hideIfEmptyColumn,
        int? numberOfDecimals)
    {
        // Read-only column with a fixed decimal count, built through the fixed-decimals path.
        var field = AddFieldNumeric(headerToken,
            fieldBindingPath?.PropertyPath(), false, numberOfDecimals,
            (Func<List<RowCellValue>, Task>)null!, (Func<List<RowCellValue>, Task>)null!);
        // Same null-to-false rule as the decimals-path variant.
        field.HideIfEmptyColumn = hideIfEmptyColumn ?? false;
        return field;
    }

    /// <summary>
    /// Fixed-decimals column with single-cell handlers adapted into list handlers.
    /// </summary>
    public NorrorelGridField AddFieldNumeric(
        NorrorelTranslateToken headerToken,
        Expression<Func<T, object>> fieldBindingPath,
        bool isEditable,
        int? numberOfDecimals,
        Func<RowCellValue, Task> onGridCellUserEdited,
        Func<RowCellValue, Task> onGridCellUserEditing = null!,
        int? forcePosition = null!)
        => AddFieldNumeric(headerToken,
            fieldBindingPath?.PropertyPath(),
            isEditable, numberOfDecimals,
            onGridCellUserEdited?.ToListHandler(),
            onGridCellUserEditing?.ToListHandler(),
            forcePosition);

    /// <summary>
    /// String-path entry for a fixed-decimals column; single-cell handlers are adapted before
    /// reaching the private builder.
    /// </summary>
    public NorrorelGridField AddFieldNumeric(
        NorrorelTranslateToken headerToken,
        string? fieldBindingPath,
        bool isEditable = false,
        int? numberOfDecimals = null,
        Func<RowCellValue, Task> onGridCellUserEdited = null!,
        Func<RowCellValue, Task> onGridCellUserEditing = null!,
        int? forcePosition = null!)
        => AddFieldNumeric(headerToken, fieldBindingPath, isEditable, numberOfDecimals,
            onGridCellUserEdited?.ToListHandler(),
            onGridCellUserEditing?.ToListHandler(),
            forcePosition);


    /// <summary>
    /// Fixed-decimals column taking list handlers directly.
    /// </summary>
    public NorrorelGridField AddFieldNumeric(
        NorrorelTranslateToken headerToken,
        Expression<Func<T, object>> fieldBindingPath,
        bool isEditable,
        int? numberOfDecimals,
        Func<List<RowCellValue>, Task> onGridCellsUserEdited,
        Func<List<RowCellValue>, Task> onGridCellsUserEditing = null!,
        int? forcePosition = null!)
        => AddFieldNumeric(headerToken,
            fieldBindingPath?.PropertyPath(),
            isEditable, numberOfDecimals,
            onGridCellsUserEdited,
            onGridCellsUserEditing,
            forcePosition);

    /// <summary>
    /// Private builder for token-headed fixed-decimals columns: right-aligned, not integer-only,
    /// with NumberOfDecimals from the argument, which may be null.
    /// </summary>
    private NorrorelGridField AddFieldNumeric(
        NorrorelTranslateToken headerToken,
        string fieldBindingPath,
        bool isEditable,
        int? numberOfDecimals,
        Func<List<RowCellValue>, Task> onGridCellsUserEdited = null!,
        Func<List<RowCellValue>, Task> onGridCellsUserEditing = null!,
        int? forcePosition = null!)
    {
        var fieldNumeric = new NorrorelGridField(NorrorelGridFieldType.Numeric,
            headerToken, fieldBindingPath,
            isEditable)
        {
            OnGridCellsUserEdited = onGridCellsUserEdited,
            OnGridCellsUserEditing = onGridCellsUserEditing,
            IsInteger = false, HorizontalAlignment = NorrorelGridFieldAlignment.Right,
            NumberOfDecimals = numberOfDecimals
        };

        GridFields.Add(fieldNumeric, forcePosition);
        return fieldNumeric;
    }

    /// <summary>
    /// Key-identified fixed-decimals column, read-only by default with no handlers.
    /// </summary>
    public NorrorelGridField AddFieldNumeric(
                NorrorelGridFieldKey gridFieldKey,
        Expression<Func<T, object>> fieldBindingPath,
        bool isEditable = false,
        int? numberOfDecimals = null)
        => AddFieldNumeric(gridFieldKey,
            fieldBindingPath?.PropertyPath(),
            isEditable, numberOfDecimals,
            null!, null!);

    /// <summary>
    /// Key-identified fixed-decimals column with single-cell handlers adapted into list handlers.
    /// </summary>
    public NorrorelGridField AddFieldNumeric(
        NorrorelGridFieldKey gridFieldKey,
        Expression<Func<T, object>> fieldBindingPath,
        bool isEditable,
        int? numberOfDecimals,
        Func<RowCellValue, Task> onGridCellUserEdited,
        Func<RowCellValue, Task> onGridCellUserEditing = null!,
        int? forcePosition = null!)
        => AddFieldNumeric(gridFieldKey,
            fieldBindingPath?.PropertyPath(),
            isEditable, numberOfDecimals,
            onGridCellUserEdited?.ToListHandler(),
            onGridCellUserEditing?.ToListHandler(),
            forcePosition);


    /// <summary>
    /// Key-identified fixed-decimals column with list handlers.
    /// </summary>
    public NorrorelGridField AddFieldNumeric(
                NorrorelGridFieldKey gridFieldKey,
        Expression<Func<T, object>> fieldBindingPath,
        bool isEditable,
        int? numberOfDecimals,
        Func<List<RowCellValue>, Task> onGridCellsUserEdited,
        Func<List<RowCellValue>, Task> onGridCellsUserEditing = null!,
        int? forcePosition = null!)
        => AddFieldNumeric(gridFieldKey,
            fieldBindingPath?.PropertyPath(),
            isEditable, numberOfDecimals,
            onGridCellsUserEdited,
            onGridCellsUserEditing,
            forcePosition);


    /// <summary>
    /// Private key counterpart of the fixed-decimals builder.
    /// </summary>
    private NorrorelGridField AddFieldNumeric(
        NorrorelGridFieldKey gridFieldKey,
        string fieldBindingPath,
        bool isEditable,
        int? numberOfDecimals,
        Func<List<RowCellValue>, Task> onGridCellsUserEdited = null!,
        Func<List<RowCellValue>, Task> onGridCellsUserEditing = null!,
        int? forcePosition = null!)
    {
        var fieldNumeric = new NorrorelGridField(NorrorelGridFieldType.Numeric,
            gridFieldKey,
            fieldBindingPath, isEditable)
        {
            OnGridCellsUserEdited = onGridCellsUserEdited,
            OnGridCellsUserEditing = onGridCellsUserEditing,
            IsInteger = false, HorizontalAlignment = NorrorelGridFieldAlignment.Right,
            NumberOfDecimals = numberOfDecimals
        };

        GridFields.Add(fieldNumeric, forcePosition);
        return fieldNumeric;
    }

    /// <summary>
    /// Numeric column whose read-only state and decimals both come from row paths; single-cell
    /// handlers are adapted into list handlers.
    /// </summary>
    public NorrorelGridField AddFieldNumeric(NorrorelTranslateToken headerToken,
        Expression<Func<T, object>> fieldBindingPath,
        Expression<Func<T, bool>> isReadOnlyBindingPath,
        Expression<Func<T, int?>> numberOfDecimalsBindingPath,
        Func<RowCellValue, Task> onGridCellUserEdited = null!,
        Func<RowCellValue, Task> onGridCellUserEditing = null!,
        int? forcePosition = null!)
        => AddFieldNumeric(headerToken,
            fieldBindingPath?.PropertyPath(),
            isReadOnlyBindingPath?.PropertyPath(),
            numberOfDecimalsBindingPath?.PropertyPath(),
            onGridCellUserEdited?.ToListHandler(), onGridCellUserEditing?.ToListHandler(),
            forcePosition);

    /// <summary>
    /// Same per-row read-only column, taking list handlers.
    /// </summary>
    public NorrorelGridField AddFieldNumeric(NorrorelTranslateToken headerToken,
        Expression<Func<T, object>> fieldBindingPath,
        Expression<Func<T, bool>> isReadOnlyBindingPath,
        Expression<Func<T, int?>> numberOfDecimalsBindingPath,
        Func<List<RowCellValue>, Task> onGridCellUserEdited = null!,
        Func<List<RowCellValue>, Task> onGridCellUserEditing = null!,
        int? forcePosition = null!)
        => AddFieldNumeric(headerToken,
            fieldBindingPath?.PropertyPath(),
            isReadOnlyBindingPath?.PropertyPath(),
            numberOfDecimalsBindingPath?.PropertyPath(),
            onGridCellUserEdited, onGridCellUserEditing,
            forcePosition);

    /// <summary>
    /// The field is created editable, and IsReadOnlyBindingPath decides per row whether a cell may
    /// actually be edited, so a row whose flag is true stays locked.
    /// </summary>
    public NorrorelGridField AddFieldNumeric(NorrorelTranslateToken headerToken,
        string? fieldBindingPath, string? isReadOnlyPath, string? numberOfDecimalsBindingPath,
        Func<List<RowCellValue>, Task> onGridCellUserEdited = null!,
        Func<List<RowCellValue>, Task> onGridCellUserEditing = null!,
        int? forcePosition = null!)
    {
        var fieldNumeric = new NorrorelGridField(NorrorelGridFieldType.Numeric,
            headerToken, fieldBindingPath,
            true)
        {
            OnGridCellsUserEdited = onGridCellUserEdited,
            OnGridCellsUserEditing = onGridCellUserEditing,
            IsInteger = false, HorizontalAlignment = NorrorelGridFieldAlignment.Right,
            NumberOfDecimalsBindingPath = numberOfDecimalsBindingPath, IsReadOnlyBindingPath = isReadOnlyPath
        };

        GridFields.Add(fieldNumeric, forcePosition);
        return fieldNumeric;
    }


    /// <summary>
    /// Key-identified per-row read-only column with no handlers.
    /// </summary>
    public NorrorelGridField AddFieldNumeric(NorrorelGridFieldKey gridFieldKey,
        Expression<Func<T, object>> fieldBindingPath,
        Expression<Func<T, bool>> isReadOnlyBindingPath,
        Expression<Func<T, int?>> numberOfDecimalsBindingPath) =>
        AddFieldNumeric(gridFieldKey,
            fieldBindingPath?.PropertyPath(),
            isReadOnlyBindingPath?.PropertyPath(),
            numberOfDecimalsBindingPath?.PropertyPath(), null!,
            null!);

    /// <summary>
    /// Key-identified per-row read-only column with single-cell handlers adapted into list
    /// handlers.
    /// </summary>
    public NorrorelGridField AddFieldNumeric(NorrorelGridFieldKey gridFieldKey,
        Expression<Func<T, object>> fieldBindingPath,
        Expression<Func<T, bool>> isReadOnlyBindingPath,
        Expression<Func<T, int?>> numberOfDecimalsBindingPath, Func<RowCellValue, Task> onGridCellUserEdited,
        Func<RowCellValue, Task> onGridCellUserEditing = null!,
        int? forcePosition = null!) =>
        AddFieldNumeric(gridFieldKey,
            fieldBindingPath?.PropertyPath(),
            isReadOnlyBindingPath?.PropertyPath(),
            numberOfDecimalsBindingPath?.PropertyPath(),
            onGridCellUserEdited?.ToListHandler(), onGridCellUserEditing?.ToListHandler(),
            forcePosition);

    /// <summary>
    /// Key-identified per-row read-only column with list handlers.
    /// </summary>
    public NorrorelGridField AddFieldNumeric(NorrorelGridFieldKey gridFieldKey,
        Expression<Func<T, object>> fieldBindingPath,
        Expression<Func<T, bool>> isReadOnlyBindingPath,
        Expression<Func<T, int?>> numberOfDecimalsBindingPath,
        Func<List<RowCellValue>, Task> onGridCellsUserEdited, Func<List<RowCellValue>, Task> onGridCellsUserEditing = null!,
        int? forcePosition = null!)
        => AddFieldNumeric(gridFieldKey,
            fieldBindingPath?.PropertyPath(),
            isReadOnlyBindingPath?.PropertyPath(),
            numberOfDecimalsBindingPath?.PropertyPath(),
            onGridCellsUserEdited, onGridCellsUserEditing,
            forcePosition);

    /// <summary>
    /// Private key builder for per-row read-only numeric columns: created editable, with cell
    /// locking from the read-only path.
    /// </summary>
    private NorrorelGridField AddFieldNumeric(NorrorelGridFieldKey gridFieldKey,
        string? fieldBindingPath, string? isReadOnlyPath, string? numberOfDecimalsBindingPath,
        Func<List<RowCellValue>, Task> onGridCellsUserEdited,
        Func<List<RowCellValue>, Task> onGridCellsUserEditing = null!,
        int? forcePosition = null!)
    {
        var fieldNumeric = new NorrorelGridField(NorrorelGridFieldType.Numeric,
            gridFieldKey,
            fieldBindingPath, true)
        {
            OnGridCellsUserEdited = onGridCellsUserEdited,
            OnGridCellsUserEditing = onGridCellsUserEditing,
            IsInteger = false, HorizontalAlignment = NorrorelGridFieldAlignment.Right,
            NumberOfDecimalsBindingPath = numberOfDecimalsBindingPath, IsReadOnlyBindingPath = isReadOnlyPath
        };

        GridFields.Add(fieldNumeric, forcePosition);
        return fieldNumeric;
    }

    /// <summary>
    /// Integer column; unlike the decimal builders, it stores single-cell handlers directly instead
    /// of adapting them to list handlers.
    /// </summary>
    public NorrorelGridField AddFieldNumericInt(NorrorelTranslateToken headerToken, Expression<Func<T, object>> fieldBindingPath, bool isEditable = false,
        Func<RowCellValue, Task>? onGridCellUserEdited = null!, Func<RowCellValue, Task> onGridCellUserEditing = null!, int? forcePosition = null)
        => AddFieldNumericInt(headerToken, fieldBindingPath?.PropertyPath(), isEditable, onGridCellUserEdited, onGridCellUserEditing, forcePosition);

    public NorrorelGridField AddFieldNumericInt(NorrorelTranslateToken headerToken, string? fieldBindingPath, bool isEditable = false,
        Func<RowCellValue, Task>? onGridCellUserEdited = null!, Func<RowCellValue, Task> onGridCellUserEditing = null!, int? forcePosition = null)
    {
        // IsInteger true and right alignment distinguish this column from the decimal numeric
        // builders.
        var fieldNumeric =
            new NorrorelGridField(NorrorelGridFieldType.Numeric, headerToken, fieldBindingPath, isEditable)
            {
                OnGridCellUserEdited = onGridCellUserEdited,
                OnGridCellUserEditing = onGridCellUserEditing,
                IsInteger = true, HorizontalAlignment = NorrorelGridFieldAlignment.Right
            };

        GridFields.Add(fieldNumeric, forcePosition);
        return fieldNumeric;
    }

    /// <summary>
    /// Key-identified integer column, forwarded with the selector reduced to a path.
    /// </summary>
    public NorrorelGridField AddFieldNumericInt(NorrorelGridFieldKey gridFieldKey, Expression<Func<T, object>> fieldBindingPath, bool isEditable = false,
        Func<RowCellValue, Task> onGridCellUserEdited = null!, Func<RowCellValue, Task> onGridCellUserEditing = null!, int? forcePosition = null)
        => AddFieldNumericInt(gridFieldKey, fieldBindingPath?.PropertyPath(),
            isEditable, onGridCellUserEdited, onGridCellUserEditing, forcePosition);

    public NorrorelGridField AddFieldNumericInt(NorrorelGridFieldKey gridFieldKey, string? fieldBindingPath, bool isEditable = false,
        Func<RowCellValue, Task> onGridCellUserEdited = null!, Func<RowCellValue, Task> onGridCellUserEditing = null!, int? forcePosition = null)
    {
        var fieldNumeric =
            new NorrorelGridField(NorrorelGridFieldType.Numeric, gridFieldKey, fieldBindingPath, isEditable)
            {
                OnGridCellUserEdited = onGridCellUserEdited,
                OnGridCellUserEditing = onGridCellUserEditing,
                IsInteger = true, HorizontalAlignment = NorrorelGridFieldAlignment.Right
            };

        GridFields.Add(fieldNumeric, forcePosition);
        return fieldNumeric;
    }

    /// <summary>
    /// Spin-editor column with optional bounds; a null minValue or maxValue leaves that side
    /// unbounded as far as this field is set up.
    /// </summary>
    public NorrorelGridField AddFieldNumericSpin(NorrorelTranslateToken headerToken, Expression<Func<T, object>> fieldBindingPath, bool isEditable, decimal? minValue, decimal? maxValue,
        Func<RowCellValue, Task> onGridCellUserEdited = null!, Func<RowCellValue, Task> onGridCellUserEditing = null!, int? forcePosition = null!)
        => AddFieldNumericSpin(headerToken, fieldBindingPath?.PropertyPath(), isEditable, minValue, maxValue,
            onGridCellUserEdited, onGridCellUserEditing, forcePosition);

    public NorrorelGridField AddFieldNumericSpin(NorrorelTranslateToken headerToken, string? fieldBindingPath, bool isEditable, decimal? minValue, decimal? maxValue,
        Func<RowCellValue, Task>? onGridCellUserEdited = null!, Func<RowCellValue, Task> onGridCellUserEditing = null!, int? forcePosition = null!)
    {
        // Spin columns always set IsInteger true, regardless of the bounds passed.
        var fieldNumeric =
            new NorrorelGridField(NorrorelGridFieldType.NumericSpin, headerToken, fieldBindingPath, isEditable)
            {
                OnGridCellUserEdited = onGridCellUserEdited,
                OnGridCellUserEditing = onGridCellUserEditing,
                IsInteger = true, // Force integers if spin!!
                HorizontalAlignment = NorrorelGridFieldAlignment.Right,
                MinimumSpinValue = minValue, MaximumSpinValue = maxValue
            };

        GridFields.Add(fieldNumeric, forcePosition);
        return fieldNumeric;
    }

    /// <summary>
    /// Key-identified spin column, forwarded to the key spin builder.
    /// </summary>
    public NorrorelGridField AddFieldNumericSpin(NorrorelGridFieldKey gridFieldKey, Expression<Func<T, object>> fieldBindingPath, bool isEditable, decimal? minValue, decimal? maxValue,
        Func<RowCellValue, Task> onGridCellUserEdited = null!, Func<RowCellValue, Task> onGridCellUserEditing = null!, int? forcePosition = null!)
        => AddFieldNumericSpin(gridFieldKey, fieldBindingPath?.PropertyPath(),
            isEditable, minValue, maxValue, onGridCellUserEdited, onGridCellUserEditing, forcePosition);

    public NorrorelGridField AddFieldNumericSpin(NorrorelGridFieldKey gridFieldKey, string? fieldBindingPath, bool isEditable, decimal? minValue, decimal? maxValue,
        Func<RowCellValue, Task>? onGridCellUserEdited = null!, Func<RowCellValue, Task> onGridCellUserEditing = null!, int? forcePosition = null!)
    {
        var fieldNumeric =
            new NorrorelGridField(NorrorelGridFieldType.NumericSpin, gridFieldKey, fieldBindingPath, isEditable)
            {
                OnGridCellUserEdited = onGridCellUserEdited,
                OnGridCellUserEditing = onGridCellUserEditing,
                IsInteger = true, // Force integers if spin!!
                HorizontalAlignment = NorrorelGridFieldAlignment.Right,
                MinimumSpinValue = minValue, MaximumSpinValue = maxValue
            };

        GridFields.Add(fieldNumeric, forcePosition);
        return fieldNumeric;
    }

    /// <summary>
    /// Text column editable by default, with single-cell handlers.
    /// </summary>
    public NorrorelGridField AddFieldText(NorrorelTranslateToken headerToken, Expression<Func<T, object>> fieldBindingPath, bool isEditable = true,
        Func<RowCellValue, Task> onGridCellUserEdited = null!, Func<RowCellValue, Task> onGridCellUserEditing = null!, int? forcePosition = null)
        => AddFieldText(headerToken, fieldBindingPath?.PropertyPath(),
            isEditable, onGridCellUserEdited, onGridCellUserEditing, forcePosition);

    public NorrorelGridField AddFieldText(NorrorelTranslateToken headerToken, string? fieldBindingPath, bool isEditable = true,
        Func<RowCellValue, Task> onGridCellUserEdited = null!, Func<RowCellValue, Task> onGridCellUserEditing = null!, int? forcePosition = null)
    {
        // Text is left-aligned, and editability comes straight from isEditable.
        var fieldText = new NorrorelGridField(NorrorelGridFieldType.Text, headerToken, fieldBindingPath, isEditable)
        {
            OnGridCellUserEdited = onGridCellUserEdited, OnGridCellUserEditing = onGridCellUserEditing,
            HorizontalAlignment = NorrorelGridFieldAlignment.Left
        };

        GridFields.Add(fieldText, forcePosition);
        return fieldText;
    }

    /// <summary>
    /// Key-identified text column.
    /// </summary>
    public NorrorelGridField AddFieldText(NorrorelGridFieldKey gridFieldKey, Expression<Func<T, object>> fieldBindingPath, bool isEditable = true,
        Func<RowCellValue, Task> onGridCellUserEdited = null!, Func<RowCellValue, Task> onGridCellUserEditing = null!, int? forcePosition = null)
        => AddFieldText(gridFieldKey, fieldBindingPath?.PropertyPath(), isEditable, onGridCellUserEdited, onGridCellUserEditing, forcePosition);

    public NorrorelGridField AddFieldText(NorrorelGridFieldKey gridFieldKey, string? fieldBindingPath, bool isEditable = true,
        Func<RowCellValue, Task> onGridCellUserEdited = null!, Func<RowCellValue, Task> onGridCellUserEditing = null!, int? forcePosition = null)
    {
        var fieldText = new NorrorelGridField(NorrorelGridFieldType.Text, gridFieldKey, fieldBindingPath, isEditable)
        {
            OnGridCellUserEdited = onGridCellUserEdited, OnGridCellUserEditing = onGridCellUserEditing,
            HorizontalAlignment = NorrorelGridFieldAlignment.Left
        };

        GridFields.Add(fieldText, forcePosition);
        return fieldText;
    }

    /// <summary>
    /// Text column whose editability is decided per row by a boolean path.
    /// </summary>
    public NorrorelGridField AddFieldText(NorrorelTranslateToken headerToken, Expression<Func<T, object>> fieldBindingPath,
        Expression<Func<T, bool>> isReadOnlyBindingPath,
        Func<RowCellValue, Task> onGridCellUserEdited = null!, Func<RowCellValue, Task> onGridCellUserEditing = null!, int? forcePosition = null)
        => AddFieldText(headerToken, fieldBindingPath?.PropertyPath(),
            isReadOnlyBindingPath?.PropertyPath(),
            onGridCellUserEdited, onGridCellUserEditing, forcePosition);

    public NorrorelGridField AddFieldText(NorrorelTranslateToken headerToken, string? fieldBindingPath, string? isReadOnlyPath,
        Func<RowCellValue, Task> onGridCellUserEdited = null!, Func<RowCellValue, Task> onGridCellUserEditing = null!, int? forcePosition = null)
    {
        // Created editable; the per-row read-only path locks individual cells.
        var fieldText = new NorrorelGridField(NorrorelGridFieldType.Text, headerToken, fieldBindingPath, true)
        {
            OnGridCellUserEdited = onGridCellUserEdited, OnGridCellUserEditing = onGridCellUserEditing,
            HorizontalAlignment = NorrorelGridFieldAlignment.Left, IsReadOnlyBindingPath = isReadOnlyPath
        };

        GridFields.Add(fieldText, forcePosition);
        return fieldText;
    }

    /// <summary>
    /// Key-identified per-row read-only text column.
    /// </summary>
    public NorrorelGridField AddFieldText(NorrorelGridFieldKey gridFieldKey, Expression<Func<T, object>> fieldBindingPath,
        Expression<Func<T, bool>> isReadOnlyBindingPath,
        Func<RowCellValue, Task> onGridCellUserEdited = null!, Func<RowCellValue, Task> onGridCellUserEditing = null!, int? forcePosition = null)
        => AddFieldText(gridFieldKey, fieldBindingPath?.PropertyPath(),
            isReadOnlyBindingPath?.PropertyPath(),
            onGridCellUserEdited, onGridCellUserEditing, forcePosition);

    public NorrorelGridField AddFieldText(NorrorelGridFieldKey gridFieldKey, string? fieldBindingPath, string? isReadOnlyPath,
        Func<RowCellValue, Task> onGridCellUserEdited = null!, Func<RowCellValue, Task> onGridCellUserEditing = null!, int? forcePosition = null)
    {
        var fieldText = new NorrorelGridField(NorrorelGridFieldType.Text, gridFieldKey, fieldBindingPath, true)
        {
            OnGridCellUserEdited = onGridCellUserEdited, OnGridCellUserEditing = onGridCellUserEditing,
            HorizontalAlignment = NorrorelGridFieldAlignment.Left, IsReadOnlyBindingPath = isReadOnlyPath
        };

        GridFields.Add(fieldText, forcePosition);
        return fieldText;
    }

    /// <summary>
    /// Text column for multilingual values, editable by default.
    /// </summary>
    public NorrorelGridField AddFieldMultiLanguage(NorrorelTranslateToken headerToken, Expression<Func<T, object>> fieldBindingPath, bool isEditable = true,
        Func<RowCellValue, Task> onGridCellUserEdited = null!, Func<RowCellValue, Task> onGridCellUserEditing = null!, int? forcePosition = null)
        => AddFieldMultiLanguage(headerToken, fieldBindingPath?.PropertyPath(), isEditable, onGridCellUserEdited, onGridCellUserEditing, forcePosition);

    public NorrorelGridField AddFieldMultiLanguage(NorrorelTranslateToken headerToken, string? fieldBindingPath, bool isEditable = true,
        Func<RowCellValue, Task> onGridCellUserEdited = null!, Func<RowCellValue, Task> onGridCellUserEditing = null!, int? forcePosition = null)
    {
        // The maximum length comes from the meta model entry for T and this path. If either the
        // class info or the field info is missing, the null-conditional chain leaves MaxLength
        // null.
        var maxLength = NorrorelMetaModel.GetClassInfo(typeof(T))?.GetFieldInfo(fieldBindingPath!)?.MaxLength;
        var fieldMultiLanguage = new NorrorelGridField(NorrorelGridFieldType.MultiLanguageText, headerToken, fieldBindingPath!, isEditable)
        {
            OnGridCellUserEdited = onGridCellUserEdited, OnGridCellUserEditing = onGridCellUserEditing,
            HorizontalAlignment = NorrorelGridFieldAlignment.Left, MaxLength = maxLength
        };

        GridFields.Add(fieldMultiLanguage, forcePosition);
        return fieldMultiLanguage;
    }

    /// <summary>
    /// Key-identified multilingual column, with its maximum length taken from the meta model in the
    /// same way.
    /// </summary>
    public NorrorelGridField AddFieldMultiLanguage(NorrorelGridFieldKey gridFieldKey, Expression<Func<T, object>> fieldBindingPath, bool isEditable = true,
        Func<RowCellValue, Task> onGridCellUserEdited = null!, Func<RowCellValue, Task> onGridCellUserEditing = null!, int? forcePosition = null)
        => AddFieldMultiLanguage(gridFieldKey, fieldBindingPath?.PropertyPath(), isEditable, onGridCellUserEdited, onGridCellUserEditing, forcePosition);

    public NorrorelGridField AddFieldMultiLanguage(NorrorelGridFieldKey gridFieldKey, string? fieldBindingPath, bool isEditable = true,
        Func<RowCellValue, Task> onGridCellUserEdited = null!, Func<RowCellValue, Task> onGridCellUserEditing = null!, int? forcePosition = null)
    {
        var maxLength = NorrorelMetaModel.GetClassInfo(typeof(T))?.GetFieldInfo(fieldBindingPath!)?.MaxLength;
        var fieldMultiLanguage = new NorrorelGridField(NorrorelGridFieldType.MultiLanguageText, gridFieldKey, fieldBindingPath!, isEditable)
        {
            OnGridCellUserEdited = onGridCellUserEdited, OnGridCellUserEditing = onGridCellUserEditing,
            HorizontalAlignment = NorrorelGridFieldAlignment.Left, MaxLength = maxLength
        };

        GridFields.Add(fieldMultiLanguage, forcePosition);
        return fieldMultiLanguage;
    }

    /// <summary>
    /// Only this token-plus-expression overload exposes setDateTimeUnspecifiedToUtc, setting it on
    /// the field after the string builder creates it.
    /// </summary>
    public NorrorelGridField AddFieldDate(NorrorelTranslateToken headerToken, Expression<Func<T, object>> fieldBindingPath, bool isEditable = false, bool showFullDateTime = false, int? forcePosition = null, bool setDateTimeUnspecifiedToUtc = false)
    {
        var fieldDate = AddFieldDate(headerToken, fieldBindingPath?.PropertyPath(), isEditable, showFullDateTime, forcePosition);
        fieldDate.SetDateTimeUnspecifiedToUtc = setDateTimeUnspecifiedToUtc;
        return fieldDate;
    }

    /// <summary>
    /// Date column that shows the date part unless showFullDateTime is true.
    /// </summary>
    public NorrorelGridField AddFieldDate(NorrorelTranslateToken headerToken, string? fieldBindingPath, bool isEditable = false, bool showFullDateTime = false, int? forcePosition = null)
    {
        var fieldDate = new NorrorelGridField(NorrorelGridFieldType.Date, headerToken, fieldBindingPath, isEditable)
            { ShowFullDateTime = showFullDateTime };

        GridFields.Add(fieldDate, forcePosition);
        return fieldDate;
    }

    /// <summary>
    /// Key-identified date column, forwarded to the key builder.
    /// </summary>
    public NorrorelGridField AddFieldDate(NorrorelGridFieldKey gridFieldKey, Expression<Func<T, object>> fieldBindingPath, bool isEditable = false, bool showFullDateTime = false,
        int? forcePosition = null) =>
        AddFieldDate(gridFieldKey, fieldBindingPath?.PropertyPath(), isEditable, showFullDateTime, forcePosition);

    public NorrorelGridField AddFieldDate(NorrorelGridFieldKey gridFieldKey, string? fieldBindingPath, bool isEditable = false, bool showFullDateTime = false,
        int? forcePosition = null)
    {
        var fieldDate = new NorrorelGridField(NorrorelGridFieldType.Date, gridFieldKey, fieldBindingPath, isEditable)
            { ShowFullDateTime = showFullDateTime };

        GridFields.Add(fieldDate, forcePosition);
        return fieldDate;
    }

    /// <summary>
    /// Lookup column whose drop-down uses gridContext; no filter path or display path is set.
    /// </summary>
    public NorrorelGridField AddFieldLookup<TForeign>(NorrorelTranslateToken headerToken, Expression<Func<T, TForeign>> fieldBindingPath,
        INorrorelGridContext gridContext, bool isEditable = true, Func<RowCellValue, Task> onGridCellUserEdited = null!, int? forcePosition = null,
        LookupType lookupType = LookupType.Default)
    {
        return AddFieldLookup(headerToken, fieldBindingPath?.PropertyPath<T, TForeign>(),
            gridContext, null!, isEditable,
            onGridCellUserEdited, forcePosition, null!, lookupType);
    }

    /// <summary>
    /// Lookup column that shows a separate display member while binding another; unlike the first
    /// selector, displayFieldBindingPath is dereferenced without a null check.
    /// </summary>
    public NorrorelGridField AddFieldLookup<TForeign1, TForeign2>(NorrorelTranslateToken headerToken,
        Expression<Func<T, TForeign1>> fieldBindingPath, Expression<Func<T, TForeign2>> displayFieldBindingPath,
        INorrorelGridContext gridContext, bool isEditable = true, Func<RowCellValue, Task> onGridCellUserEdited = null!, int? forcePosition = null,
        LookupType lookupType = LookupType.Default)
    {
        return AddFieldLookup(headerToken, fieldBindingPath?.PropertyPath<T, TForeign1>(), gridContext,
            null!, isEditable,
            onGridCellUserEdited, forcePosition, displayFieldBindingPath.PropertyPath<T, TForeign2>(), lookupType);
    }

    /// <summary>
    /// Lookup whose choices are filtered by a value read from the row through
    /// filtervaluebindingPath.
    /// </summary>
    public NorrorelGridField AddFieldLookup<TForeign>(NorrorelTranslateToken headerToken, Expression<Func<T, TForeign>> fieldBindingPath, INorrorelGridContext gridContext,
        Expression<Func<T, object>> filtervaluebindingPath, bool isEditable = true, Func<RowCellValue, Task> onGridCellUserEdited = null!,
        int? forcePosition = null,
        LookupType lookupType = LookupType.Default, Expression<Func<T, object>> displayFieldBindingPath = null!)
        => AddFieldLookup(headerToken, fieldBindingPath?.PropertyPath<T, TForeign>(), gridContext,
            filtervaluebindingPath?.PropertyPath(), isEditable, onGridCellUserEdited, forcePosition,
            displayFieldBindingPath?.PropertyPath(), lookupType);

    /// <summary>
    /// Core token lookup builder: stretched, holding the nested context, edit handler, optional
    /// display path and lookup type.
    /// </summary>
    public NorrorelGridField AddFieldLookup(NorrorelTranslateToken headerToken, string? fieldBindingPath, INorrorelGridContext gridContext,
        string? dynamicFilterValueBindingPath = null!, bool isEditable = true, Func<RowCellValue, Task> onGridCellUserEdited = null!,
        int? forcePosition = null,
        string? displayFieldBindingPath = null!, LookupType lookupType = LookupType.Default)
    {
        // A non-null filter path becomes a one-element list, and a null path leaves
        // DynamicFilterValueBindingPaths null rather than an empty list.
        var fieldLookUp = new NorrorelGridField(NorrorelGridFieldType.Lookup, headerToken, fieldBindingPath, isEditable)
        {
            GridContext = gridContext, OnGridCellUserEdited = onGridCellUserEdited,
            HorizontalAlignment = NorrorelGridFieldAlignment.Stretch,
            DynamicFilterValueBindingPaths = dynamicFilterValueBindingPath == null ? null : [dynamicFilterValueBindingPath],
            DisplayFieldBindingPath = displayFieldBindingPath,
            LookupType = lookupType
        };

        GridFields.Add(fieldLookUp, forcePosition);
        return fieldLookUp;
    }

    /// <summary>
    /// Key-identified lookup without a filter path; the key builder has no display-path parameter.
    /// </summary>
    public NorrorelGridField AddFieldLookup<TForeign>(NorrorelGridFieldKey gridFieldKey, Expression<Func<T, TForeign>> fieldBindingPath, INorrorelGridContext gridContext,
        bool isEditable = true, Func<RowCellValue, Task> onGridCellUserEdited = null!, int? forcePosition = null, LookupType lookupType = LookupType.Default)
    {
        return AddFieldLookup(gridFieldKey, fieldBindingPath?.PropertyPath<T, TForeign>(),
            gridContext, null!, isEditable, onGridCellUserEdited, forcePosition, lookupType);
    }

    /// <summary>
    /// Key-identified lookup filtered by a row value.
    /// </summary>
    public NorrorelGridField AddFieldLookup<TForeign>(NorrorelGridFieldKey gridFieldKey, Expression<Func<T, TForeign>> fieldBindingPath, INorrorelGridContext gridContext,
        Expression<Func<T, object>> filtervaluebindingPath, bool isEditable = true, Func<RowCellValue, Task> onGridCellUserEdited = null!,
        int? forcePosition = null,
        LookupType lookupType = LookupType.Default)
        => AddFieldLookup(gridFieldKey, fieldBindingPath?.PropertyPath<T, TForeign>(), gridContext,
            filtervaluebindingPath?.PropertyPath(), isEditable, onGridCellUserEdited, forcePosition, lookupType);

    /// <summary>
    /// Key core lookup builder, matching the token builder except for the display path.
    /// </summary>
    public NorrorelGridField AddFieldLookup(NorrorelGridFieldKey gridFieldKey, string? fieldBindingPath, INorrorelGridContext gridContext,
        string? dynamicFilterValueBindingPath = null!, bool isEditable = true, Func<RowCellValue, Task> onGridCellUserEdited = null!,
        int? forcePosition = null,
        LookupType lookupType = LookupType.Default)
    {
        var fieldLookUp = new NorrorelGridField(NorrorelGridFieldType.Lookup, gridFieldKey, fieldBindingPath, isEditable)
        {
            GridContext = gridContext, OnGridCellUserEdited = onGridCellUserEdited,
            HorizontalAlignment = NorrorelGridFieldAlignment.Stretch,
            DynamicFilterValueBindingPaths = dynamicFilterValueBindingPath == null ? null : [dynamicFilterValueBindingPath],
            LookupType = lookupType
        };

        GridFields.Add(fieldLookUp, forcePosition);
        return fieldLookUp;
    }

    /// <summary>
    /// Lookup whose target grid varies per row: TypeBindingPath reads a domain type from the row,
    /// and EntitiesGridContexts holds one grid context per domain type.
    /// </summary>
    public NorrorelGridField AddFieldLookupWithMultiEntities(NorrorelTranslateToken headerToken, string? fieldBindingPath, Dictionary<NorrorelDomainType, INorrorelGridContext> gridContexts,
        string? typeBindingPath, string dynamicFilterValueBindingPath = null!, bool isEditable = true, Func<RowCellValue, Task> onGridCellUserEdited = null!,
        int? forcePosition = null)
    {
        var fieldLookUp = new NorrorelGridField(NorrorelGridFieldType.MultiGridContext, headerToken, fieldBindingPath, isEditable)
        {
            TypeBindingPath = typeBindingPath, EntitiesGridContexts = gridContexts,
            OnGridCellUserEdited = onGridCellUserEdited,
            HorizontalAlignment = NorrorelGridFieldAlignment.Stretch,
            DynamicFilterValueBindingPaths = dynamicFilterValueBindingPath == null ? null : [dynamicFilterValueBindingPath]
        };

        GridFields.Add(fieldLookUp, forcePosition);
        return fieldLookUp;
    }


    /// <summary>
    /// List lookup whose choices come from a per-row list path; listValuesBindingPath is
    /// dereferenced without a null check.
    /// </summary>
    public NorrorelGridField AddFieldListLookup(NorrorelTranslateToken headerToken, Expression<Func<T, object>> fieldBindingPath, INorrorelGridContext gridContext,
        Expression<Func<T, object>> listValuesBindingPath, Expression<Func<T, object>> filtervaluebindingPath,
        bool isEditable = true, Func<RowCellValue, Task> onGridCellUserEdited = null!, int? forcePosition = null)
        => AddFieldListLookup(headerToken, fieldBindingPath?.PropertyPath(), gridContext,
            listValuesBindingPath.PropertyPath(), filtervaluebindingPath?.PropertyPath(), isEditable,
            onGridCellUserEdited, forcePosition);

    public NorrorelGridField AddFieldListLookup(NorrorelTranslateToken headerToken, string? fieldBindingPath, INorrorelGridContext gridContext,
        string? listValuesBindingPath, string? dynamicFilterValueBindingPath = null!, bool isEditable = true, Func<RowCellValue, Task> onGridCellUserEdited = null!,
        int? forcePosition = null)
    {
        // Built as a Lookup field with IsOneWayBinding true and the per-row list of values.
        var fieldLookUp = new NorrorelGridField(NorrorelGridFieldType.Lookup, headerToken, fieldBindingPath, isEditable)
        {
            GridContext = gridContext, ListValuesBindingPath = listValuesBindingPath,
            OnGridCellUserEdited = onGridCellUserEdited, HorizontalAlignment = NorrorelGridFieldAlignment.Stretch,
            DynamicFilterValueBindingPaths = dynamicFilterValueBindingPath == null ? null : [dynamicFilterValueBindingPath],
            IsOneWayBinding = true
        };

        GridFields.Add(fieldLookUp, forcePosition);
        return fieldLookUp;
    }

    /// <summary>
    /// Value column whose data type varies per row through typeBindingPath, with optional list
    /// values and maximum length.
    /// </summary>
    public NorrorelGridField AddFieldVariableType(string name, NorrorelTranslateToken headerToken, Expression<Func<T, object>> fieldBindingPath,
        Expression<Func<T, NorrorelDataType>> typeBindingPath,
        Expression<Func<T, object>> listValuesBindingPath = null, int? maxLength = null!, bool isEditable = true, Func<RowCellValue, Task> onGridCellUserEdited = null!,
        int? forcePosition = null,
        Expression<Func<NorrorelTranslateToken>>? dynamictoken = null, IControlUserSetting? settingForListValuesGrid = null, IControlUserSetting? settingForListValuesLookup = null)
        => AddFieldVariableType(name, headerToken, fieldBindingPath?.PropertyPath(),
            typeBindingPath?.PropertyPath(),
            listValuesBindingPath?.PropertyPath(), maxLength, isEditable,
            onGridCellUserEdited, forcePosition, dynamictoken, settingForListValuesGrid, settingForListValuesLookup);

    public NorrorelGridField AddFieldVariableType(string name, NorrorelTranslateToken headerToken, string fieldBindingPath,
        string typeBindingPath, string listValuesBindingPath, int? maxLength = null!, bool isEditable = true,
        Func<RowCellValue, Task> onGridCellUserEdited = null!, int? forcePosition = null,
        Expression<Func<NorrorelTranslateToken>>? dynamictoken = null, IControlUserSetting? settingForListValuesGrid = null, IControlUserSetting? settingForListValuesLookup = null)
    {
        // Variable fields are centred and carry the type and list-value paths, plus optional user
        // settings for the list-value grid and lookup.
        var fieldVariableType =
            new NorrorelGridField(NorrorelGridFieldType.Variable, headerToken, fieldBindingPath, isEditable)
            {
                TypeBindingPath = typeBindingPath, ListValuesBindingPath = listValuesBindingPath,
                OnGridCellUserEdited = onGridCellUserEdited, HorizontalAlignment = NorrorelGridFieldAlignment.Center, MaxLength = maxLength,
                SettingForListValuesGrid = settingForListValuesGrid, SettingForListValuesLookup = settingForListValuesLookup
            };

        // The header token name is overridden with the name argument after construction.
        fieldVariableType.OverrideHeaderTokenName(name);

        // DynamicToken is set only when provided, so a null argument keeps the field's own value.
        if (dynamictoken != null)
        {
            fieldVariableType.DynamicToken = dynamictoken;
        }

        GridFields.Add(fieldVariableType, forcePosition);
        return fieldVariableType;
    }

    /// <summary>
    /// Key-identified variable column, forwarded with all selectors reduced to paths.
    /// </summary>
    public NorrorelGridField AddFieldVariableType(string name, NorrorelGridFieldKey gridFieldKey, Expression<Func<T, object>> fieldBindingPath,
        Expression<Func<T, NorrorelDataType>> typeBindingPath,
        Expression<Func<T, object>> listValuesBindingPath, int? maxLength = null!, bool isEditable = true, Func<RowCellValue, Task> onGridCellUserEdited = null!,
        int? forcePosition = null,
        Expression<Func<NorrorelTranslateToken>>? dynamictoken = null, IControlUserSetting? settingForListValuesGrid = null, IControlUserSetting? settingForListValuesLookup = null)
        => AddFieldVariableType(name, gridFieldKey, fieldBindingPath?.PropertyPath(),
            typeBindingPath?.PropertyPath(),
            listValuesBindingPath?.PropertyPath(), maxLength, isEditable,
            onGridCellUserEdited, forcePosition, dynamictoken, settingForListValuesGrid, settingForListValuesLookup);

    /// <summary>
    /// Key builder for variable columns, with the same name override and optional dynamic token.
    /// </summary>
    public NorrorelGridField AddFieldVariableType(string name, NorrorelGridFieldKey gridFieldKey, string fieldBindingPath,
        string typeBindingPath, string listValuesBindingPath, int? maxLength = null!, bool isEditable = true,
        Func<RowCellValue, Task> onGridCellUserEdited = null!, int? forcePosition = null,
        Expression<Func<NorrorelTranslateToken>>? dynamictoken = null, IControlUserSetting? settingForListValuesGrid = null, IControlUserSetting? settingForListValuesLookup = null)
    {
        var fieldVariableType =
            new NorrorelGridField(NorrorelGridFieldType.Variable, gridFieldKey, fieldBindingPath, isEditable)
            {
                TypeBindingPath = typeBindingPath, ListValuesBindingPath = listValuesBindingPath,
                OnGridCellUserEdited = onGridCellUserEdited, HorizontalAlignment = NorrorelGridFieldAlignment.Center, MaxLength = maxLength,
                SettingForListValuesGrid = settingForListValuesGrid, SettingForListValuesLookup = settingForListValuesLookup
            };

        fieldVariableType.OverrideHeaderTokenName(name);

        if (dynamictoken != null)
        {
            fieldVariableType.DynamicToken = dynamictoken;
        }

        GridFields.Add(fieldVariableType, forcePosition);
        return fieldVariableType;
    }

    /// <summary>
    /// Variable column that also reads its decimal count from the row.
    /// </summary>
    public NorrorelGridField AddFieldVariableType(string name, NorrorelTranslateToken headerToken,
        Expression<Func<T, object>> fieldBindingPath, Expression<Func<T, NorrorelDataType>> typeBindingPath,
        Expression<Func<T, object>> listValuesBindingPath,
        Expression<Func<T, int?>> numberOfDecimalsBindingPath, int? maxLength = null!, bool isEditable = true,
        Func<RowCellValue, Task> onGridCellUserEdited = null!, int? forcePosition = null,
        Expression<Func<NorrorelTranslateToken>>? dynamictoken = null, IControlUserSetting? settingForListValuesGrid = null, IControlUserSetting? settingForListValuesLookup = null)
        => AddFieldVariableType(name, headerToken,
            fieldBindingPath?.PropertyPath(),
            typeBindingPath?.PropertyPath(),
            listValuesBindingPath?.PropertyPath(), numberOfDecimalsBindingPath?.PropertyPath(), maxLength,
            isEditable, onGridCellUserEdited, forcePosition, dynamictoken, settingForListValuesGrid, settingForListValuesLookup);


    /// <summary>
    /// Same as the basic variable builder, plus NumberOfDecimalsBindingPath.
    /// </summary>
    public NorrorelGridField AddFieldVariableType(string name, NorrorelTranslateToken headerToken, string fieldBindingPath,
        string typeBindingPath, string listValuesBindingPath, string? numberOfDecimalsBindingPath, int? maxLength = null!,
        bool isEditable = true,
        Func<RowCellValue, Task> onGridCellUserEdited = null!, int? forcePosition = null,
        Expression<Func<NorrorelTranslateToken>>? dynamictoken = null, IControlUserSetting? settingForListValuesGrid = null, IControlUserSetting? settingForListValuesLookup = null)
    {
        var fieldVariableType =
            new NorrorelGridField(NorrorelGridFieldType.Variable, headerToken, fieldBindingPath, isEditable)
            {
                TypeBindingPath = typeBindingPath, ListValuesBindingPath = listValuesBindingPath,
                OnGridCellUserEdited = onGridCellUserEdited, HorizontalAlignment = NorrorelGridFieldAlignment.Center,
                NumberOfDecimalsBindingPath = numberOfDecimalsBindingPath, MaxLength = maxLength,
                SettingForListValuesGrid = settingForListValuesGrid, SettingForListValuesLookup = settingForListValuesLookup
            };
        fieldVariableType.OverrideHeaderTokenName(name);

        if (dynamictoken != null)
        {
            fieldVariableType.DynamicToken = dynamictoken;
        }

        GridFields.Add(fieldVariableType, forcePosition);
        return fieldVariableType;
    }

    /// <summary>
    /// Key-identified variable column with per-row decimals.
    /// </summary>
    public NorrorelGridField AddFieldVariableType(string name, NorrorelGridFieldKey gridFieldKey,
        Expression<Func<T, object>> fieldBindingPath,
        Expression<Func<T, NorrorelDataType>> typeBindingPath, Expression<Func<T, object>> listValuesBindingPath,
        Expression<Func<T, int?>> numberOfDecimalsBindingPath,
        int? maxLength = null!, bool isEditable = true, Func<RowCellValue, Task> onGridCellUserEdited = null!,
        int? forcePosition = null,
        Expression<Func<NorrorelTranslateToken>>? dynamictoken = null, IControlUserSetting? settingForListValuesGrid = null, IControlUserSetting? settingForListValuesLookup = null)
        => AddFieldVariableType(name, gridFieldKey,
            fieldBindingPath?.PropertyPath(),
            typeBindingPath?.PropertyPath(),
            listValuesBindingPath?.PropertyPath(), numberOfDecimalsBindingPath?.PropertyPath(), maxLength,
            isEditable, onGridCellUserEdited, forcePosition, dynamictoken, settingForListValuesGrid, settingForListValuesLookup);


    /// <summary>
    /// Key builder for variable columns with per-row decimals.
    /// </summary>
    public NorrorelGridField AddFieldVariableType(string name, NorrorelGridFieldKey gridFieldKey, string fieldBindingPath,
        string typeBindingPath, string listValuesBindingPath, string? numberOfDecimalsBindingPath,
        int? maxLength = null!, bool isEditable = true, Func<RowCellValue, Task> onGridCellUserEdited = null!,
        int? forcePosition = null,
        Expression<Func<NorrorelTranslateToken>>? dynamictoken = null, IControlUserSetting? settingForListValuesGrid = null, IControlUserSetting? settingForListValuesLookup = null)
    {
        var fieldVariableType =
            new NorrorelGridField(NorrorelGridFieldType.Variable, gridFieldKey, fieldBindingPath, isEditable)
            {
                TypeBindingPath = typeBindingPath, ListValuesBindingPath = listValuesBindingPath,
                OnGridCellUserEdited = onGridCellUserEdited, HorizontalAlignment = NorrorelGridFieldAlignment.Center,
                NumberOfDecimalsBindingPath = numberOfDecimalsBindingPath, MaxLength = maxLength,
                SettingForListValuesGrid = settingForListValuesGrid, SettingForListValuesLookup = settingForListValuesLookup
            };
        fieldVariableType.OverrideHeaderTokenName(name);

        if (dynamictoken != null)
        {
            fieldVariableType.DynamicToken = dynamictoken;
        }

        GridFields.Add(fieldVariableType, forcePosition);
        return fieldVariableType;
    }


    /// <summary>
    /// Variable column with a filtered list of values and a per-row read-only flag.
    /// </summary>
    public NorrorelGridField AddFieldVariableType(string name, NorrorelTranslateToken headerToken,
        Expression<Func<T, object>> fieldBindingPath,
        Expression<Func<T, NorrorelDataType>> typeBindingPath,
        Expression<Func<T, object>> listValuesBindingPath, INorrorelFilter listValuesFilter,
        Expression<Func<T, object>> listValuesFilterBindingPath,
        Expression<Func<T, int?>> numberOfDecimalsBindingPath, Expression<Func<T, bool>> isReadOnlyBindingpath,
        Func<RowCellValue, Task> onGridCellUserEdited = null!,
        int? forcePosition = null, Expression<Func<NorrorelTranslateToken>>? dynamictoken = null, IControlUserSetting? settingForListValuesGrid = null,
        IControlUserSetting? settingForListValuesLookup = null) => AddFieldVariableType(name, headerToken,
        fieldBindingPath?.PropertyPath(),
        typeBindingPath?.PropertyPath(),
        listValuesBindingPath?.PropertyPath(),
        listValuesFilter,
        listValuesFilterBindingPath?.PropertyPath(),
        numberOfDecimalsBindingPath?.PropertyPath(),
        isReadOnlyBindingpath?.PropertyPath(),
        onGridCellUserEdited,
        forcePosition,
        dynamictoken,
        settingForListValuesGrid,
        settingForListValuesLookup);

    public NorrorelGridField AddFieldVariableType(string name, NorrorelTranslateToken headerToken, string fieldBindingPath,
        string typeBindingPath, string listValuesBindingPath, INorrorelFilter listValuesFilter,
        string? dynamicFilterValueBindingPath, string numberOfDecimalsBindingPath, string isReadOnlyBindingpath,
        Func<RowCellValue, Task> onGridCellUserEdited = null!,
        int? forcePosition = null!, Expression<Func<NorrorelTranslateToken>>? dynamictoken = null!, IControlUserSetting? settingForListValuesGrid = null,
        IControlUserSetting? settingForListValuesLookup = null)
    {
        // Created editable, with IsReadOnlyBindingPath locking rows; the list filter becomes
        // LookupListFilter, and a non-null filter path becomes a one-element list.
        var fieldVariableType =
            new NorrorelGridField(NorrorelGridFieldType.Variable, headerToken, fieldBindingPath, true)
            {
                TypeBindingPath = typeBindingPath, ListValuesBindingPath = listValuesBindingPath,
                OnGridCellUserEdited = onGridCellUserEdited, IsReadOnlyBindingPath = isReadOnlyBindingpath,
                HorizontalAlignment = NorrorelGridFieldAlignment.Center, NumberOfDecimalsBindingPath = numberOfDecimalsBindingPath,
                DynamicFilterValueBindingPaths = dynamicFilterValueBindingPath == null ? null : [dynamicFilterValueBindingPath],
                LookupListFilter = listValuesFilter,
                SettingForListValuesGrid = settingForListValuesGrid,
                SettingForListValuesLookup = settingForListValuesLookup
            };

        fieldVariableType.OverrideHeaderTokenName(name);

        if (dynamictoken != null)
        {
            fieldVariableType.DynamicToken = dynamictoken;
        }

        GridFields.Add(fieldVariableType, forcePosition);
        return fieldVariableType;
    }

    /// <summary>
    /// Key-identified variable column with a list filter and a read-only path.
    /// </summary>
    public NorrorelGridField AddFieldVariableType(string name, NorrorelGridFieldKey gridFieldKey,
        Expression<Func<T, object>> fieldBindingPath,
        Expression<Func<T, NorrorelDataType>> typeBindingPath,
        Expression<Func<T, object>> listValuesBindingPath, INorrorelFilter listValuesFilter,
        Expression<Func<T, object>> listValuesFilterBindingPath,
        Expression<Func<T, int?>> numberOfDecimalsBindingPath, Expression<Func<T, bool>> isReadOnlyBindingpath,
        Func<RowCellValue, Task> onGridCellUserEdited = null!,
        int? forcePosition = null, Expression<Func<NorrorelTranslateToken>>? dynamictoken = null, IControlUserSetting? settingForListValuesGrid = null,
        IControlUserSetting? settingForListValuesLookup = null) => AddFieldVariableType(name, gridFieldKey,
        fieldBindingPath?.PropertyPath(),
        typeBindingPath?.PropertyPath(),
        listValuesBindingPath?.PropertyPath(),
        listValuesFilter,
        listValuesFilterBindingPath?.PropertyPath(),
        numberOfDecimalsBindingPath?.PropertyPath(),
        isReadOnlyBindingpath?.PropertyPath(),
        onGridCellUserEdited,
        forcePosition,
        dynamictoken,
        settingForListValuesGrid,
        settingForListValuesLookup);

    /// <summary>
    /// Key builder counterpart of the filtered read-only variable column.
    /// </summary>
    public NorrorelGridField AddFieldVariableType(string name, NorrorelGridFieldKey gridFieldKey, string fieldBindingPath,
        string typeBindingPath, string listValuesBindingPath, INorrorelFilter listValuesFilter,
        string? dynamicFilterValueBindingPath, string numberOfDecimalsBindingPath, string isReadOnlyBindingpath,
        Func<RowCellValue, Task> onGridCellUserEdited = null!,
        int? forcePosition = null!, Expression<Func<NorrorelTranslateToken>>? dynamictoken = null!, IControlUserSetting? settingForListValuesGrid = null,
        IControlUserSetting? settingForListValuesLookup = null)
    {
        var fieldVariableType =
            new NorrorelGridField(NorrorelGridFieldType.Variable, gridFieldKey, fieldBindingPath, true)
            {
                TypeBindingPath = typeBindingPath, ListValuesBindingPath = listValuesBindingPath,
                OnGridCellUserEdited = onGridCellUserEdited, IsReadOnlyBindingPath = isReadOnlyBindingpath,
                HorizontalAlignment = NorrorelGridFieldAlignment.Center, NumberOfDecimalsBindingPath = numberOfDecimalsBindingPath,
                DynamicFilterValueBindingPaths = dynamicFilterValueBindingPath == null ? null : [dynamicFilterValueBindingPath],
                LookupListFilter = listValuesFilter,
                SettingForListValuesGrid = settingForListValuesGrid,
                SettingForListValuesLookup = settingForListValuesLookup
            };

        fieldVariableType.OverrideHeaderTokenName(name);

        if (dynamictoken != null)
        {
            fieldVariableType.DynamicToken = dynamictoken;
        }

        GridFields.Add(fieldVariableType, forcePosition);
        return fieldVariableType;
    }

    /// <summary>
    /// Variable column with per-row decimals and a read-only flag but no list filter.
    /// </summary>
    public NorrorelGridField AddFieldVariableType(string name, NorrorelTranslateToken headerToken,
        Expression<Func<T, object>> fieldBindingPath,
        Expression<Func<T, NorrorelDataType>> typeBindingPath,
        Expression<Func<T, object>> listValuesBindingPath, Expression<Func<T, int?>> numberOfDecimalsBindingPath,
        Expression<Func<T, bool>> isReadOnlyBindingpath,
        Func<RowCellValue, Task> onGridCellUserEdited = null!,
        int? forcePosition = null, Expression<Func<NorrorelTranslateToken>>? dynamictoken = null, IControlUserSetting? settingForListValuesGrid = null,
        IControlUserSetting? settingForListValuesLookup = null) => AddFieldVariableType(name, headerToken,
        fieldBindingPath?.PropertyPath(),
        typeBindingPath?.PropertyPath(),
        listValuesBindingPath?.PropertyPath(),
        numberOfDecimalsBindingPath?.PropertyPath(),
        isReadOnlyBindingpath?.PropertyPath(),
        onGridCellUserEdited,
        forcePosition,
        dynamictoken,
        settingForListValuesGrid,
        settingForListValuesLookup);

    /// <summary>
    /// Same builder without LookupListFilter or filter paths, and with isEditable fixed to true.
    /// </summary>
    public NorrorelGridField AddFieldVariableType(string name, NorrorelTranslateToken headerToken, string fieldBindingPath,
        string typeBindingPath, string listValuesBindingPath, string numberOfDecimalsBindingPath,
        string isReadOnlyBindingpath, Func<RowCellValue, Task> onGridCellUserEdited = null!,
        int? forcePosition = null, Expression<Func<NorrorelTranslateToken>>? dynamictoken = null,
        IControlUserSetting? settingForListValuesGrid = null, IControlUserSetting? settingForListValuesLookup = null)
    {
        var fieldVariableType =
            new NorrorelGridField(NorrorelGridFieldType.Variable, headerToken, fieldBindingPath, true)
            {
                TypeBindingPath = typeBindingPath, ListValuesBindingPath = listValuesBindingPath,
                OnGridCellUserEdited = onGridCellUserEdited, IsReadOnlyBindingPath = isReadOnlyBindingpath,
                HorizontalAlignment = NorrorelGridFieldAlignment.Center, NumberOfDecimalsBindingPath = numberOfDecimalsBindingPath,
                SettingForListValuesGrid = settingForListValuesGrid,
                SettingForListValuesLookup = settingForListValuesLookup
            };

        fieldVariableType.OverrideHeaderTokenName(name);

        if (dynamictoken != null)
        {
            fieldVariableType.DynamicToken = dynamictoken;
        }

        GridFields.Add(fieldVariableType, forcePosition);
        return fieldVariableType;
    }

    /// <summary>
    /// Key-identified variable column with decimals and read-only paths.
    /// </summary>
    public NorrorelGridField AddFieldVariableType(string name, NorrorelGridFieldKey gridFieldKey,
        Expression<Func<T, object>> fieldBindingPath,
        Expression<Func<T, NorrorelDataType>> typeBindingPath,
        Expression<Func<T, object>> listValuesBindingPath, Expression<Func<T, int?>> numberOfDecimalsBindingPath,
        Expression<Func<T, bool>> isReadOnlyBindingpath,
        Func<RowCellValue, Task> onGridCellUserEdited = null!,
        int? forcePosition = null, Expression<Func<NorrorelTranslateToken>>? dynamictoken = null, IControlUserSetting? settingForListValuesGrid = null,
        IControlUserSetting? settingForListValuesLookup = null) => AddFieldVariableType(name, gridFieldKey,
        fieldBindingPath?.PropertyPath(),
        typeBindingPath?.PropertyPath(),
        listValuesBindingPath?.PropertyPath(),
        numberOfDecimalsBindingPath?.PropertyPath(),
        isReadOnlyBindingpath?.PropertyPath(),
        onGridCellUserEdited,
        forcePosition,
        dynamictoken,
        settingForListValuesGrid,
        settingForListValuesLookup);

    /// <summary>
    /// Key builder for the decimals-plus-read-only variable column.
    /// </summary>
    public NorrorelGridField AddFieldVariableType(string name, NorrorelGridFieldKey gridFieldKey, string fieldBindingPath,
        string typeBindingPath, string listValuesBindingPath, string numberOfDecimalsBindingPath,
        string isReadOnlyBindingpath, Func<RowCellValue, Task> onGridCellUserEdited = null!,
        int? forcePosition = null!, Expression<Func<NorrorelTranslateToken>>? dynamictoken = null!,
        IControlUserSetting? settingForListValuesGrid = null, IControlUserSetting? settingForListValuesLookup = null)
    {
        var fieldVariableType =
            new NorrorelGridField(NorrorelGridFieldType.Variable, gridFieldKey, fieldBindingPath, true)
            {
                TypeBindingPath = typeBindingPath, ListValuesBindingPath = listValuesBindingPath,
                OnGridCellUserEdited = onGridCellUserEdited, IsReadOnlyBindingPath = isReadOnlyBindingpath,
                HorizontalAlignment = NorrorelGridFieldAlignment.Center, NumberOfDecimalsBindingPath = numberOfDecimalsBindingPath,
                SettingForListValuesGrid = settingForListValuesGrid,
                SettingForListValuesLookup = settingForListValuesLookup
            };

        fieldVariableType.OverrideHeaderTokenName(name);

        if (dynamictoken != null)
        {
            fieldVariableType.DynamicToken = dynamictoken;
        }

        GridFields.Add(fieldVariableType, forcePosition);
        return fieldVariableType;
    }


    /// <summary>
    /// Variable column with a fixed integer number of decimals instead of a path.
    /// </summary>
    public NorrorelGridField AddFieldVariableType(string name, NorrorelTranslateToken headerToken,
        Expression<Func<T, object>> fieldBindingPath, Expression<Func<T, NorrorelDataType>> typeBindingPath,
        Expression<Func<T, object>> listValuesBindingPath,
        int numberOfDecimals, int? maxLength = null!, bool isEditable = true, Func<RowCellValue, Task> onGridCellUserEdited = null!,
        int? forcePosition = null, Expression<Func<NorrorelTranslateToken>>? dynamictoken = null) =>
        AddFieldVariableType(name, headerToken,
            fieldBindingPath?.PropertyPath(),
            typeBindingPath?.PropertyPath(), listValuesBindingPath?.PropertyPath(), numberOfDecimals,
            maxLength, isEditable, onGridCellUserEdited, forcePosition, dynamictoken);

    public NorrorelGridField AddFieldVariableType(string name, NorrorelTranslateToken headerToken, string fieldBindingPath,
        string typeBindingPath, string listValuesBindingPath, int numberOfDecimals, int? maxLength = null!,
        bool isEditable = true,
        Func<RowCellValue, Task> onGridCellUserEdited = null!, int? forcePosition = null,
        Expression<Func<NorrorelTranslateToken>>? dynamictoken = null)
    {
        // This builder stores NumberOfDecimals directly and does not call OverrideHeaderTokenName,
        // so the header comes from headerToken alone.
        var fieldVariableType =
            new NorrorelGridField(NorrorelGridFieldType.Variable, headerToken, fieldBindingPath, isEditable)
            {
                TypeBindingPath = typeBindingPath, ListValuesBindingPath = listValuesBindingPath,
                OnGridCellUserEdited = onGridCellUserEdited, HorizontalAlignment = NorrorelGridFieldAlignment.Center,
                NumberOfDecimals = numberOfDecimals, MaxLength = maxLength
            };

        if (dynamictoken != null)
        {
            fieldVariableType.DynamicToken = dynamictoken;
        }

        GridFields.Add(fieldVariableType, forcePosition);
        return fieldVariableType;
    }

    /// <summary>
    /// Key-identified variable column with fixed decimals.
    /// </summary>
    public NorrorelGridField AddFieldVariableType(string name, NorrorelGridFieldKey gridFieldKey,
        Expression<Func<T, object>> fieldBindingPath, Expression<Func<T, NorrorelDataType>> typeBindingPath,
        Expression<Func<T, object>> listValuesBindingPath,
        int numberOfDecimals, int? maxLength = null!, bool isEditable = true, Func<RowCellValue, Task> onGridCellUserEdited = null!,
        int? forcePosition = null, Expression<Func<NorrorelTranslateToken>>? dynamictoken = null) =>
        AddFieldVariableType(name, gridFieldKey,
            fieldBindingPath?.PropertyPath(),
            typeBindingPath?.PropertyPath(),
            listValuesBindingPath?.PropertyPath(),
            numberOfDecimals, maxLength, isEditable, onGridCellUserEdited, forcePosition, dynamictoken);

    /// <summary>
    /// Key builder with fixed decimals; like its token twin, it sets no header name override.
    /// </summary>
    public NorrorelGridField AddFieldVariableType(string name, NorrorelGridFieldKey gridFieldKey, string fieldBindingPath,
        string typeBindingPath, string listValuesBindingPath, int numberOfDecimals, int? maxLength = null!,
        bool isEditable = true,
        Func<RowCellValue, Task> onGridCellUserEdited = null!, int? forcePosition = null,
        Expression<Func<NorrorelTranslateToken>>? dynamictoken = null)
    {
        var fieldVariableType =
            new NorrorelGridField(NorrorelGridFieldType.Variable, gridFieldKey, fieldBindingPath, isEditable)
            {
                TypeBindingPath = typeBindingPath, ListValuesBindingPath = listValuesBindingPath,
                OnGridCellUserEdited = onGridCellUserEdited, HorizontalAlignment = NorrorelGridFieldAlignment.Center,
                NumberOfDecimals = numberOfDecimals, MaxLength = maxLength
            };

        if (dynamictoken != null)
        {
            fieldVariableType.DynamicToken = dynamictoken;
        }

        GridFields.Add(fieldVariableType, forcePosition);
        return fieldVariableType;
    }

    /// <summary>
    /// Label column with an image taken from a row path beside the text.
    /// </summary>
    public NorrorelGridField AddFieldImageLabel(NorrorelTranslateToken headerToken,
        Expression<Func<T, object>> fieldBindingPath,
        Expression<Func<T, NorrorelImage>> imageBindingPath, int? forcePosition = null!)
        => AddFieldImageLabel(headerToken, fieldBindingPath?.PropertyPath(),
            imageBindingPath?.PropertyPath(),
            forcePosition);

    public NorrorelGridField AddFieldImageLabel(NorrorelTranslateToken headerToken,
        string? fieldBindingPath,
        string? imageBindingPath = null!, int? forcePosition = null)
    {
        // Image labels are read-only and left-aligned.
        var fieldText = new NorrorelGridField(NorrorelGridFieldType.ImageLabel, headerToken, fieldBindingPath, false)
        {
            ImageBindingPath = imageBindingPath, HorizontalAlignment = NorrorelGridFieldAlignment.Left
        };
        GridFields.Add(fieldText, forcePosition);
        return fieldText;
    }

    /// <summary>
    /// Key-identified image label column.
    /// </summary>
    public NorrorelGridField AddFieldImageLabel(NorrorelGridFieldKey gridFieldKey, Expression<Func<T, object>> fieldBindingPath,
        Expression<Func<T, NorrorelImage>> imageBindingPath, int? forcePosition = null!)
        => AddFieldImageLabel(gridFieldKey, fieldBindingPath?.PropertyPath(),
            imageBindingPath?.PropertyPath(),
            forcePosition);

    public NorrorelGridField AddFieldImageLabel(NorrorelGridFieldKey gridFieldKey,
        string fieldBindingPath,
        string imageBindingPath, int? forcePosition = null!)
    {
        var fieldText = new NorrorelGridField(NorrorelGridFieldType.ImageLabel, gridFieldKey, fieldBindingPath, false)
        {
            ImageBindingPath = imageBindingPath, HorizontalAlignment = NorrorelGridFieldAlignment.Left
        };
        GridFields.Add(fieldText, forcePosition);
        return fieldText;
    }

    /// <summary>
    /// Column edited through a command, with optional free typing in the cell.
    /// </summary>
    public NorrorelGridField AddFieldCommandEdit(NorrorelTranslateToken headerToken, Expression<Func<T, object>> fieldBindingPath, ICommand command,
        bool isTextEditable = false, bool isReadonly = false)
        => AddFieldCommandEdit(headerToken, fieldBindingPath?.PropertyPath(), command, isTextEditable, isReadonly);

    /// <summary>
    /// isReadonly builds the field as not editable.
    /// </summary>
    public NorrorelGridField AddFieldCommandEdit(NorrorelTranslateToken headerToken, string? fieldBindingPath, ICommand command, bool isTextEditable = false, bool isReadonly = false)
    {
        // Editability is the inverse of isReadonly, and the field is added without forcePosition.
        var field = new NorrorelGridField(NorrorelGridFieldType.CommandEdit, headerToken, fieldBindingPath, !isReadonly)
        {
            Command = command, IsCommandEditTextEditable = isTextEditable
        };
        GridFields.Add(field);
        return field;
    }

    /// <summary>
    /// isReadOnly builds the field as not editable.
    /// </summary>
    public NorrorelGridField AddFieldMultiSelect(NorrorelTranslateToken headerToken, Expression<Func<T, object>> fieldBindingPath,
        ICommand selectCommand, ICommand? clearCommand = null, bool isTextEditable = false, bool isReadOnly = false)
    {
        // The select command and an optional clear command are attached; the selector is converted
        // without a null check, and the field is added without a position.
        var field = new NorrorelGridField(NorrorelGridFieldType.MultiSelect, headerToken,
            fieldBindingPath.PropertyPath(), !isReadOnly)
        {
            Command = selectCommand, AdditionalCommand = clearCommand, IsCommandEditTextEditable = isTextEditable
        };
        GridFields.Add(field);
        return field;
    }

    /// <summary>
    /// File picker column, forwarded with the selector reduced to a path.
    /// </summary>
    public NorrorelGridField AddFieldFileEdit(NorrorelTranslateToken headerToken, Expression<Func<T, object>> fieldBindingPath,
        Func<RowCellValue, Task>? onGridCellUserEdited = null)
        => AddFieldFileEdit(headerToken, fieldBindingPath?.PropertyPath(), onGridCellUserEdited);

    public NorrorelGridField AddFieldFileEdit(NorrorelTranslateToken headerToken, string? fieldBindingPath,
        Func<RowCellValue, Task>? onGridCellUserEdited = null)
    {
        // File fields are always created editable and carry an optional edit handler.
        var field = new NorrorelGridField(NorrorelGridFieldType.FileEdit, headerToken, fieldBindingPath, true)
        {
            OnGridCellUserEdited = onGridCellUserEdited
        };
        GridFields.Add(field);
        return field;
    }

    public NorrorelGridField AddFieldHyperLink(NorrorelTranslateToken headerToken, Expression<Func<T, object>> fieldBindingPath,
        int? forcePosition = null!)
        => AddFieldHyperLink(headerToken, fieldBindingPath?.PropertyPath(),
            forcePosition);

    /// <summary>
    /// Read-only hyperlink column added at the optional position.
    /// </summary>
    public NorrorelGridField AddFieldHyperLink(NorrorelTranslateToken headerToken,
        string? fieldBindingPath,
        int? forcePosition = null!)
    {
        var fieldHyperLink = new NorrorelGridField(NorrorelGridFieldType.HyperLink, headerToken, fieldBindingPath, false);

        GridFields.Add(fieldHyperLink, forcePosition);
        return fieldHyperLink;
    }

    /// <summary>
    /// Releases what the context holds. User settings are saved first, then callbacks and dynamic
    /// expressions are nulled, the sub-context and each field's nested context and menu are
    /// disposed, and GridFields becomes null. AddField methods and ApplyTemplateSettings
    /// dereference GridFields, so the context must not be configured again afterwards.
    /// </summary>
    public void Dispose()
    {
        // Settings are saved before anything is cleared, while the attached grid's state is still
        // reachable.
        SaveUserSettings?.Invoke();
        // Replacing the saver with a no-op makes a repeated Dispose skip the save.
        SaveUserSettings = () => { };
        // Nulling these delegates and expressions drops references to whatever the assigned
        // handlers captured; later reads of the dynamic members through the explicit interface
        // members would then fail.
        SelectedItemChanged = null;
        SelectedItemsChanged = null;
        DynamicFixedFilter = null;
        DynamicItems = null;
        DynamicTopItems = null;
        DynamicBottomItems = null;

        RowDoubleClicked = null;
        OnScrollbarDecorating = null;

        ItemsStartDrag = null;
        ItemsDropped = null;
        ItemsDropping = null;
        ExpandAllNodes = null;
        CollapseAllNodes = null;


        // The nested grid context is disposed before the reference is cleared.
        SubContext?.Dispose();
        SubContext = null;
        CustomSortHandler = null;

        AddNewItem = null;
        ValidateRow = null;
        CanAddNewItem = null;
        OnNewItemAdded = null;

        // The null check makes a second Dispose skip the field loop.
        if (GridFields != null)
        {
            // Each field's handlers and selected item are cleared, and any lookup context or
            // context menu it owns is disposed before its reference is removed.
            foreach (var f in GridFields!)
            {
                f.OnGridCellUserEdited = null!;
                f.OnGridCellUserEditing = null!;
                f.OnColumnReplaceValues = null!;
                f.SelectedItem = null!;
                f.HeaderCheckboxChanged = null!;
                f.GridContext?.Dispose();
                f.GridContext = null;
                f.ContextMenuItems?.Dispose();
                f.ContextMenuItems = null;
            }
            // Clearing the collection afterwards means GetField returns null from now on.
            GridFields = null!;
        }
    }

    /// <summary>
    /// Removes fields that a template marks as unavailable, matching fields by their key names. For
    /// fields keyed A, B and C and settings marking B and D unavailable, B is removed and D is
    /// ignored. Fields without a key and dynamic columns take no part.
    /// </summary>
    public void ApplyTemplateSettings(IEnumerable<NorrorelGridTemplateSetting> settings)
    {
        // Groups fields by key and keeps only non-dynamic keys that occur more than once, since
        // such keys cannot be matched unambiguously to a template entry.
        var duplicateKeys = GridFields.GroupBy(x => x.Key)
            .Where(x => x.Key != null! && x.Key.IsNotDynamicColumn && x.Count() > 1).ToList();

        if (duplicateKeys.Any())
        {
            // The message joins the duplicate key names with commas; Aggregate is only reached
            // once Any has confirmed there is at least one group.
            throw new InvalidOperationException(
                $"Template settings can not be applied. Some fields have duplicate keys ({duplicateKeys.Select(x => x.Key.Name).Aggregate((x, y) => x + ", " + y)}).");
        }

        // The lookup is keyed by Key.Name, so two distinct keys sharing a name make ToDictionary
        // throw ArgumentException.
        var dictionary = GridFields.Where(x => x.Key != null! && x.Key.IsNotDynamicColumn)
            .ToDictionary(x => x.Key.Name, x => x);

        // Settings whose name yields no field leave the collection unchanged, and available
        // settings never add or restore fields.
        foreach (var t in settings)
        {
            var field = dictionary.GetValueForKey(t.FieldKeyName);

            if (field != null && !t.IsAvailable)
            {
                GridFields.Remove(field);
            }
        }
    }

    /// <summary>
    /// Binds the context's action slots to the given grid control so view-model code can clear
    /// filters, focus, refresh, read visible rows or bracket updates without holding the control.
    /// The lambdas capture gridControl, so the control stays referenced until
    /// DetachDelegatedMethods replaces them.
    /// </summary>
    public void AttachDelegatedMethods(INorrorelGridControl gridControl)
    {
        ClearUserSorting = gridControl.ClearUserSorting;
        // Focus, ForceGridFieldChange and VisibleItems are wrapped in lambdas, so VisibleItems
        // reads the control's property each time it is invoked.
        Focus = () => gridControl.Focus();
        ForceGridFieldChange = () => gridControl.ForceGridFieldChange();
        VisibleItems = () => gridControl.VisibleItems;
        RefreshData = gridControl.UpdateLayoutAndRefreshData;
        ClearFilters = gridControl.ClearFilters;
        ScrollSelectedItemIntoView = gridControl.ScrollSelectedItemIntoView;
        // The private hooks used by DoDataUpdate and CommitEditing are set here and nowhere else.
        _beginDataUpdate = gridControl.BeginDataUpdate;
        _endDataUpdate = gridControl.EndDataUpdate;
        _commitEditing = gridControl.CommitEditing;
    }

    /// <summary>
    /// Replaces each attached slot with a no-op, so later calls do nothing instead of reaching a
    /// detached control; Dispose does not call this.
    /// </summary>
    public void DetachDelegatedMethods()
    {
        ClearUserSorting = () => { };
        Focus = () => { };
        ForceGridFieldChange = () => { };
        // While detached, VisibleItems returns null rather than an empty list.
        VisibleItems = () => null;
        RefreshData = () => { };
        ClearFilters = () => { };
        ScrollSelectedItemIntoView = () => { };

        // With the hooks null, DoDataUpdate runs its action unbracketed and CommitEditing does
        // nothing.
        _beginDataUpdate = null;
        _endDataUpdate = null;
        _commitEditing = null;
    }


    /// <summary>
    /// Optional new-row hooks; the interface wrappers below fill in defaults when they are unset.
    /// </summary>
    public Func<Task<object>>? AddNewItem { get; set; }
    public Func<object, Task<(bool IsValid, string Message)>>? CanAddNewItem { get; set; }
    public Func<object, Task>? InitNewItem { get; set; }
    public Func<object, Task>? OnNewItemAdded { get; set; }

    /// <summary>
    /// Without an AddNewItem factory the grid receives null as the new item.
    /// </summary>
    Func<Task<object>>? INorrorelGridContext.AddNewItem => async () =>
    {
        return await (AddNewItem?.Invoke() ?? Task.FromResult<object>(null!));
    };

    /// <summary>
    /// An unset CanAddNewItem answers (false, null), which rejects every new item.
    /// </summary>
    Func<object, Task<(bool IsValid, string Message)>>? INorrorelGridContext.CanAddNewItem => async o =>
    {
        return await (CanAddNewItem?.Invoke(o) ??
                      Task.FromResult<(bool IsValid, string Message)>((false, null!)));
    };

    /// <summary>
    /// Init and added notifications complete at once when no handler is set.
    /// </summary>
    Func<object, Task>? INorrorelGridContext.InitNewItem => async o =>
    {
        await (InitNewItem?.Invoke(o) ?? Task.CompletedTask);
    };

    Func<object, Task>? INorrorelGridContext.OnNewItemAdded => async o =>
    {
        await (OnNewItemAdded?.Invoke(o) ?? Task.CompletedTask);
    };

    public NorrorelNewItemRowPosition NewItemRowPosition { get; set; }
    public string? NewItemRowDefaultFocusedColumn { get; set; }


    /// <summary>
    /// Starts as a no-op; AttachDelegatedMethods points it at the grid's layout update and data
    /// refresh, and DetachDelegatedMethods resets it.
    /// </summary>
    public Action? RefreshData { get; set; } = () => { };


    public bool EnableColumnMenu { get; set; }
    public bool AllowColumnFiltering { get; set; }
    public bool ShowSearchPanelMRUButton { get; set; }


    /// <summary>
    /// For reference types this clears the selection back to null.
    /// </summary>
    public void ResetSelectedItem()
    {
        SelectedItem = default!;
    }


    public INorrorelGridPasteContentHandler? PasteContentHandler { get; set; }

    /// <summary>
    /// Manages the empty states that are currently active on the grid, if any.
    /// </summary>
    public IManageGridControlEmptyStates? EmptyStatesManager { get; set; }

    /// <summary>
    /// Whether we want to show empty states at all. Otherwise, the given <see cref="EmptyStatesManager"/> wont be used.
    /// </summary>
    public bool ShowEmptyStates { get; set; }

    /// <summary>
    /// Adds a predefined empty state manager. 
    /// </summary>
    public NorrorelGridContext<T> WithEmptyStatesManager(IManageGridControlEmptyStates emptyStatesManager)
    {
        // Setting a manager also switches ShowEmptyStates on, so a context where it had been
        // turned off shows empty states again.
        ShowEmptyStates = true;
        EmptyStatesManager = emptyStatesManager;
        
        return this;
    }

    /// <summary>
    /// Overrides the used state detection. Should be used if you want a specialized kind of empty state behavior, but don't want to configure the whole manager.
    /// </summary>
    public NorrorelGridContext<T> WithCustomDetermineStateCallback(
        Action<INorrorelGridContext, bool> determineCurrentStateCallback)
    {
        // Throws when no manager exists, as with the main constructor called without one, so set a
        // manager first with WithEmptyStatesManager.
        if (EmptyStatesManager is null)
        {
            throw new NorrorelException(NorrorelExceptionCode.ToRefactor, "Tried to set custom DetermineStateCallback, but EmptyStatesManager is null.");
        }

        // Only the state-detection callback is replaced; the states configured in the manager stay
        // as they are.
        EmptyStatesManager.DetermineCurrentState = determineCurrentStateCallback;

        return this;
    }

    /// <summary>
    /// The interface version delegates to the typed one and returns the same context.
    /// </summary>
    INorrorelGridContext INorrorelGridContext.WithEmptyStatesManager(
        IManageGridControlEmptyStates emptyStatesManager) => WithEmptyStatesManager(emptyStatesManager);

    /// <summary>
    /// FOR TEST AUTOMATION PURPOSES ONLY.
    /// This identifier is used to identify a form element for test automations tools e.g. AutomationFramework (WinAppDriver).
    /// </summary>
    public string AutomationId { get; set; }

    /// <summary>
    /// Commits the grid's pending cell edit through the attached hook, and does nothing when no
    /// grid control is attached.
    /// </summary>
    public void CommitEditing()
    {
        _commitEditing?.Invoke();
    }

    /// <summary>
    /// Private hooks that only AttachDelegatedMethods fills and DetachDelegatedMethods clears, used
    /// by DoDataUpdate and CommitEditing.
    /// </summary>
    private Action? _beginDataUpdate;
    private Action? _endDataUpdate;
    private Action? _commitEditing;
}
