/*
 * Contract for the state and callbacks behind a data grid: item sources, selection, search, drag
 * and drop, lookup editing, footers, sorting, validation, new-item rows and empty states. The
 * non-generic INorrorelGridContext exposes rows as IList and object. INorrorelGridContext<T>
 * re-declares many of those members with new and typed signatures, so an implementation serves
 * both, and a caller gets whichever member its reference type selects. Callbacks are Func
 * delegates returning Task, so handlers run asynchronously. INorrorelGridControl is the view-side
 * counterpart passed to AttachDelegatedMethods, with DetachDelegatedMethods as the paired call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.UserSettings.Controls;

namespace Norrorel.Framework.Frontend.Classes.Grid;

public interface INorrorelGridContext : ICanBeBusy, IDisposable
{
    IList Items { get; set; }

    /// <summary>
    /// The Dynamic item properties are expression trees rather than delegates, so they can be
    /// inspected as well as compiled. TopItems has both a list form and a dynamic form; bottom
    /// items have only DynamicBottomItems.
    /// </summary>
    Expression<Func<IEnumerable>> DynamicItems { get; set; }

    IList TopItems { get; set; }

    Expression<Func<IEnumerable>> DynamicTopItems { get; set; }

    Expression<Func<IEnumerable>> DynamicBottomItems { get; set; }

    /// <summary>
    /// SelectedItem and CurrentItem are separate properties, untyped here; the generic interface
    /// replaces both with T.
    /// </summary>
    object SelectedItem { get; set; }

    object CurrentItem { get; set; }

    /// <summary>
    /// Settable here, while INorrorelGridContext&lt;T&gt; exposes a get-only
    /// NorrorelObservableCollection&lt;T&gt; under the same name.
    /// </summary>
    IList SelectedItems { get; set; }

    bool IsHierarchical { get; set; }

    /// <summary>
    /// Selects by an int id, independent of the type of SelectedItem.
    /// </summary>
    void Select(int id);

    /// <summary>
    /// Get-only here; the generic interface adds setters with typed arguments, e.g. Func&lt;T,
    /// Task&gt; for SelectedItemChanged.
    /// </summary>
    Func<object, Task> SelectedItemChanged { get; }

    Func<IEnumerable, Task> SelectedItemsChanged { get; }

    Func<object, Task> RowDoubleClicked { get; }

    Func<object, NorrorelGridScrollbarDecoration> OnScrollbarDecorating { get; }

    /// <summary>
    /// Wird für die Suche verwendet ("GridSearchTextChanged"), aber auch "GridSetNextSelectedRow"
    /// o.ä.
    /// </summary>
    Func<string, Task> SearchTextChanged { get; set; }

    NorrorelGridFieldCollection GridFields { get; }

    NorrorelObservableCollection<NorrorelGridBand> GridBands { get; }

    IControlUserSetting UserSettings { get; set; }

    /// <summary>
    ///     Menu, das rechts geklickt auf der Gridoberfläche angeboten wird.
    /// </summary>
    NorrorelMenuItemCollection ContextMenuItems { get; set; }

    NorrorelGridField SelectedColumn { get; set; }

    /// <summary>
    /// A flags value, so modes combine, e.g. Drag | Drop = 3.
    /// </summary>
    NorrorelGridDragDropMode DragDropMode { get; set; }

    bool IsDragging { get; set; }

    Func<Task> ItemsStartDrag { get; }

    Func<Task<bool>> CanDragItems { get; }

    /// <summary>
    /// Returns Task&lt;bool&gt;. It receives the dragged objects, the target row, a
    /// DragDropTargetMode, an untyped object and a bool; the signature does not name the last two.
    /// </summary>
    Func<IList<object>, object, DragDropTargetMode, object, bool, Task<bool>> ItemsDropping { get; }

    /// <summary>
    ///     Siehe INorrorelLookupEdit6FormField und dem "DragHelper_internalDrop_dragBoundLookup_handleDrop"
    ///     für ein Beispiel wann dies aufgerufen wird.
    /// </summary>
    Func<IList<object>, object, DragDropTargetMode, INorrorelGridContext, Task> ItemsDropped { get; }

    /// <summary>
    /// Shares its signature with ItemsDropped; both pass a grid context as the last argument.
    /// </summary>
    Func<IList<object>, object, DragDropTargetMode, INorrorelGridContext, Task> ItemsAfterDropped { get; }

    bool DragDropRelocationHandledByGridControl { get; set; }

    bool SearchVisible { get; set; }

    bool AllowSearchPanel { get; set; }

    bool DisableAllCellDecoration { get; set; }

    /// <summary>
    /// Get-only here and settable as NorrorelFilter&lt;T&gt; in the generic interface. It sits
    /// alongside the DynamicFixedFilter and DynamicFixedFilterValues expressions.
    /// </summary>
    INorrorelFilter FixedFilter { get; }

    Expression<Func<INorrorelFilter>> DynamicFixedFilter { get; set; }

    Expression<Func<List<object>>> DynamicFixedFilterValues { get; set; }

    /// <summary>
    /// This T is the method's own type parameter, not the T of INorrorelGridContext&lt;T&gt;; the
    /// lambda over it picks the field.
    /// </summary>
    NorrorelGridField GetField<T>(Expression<Func<T, object>> fieldBindingPath);

    int TopRowIndex { get; set; }

    bool IsUsedInLookupEditGridField { get; set; }

    bool IsUsedInStandaloneLookupEdit { get; set; }

    IControlUserSetting UserSettingsForLookupEdit { get; set; }

    /// <summary>
    /// Both lookup members are plain strings. WithLookupDisplayMember and WithLookupValueMember
    /// take the same strings and return the context, so calls can be chained.
    /// </summary>
    string LookupDisplayMember { get; set; }

    string LookupValueMember { get; set; }

    bool HideLookupEditValueWhenNoPermission { get; set; }

    string SubItemsBindingPath { get; }

    INorrorelGridContext SubContext { get; }

    bool IsSubContext { get; set; }

    bool ShowAutoFilterRow { get; set; }

    bool EnableHideUnhideAutoFilterRow { get; set; }

    bool ImmediateUpdateRowPosition { get; set; }

    bool ShowColumnHeaders { get; set; }

    bool ShowGroupPanel { get; set; }

    bool ShowCheckBoxes { get; set; }

    string CheckboxFieldName { get; set; }

    /// <summary>
    /// An async handler receiving an untyped object.
    /// </summary>
    Func<object, Task> NodeCheckHandler { get; set; }

    bool CheckBoxRecurseSelection { get; set; }

    bool ShowIndicator { get; set; }

    bool ShowFooter { get; set; }

    /// <summary>
    ///     Wird im Footer eingeblendet:
    ///     "Total (mit Selektion)"
    /// </summary>
    bool ShowSelectedOnFooter { get; set; }

    /// <summary>
    ///     Wird im Footer eingeblendet:
    ///     "Total"
    /// </summary>
    bool ShowTotalOnFooter { get; set; }

    bool ShowEditorButtonsAlways { get; set; }

    /// <summary>
    /// Row colors use NorrorelColor, whereas WatermarkTokenForeground uses a WPF Brush.
    /// </summary>
    NorrorelColor AlternateRowColor { get; set; }

    NorrorelColor BackgroundRowColor { get; set; }

    bool IsMultiSelect { get; set; }

    NorrorelTranslateToken WatermarkToken { get; set; }

    Brush WatermarkTokenForeground { get; set; }

    /// <summary>
    /// These settable Action and Func slots share names with INorrorelGridControl members, as do
    /// Focus, ForceGridFieldChange, ScrollSelectedItemIntoView, ClearUserSorting and VisibleItems
    /// further down. Invoking one directly while it is null throws NullReferenceException.
    /// </summary>
    Action ClearFilters { get; set; }

    Action ExpandAllNodes { get; set; }

    Action<object> ExpandHierarchicalNodes { get; set; }

    Action CollapseAllNodes { get; set; }

    Action RestoreNodeState { get; set; }

    Action SaveNodeState { get; set; }

    ICommand SelectFromListCommand { get; set; }

    bool SynchronizeSingleSelectFromListWithLookupSelectedItem { get; set; }

    Action SaveUserSettings { get; set; }

    INorrorelGridContext WithLookupValueMember(string m);

    INorrorelGridContext WithLookupDisplayMember(string m);

    void ApplyTemplateSettings(IEnumerable<NorrorelGridTemplateSetting> settings);

    Action Focus { get; set; }

    Action ForceGridFieldChange { get; set; }

    Action ScrollSelectedItemIntoView { get; set; }

    bool ShowGridLines { get; set; }

    bool HideTreeLines { get; set; }

    bool HighlightItemOnHover { get; set; }

    bool EnableRowValidation { get; set; }

    NorrorelRowValidationExceptionMode RowValidationExceptionMode { get; set; }

    /// <summary>
    /// ValidateRow and CanAddNewItem both return a (bool IsValid, string Message) tuple, so a
    /// failed check can carry its text.
    /// </summary>
    Func<object, Task<(bool IsValid, string Message)>> ValidateRow { get; }

    bool HideEntitiesBlockedBySecurity { get; set; }

    bool HideSystemEntities { get; set; }

    // Delegiert verwendete Methoden zur Laufzeit an das "echte" IADifoControl,
    // um Base-Klassen-Aufrufe zu vermeiden.
    void AttachDelegatedMethods(INorrorelGridControl gridControl);

    void DetachDelegatedMethods();

    /// <summary>
    /// AddNewItem produces the new object asynchronously; InitNewItem and OnNewItemAdded each take
    /// an object and return Task.
    /// </summary>
    Func<Task<object>> AddNewItem { get; }

    Func<object, Task<(bool IsValid, string Message)>> CanAddNewItem { get; }

    Func<object, Task> InitNewItem { get; }

    Func<object, Task> OnNewItemAdded { get; }

    /// <summary>
    /// Get-only: None, Top (alias OnTop) or Bottom.
    /// </summary>
    NorrorelNewItemRowPosition NewItemRowPosition { get; }

    string NewItemRowDefaultFocusedColumn { get; set; }

    Func<IList> VisibleItems { get; set; }

    Action RefreshData { get; set; }

    bool DisableConditionalFormatting { get; set; }

    bool EnableCustomRowColoring { get; set; }

    bool AllowBandMultiRow { get; set; }

    bool EnableColumnMenu { get; set; }

    bool AllowColumnFiltering { get; set; }

    bool AddBandSeparator { get; set; }

    bool ShowSearchPanelMRUButton { get; set; }

    /// <summary>
    /// WithEmptyStatesManager takes the same manager type and returns the context for chaining;
    /// ShowEmptyStates is a separate switch.
    /// </summary>
    IManageGridControlEmptyStates EmptyStatesManager { get; set; }
    bool ShowEmptyStates { get; set; }

    INorrorelGridContext WithEmptyStatesManager(IManageGridControlEmptyStates emptyStatesManager);

    void ResetSelectedItem();

    INorrorelGridPasteContentHandler PasteContentHandler { get; set; }

    bool AllowCopyColumnTo { get; set; }

    /// <summary>
    /// Get-only here and settable in the generic interface; DynamicSequencer is the
    /// expression-based property next to it.
    /// </summary>
    INorrorelSequencer Sequencer { get; }

    Expression<Func<INorrorelSequencer>> DynamicSequencer { get; set; }

    Action ClearUserSorting { get; set; }

    bool ForceSequencerOnSortingCleared { get; set; }

    INorrorelGridSortHandler CustomSortHandler { get; set; }

    NorrorelSortedFields SortedFields { get; set; }

    bool AllowSorting { get; set; }

    /// <summary>
    /// None or HasId, which Id aliases.
    /// </summary>
    NorrorelGridSortEqualValueTieBreaker GridSortEqualValueTieBreaker { get; set; }

    string AutomationId { get; set; }
}

/// <summary>
/// Re-lists ICanBeBusy, which it already inherits through INorrorelGridContext. Each new member
/// hides the base member of the same name, so code holding an INorrorelGridContext reference
/// reaches the untyped member.
/// </summary>
public interface INorrorelGridContext<T> : INorrorelGridContext, ICanBeBusy
{
    NorrorelObservableCollection<T> SelectedItems { get; }

    /// <summary>
    /// IEnumerable&lt;T&gt; here, while the base declares IList, so a typed caller cannot index or
    /// add through this member.
    /// </summary>
    new IEnumerable<T> Items { get; set; }

    new Expression<Func<IEnumerable<T>>> DynamicItems { get; set; }

    new IList<T> TopItems { get; set; }

    new Expression<Func<IList<T>>> DynamicTopItems { get; set; }

    new Func<T, Task> SelectedItemChanged { get; set; }

    new Func<IList<T>, Task> SelectedItemsChanged { get; set; }

    /// <summary>
    ///     Wird verwendet, wenn Daten aus dem Grid gezogen wurden, (man klickt und zieht)
    ///     auf den Daten gestartet wurde und diese gezogen werden müssen und/oder
    ///     man anderweitig weitere Daten ermitteln oder hinzuladen will.
    /// </summary>
    new Func<Task> ItemsStartDrag { get; set; }

    new Func<Task<bool>> CanDragItems { get; set; }

    /// <summary>
    /// Same as the base ItemsDropping, except that the target row is typed T.
    /// </summary>
    new Func<IList<object>, T, DragDropTargetMode, object, bool, Task<bool>> ItemsDropping { get; set; }

    new Func<IList<object>, T, DragDropTargetMode, INorrorelGridContext, Task> ItemsDropped { get; set; }

    new Func<IList<object>, T, DragDropTargetMode, INorrorelGridContext, Task> ItemsAfterDropped { get; set; }

    new Func<T, Task> RowDoubleClicked { get; set; }

    new T CurrentItem { get; set; }

    new T SelectedItem { get; set; }

    /// <summary>
    /// Stays get-only, unlike most callbacks re-declared here, which gain setters.
    /// </summary>
    new Func<T, NorrorelGridScrollbarDecoration> OnScrollbarDecorating { get; }

    new NorrorelFilter<T> FixedFilter { get; set; }

    new INorrorelSequencer Sequencer { get; set; }

    /// <summary>
    /// Returns the concrete NorrorelGridContext&lt;T&gt; rather than the interface so typed
    /// chaining can continue.
    /// </summary>
    new NorrorelGridContext<T> WithLookupValueMember(Expression<Func<T, object>> member);

    new NorrorelGridContext<T> WithLookupDisplayMember(Expression<Func<T, object>> member);
}

/// <summary>
/// View-side operations handed to AttachDelegatedMethods. Focus returns bool here, whereas the
/// context's Focus slot is a parameterless Action.
/// </summary>
public interface INorrorelGridControl
{
    bool Focus();

    void ForceGridFieldChange();

    void ClearUserSorting();

    IList VisibleItems { get; }

    void UpdateLayoutAndRefreshData();

    void ClearFilters();

    void ScrollSelectedItemIntoView();

    void BeginDataUpdate();

    void EndDataUpdate();

    void CommitEditing();
}
