/*
 * Extends the base grid so that one INorrorelGridContext drives it. When GridContext changes, the
 * grid drops its old bindings, builds a tree or table view and binds a set of dependency
 * properties (fields, filter, sequencer, sort state, drag-drop mode, user settings, selection) to
 * the context. Columns and bands are built from the context's collections and kept in step with
 * later adds and removes. Layout and collapsed tree nodes go to and from user settings as JSON.
 * Sorting has three layers: a hidden "HiddenSequencerField" column ordered by the sequencer, a
 * key-property tie-breaker kept last in any sort, and SortedFields mirrored both ways with the
 * context under the _isSorting guard. BindEvents and UnbindEvents detach and reattach the handlers
 * on each load, unload and context change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Data;
using System.Windows.Threading;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.WpfControls.Controls.DragDrop;
using Norrorel.Framework.Frontend.WpfControls.Controls.GridControl;
using Norrorel.Framework.Frontend.WpfControls.Controls.GridControlPerf.Column;
using Norrorel.Framework.Frontend.WpfControls.Controls.GridControlPerf.Converters;
using Norrorel.Framework.Frontend.WpfControls.Controls.GridControlPerf.Views;
using Norrorel.Framework.Frontend.WpfControls.Controls.Menu;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.UserSettings.Controls;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Utils;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Serialization;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.DragDrop;
using DevExpress.Xpf.Grid.Native;
using DevExpress.Xpf.Grid.TreeList;
using DevExpress.Xpf.Printing;
using DevExpress.XtraGrid;
using DevExpress.XtraPrinting;
using Newtonsoft.Json;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    /// <summary>
    /// Derived types pass the IDataControlOriginationElement through the protected constructor.
    /// Several paths cast to NorrorelGridControl, so the syncer and sorted-fields logic expect that
    /// subtype.
    /// </summary>
    public abstract class NorrorelGridControlBase : DevExpress.Xpf.Grid.GridControl, ISupportsUserSettings, INorrorelGridControl
    {
        /// <summary>
        /// The settings object this grid last registered with. UnregisterFromUserSettings uses it,
        /// so it can unregister from the right object even after UserSettings has been rebound to a
        /// new value or to null.
        /// </summary>
        private IControlUserSetting _userSettingsRegisteredTo;
        /// <summary>
        /// Created once per grid. While events are bound it receives PreviewTextInput, and the same
        /// instance is used on both attach and detach so that the -= actually removes the handler.
        /// </summary>
        private readonly NorrorelGridControlEditorHelper _norrorelGridControlEditorHelper;
#pragma warning disable CA1822
#pragma warning restore CA2213

        /// <summary>
        /// Its change callback rebuilds the view and every context binding. The CLR setter also
        /// calls OnGridContextChanged itself after SetValue.
        /// </summary>
        public static readonly DependencyProperty GridContextProperty = DependencyProperty.Register("GridContext",
            typeof(INorrorelGridContext), typeof(NorrorelGridControlBase),
            new PropertyMetadata(null, GridContextChangedCallBack));

        /// <summary>
        /// The callback acts only when the new value is non-null and the view is a
        /// NorrorelTableView. Setting it back to null does nothing to the view.
        /// </summary>
        public static readonly DependencyProperty FocusedAutoFilterCellProperty = DependencyProperty.Register(
            "FocusedAutoFilterCell", typeof(string), typeof(NorrorelGridControlBase),
            new PropertyMetadata(null, FocusedAutoFilterCellChangedCallBack));

        /// <summary>
        /// Copied into AutomationProperties.AutomationId whenever the new value is non-empty.
        /// Clearing it leaves the last automation id on the element.
        /// </summary>
        public static readonly DependencyProperty AutomationIdProperty = DependencyProperty.Register(
            "AutomationId", typeof(string), typeof(NorrorelGridControlBase), new PropertyMetadata(null, AutomationIdChanged));

        /// <summary>
        /// Bound one way from the context. Each change replaces the view, a tree list when true and
        /// a table when false, through ApplyView.
        /// </summary>
        internal static readonly DependencyProperty IsHierarchicalProperty = DependencyProperty.Register(
            "IsHierarchical", typeof(bool), typeof(NorrorelGridControlBase),
            new PropertyMetadata(false, IsHierarchicalChangedCallBack));

        /// <summary>
        /// A change to a new collection rebuilds all columns. A change from a collection to null
        /// only unsubscribes the change handlers and leaves the existing columns in place.
        /// </summary>
        internal static readonly DependencyProperty GridFieldsProperty = DependencyProperty.Register(
            "GridFields", typeof(NorrorelGridFieldCollection), typeof(NorrorelGridControlBase),
            new PropertyMetadata(null, GridFieldsChangedCallBack));

        /// <summary>
        /// Static, so one builder instance serves every grid in the process. Each call receives the
        /// target grid and context explicitly.
        /// </summary>
        protected static readonly NorrorelGridFieldColumnBuilder ColumnBuilder = new();

        /// <summary>
        /// Holds a lambda whose body produces the rows. OnDynamicItemsChanged turns it into the
        /// ItemsSource binding.
        /// </summary>
        protected static readonly DependencyProperty DynamicItemsProperty = DependencyProperty.Register("DynamicItems",
            typeof(LambdaExpression), typeof(NorrorelGridControlBase),
            new PropertyMetadata(null, DynamicItemsChangedCallBack));

        /// <summary>
        /// Bound two way to the context. Each change re-registers the grid with the new settings
        /// object, and that registration takes effect only once the control is loaded.
        /// </summary>
        public static readonly DependencyProperty UserSettingsProperty = DependencyProperty.Register("UserSettings",
            typeof(IControlUserSetting), typeof(NorrorelGridControlBase),
            new PropertyMetadata(null, OnUserSettingsChanged));

        /// <summary>
        /// Bound two way to the context. true shows the search panel and false hides it.
        /// </summary>
        internal static readonly DependencyProperty SearchVisibleProperty = DependencyProperty.Register("SearchVisible",
            typeof(bool), typeof(NorrorelGridControlBase), new PropertyMetadata(false, OnSearchVisibleChanged));

        /// <summary>
        /// Each non-null change clears the view's row-cell menu and rebuilds it from these items.
        /// </summary>
        private static readonly DependencyProperty ContextMenuItemsProperty = DependencyProperty.Register(
            "ContextMenuItems", typeof(NorrorelMenuItemCollection), typeof(NorrorelGridControlBase),
            new PropertyMetadata(null, OnContextMenuItemsChanged));

        /// <summary>
        /// Any change, including to null, reruns ApplyFilter, which recomputes FixedFilter from
        /// this value and DynamicFilterValues.
        /// </summary>
        public static readonly DependencyProperty FilterProperty = DependencyProperty.Register("Filter",
            typeof(INorrorelFilter), typeof(NorrorelGridControlBase), new PropertyMetadata(null, (s, e) =>
            {
                var grid = ((NorrorelGridControlBase)s);
                grid.ApplyFilter();
            }));

        /// <summary>
        /// Works together with Filter: a filter that requires dynamic values is not applied until
        /// this list is non-null.
        /// </summary>
        public static readonly DependencyProperty DynamicFilterValuesProperty = DependencyProperty.Register(
            "DynamicFilterValues", typeof(List<object>), typeof(NorrorelGridControlBase), new PropertyMetadata(null,
                (s, e) =>
                {
                    var grid = ((NorrorelGridControlBase)s);
                    grid.ApplyFilter();
                }));

        /// <summary>
        /// A non-null value builds a nested detail grid for child rows, and null removes the
        /// detail.
        /// </summary>
        public static readonly DependencyProperty SubContextProperty = DependencyProperty.Register("SubContext",
            typeof(INorrorelGridContext), typeof(NorrorelGridControlBase), new PropertyMetadata(null, OnSubContextChanged));

        /// <summary>
        /// When a new syncer is assigned, the callback increments that syncer's synced-grid count.
        /// The grid adds itself to the syncer on load and disposes it on unload.
        /// </summary>
        public static readonly DependencyProperty GridSyncerProperty = DependencyProperty.Register("GridSyncer",
            typeof(NorrorelGridSyncer), typeof(NorrorelGridControl), new PropertyMetadata(null, OnGridSyncerChanged));
#pragma warning restore CA1822

        /// <summary>
        /// Kept in step with CurrentColumn in both directions. The setter's equality check ends the
        /// round trip that starts when the current column changes.
        /// </summary>
        internal static readonly DependencyProperty SelectedColumnProperty = DependencyProperty.Register(
            "SelectedColumn", typeof(NorrorelGridField), typeof(NorrorelGridControlBase),
            new PropertyMetadata(null, SelectedColumnChangedCallBack));

        /// <summary>
        /// A flags value; the drag-drop code tests Drag, Drop and DropIntoRootAllowed with HasFlag.
        /// Any value other than None installs a drag-drop behavior.
        /// </summary>
        public static readonly DependencyProperty DragDropModeProperty = DependencyProperty.Register("DragDropMode",
            typeof(NorrorelGridDragDropMode), typeof(NorrorelGridControlBase),
            new PropertyMetadata(NorrorelGridDragDropMode.None, DragDropModeChanged));

        /// <summary>
        /// Bound two way to the context's SortedFields. Its callback replays the given field order
        /// onto the grid's sorting.
        /// </summary>
        public static readonly DependencyProperty SortFieldsProperty = DependencyProperty.Register(
            "SortedFields", typeof(NorrorelSortedFields), typeof(NorrorelGridControl),
            new PropertyMetadata(null, OnSortedFieldsChanged));

        /// <summary>
        /// Defaults to true. When sorting is cleared and a sequencer exists, the grid falls back to
        /// sorting by the hidden sequencer column.
        /// </summary>
        public static readonly DependencyProperty ForceSequencerOnSortingClearedProperty = DependencyProperty.Register(
            "ForceSequencerOnSortingCleared", typeof(bool), typeof(NorrorelGridControlBase),
            new PropertyMetadata(true));

        /// <summary>
        /// Each change rebuilds the hidden sequencer column. A non-null sequencer also decides
        /// which rows OnCustomRowFilter keeps visible.
        /// </summary>
        public static readonly DependencyProperty SequencerProperty = DependencyProperty.Register("Sequencer",
            typeof(INorrorelSequencer), typeof(NorrorelGridControlBase), new PropertyMetadata(null, SequencerChanged));

        /// <summary>
        /// Holds anonymous { row, field } pairs. Anonymous types compare by value over their
        /// members, so a fresh new { row, field } made from the same row and field references finds
        /// the stored entry. While the async edit callback for a cell is pending, later set-data
        /// calls for that cell are ignored.
        /// </summary>
        private readonly HashSet<object> _ongoingUnboundChanges = new();

        /// <summary>
        /// Set while OnSortedFieldsChanged replays a sort order. While it is set,
        /// SortInfoOnCollectionChanged does not write SortedFields back, so the context does not
        /// get half-built orders.
        /// </summary>
        private bool _isSorting;

        /// <summary>
        /// The handlers attached here live as long as the control. BindEvents and UnbindEvents
        /// never touch them, so they are not detached on unload.
        /// </summary>
        protected NorrorelGridControlBase(IDataControlOriginationElement dataControlOriginationElement) : base(
            dataControlOriginationElement)
        {
            // These serialization hooks keep FilterString, View, and certain dynamic or hidden
            // columns and bands out of the saved layout.
            AddHandler(DXSerializer.AllowPropertyEvent, new AllowPropertyEventHandler(AllowPropertySerialize));

            DXSerializer.AddShouldSerializeCollectionItemHandler(this, ShouldSerializeCollectionItem);

            CustomRowFilter += OnCustomRowFilter;
            CustomColumnSort += OnCustomColumnSort;

            _norrorelGridControlEditorHelper = new NorrorelGridControlEditorHelper(this);
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // The setting is reached through the type name, so it is static and applies to every
            // data control in the process. It is set again each time a grid initializes.
            DataControlBase.AllowInfiniteGridSize = false;
        }

        protected override void OnLoaded(object sender, RoutedEventArgs e)
        {
            base.OnLoaded(sender, e);
            // Registration happens here as well, because RegisterToUserSettings does nothing while
            // IsLoaded is false. A UserSettings value bound before load only takes effect at this
            // point.
            RegisterToUserSettings();
            // Unbinding before binding stops handlers from being attached twice when the control
            // is loaded more than once, for example after being moved in the visual tree.
            UnbindEvents();
            BindEvents();

            // Only the derived NorrorelGridControl is registered with the syncer; other types pass
            // null.
            if (GridSyncer != null) GridSyncer.Add(this as NorrorelGridControl);

            // Normally sender is this grid. The search text is reset on every load.
            if (sender is not NorrorelGridControlBase norrorelGridControlBase) return;
            if (norrorelGridControlBase.View.SearchControl != null)
                norrorelGridControlBase.View.SearchControl.SearchText = "";

            // Removing the handler first keeps exactly one Unloaded subscription, however many
            // times OnLoaded runs.
            Unloaded -= OnUnloaded;
            Unloaded += OnUnloaded;
        }

        protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Disposes the attached syncer, releases the settings registration and detaches the
            // handlers that BindEvents added. The handlers attached in the constructor stay.
            GridSyncer?.Dispose();
            UnregisterFromUserSettings();
            UnbindEvents();
        }

        protected virtual void BindEvents()
        {
            // Must stay symmetric with UnbindEvents. Both run on each load and on each context
            // change, and a handler added here without a matching removal there would fire once
            // for every rebind.
            SortInfo.CollectionChanged += SortInfoOnCollectionChanged;
            CustomUnboundColumnData += OnCustomUnboundColumnData;
            CustomColumnDisplayText += OnCustomColumnDisplayText;
            CurrentColumnChanged += OnCurrentColumnChanged;
            PreviewTextInput += _norrorelGridControlEditorHelper.OnPreviewTextInput;
        }

        protected virtual void UnbindEvents()
        {
            SortInfo.CollectionChanged -= SortInfoOnCollectionChanged;
            CustomUnboundColumnData -= OnCustomUnboundColumnData;
            CustomColumnDisplayText -= OnCustomColumnDisplayText;
            CurrentColumnChanged -= OnCurrentColumnChanged;
            PreviewTextInput -= _norrorelGridControlEditorHelper.OnPreviewTextInput;
        }

        /// <summary>
        /// Only these three exact values are rejected. Every other handle counts as a data row,
        /// including other negative numbers such as -1.
        /// </summary>
        public bool IsDataRowHandle(int rowHandle)
        {
            return rowHandle != -2147483645
                   && rowHandle != -2147483647
                   && rowHandle != int.MinValue;
        }


        public INorrorelGridContext GridContext
        {
            get => (INorrorelGridContext)GetValue(GridContextProperty);
            set
            {
                // The equality check skips the rebind when the same context instance is assigned
                // again.
                if (Equals(GridContext, value)) return;
                SetValue(GridContextProperty, value);
                OnGridContextChanged();
                RaisePropertyChanged();
            }
        }

        public string FocusedAutoFilterCell
        {
            get => (string)GetValue(FocusedAutoFilterCellProperty);
            set
            {
                // Uses an ordinal comparison, so strings that differ only in case count as
                // different and still raise the change.
                if (string.Equals(FocusedAutoFilterCell, value, StringComparison.Ordinal)) return;
                SetValue(FocusedAutoFilterCellProperty, value);
                RaisePropertyChanged();
            }
        }

        private static void FocusedAutoFilterCellChangedCallBack(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            if (d is NorrorelGridControlBase { FocusedAutoFilterCell: not null } grid &&
                grid.View is NorrorelTableView tableView) tableView.ApplyFocusedAutoFilterCell();
        }

        private static void AutomationIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (NorrorelGridControlBase)d;
            if (e.NewValue is string automationId && !string.IsNullOrEmpty(automationId))
                grid.SetValue(AutomationProperties.AutomationIdProperty, automationId);
        }

        public string AutomationId
        {
            get => (string)GetValue(AutomationIdProperty);
            set
            {
                if (string.Equals(AutomationId, value, StringComparison.Ordinal)) return;
                SetValue(AutomationIdProperty, value);
                RaisePropertyChanged();
            }
        }

        private static void GridContextChangedCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A wait cursor covers the whole rebuild. Order matters here: events are detached
            // first so no handler runs against a half-torn-down grid, then bindings and the old
            // context's delegates are released, the view is rebuilt, and only then is the new
            // context bound.
            using (new WaitCursor().CreateWaitCursor())
            {
                if (d is NorrorelGridControlBase grid)
                {
                    grid.UnbindEvents();
                    grid.UnbindGridContext();
                    (e.OldValue as INorrorelGridContext)?.DetachDelegatedMethods();
                    // The view is replaced before the new bindings are created, so the callbacks
                    // they fire (search panel, context menu, sorting) work against the new view.
                    grid.ApplyView();
                    if (grid.GridContext != null)
                        grid.OnGridContextChanged();
                    grid.BindEvents();
                }
            }
        }

        /// <summary>
        /// Clear all bindings to (grid)context
        /// </summary>
        protected virtual void UnbindGridContext()
        {
            // Runs first so the settings object is released while the old columns still exist.
            // Clearing ItemsSource drops the old rows before the new context binds its own.
            UnregisterFromUserSettings();
            ItemsSource = null;
            this.UnBindFrom(IsHierarchicalProperty);
            this.UnBindFrom(GridFieldsProperty);
            this.UnBindFrom(SearchVisibleProperty);
            this.UnBindFrom(ContextMenuItemsProperty);
            this.UnBindFrom(ShowLoadingPanelProperty);
            this.UnBindFrom(FilterStringProperty);
            this.UnBindFrom(FilterProperty);
            this.UnBindFrom(DynamicFilterValuesProperty);
            this.UnBindFrom(SequencerProperty);
            this.UnBindFrom(ForceSequencerOnSortingClearedProperty);
            this.UnBindFrom(DragDropModeProperty);
            this.UnBindFrom(SubContextProperty);
            this.UnBindFrom(UserSettingsProperty);
            this.UnBindFrom(SelectionModeProperty);
            this.UnBindFrom(SelectedColumnProperty);
            this.UnBindFrom(AutomationIdProperty);
        }

        /// <summary>
        /// Clean up any left over from the context
        /// <remarks>Do not clean binding to the grid as context might still be in Focus</remarks>
        /// </summary>
        /// <param name="oldGridContext"></param>
        protected virtual void CleanUpGridContext(INorrorelGridContext oldGridContext)
        {
            // A null context is a no-op. Only these two delegates on the old context are cleared.
            if (oldGridContext == null) return;
            oldGridContext.ClearUserSorting = null;
            oldGridContext.Focus = null;
        }

        protected virtual void OnGridContextChanged()
        {
            // Read before the bindings below are created, so it reflects the Sequencer value held
            // when this method was entered.
            var sequencerdefined = Sequencer != null;

            // Binding modes: SearchVisible, UserSettings, SelectedColumn and SortedFields are
            // two-way and write back to the context. SubContext is one-time, so later changes to
            // the context's SubContext do not rebuild the detail grid. The rest are one-way.
            this.BindTo(IsHierarchicalProperty, () => GridContext.IsHierarchical, BindingMode.OneWay, null, null,
                UpdateSourceTrigger.Default);
            this.BindTo(GridFieldsProperty, () => GridContext.GridFields, BindingMode.OneWay, null, null,
                UpdateSourceTrigger.Default);
            this.BindTo(SearchVisibleProperty, () => GridContext.SearchVisible, BindingMode.TwoWay, null, null,
                UpdateSourceTrigger.Default);
            this.BindTo(ContextMenuItemsProperty, () => GridContext.ContextMenuItems, BindingMode.OneWay,
                null,
                null, UpdateSourceTrigger.Default);
            this.BindTo(ShowLoadingPanelProperty, () => GridContext.BusyStatus.IsBusy, BindingMode.OneWay, null, null,
                UpdateSourceTrigger.Default);
            // Filter, DynamicFilterValues and Sequencer bind to expressions supplied by the
            // context rather than to fixed lambdas. The explicit cast of DynamicFixedFilterValues
            // throws InvalidCastException if the context holds a lambda of another type.
            this.BindTo(FilterProperty, GridContext.DynamicFixedFilter, BindingMode.OneWay, null, null,
                UpdateSourceTrigger.Default);
            this.BindTo(DynamicFilterValuesProperty,
                (Expression<Func<List<object>>>)GridContext.DynamicFixedFilterValues, BindingMode.OneWay, null,
                null,
                UpdateSourceTrigger.Default);
            this.BindTo(SequencerProperty, GridContext.DynamicSequencer, BindingMode.OneWay, null, null,
                UpdateSourceTrigger.Default);
            this.BindTo(ForceSequencerOnSortingClearedProperty, () => GridContext.ForceSequencerOnSortingCleared,
                BindingMode.OneWay, null, null, UpdateSourceTrigger.Default);
            this.BindTo(DragDropModeProperty, () => GridContext.DragDropMode, BindingMode.OneWay, null, null,
                UpdateSourceTrigger.Default);
            this.BindTo(SubContextProperty, () => GridContext.SubContext, BindingMode.OneTime, null, null,
                UpdateSourceTrigger.Default);
            this.BindTo(UserSettingsProperty, () => GridContext.UserSettings, BindingMode.TwoWay, null, null,
                UpdateSourceTrigger.Default);
            // The converter maps the context's boolean IsMultiSelect to the grid's SelectionMode.
            this.BindTo(SelectionModeProperty, () => GridContext.IsMultiSelect,
                BindingMode.OneWay,
                new IsMultiSelectToMultiSelectModeConverter(), null, UpdateSourceTrigger.Default);
            this.BindTo(SelectedColumnProperty, () => GridContext.SelectedColumn, BindingMode.TwoWay, null, null,
                UpdateSourceTrigger.Default);
            this.BindTo(SortFieldsProperty, () => GridContext.SortedFields, BindingMode.TwoWay,
                null, null, UpdateSourceTrigger.Default);
            this.BindTo(AutomationIdProperty, () => GridContext.AutomationId, BindingMode.OneWay, null, null,
                UpdateSourceTrigger.Default);

            // SaveUserSettings is implemented as an unregister, so after it runs the grid stays
            // unregistered until RegisterToUserSettings runs again. Dispatcher.CurrentDispatcher
            // is the dispatcher of the thread that invokes the delegate, not necessarily this
            // grid's Dispatcher.
            GridContext.AttachDelegatedMethods(this);
            GridContext.SaveUserSettings = () => { Dispatcher.CurrentDispatcher.Invoke(UnregisterFromUserSettings); };

            // Deferred through BeginInvoke so the columns built by the GridFields binding exist
            // first. If the hidden sequencer column is already there it is used as the sort;
            // otherwise UpdateSequencerSorting creates it.
            if (sequencerdefined)
                Dispatcher.BeginInvoke(() =>
                {
                    var column =
                        Columns.SingleOrDefault(x => x.Name == "HiddenSequencerField") as
                            NorrorelGridColumn;
                    if (column != null)
                        SortBy(column);
                    else
                        UpdateSequencerSorting(Sequencer);
                });
        }

        #region Tree

        protected bool IsHierarchical
        {
            get => (bool)GetValue(IsHierarchicalProperty);
            set
            {
                if (IsHierarchical == value) return;
                SetValue(IsHierarchicalProperty, value);
                RaisePropertyChanged();
            }
        }

        private static void IsHierarchicalChangedCallBack(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            if (d is NorrorelGridControlBase grid)
                grid.ApplyView();
        }

        protected virtual void ApplyView()
        {
            (View as IDisposable)?.Dispose();
            if (IsHierarchical)
            {
                var treeView = new NorrorelTreeListView { GridControl = this };
                GridContext.ExpandAllNodes = () => { Dispatcher.CurrentDispatcher.Invoke(() => { treeView.ExpandAllNodes(); }); };
                GridContext.CollapseAllNodes = () => { Dispatcher.CurrentDispatcher.Invoke(() => { treeView.CollapseAllNodes(); }); };
                GridContext.SaveNodeState = () => { Dispatcher.CurrentDispatcher.Invoke(() => { treeView.SaveNodesState(); }); };
                GridContext.RestoreNodeState = () => { Dispatcher.CurrentDispatcher.Invoke(() => { treeView.RestoreNodesState(); }); };
                // Looks up the node by its key value, then expands that node and every ancestor up
                // to the root.
                GridContext.ExpandHierarchicalNodes = (x) =>
                {
                    Dispatcher.CurrentDispatcher.Invoke(() =>
                    {
                        var node = treeView.GetNodeByKeyValue(x);
                        ExpandHierarchicalNodes(treeView, node);
                    });
                };
                View = treeView;
            }
            else
            {
                var tableView = new NorrorelTableView { GridControl = this };
                // ShowIndicator is bound two way between the table view and the context. Only the
                // table branch creates this binding.
                tableView.BindTo(TableView.ShowIndicatorProperty, () => GridContext.ShowIndicator,
                    BindingMode.TwoWay,
                    null, null, UpdateSourceTrigger.Default);
                View = tableView;
            }
        }

        /// <summary>
        /// Recurses up the ParentNode chain. For a node three levels deep it expands the node, its
        /// parent, its grandparent and the root, and stops when ParentNode is null.
        /// </summary>
        private static void ExpandHierarchicalNodes(NorrorelTreeListView treeView, TreeListNode node)
        {
            treeView.ExpandNode(node.RowHandle);
            var parentNode = node.ParentNode;
            if (parentNode != null) ExpandHierarchicalNodes(treeView, parentNode);
        }

        #endregion

        #region GridFields

        protected NorrorelGridFieldCollection GridFields
        {
            get => (NorrorelGridFieldCollection)GetValue(GridFieldsProperty);
            set
            {
                // Setting the same collection again is ignored. A new collection goes through
                // SetValue and then OnGridFieldsChanged.
                if (Equals(GridFields, value)) return;
                SetValue(GridFieldsProperty, value);
                OnGridFieldsChanged();
                RaisePropertyChanged();
            }
        }

        private static void GridFieldsChangedCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            using (new WaitCursor().CreateWaitCursor())
            {
                if (d is NorrorelGridControlBase grid)
                {
                    // Moving from a collection to null only unsubscribes. Any other change,
                    // including from null to a collection, rebuilds the columns.
                    if (e.OldValue is NorrorelGridFieldCollection && e.NewValue == null)
                        grid.UnsubscribeFieldChanges();
                    else
                        grid.OnGridFieldsChanged();
                }
            }
        }

        /// <summary>
        /// Unregisters first. OnGridFieldsChanged then registers again after the columns have been
        /// rebuilt, so the registration is made against the new columns.
        /// </summary>
        public void ForceGridFieldChange()
        {
            UnregisterFromUserSettings();
            OnGridFieldsChanged();
        }

        protected virtual void OnGridFieldsChanged()
        {
            // Remove added change handler to avoid triggers on add columns and events are double instantiated
            UnsubscribeFieldChanges();

            // Both conditions must hold to skip the rebuild. A grid that is not a subcontext still
            // builds its columns while loading.
            if (IsLoading)
                // Synchronous setting property Onload -> at the moment we only know of subcontexts. When this is set on load the gridfields are already loaded and dont need to be build
                if (GridContext?.IsSubContext ?? false) return;

            // Requires GridContext to be set, because DisableSortingIfAllowSortingIsDisabled below
            // reads it without a null check.
            ColumnBuilder.CreateColumns(this, GridContext, GridFields);

            // Registration comes after the columns exist, so the settings object registers against
            // the new columns.
            RegisterToUserSettings();

            DisableSortingIfAllowSortingIsDisabled();

            // Subscripe after all the columns are added, otherwise events where triggered during add of columns in a wrong order
            SubscribeFieldChanges();
        }

        /// <summary>
        /// Works on the context's own GridFields and GridBands collections, not on the GridFields
        /// property. Every current column is also removed from the syncer when one is attached.
        /// </summary>
        private void UnsubscribeFieldChanges()
        {
            if (GridContext?.GridFields != null)
            {
                GridContext.GridFields.CollectionChanged -= GridFieldsOnCollectionChanged;
                if (GridSyncer != null)
                    Columns.ForEach(column => GridSyncer.RemoveColumnFromSync(column as NorrorelGridColumn));
            }

            if (GridContext?.GridBands != null)
                GridContext.GridBands.CollectionChanged -= GridBands_CollectionChanged;
        }

        private void SubscribeFieldChanges()
        {
            if (GridContext?.GridFields != null)
            {
                GridContext.GridFields.CollectionChanged += GridFieldsOnCollectionChanged;
                if (GridSyncer != null)
                    Columns.ForEach(column => GridSyncer.AddColumnToSync(column as NorrorelGridColumn));
            }

            if (GridContext?.GridBands != null)
                GridContext.GridBands.CollectionChanged += GridBands_CollectionChanged;
        }

        /// <summary>
        /// Only Add and Remove are handled. Replace, Move and Reset actions leave Bands unchanged.
        /// </summary>
        private void GridBands_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (NorrorelGridBand band in e.NewItems)
                    {
                        // The name set is rebuilt from Bands on each pass, so it already includes
                        // bands added earlier in the same event. The builder uses it to choose a
                        // unique band name.
                        var currrentBandnames =
                            new HashSet<string>(Bands.Select(x => x.Name));
                        var newBand = ColumnBuilder.BuildBand(band, GridContext?.GridFields,
                            currrentBandnames, GridContext);
                        currrentBandnames.Add(newBand.Name);
                        Bands.Add(newBand);
                    }

                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (NorrorelGridBand band in e.OldItems)
                    {
                        // Single throws unless exactly one existing band wraps the removed
                        // NorrorelGridBand.
                        var columnToDelete = Bands.Single(b => ((NorrorelGridControlBand)b).GridBand == band);
                        Bands.Remove(columnToDelete);
                    }

                    break;
            }
        }


        /// <summary>
        /// Only Add and Remove are handled, the same as for bands.
        /// </summary>
        private void GridFieldsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Built once before the loop and extended after each add, so several fields
                    // added together still receive distinct column names.
                    var currrentColumnnames = new HashSet<string>(Columns.Select(x => x.Name));
                    foreach (NorrorelGridField item in args.NewItems)
                    {
                        var columnToAdd = ColumnBuilder.BuildColumn(item, currrentColumnnames, GridContext);
                        Columns.Add(columnToAdd);
                        currrentColumnnames.Add(columnToAdd.Name);
                        GridSyncer?.AddColumnToSync(columnToAdd as NorrorelGridColumn);
                    }

                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (NorrorelGridField item in args.OldItems)
                    {
                        // Single throws unless exactly one column carries the removed field. The
                        // column is taken out of the syncer before it is removed from Columns.
                        var columnToDelete = Columns.Single(x => ((NorrorelGridColumn)x).NorrorelGridField == item);
                        GridSyncer?.RemoveColumnFromSync(columnToDelete as NorrorelGridColumn);
                        Columns.Remove(columnToDelete);
                    }

                    break;
            }
        }

        #endregion

        #region DynamicItems

        protected LambdaExpression DynamicItems
        {
            get => (LambdaExpression)GetValue(DynamicItemsProperty);
            set
            {
                if (Equals(DynamicItems, value)) return;
                SetValue(DynamicItemsProperty, value);
                OnDynamicItemsChanged();
                RaisePropertyChanged();
            }
        }

        private static void DynamicItemsChangedCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is NorrorelGridControlBase grid)
                grid.OnDynamicItemsChanged();
        }

        /// <summary>
        /// ItemsSource is always unbound first, so a null DynamicItems leaves the grid with no
        /// items binding. Otherwise the body is wrapped again as Func&lt;IEnumerable&gt;, and
        /// Expression.Lambda throws if the body type cannot be assigned to IEnumerable.
        /// </summary>
        protected virtual void OnDynamicItemsChanged()
        {
            this.UnBindFrom(DataControlBase.ItemsSourceProperty);
            if (DynamicItems == null) return;
            var dynamicExpression = System.Linq.Expressions.Expression.Lambda<Func<IEnumerable>>(DynamicItems.Body,
                DynamicItems.Parameters);
            this.BindTo(DataControlBase.ItemsSourceProperty, dynamicExpression, BindingMode.OneWay, null, null,
                UpdateSourceTrigger.Default, 0, false);
        }

        #endregion

        #region UserSettings

        /// <summary>
        /// The column layout comes from NorrorelGridControlSettings. Collapsed node keys are added
        /// only when the view is a tree list.
        /// </summary>
        public string ReadUserSettingsFromControl()
        {
            var settings = new NorrorelGridControlSettings(this);

            if (View is TreeListView tv)
                settings.CollapsedNodes = ReadCollapsedNodes(tv);

            return settings.ToJson();
        }

        /// <summary>
        /// Records the keys of nodes that have children and are collapsed, and drops null keys. For
        /// a root A that is expanded with children, B that is collapsed with children, and a leaf
        /// C, the result holds only B's key.
        /// </summary>
        private List<string> ReadCollapsedNodes(TreeListView view)
        {
            return new TreeListNodeIterator(view.Nodes)
                .Where(x => x.Nodes.Count > 0 && !x.IsExpanded)
                .Select(GetHierarchicalKey).Where(key => key != null)
                .ToList();
        }

        /// <summary>
        /// Uses HierarchicalKey when the content implements IHierarchicalTreeListViewItem,
        /// otherwise HierarchicalId as a string. Returns null when the content implements neither.
        /// </summary>
        private static string GetHierarchicalKey(TreeListNode treeListNode)
        {
            return (treeListNode.Content as IHierarchicalTreeListViewItem)?.HierarchicalKey ??
                   (treeListNode.Content as IHierarchical)?.HierarchicalId.ToString();
        }

        public void ApplyUserSettingsToControl(string serializedSettings)
        {
            // A null or empty string skips deserialization, but the sorting rules at the end still
            // run.
            if (!string.IsNullOrEmpty(serializedSettings))
            {
                var settings = serializedSettings.FromJson<NorrorelGridControlSettings>();
                if (View is TreeListView tv)
                {
                    var collapsedNodes = settings.CollapsedNodes;
                    ApplyCollapsedNodes(tv, collapsedNodes);
                }

                settings.ApplySettings(this);
            }

            DisableSortingIfDroppingIsEnabled();
            DisableSortingIfAllowSortingIsDisabled();
        }

        private void ApplyCollapsedNodes(TreeListView view, List<string> collapsedNodes)
        {
            // Either argument being null is a no-op. The work is queued at Loaded priority so the
            // tree has created its nodes first.
            if (view == null || collapsedNodes == null) return;

            Dispatcher.InvokeAsync(() =>
            {
                foreach (var treeListNode in new TreeListNodeIterator(view.Nodes))
                {
                    var key = GetHierarchicalKey(treeListNode);
                    var collapsed = collapsedNodes.Contains(key);
                    // Every node not in the list is expanded, whatever its previous state. A node
                    // with a null key is expanded unless the list contains null, and
                    // ReadCollapsedNodes never stores null.
                    treeListNode.IsExpanded = !collapsed;
                }
            }, DispatcherPriority.Loaded);
        }

        /// <summary>
        /// When the context disallows sorting, each column's sort is cleared and column sorting is
        /// switched off. When sorting is allowed, the columns are left as they are and only
        /// View.AllowSorting is set.
        /// </summary>
        private void DisableSortingIfAllowSortingIsDisabled()
        {
            if (!GridContext.AllowSorting)
                Columns.ForEach(c =>
                {
                    c.SortOrder = ColumnSortOrder.None;
                    c.AllowSorting = DefaultBoolean.False;
                });
            View.AllowSorting = GridContext.AllowSorting;
        }

        internal IControlUserSetting UserSettings
        {
            get => (IControlUserSetting)GetValue(UserSettingsProperty);
            set
            {
                if (Equals(this.UserSettings, value)) return;
                SetValue(UserSettingsProperty, value);
                // Also raises the change under the explicit interface member's full name, so
                // listeners of ISupportsUserSettings.UserSettings are notified.
                this.RaisePropertyChanged("Norrorel.Framework.UserSettings.Controls.ISupportsUserSettings.UserSettings");
                RaisePropertyChanged();
            }
        }

        IControlUserSetting ISupportsUserSettings.UserSettings => UserSettings;

        private static void OnUserSettingsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NorrorelGridControlBase)d).RegisterToUserSettings();
        }

        private void RegisterToUserSettings()
        {
            // Always releases the previous registration first. A new registration is made only
            // when settings exist and the control is loaded.
            UnregisterFromUserSettings();
            if (UserSettings != null && IsLoaded)
            {
                UserSettings.Register(this);
                _userSettingsRegisteredTo = UserSettings;
            }
        }

        private void UnregisterFromUserSettings()
        {
            // The second argument is passed as true on every unregister from this grid.
            _userSettingsRegisteredTo?.Unregister(this, true);
            _userSettingsRegisteredTo = null;
        }

        #endregion

        #region Xml settings

        private void AllowPropertySerialize(object sender, AllowPropertyEventArgs e)
        {
            // The filter string and the view are kept out of the serialized layout, so restoring
            // settings never brings back a filter or replaces the view.
            if (e.DependencyProperty == FilterStringProperty ||
                e.DependencyProperty == ViewProperty)
                e.Allow = false;
        }

        private void ShouldSerializeCollectionItem(object sender, XtraShouldSerailizeCollectionItemEventArgs e)
        {
            if (e.Value is NorrorelGridColumn norrorelGridColumn)
            {
                // A column is skipped when it is dynamic and its field is null or has no dynamic
                // user setting, or when its field is a hidden column. For example, a non-dynamic
                // column with a visible field is serialized, and a dynamic column whose field has
                // HasDynamicUserSetting true is serialized unless the field is hidden.
                if ((norrorelGridColumn.IsDynamic &&
                     (norrorelGridColumn.NorrorelGridField == null || !norrorelGridColumn.NorrorelGridField.HasDynamicUserSetting))
                    ||
                    (norrorelGridColumn.NorrorelGridField != null && norrorelGridColumn.NorrorelGridField.IsHiddenColumn))
                    e.ShouldSerailize = false;
                else
                    e.ShouldSerailize = true;
                // Marking the event handled keeps the serializer from applying its own rule to
                // Norrorel columns and bands. Other items fall through to the default behavior.
                e.Handled = true;
            }
            else if (e.Value is NorrorelGridControlBand norrorelGridControlBand)
            {
                // Bands follow the same dynamic rule as columns but have no hidden case.
                if (norrorelGridControlBand.IsDynamic &&
                    (norrorelGridControlBand.GridBand == null ||
                     !norrorelGridControlBand.GridBand.HasDynamicUserSetting))
                    e.ShouldSerailize = false;
                else
                    e.ShouldSerailize = true;
                e.Handled = true;
            }
        }

        #endregion

        #region SearchVisibility

        private bool SearchVisible
        {
            get => (bool)GetValue(SearchVisibleProperty);
            set
            {
                if (SearchVisible == value) return;
                SetValue(SearchVisibleProperty, value);
                RaisePropertyChanged();
            }
        }

        private static void OnSearchVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not NorrorelGridControlBase grid) return;
            // Showing the panel passes true; hiding it calls HideSearchPanel. Both require a view
            // to be present.
            if ((bool)e.NewValue)
                grid.View.ShowSearchPanel(true);
            else
                grid.View.HideSearchPanel();
        }

        #endregion

        #region ContextMenuItems

        private NorrorelMenuItemCollection ContextMenuItems
        {
            get => (NorrorelMenuItemCollection)GetValue(ContextMenuItemsProperty);
            set
            {
                if (Equals(ContextMenuItems, value)) return;
                SetValue(ContextMenuItemsProperty, value);
                RaisePropertyChanged();
            }
        }

        #pragma warning disable CA1822
        private static void OnContextMenuItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A null collection leaves the current menu untouched. So does a grid without a view.
            if (e.NewValue is not NorrorelMenuItemCollection menuItems) return;
            if (d is not NorrorelGridControlBase grid || grid.View == null) return;

            #pragma warning disable CA1854
            grid.View.RowCellMenuCustomizations.Clear();
            #pragma warning restore CA1854
            // The items are copied into a snapshot before the build. SelectedItems is passed as a
            // lambda, so the menu reads the selection at the time it is used, not the selection at
            // build time.
            var items = menuItems.ToList();
            new NorrorelMenuControlBuilder().AddChildren(grid.View.RowCellMenuCustomizations, items, null,
                () => grid.SelectedItems);
        }

        #pragma warning restore CA1822

        #endregion

        #region Filtering

        public void ClearFilters()
        {
            // Clears only the user filter and the search text. FixedFilter, which comes from the
            // context's filter, stays in place.
            FilterString = null;
            View.SearchString = null;
        }

        protected INorrorelFilter Filter
        {
            get => (INorrorelFilter)GetValue(FilterProperty);
            set
            {
                if (Equals(Filter, value)) return;
                SetValue(FilterProperty, value);
                RaisePropertyChanged();
            }
        }

        public List<object> DynamicFilterValues
        {
            get => (List<object>)GetValue(DynamicFilterValuesProperty);
            set
            {
                if (Equals(DynamicFilterValues, value)) return;
                SetValue(DynamicFilterValuesProperty, value);
                RaisePropertyChanged();
            }
        }

        private void ApplyFilter()
        {
            // A filter that requires dynamic values waits until those values arrive.
            if (Filter != null && Filter.AreDynamicFilterValuesRequired && DynamicFilterValues == null)
                return;

            // Values that arrive while there is no filter, or no filter fields, are ignored. With
            // no filter and no values the mapping still runs, so FixedFilter is recomputed from
            // nothing.
            if (Filter == null || !Filter.FilterFields.Any())
                if (DynamicFilterValues != null)
                    return;

            // The mapped criteria become FixedFilter. RefreshData re-evaluates the rows against
            // it.
            FixedFilter = DynamicFilterHelper.MapToCriteriaOperator(GridContext, Filter, DynamicFilterValues);
            RefreshData();
        }

        #endregion

        #region SubContext

        protected INorrorelGridContext SubContext
        {
            get => (INorrorelGridContext)GetValue(SubContextProperty);
            set
            {
                if (Equals(SubContext, value)) return;
                SetValue(SubContextProperty, value);
                RaisePropertyChanged();
            }
        }

        #pragma warning disable CA1822
        private static void OnSubContextChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        #pragma warning restore CA1822
        {
            var grid = (NorrorelGridControlBase)d;
            if (e.NewValue is INorrorelGridContext newValue)
            {
                // The detail grid is a new NorrorelGridControl driven by the sub-context, with no
                // dynamic items and no selection. The detail descriptor supplies its rows through
                // the parent context's SubItemsBindingPath.
                var newGrid = new NorrorelGridControl
                {
                    GridContext = newValue,
                    DynamicItems = null,
                    SelectionMode = MultiSelectMode.None
                };

                var databaseDescriptor = new DataControlDetailDescriptor
                {
                    DataControl = newGrid,
                    ItemsSourcePath = grid.GridContext?.SubItemsBindingPath
                };

                grid.DetailDescriptor = databaseDescriptor;
            }
            else
            {
                // A null sub-context removes the detail rows entirely.
                grid.DetailDescriptor = null;
            }
        }

        #endregion

        #region GridSyncer

        public NorrorelGridSyncer GridSyncer
        {
            get => (NorrorelGridSyncer)GetValue(GridSyncerProperty);
            set
            {
                if (Equals(GridSyncer, value)) return;
                SetValue(GridSyncerProperty, value);
                RaisePropertyChanged();
            }
        }

        private static void OnGridSyncerChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            (e.NewValue as NorrorelGridSyncer)?.IncrementSyncedGridsCount();
        }

        #endregion

        #region CustomUnboundColumnData

        private void StartChangingUnboundValue(object row, NorrorelGridField field)
        {
            // Marks a cell as having an edit in flight. A second call with the same row and field
            // adds nothing, because the set already holds an equal pair.
            _ongoingUnboundChanges.Add(new { row, field });
        }

        private bool IsChangingUnboundValue(object row, NorrorelGridField field)
        {
            return _ongoingUnboundChanges.Contains(new { row, field });
        }

        private void StopChangingUnboundValue(object row, NorrorelGridField field)
        {
            _ongoingUnboundChanges.Remove(new { row, field });
        }

        /// <summary>
        /// Acts only on Norrorel columns over an IList source whose index is in range, and only for
        /// fields with IsOneWayBinding. Get-data reads the nested property at FieldBindingPath from
        /// the row object.
        /// </summary>
        private void OnCustomUnboundColumnData(object sender, GridColumnDataEventArgs e)
        {
            if (e.Column is not NorrorelGridColumn column) return;
            if (e.Source.ItemsSource is not IList itemsource) return;
            if (itemsource.Count <= e.ListSourceRowIndex) return;

            var field = column.NorrorelGridField;
            var row = itemsource[e.ListSourceRowIndex];
            if (!field.IsOneWayBinding) return;
            if (e.IsGetData) e.Value = TypeExtensions.GetNestedPropValue(row, field.FieldBindingPath);
            if (e.IsSetData)
            {
                // While a cell's edit callback is pending, further set-data calls for that row and
                // field are dropped.
                if (IsChangingUnboundValue(row, field)) return;
                StartChangingUnboundValue(row, field);

                // Do it async so control behaves as 'normal'
                Dispatcher.InvokeAsync(async () =>
                {
                    if (field.OnGridCellsUserEdited != null)
                        await field.OnGridCellsUserEdited(new List<RowCellValue>
                        {
                            new RowCellValue(row, e.Value)
                        });
                    StopChangingUnboundValue(row, field);
                });
            }
        }

        #endregion

#region Column Control

        protected NorrorelGridField SelectedColumn
        {
            get => (NorrorelGridField)GetValue(SelectedColumnProperty);
            set
            {
                if (Equals(SelectedColumn, value)) return;
                SetValue(SelectedColumnProperty, value);
                RaisePropertyChanged();
            }
        }

        private static void SelectedColumnChangedCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is NorrorelGridControlBase grid)
            {
                // Picks the first Norrorel column whose field is the new value, or no current
                // column when none matches or the value is null.
                grid.CurrentColumn = grid.Columns.OfType<NorrorelGridColumn>()
                    .FirstOrDefault(x => x.NorrorelGridField == (NorrorelGridField)e.NewValue);
            }
        }

        private void OnCurrentColumnChanged(object sender, CurrentColumnChangedEventArgs e)
        {
            // Columns that are not Norrorel columns set SelectedColumn to null. The setter's
            // equality check stops the echo back into CurrentColumnChanged.
            SelectedColumn = (e.NewColumn as NorrorelGridColumn)?.NorrorelGridField;
        }

#endregion

#region CustomColumnDisplayText

        private void OnCustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
        {
            if (e.Column is not NorrorelGridColumn) return;
            var row = e.Row;
            var field = ((NorrorelGridColumn)e.Column).NorrorelGridField;
            // Lookup fields that have an enum type show the enum item's DisplayValue in place of
            // the stored name. Blank values and names with no matching item fall through to the
            // checks below.
            if (field.FieldType == NorrorelGridFieldType.Lookup && field.FilterOptionsType != null)
            {
                var val = e.Value?.ToString();
                if (!string.IsNullOrWhiteSpace(val))
                {
                    var enumItem = NorrorelEnums.NorrorelEnum.GetByName(field.FilterOptionsType, val);
                    if (enumItem != null)
                    {
                        e.DisplayText = enumItem.DisplayValue;
                        return;
                    }
                }
            }

            // The rest applies only to one-way LookUpEdit fields. LookUpEdit is a separate enum
            // member from Lookup above.
            if (field.FieldType != NorrorelGridFieldType.LookUpEdit || !field.IsOneWayBinding) return;

            var entity = TypeExtensions.GetNestedPropValue(row, field.FieldBindingPath);

            // For a lookup entity with permission 0, the text shows the value at the context's
            // LookupDisplayMember, unless the context hides lookup values when permission is
            // missing.
            if (!field.GridContext.HideLookupEditValueWhenNoPermission &&
                entity is ISecurityItem securityItem &&
                securityItem.Permission == 0 &&
                entity is IHasDisplayValue)
            {
                var realValue = TypeExtensions.GetNestedPropValue(entity, field.GridContext.LookupDisplayMember);
                e.DisplayText =
                    realValue.ToString();
            }
        }

#endregion

        public void UpdateLayoutAndRefreshData()
        {
            (View as UIElement)?.UpdateLayout();
            RefreshData();
        }

        public void ScrollSelectedItemIntoView()
        {
            if (SelectedItem != null) View?.ScrollIntoView(SelectedItem);
        }

        public void CommitEditing()
        {
            View?.CommitEditing();
        }

        public void ExportToXlsx(string filePath, XlsxExportOptions options)
        {
            //Due to performance issels we disconnect custormUnboundeCoumndaTa-event from grid while we'er exporting data
            CustomUnboundColumnData -= OnCustomUnboundColumnData;
            // The export runs with this handler detached, so one-way unbound columns get no values
            // from it during the export.
            View.ExportToXlsx(filePath, options);
            CustomUnboundColumnData += OnCustomUnboundColumnData;
        }

        /// <summary>
        /// These explicit interface members forward to the base grid's own VisibleItems and its
        /// BeginDataUpdate and EndDataUpdate.
        /// </summary>
        IList INorrorelGridControl.VisibleItems => VisibleItems;

        void INorrorelGridControl.BeginDataUpdate()
        {
            BeginDataUpdate();
        }

        void INorrorelGridControl.EndDataUpdate()
        {
            EndDataUpdate();
        }

        #region Drag and Drop

        protected NorrorelGridDragDropMode DragDropMode
        {
            get => (NorrorelGridDragDropMode)GetValue(DragDropModeProperty);
            set
            {
                if (DragDropMode == value)
                    return;
                SetValue(DragDropModeProperty, value);
                RaisePropertyChanged();
            }
        }

        private static void DragDropModeChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
        {
            if (dp is not NorrorelGridControlBase grid) return;
            // Any mode other than None installs a drag-drop manager for the current view type.
            if ((NorrorelGridDragDropMode)e.NewValue != NorrorelGridDragDropMode.None)
            {
                grid.InitDragDropManager();
            }
            else
            {
                // Iterates over a copy, because the behaviors collection is modified inside the
                // loop. Both the table and the tree manager types are removed.
                foreach (var behavior in Interaction.GetBehaviors(grid).ToList())
                    if (behavior is GridDragDropManager)
                        Interaction.GetBehaviors(grid).Remove(behavior);
                    else if (behavior is NorrorelTreeListDragDropManager) Interaction.GetBehaviors(grid).Remove(behavior);
            }

            grid.DisableSortingIfDroppingIsEnabled();
        }

        private void DisableSortingIfDroppingIsEnabled()
        {
        }

        private void InitDragDropManager()
        {
            // The tree or table manager is chosen from the context's IsHierarchical, not from the
            // current view. Editors open on mouse down, so a plain click can begin a drag.
            if (DragDropMode != NorrorelGridDragDropMode.None)
            {
                if (GridContext.IsHierarchical)
                    InitTreeDragDropManager();
                else
                    InitTableDragDropManager();
                View.EditorShowMode = EditorShowMode.MouseDown;
            }
        }

        private void InitTreeDragDropManager()
        {
            // Maps the mode flags onto the manager. For Drag|Drop this gives AllowDrag true and
            // AllowDrop true, and OnlyAllowDropIntoNode true because DropIntoRootAllowed is
            // absent.
            var manager = new NorrorelTreeListDragDropManager
            {
                AllowDrag = ((NorrorelGridDragDropMode)GetValue(DragDropModeProperty))
                    .HasFlag(NorrorelGridDragDropMode.Drag),
                AllowDrop = ((NorrorelGridDragDropMode)GetValue(DragDropModeProperty))
                    .HasFlag(NorrorelGridDragDropMode.Drop),
                OnlyAllowDropIntoNode = !((NorrorelGridDragDropMode)GetValue(DragDropModeProperty))
                    .HasFlag(NorrorelGridDragDropMode.DropIntoRootAllowed)
            };
            manager.DragOver += DragdropTreeManagerOnDragOver;
            manager.Drop += DragdropTreeManagerOnDrop;
            manager.DragElementTemplate = NorrorelRowImagesHelper.CreateDragDropTemplate();

            Interaction.GetBehaviors(this).Add(manager);
        }

        private async void DragdropTreeManagerOnDragOver(object sender, TreeListDragOverEventArgs e)
        {
            // When the grid under the pointer does not allow root drops, only drops into a node
            // stay allowed. Any other target type hides the drop marker.
            if ((e.DataControl as NorrorelGridControlBase)?.GridContext
                    ?.DragDropMode
                    .HasFlag(NorrorelGridDragDropMode.DropIntoRootAllowed) != true &&
                e.DropTargetType != DropTargetType.InsertRowsIntoNode)
                e.AllowDrop = e.ShowDropMarker = false;

            var draggedRows = ConvertDraggedRowsToObjects(e.DraggedRows);
            var targetRow = e.TargetNode?.Content;
            var targetMode = ConvertDropTargetType(e.DropTargetType);
            // With no ItemsDropping callback the drop is allowed. A false result from the callback
            // blocks the drop and marks the event handled.
            var allow = GridContext?.ItemsDropping != null
                ? await GridContext.ItemsDropping(draggedRows, targetRow, targetMode, e.SourceControl?.DataContext, e.SourceControl == this)
                : true;
            if (!allow)
            {
                e.AllowDrop = false;
                e.Handled = true;
            }
        }

        private async void DragdropTreeManagerOnDrop(object sender, TreeListDropEventArgs e)
        {
            // Handled is true only when the context explicitly sets
            // DragDropRelocationHandledByGridControl to false. A null context or a true value
            // leaves it false.
            e.Handled = GridContext?.DragDropRelocationHandledByGridControl == false;
            var draggedRows = ConvertDraggedRowsToObjects(e.DraggedRows);
            var targetRow = e.TargetNode?.Content;
            var targetMode = ConvertDropTargetType(e.DropTargetType);
            // The source context is passed only when the source control is a Norrorel grid;
            // otherwise null goes to the callback.
            await (GridContext?.ItemsDropped?.Invoke(draggedRows, targetRow, targetMode, (e.SourceControl as NorrorelGridControlBase)?.GridContext) ?? Task.FromResult(false));
        }

        private void InitTableDragDropManager()
        {
            var manager = new NorrorelGridDragDropManager
            {
                AllowDrag = ((NorrorelGridDragDropMode)GetValue(DragDropModeProperty))
                    .HasFlag(NorrorelGridDragDropMode.Drag),
                AllowDrop = ((NorrorelGridDragDropMode)GetValue(DragDropModeProperty))
                    .HasFlag(NorrorelGridDragDropMode.Drop),
                DragElementTemplate = NorrorelRowImagesHelper.CreateDragDropTemplate()
            };
            manager.StartDrag += DragDropManagerOnStartDrag;
            manager.DragOver += DragDropManagerOnDragOver;
            manager.Drop += DragDropManagerOnDrop;
            manager.Dropped += DragDropManagerOnDropped;
            // The drag template is assigned a second time here; this assignment is the one that
            // stays in effect.
            manager.DragElementTemplate = NorrorelRowImagesHelper.CreateDragDropTemplate();

            Interaction.GetBehaviors(this).Add(manager);

            // The selection rectangle is shown only when dragging is off, because both respond to
            // a mouse drag over rows.
            View.ShowSelectionRectangle = !manager.AllowDrag;
        }


        private async void DragDropManagerOnStartDrag(object sender, GridStartDragEventArgs e)
        {
            if (GridContext?.CanDragItems != null)
            {
                // The async callback is run synchronously, because the manager reads e.CanDrag as
                // soon as the handler returns.
                e.CanDrag = AsyncHelpers.RunSync(GridContext.CanDragItems);
            }

            // ItemsStartDrag is awaited only when the drag may go ahead.
            if (GridContext?.ItemsStartDrag != null && e.CanDrag)
            {
                await GridContext.ItemsStartDrag();
            }
        }

        protected async void DragDropManagerOnDragOver(object sender, GridDragOverEventArgs e)
        {
            // Dropping onto the first dragged row is refused. With no dragged rows the drop is
            // allowed unless the target is null.
            e.AllowDrop = e.TargetRow != e.DraggedRows?[0];
            var draggedRows = ConvertDraggedRowsToObjects(e.DraggedRows);
            var targetMode = ConvertDropTargetType(e.DropTargetType);
            var allow = GridContext?.ItemsDropping != null
                ? await GridContext.ItemsDropping(draggedRows, e.TargetRow, targetMode, e.SourceControl?.DataContext, e.SourceControl == this)
                : true;
            if (!allow)
            {
                e.AllowDrop = false;
                e.Handled = true;
            }
        }

        protected async void DragDropManagerOnDrop(object sender, GridDropEventArgs e)
        {
            var draggedRows = ConvertDraggedRowsToObjects(e.DraggedRows);
            var targetMode = ConvertDropTargetType(e.DropTargetType);
            if (GridContext?.ItemsDropped != null)
                await GridContext.ItemsDropped(draggedRows, e.TargetRow, targetMode, (e.SourceControl as NorrorelGridControlBase)?.GridContext);
            // Handled is set after ItemsDropped completes, and only when the context has turned
            // off relocation by the grid.
            e.Handled = GridContext?.DragDropRelocationHandledByGridControl == false;
        }

        private async void DragDropManagerOnDropped(object sender, GridDroppedEventArgs e)
        {
            var draggedRows = ConvertDraggedRowsToObjects(e.DraggedRows);
            var targetMode = ConvertDropTargetType(e.DropTargetType);
            // Runs after the grid's own drop handling and passes the same rows, target and source
            // context to ItemsAfterDropped.
            if (GridContext?.ItemsAfterDropped != null)
                await GridContext?.ItemsAfterDropped(draggedRows, e.TargetRow, targetMode, (e.SourceControl as NorrorelGridControlBase)?.GridContext);
        }
        protected DragDropTargetMode ConvertDropTargetType(DropTargetType dropTargetType)
        {
            // Target types outside these four map to None.
            return dropTargetType switch
            {
                DropTargetType.InsertRowsAfter => DragDropTargetMode.DropAfterRow,
                DropTargetType.DataArea => DragDropTargetMode.DropOutOfRow,
                DropTargetType.InsertRowsIntoNode => DragDropTargetMode.DropIntoRow,
                DropTargetType.InsertRowsBefore => DragDropTargetMode.DropBeforeRow,
                _ => DragDropTargetMode.None
            };
        }

        protected IList<object> ConvertDraggedRowsToObjects(IList draggedRows)
        {
            // The first element decides for the whole list. Tree nodes are unwrapped to their
            // Content, and any other list is copied as it is.
            if (draggedRows?[0] is TreeListNode)
                return draggedRows.Cast<TreeListNode>()
                    .Select(x => x.Content).ToList();
            return draggedRows.Cast<object>().ToList();
        }

        #endregion

        #region More SortFeatures

        public void ClearUserSorting()
        {
            // Clears every sort. When a sequencer exists and the force flag is set, the hidden
            // sequencer column becomes the sort again.
            ClearSorting();

            if (Sequencer != null && ForceSequencerOnSortingCleared)
                if (Columns.SingleOrDefault(x => x.Name == "HiddenSequencerField") is
                    NorrorelGridColumn column)
                    SortBy(column);
        }

        private void SortInfoOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // An empty sort with the force flag set and a sequencer present re-sorts by the hidden
            // sequencer column. The re-sort is deferred so SortInfo is not modified from inside
            // its own change notification.
            if (SortInfo.Count == 0 && ForceSequencerOnSortingCleared && Sequencer != null)
            {
                Dispatcher.BeginInvoke(() =>
                {
                    if (Columns.SingleOrDefault(x => x.Name == "HiddenSequencerField") is
                        NorrorelGridColumn column)
                        SortBy(column);
                });
                return;
            }

            // The single KeyProperty field, if there is one, acts as a tie-breaker.
            // SingleOrDefault throws if several fields have that type, and Single below throws if
            // no column matches its path.
            var sortTieBreaker =
                GridContext.GridFields
                    ?.SingleOrDefault(f => f.FieldType == NorrorelGridFieldType.KeyProperty);
            if (sortTieBreaker != null)
            {
                var sortTieBreakerColumn =
                    Columns.Single(c => c.FieldName == sortTieBreaker.FieldBindingPath);
                // When the key column is not yet sorted, it is added ascending. With Name at index
                // 0 and Date at index 1 it gets SortIndex 1; with no sort at all it gets
                // MAXGRIDSORTINDEX. The change is deferred for the same reentrancy reason as
                // above.
                if (!SortInfo.Any() ||
                    !SortInfo.Any(sf => sf.FieldName == sortTieBreaker.FieldBindingPath))
                    Dispatcher.BeginInvoke(() =>
                    {
                        sortTieBreakerColumn.SortIndex = SortInfo.Any()
                            ? SortInfo.Max(sf => sf.SortIndex)
                            : Constants.MAXGRIDSORTINDEX;
                        sortTieBreakerColumn.SortOrder = ColumnSortOrder.Ascending;
                    });
                else if (SortInfo.Any(sf => sf.FieldName == sortTieBreaker.FieldBindingPath))
                    if (SortInfo.Count > 1)
                        if (sortTieBreakerColumn.SortIndex != SortInfo.Max(sf => sf.SortIndex))
                            Dispatcher.BeginInvoke(() =>
                            {
                                sortTieBreakerColumn.SortIndex = SortInfo.Max(sf => sf.SortIndex);
                            });
            }

            if (_isSorting) return;
            
            // Reached for every change outside a replay, including changes the tie-breaker step
            // above will trigger again once its deferred work runs.
            var newSortedFields = CalculateCurrentSortedFields();
            // Reference comparison unless NorrorelSortedFields overloads ==; a freshly built list
            // is then always assigned.
            if (SortedFields != newSortedFields) SortedFields = newSortedFields;
        }

        /// <summary>
        /// Columns whose field name matches no NorrorelGridColumn are dropped, so the hidden
        /// sequencer and any plain columns never appear in the result.
        /// </summary>
        private NorrorelSortedFields CalculateCurrentSortedFields()
        {
            var list = new NorrorelSortedFields();

            foreach (var info in SortInfo)
            {
                // The first column with a matching field name supplies the field. Ascending maps
                // to true and descending to false.
                var foundField = (Columns.FirstOrDefault(x => x.FieldName == info.FieldName) as NorrorelGridColumn)
                    ?.NorrorelGridField;

                if (foundField != null) list.Add((foundField, info.SortOrder == ListSortDirection.Ascending));
            }

            return list;
        }

        public NorrorelSortedFields SortedFields
        {
            get => (NorrorelSortedFields)GetValue(SortFieldsProperty);
            set
            {
                if (SortedFields == value) return;
                SetValue(SortFieldsProperty, value);
                RaisePropertyChanged();
            }
        }

        private static void OnSortedFieldsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only changes that differ from the grid's current sort are replayed. The same
            // instance, a null value, or an order equal to the current one returns early.
            var grid = (NorrorelGridControl)d;
            if (e.NewValue == e.OldValue) return;

            if (e.NewValue is not NorrorelSortedFields cd) return;
            if (grid.CalculateCurrentSortedFields() == cd) return;

            grid._isSorting = true;
            grid.ClearSorting();

            var count = 0;
            foreach (var f in cd)
            {
                // _isSorting is cleared just before the last SortBy, so only that final SortInfo
                // change writes SortedFields back. For [(A,true),(B,false)]: SortBy(A ascending),
                // then with the flag cleared SortBy(B descending, 1).
                if (count == cd.Count - 1) grid._isSorting = false;

                // Single throws unless exactly one column carries the field.
                var col = grid.Columns.Single(x =>
                    (x as NorrorelGridColumn)?.NorrorelGridField == f.Item1);

                if (count == 0)
                    grid.SortBy(col, f.Item2 ? ColumnSortOrder.Ascending : ColumnSortOrder.Descending);
                else
                    grid.SortBy(col, f.Item2 ? ColumnSortOrder.Ascending : ColumnSortOrder.Descending,
                        count);
                count++;
            }

            grid._isSorting = false;
        }

        public bool ForceSequencerOnSortingCleared
        {
            get => (bool)GetValue(ForceSequencerOnSortingClearedProperty);
            set
            {
                if (ForceSequencerOnSortingCleared == value) return;
                SetValue(ForceSequencerOnSortingClearedProperty, value);
                RaisePropertyChanged();
            }
        }

#endregion

#region Sequencer

        protected INorrorelSequencer Sequencer
        {
            get => (INorrorelSequencer)GetValue(SequencerProperty);
            set
            {
                if (Equals(Sequencer, value)) return;
                SetValue(SequencerProperty, value);
                RaisePropertyChanged();
            }
        }

        private static void SequencerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = ((NorrorelGridControlBase)d);
            grid.UpdateSequencerSorting(e.NewValue as INorrorelSequencer);
        }

        public void UpdateSequencerSorting(INorrorelSequencer sequencer)
        {
            // Works on the first band's columns when bands exist, otherwise on the grid's columns.
            // Any existing hidden sequencer column is removed first.
            var c = (Bands.FirstOrDefault()?.Columns ?? Columns);
            var column = c
                .SingleOrDefault(x => x.Name == "HiddenSequencerField") as NorrorelGridColumn;
            if (column != null)
                c.Remove(column);
            var newcol = new NorrorelGridColumn();
            if (sequencer != null)
            {
                // The new column is hidden from view and from the column chooser. It sorts through
                // OnCustomColumnSort because its sort mode is Custom, and reads the field named by
                // the sequencer.
                newcol.FieldName = sequencer.SequenceFieldName;
                newcol.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
                newcol.Name = "HiddenSequencerField";
                newcol.ShowInColumnChooser = false;
                newcol.Visible = false;
                newcol.SortOrder = ColumnSortOrder.Ascending;
                c.Add(newcol);
            }

            // A null sequencer only removes the old column and refreshes. A non-null one also
            // makes the new column the sort.
            RefreshData();

            if (sequencer != null)
                SortBy(newcol);
        }

        private void OnCustomColumnSort(object sender, CustomColumnSortEventArgs e)
        {
            if (e.Column.Name == "HiddenSequencerField" && Sequencer != null)
            {
                // Values with no sequence go last when ForceOnBottom is set, otherwise first. With
                // ForceOnBottom, comparing sequence 3 to an unsequenced value compares 3 with
                // int.MaxValue and gives -1.
                var value1 = Sequencer.GetSequenceForValue(e.Value1) ??
                             (Sequencer.ForceOnBottom ? int.MaxValue : int.MinValue);
                var value2 = Sequencer.GetSequenceForValue(e.Value2) ??
                             (Sequencer.ForceOnBottom ? int.MaxValue : int.MinValue);
                e.Result = value1.CompareTo(value2);
                e.Handled = true;
            }

            //object type?
            if (e.Column is NorrorelGridColumn { NorrorelGridField.FieldType: NorrorelGridFieldType.Object })
            {
                // Two non-null values of the same IComparable type compare by value. Anything else
                // compares by type name: an int against a string compares "Int32" with "String"
                // and gives a negative result, and a null value has a null name, which sorts
                // first.
                if (e.Value1 != null && e.Value2 != null && e.Value1.GetType() == e.Value2.GetType() &&
                    e.Value1 is IComparable comp1 && e.Value2 is IComparable comp2)
                {
                    // Objects of same type implementing IComparable can be sorted on type of object 
                    // (IComparable could be implemented on a subset of the fields which are selected without compiler warnings/errors)
                    e.Result = comp1.CompareTo(comp2);
                    e.Handled = true;
                }
                else
                {
                    // Sort by type name when not the same type
                    e.Result = string.Compare(e.Value1?.GetType().Name, e.Value2?.GetType().Name);
                    e.Handled = true;
                }

                return;
            }

            // A context-wide CustomSortHandler replaces the per-field handlers, which run only
            // when the context has none. When the handler reports Handled false, the grid's
            // default comparison stays.
            if (GridContext.CustomSortHandler != null)
            {
                var value1 = GetRowByListIndex(e.ListSourceRowIndex1);
                var value2 = GetRowByListIndex(e.ListSourceRowIndex2);
                var result = GridContext.CustomSortHandler.HandleSort(value1, value2,
                    e.SortOrder == ColumnSortOrder.Ascending
                        ? ListSortDirection.Ascending
                        : ListSortDirection.Descending, e.Column.Name);
                if (result.Handled)
                {
                    e.Handled = true;
                    e.Result = result.SortResult;
                }
            }
            else
            {
                if (e.Column is NorrorelGridColumn column && column.NorrorelGridField != null)
                {
                    var handler = column.NorrorelGridField.CustomSortHandler;
                    if (handler != null)
                    {
                        var value1 = GetRowByListIndex(e.ListSourceRowIndex1);
                        var value2 = GetRowByListIndex(e.ListSourceRowIndex2);
                        var result = handler.HandleSort(value1, value2,
                            e.SortOrder == ColumnSortOrder.Ascending
                                ? ListSortDirection.Ascending
                                : ListSortDirection.Descending, e.Column.Name);
                        if (result.Handled)
                        {
                            e.Handled = true;
                            e.Result = result.SortResult;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// The tree-view counterpart of OnCustomColumnSort. It reads rows through node row handles
        /// and returns right after the sequencer comparison. It has no Object-type rule.
        /// </summary>
        public static void NorrorelTreeListViewCustomColumnSort(object sender, TreeListCustomColumnSortEventArgs e)
        {
            var view = (NorrorelTreeListView)sender;
            if (e.Column.Name == "HiddenSequencerField" && view.GridControl.Sequencer != null)
            {
                var value1 = view.GridControl.Sequencer.GetSequenceForValue(e.Value1) ??
                             (view.GridControl.Sequencer.ForceOnBottom ? int.MaxValue : int.MinValue);
                var value2 = view.GridControl.Sequencer.GetSequenceForValue(e.Value2) ??
                             (view.GridControl.Sequencer.ForceOnBottom ? int.MaxValue : int.MinValue);
                e.Result = value1.CompareTo(value2);
                e.Handled = true;
                return;
            }

            var sortHandler = view.GridControl.GridContext.CustomSortHandler;
            if (sortHandler != null)
            {
                var value1 = view.GridControl.GetRow(e.Node1.RowHandle);
                var value2 = view.GridControl.GetRow(e.Node2.RowHandle);
                var result = sortHandler.HandleSort(value1, value2, e.SortOrder == ColumnSortOrder.Ascending
                    ? ListSortDirection.Ascending
                    : ListSortDirection.Descending, e.Column.Name);
                if (result.Handled)
                {
                    e.Handled = true;
                    e.Result = result.SortResult;
                }
            }
            else
            {
                if (e.Column is NorrorelGridColumn column)
                {
                    var handler = column.NorrorelGridField.CustomSortHandler;
                    if (handler != null)
                    {
                        var value1 = view.GridControl.GetRow(e.Node1.RowHandle);
                        var value2 = view.GridControl.GetRow(e.Node2.RowHandle);
                        var result = handler.HandleSort(value1, value2, e.SortOrder == ColumnSortOrder.Ascending
                            ? ListSortDirection.Ascending
                            : ListSortDirection.Descending, e.Column.Name);
                        if (result.Handled)
                        {
                            e.Handled = true;
                            e.Result = result.SortResult;
                        }
                    }
                }
            }
        }
#endregion

#region Filter
        private void OnCustomRowFilter(object sender, RowFilterEventArgs e) 
        {
            // Row filtering applies only while a sequencer is set. A null row is left to the
            // grid's default filter.
            if (Sequencer == null) return;
            var row = GetRowByListIndex(e.ListSourceRowIndex);
            if (row == null) return;
            // A row stays visible when the sequencer assigns it a sequence or forces it in.
            // Handled is set only for rows hidden here, so visible rows still go through the
            // grid's own filter.
            e.Visible = Sequencer.GetSequenceForRow(row) != null || Sequencer.IsForcedIncluded(row);
            e.Handled = !e.Visible;
        }
#endregion
    }
}
