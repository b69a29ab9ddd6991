/*
 * A tree list grid view that builds its hierarchy from a flat, self-referencing item list and
 * takes most of its settings from the GridContext of the NorrorelGridControlBase assigned to
 * GridControl. The constructor fixes the display defaults and wires the handlers for custom
 * sorting, unbound column data, end of sorting and layout serialization. OnInitialized then
 * attaches the key, editing, check-state, menu and focus handlers, and Dispose clears the bindings
 * and detaches the key, editing, menu and focus handlers. When GridControl changes,
 * OnGridControlChanged binds view properties to the context and chooses the key and parent field
 * names from the context's item type.
 */
using System.Windows.Input;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.WpfControls.Controls.GridControl;
using Norrorel.Framework.Frontend.WpfControls.Controls.GridControlPerf.Column;
using Norrorel.Framework.Frontend.WpfControls.Converters;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Core.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DevExpress.Xpf.Editors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.WpfControls.Controls.GridControl.Converters;
using DevExpress.Xpf.Grid.TreeList;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.GridControlPerf.Views
{
	public class NorrorelTreeListView : TreeListView, INorrorelGridView, IDisposable
	{
		/// <summary>
		/// A flag that flips after every sort, so bindings on it see a change each time; its true
		/// or false value means nothing on its own.
		/// </summary>
		public static readonly DependencyProperty SortingUpdatedProperty = DependencyProperty.Register(
			nameof(SortingUpdated),
			typeof(bool),
			typeof(NorrorelTreeListView),
			new PropertyMetadata(false));


		/// <summary>
		/// Holds (row, field) value tuples boxed as objects; tuples compare by their parts, so a
		/// new tuple with the same row and field matches an entry for Contains and Remove.
		/// </summary>
		private readonly HashSet<object> _ongoingUnboundChanges = new();

		public NorrorelTreeListView()
		{
			// Selfreference builds the tree from the KeyFieldName and ParentFieldName values that
			// OnGridControlChanged assigns.
			TreeDerivationMode = TreeDerivationMode.Selfreference;
			ShowFilterPanelMode = ShowFilterPanelMode.Never;
			WaitIndicatorType = WaitIndicatorType.Spinner;
			// The `as` cast leaves the style null if the resource is absent or is not a Style.
			WaitIndicatorStyle =
				Application.Current.Resources["NorrorelSpinnerWaitIndicatorStyle"] as Style;

			VerticalScrollbarVisibility = ScrollBarVisibility.Auto;
			HorizontalScrollbarVisibility = ScrollBarVisibility.Auto;

			ImmediateUpdateRowPosition = false;
			AllowCascadeUpdate = false;

			AllowHorizontalScrollingVirtualization = true;

			FadeSelectionOnLostFocus = false;
			AllowConditionalFormattingManager = true;
			AllowConditionalFormattingMenu = true;

			ShowSearchPanelMRUButton = true;
			ShowIndicator = false;
			AllowBestFit = true;

			TreeLineStyle = TreeListLineStyle.Solid;

			ExpandCollapseNodesOnNavigation = true;
			UseExtendedMouseScrolling = true;
			AutoExpandAllNodes = true;
			EnableDynamicLoading = false;

			ShowVerticalLines = false;
			ShowHorizontalLines = false;
			ShowTotalSummary = false;

			// Limits best fit to measuring at most 1000 rows.
			BestFitMaxRowCount = 1000;

			WeakEventManager<TreeListView, TreeListCustomColumnSortEventArgs>.AddHandler(this,
				nameof(CustomColumnSort), NorrorelGridControlBase.NorrorelTreeListViewCustomColumnSort);

			ColumnFilterPopupMode = ColumnFilterPopupMode.List;
			ScrollBarAnnotationMode =
				ScrollBarAnnotationMode.SearchResult | ScrollBarAnnotationMode.InvalidRows;

			WeakEventManager<TreeListView, TreeListUnboundColumnDataEventArgs>.AddHandler(this,
				nameof(CustomUnboundColumnData), Trv_CustomUnboundColumnData);

			WeakEventManager<TreeListView, RoutedEventArgs>.AddHandler(this, nameof(EndSorting),
				NorrorelTreeListView_EndSorting);

			// Layout serialization skips the search string, and the search panel is hidden once a
			// layout has been restored.
			AddHandler(DXSerializer.AllowPropertyEvent, new AllowPropertyEventHandler(AllowPropertyEventHandler));
			AddHandler(DXSerializer.EndDeserializingEvent, new EndDeserializingEventHandler(EndDeserializingEventHandler));
		}

		private void EndDeserializingEventHandler(object sender, EndDeserializingEventArgs e)
		{
			this.HideSearchPanel();
		}

		private void AllowPropertyEventHandler(object sender, AllowPropertyEventArgs e)
		{
			// Only SearchStringProperty is vetoed; every other property is serialized as usual.
			if (e.DependencyProperty == DataViewBase.SearchStringProperty)
			{
				e.Allow = false;
			}
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);

			this.AddColumnCustomizations();

			PreviewKeyDown += NorrorelTreeListView_PreviewKeyDown;

			CellValueChanging += OnCellValueChanging;
			CellValueChanged += OnCellValueChanged;
			NodeCheckStateChanged += OnNodeCheckStateChanged;
			ShowGridMenu += OnShowGridMenu;
			LostFocus += OnLostFocus;

			ProcessEditorActivationAction += NorrorelGridControlEditorHelper.OnProcessEditorActivationAction;
			GetIsEditorActivationAction += NorrorelGridControlEditorHelper.OnIsEditorActivationAction;

			// Read only once here. The row-coloring style is layered over whatever RowStyle is set
			// at this moment.
			if (EnableCustomRowColoring)
			{
				RowStyle = CreateCustomColoringRowStyle();
			}
		}

		private void NorrorelTreeListView_EndSorting(object sender, RoutedEventArgs e)
		{
			// Toggling instead of setting true makes every sort a change: the first sort gives
			// false to true, the second true to false.
			SortingUpdated = !SortingUpdated;
		}

		public bool SortingUpdated
		{
			get => (bool)GetValue(SortingUpdatedProperty);
			set
			{
				// The early return skips SetValue and the PropertyChanged notification when the
				// value is unchanged.
				if (SortingUpdated == value)
					return;
				SetValue(SortingUpdatedProperty, value);
				RaisePropertyChanged(nameof(SortingUpdated));
			}
		}

		private void StartChangingUnboundValue(object row, NorrorelGridField field) =>
			_ongoingUnboundChanges.Add((row, field));

		private bool IsChangingUnboundValue(object row, NorrorelGridField field) =>
			_ongoingUnboundChanges.Contains((row, field));

		private void StopChangingUnboundValue(object row, NorrorelGridField field) =>
			_ongoingUnboundChanges.Remove((row, field));

		/// <summary>
		/// Serves unbound cells only for NorrorelGridColumn columns whose field is one-way bound.
		/// Reads resolve the nested binding path on the row. Writes go to the field's edit callback
		/// instead of the row.
		/// </summary>
		private void Trv_CustomUnboundColumnData(object sender, TreeListUnboundColumnDataEventArgs e)
		{
			var trv = (NorrorelTreeListView)sender;

			if (e.Column is not NorrorelGridColumn norrorelColumn)
				return;

			var field = norrorelColumn.NorrorelGridField;

			var row = trv.GridControl.GetRow(e.Node.RowHandle);

			// Other fields are left to the grid's own unbound handling.
			if (!field.IsOneWayBinding)
				return;

			if (e.IsGetData)
			{
				e.Value = row.GetNestedPropValue(field.FieldBindingPath);
			}

			if (e.IsSetData)
			{
				// A write for a row and field whose callback is still pending is dropped. For
				// example, a second edit made while the first callback is awaited has no effect.
				if (IsChangingUnboundValue(row, field))
					return;

				StartChangingUnboundValue(row, field);

				// The callback runs later from the dispatcher queue, with e.Value captured by the
				// closure. The (row, field) marker is removed only after the awaited callback
				// returns.
				Dispatcher.InvokeAsync(new Func<Task>(async () =>
				{
					if (field.OnGridCellsUserEdited != null)
					{
						await field.OnGridCellsUserEdited(new List<RowCellValue>
						{
							new RowCellValue(row, e.Value)
						});
					}

					StopChangingUnboundValue(row, field);

				}));
			}
		}

		/// <summary>
		/// While editing, Enter commits and closes the editor, moves to the next row, syncs the
		/// grid selection and reopens the editor there. Lookup editors keep Enter for themselves.
		/// </summary>
		private void NorrorelTreeListView_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key != Key.Enter || !IsEditing)
				return;

			if (ActiveEditor is NorrorelLookUpEditControl)
				return;

			CommitEditing(true, false);
			CloseEditor();
			MoveNextRow();

			if (GridControl != null)
			{
				// After MoveNextRow, FocusedRowData refers to the new row, so this selects the row
				// just moved to.
				GridControl.SelectedItem = FocusedRowData.Row;
			}

			ShowEditor(true);

			// Marking the key handled stops the grid's default Enter processing.
			e.Handled = true;
		}

		private void OnShowGridMenu(object sender, GridMenuEventArgs args)
		{
			NorrorelGridViewHelper.OnShowGridMenu(this, args);
		}

		/// <summary>
		/// When a numeric text box loses focus with IsValueChanged set, a change is reported only
		/// if its EditValue equals the non-null display value. That value is passed as both the old
		/// and the new value.
		/// </summary>
		private void OnLostFocus(object sender, RoutedEventArgs args)
		{
			if (args.Source.TryGetNumericTextBox(out var textBox) && textBox.IsValueChanged)
			{
				var context = (EditGridCellData)textBox.DataContext;

				if (context.DisplayMemberBindingValue != null &&
					context.DisplayMemberBindingValue.Equals(textBox.EditValue))
				{
					this.OnCellValueChanged(context.Column, context.Row, context.DisplayMemberBindingValue,
						textBox.EditValue);
				}
			}
		}

		private void OnCellValueChanging(object sender, TreeListCellValueChangedEventArgs args)
		{
			// Events without a node are ignored, for both the changing and the changed
			// notification.
			if (args.Node == null)
				return;

			this.OnCellValueChanging(args.Column, args.Row, args.OldValue, args.Value);
		}

		private void OnCellValueChanged(object sender, TreeListCellValueChangedEventArgs args)
		{
			if (args.Node == null)
				return;

			this.OnCellValueChanged(args.Column, args.Row, args.OldValue, args.Value);
		}


		/// <summary>
		/// Passes the checked node's row to the handler and awaits it; a null handler makes a check
		/// change do nothing here.
		/// </summary>
		private async void OnNodeCheckStateChanged(object sender, TreeListNodeEventArgs e)
		{
			if (this.NodeCheckHandler != null)
			{
				await this.NodeCheckHandler(e.Row);
			}
		}

		public Func<object, Task> NodeCheckHandler
		{
			get => (Func<object, Task>)GetValue(NodeCheckHandlerProperty);
			set
			{
				if (object.Equals(NodeCheckHandler, value))
					return;
				SetValue(NodeCheckHandlerProperty, value);
				RaisePropertyChanged(nameof(NodeCheckHandler));
			}
		}

		/// <summary>
		/// The getter casts to Func&lt;object, Task&gt;, so a value bound here from
		/// GridContext.NodeCheckHandler must be of that type.
		/// </summary>
		public static readonly DependencyProperty NodeCheckHandlerProperty =
			DependencyProperty.Register(nameof(NodeCheckHandler), typeof(object), typeof(NorrorelTreeListView));

		private static void HideTreeLinesChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var trv = (NorrorelTreeListView)d;
			// true gives None and false gives Solid; the default false matches the Solid set in
			// the constructor.
			if (e.NewValue is bool value)
			{
				trv.TreeLineStyle = value ? TreeListLineStyle.None : TreeListLineStyle.Solid;
			}
		}

		public bool HideTreeLines
		{
			get => (bool)GetValue(HideTreeLinesProperty);
			set
			{
				if (HideTreeLines == value)
					return;

				SetValue(HideTreeLinesProperty, value);
				RaisePropertyChanged(nameof(HideTreeLines));
			}
		}

		public static readonly DependencyProperty HideTreeLinesProperty =
			DependencyProperty.Register(nameof(HideTreeLines), typeof(bool), typeof(NorrorelTreeListView),
				new PropertyMetadata(false, HideTreeLinesChangedCallback));

		public bool EnableCustomRowColoring
		{
			get => (bool)GetValue(EnableCustomRowColoringProperty);
			set
			{
				if (EnableCustomRowColoring == value)
					return;

				SetValue(EnableCustomRowColoringProperty, value);
				RaisePropertyChanged(nameof(EnableCustomRowColoring));
			}
		}

		public static readonly DependencyProperty EnableCustomRowColoringProperty =
			DependencyProperty.Register(nameof(EnableCustomRowColoring), typeof(bool), typeof(NorrorelTreeListView),
				new PropertyMetadata(false));

		/// <summary>
		/// Builds a new RowControl style that copies the current style's setters and triggers and
		/// adds two triggers for rows that are not selected. Normal rows take Row.RowColor and
		/// alternate rows take Row.AlternateRowColor, each converted to a brush.
		/// </summary>
		private Style CreateCustomColoringRowStyle()
		{
			var oldStyle = this.RowStyle;
			var style = new Style(typeof(RowControl));

			if (oldStyle != null)
			{
				style.Setters.AddRange(oldStyle.Setters);
				style.Triggers.AddRange(oldStyle.Triggers);
			}

			MultiDataTrigger CreateRowTrigger(bool isAlternate, string bindingPath)
			{
				var trigger = new MultiDataTrigger();

				trigger.Conditions.Add(new Condition(new Binding("SelectionState"), SelectionState.None));
				// The AlternateRow condition makes the two triggers exclusive, so exactly one
				// applies to any unselected row.
				trigger.Conditions.Add(new Condition(new Binding("AlternateRow"), isAlternate));

				var binding = new Binding()
				{
					Path = new PropertyPath($"Row.{bindingPath}"),
					Converter = new ConvertNorrorelColorToBrush(),
					FallbackValue = isAlternate ? null : this.ActualAlternateRowBackground
				};

				var colorSetter = new Setter(Control.BackgroundProperty, binding);

				trigger.Setters.Add(colorSetter);
				return trigger;
			}

			style.Triggers.Add(CreateRowTrigger(false, "RowColor"));
			style.Triggers.Add(CreateRowTrigger(true, "AlternateRowColor"));

			return style;
		}

		public NorrorelGridControlBase GridControl
		{
			get => (NorrorelGridControlBase)GetValue(GridControlProperty);
			set
			{
				if (object.Equals(GridControl, value))
					return;
				SetValue(GridControlProperty, value);
				RaisePropertyChanged(nameof(GridControl));
			}
		}

		public static readonly DependencyProperty GridControlProperty =
			DependencyProperty.Register(nameof(GridControl), typeof(NorrorelGridControlBase), typeof(NorrorelTreeListView),
				new PropertyMetadata(null, OnGridControlChanged));

		private static void OnGridControlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Runs only for a non-null NorrorelGridControlBase; setting GridControl to null leaves
			// the existing bindings in place.
			if (d is NorrorelTreeListView trv && e.NewValue is NorrorelGridControlBase gridControl)
			{
				trv.BindTo(ShowAutoFilterRowProperty, () => gridControl.GridContext.ShowAutoFilterRow);
				// The criteria display follows the same ShowAutoFilterRow setting as the filter
				// row itself.
				trv.BindTo(ShowCriteriaInAutoFilterRowProperty, () => gridControl.GridContext.ShowAutoFilterRow);
				trv.BindTo(ShowColumnHeadersProperty, () => gridControl.GridContext.ShowColumnHeaders);
				trv.BindTo(AllowRecursiveNodeCheckingProperty, () => gridControl.GridContext.CheckBoxRecurseSelection);
				trv.BindTo(ShowCheckboxesProperty, () => gridControl.GridContext.ShowCheckBoxes);
				trv.BindTo(CheckBoxFieldNameProperty, () => gridControl.GridContext.CheckboxFieldName);
				trv.BindTo(NodeCheckHandlerProperty, () => gridControl.GridContext.NodeCheckHandler);
				trv.BindTo(TopRowIndexProperty, () => gridControl.GridContext.TopRowIndex);
				trv.BindTo(ShowVerticalLinesProperty, () => gridControl.GridContext.ShowGridLines);
				trv.BindTo(HighlightItemOnHoverProperty, () => gridControl.GridContext.HighlightItemOnHover);
				trv.BindTo(HideTreeLinesProperty, () => gridControl.GridContext.HideTreeLines);
				trv.BindTo(EnableCustomRowColoringProperty, () => gridControl.GridContext.EnableCustomRowColoring);
				trv.BindTo(ShowSearchPanelMRUButtonProperty, () => gridControl.GridContext.ShowSearchPanelMRUButton);
				// ShowEmptyText is bound two-way, so changes on the view flow back into
				// ShowEmptyStates.
				trv.BindTo(ShowEmptyTextProperty, () => gridControl.GridContext.ShowEmptyStates,
					BindingMode.TwoWay);

				trv.BindTo(AllowColumnFilteringProperty, () => gridControl.GridContext.AllowColumnFiltering);
				trv.BindTo(ShowSearchPanelModeProperty, () => gridControl.GridContext.AllowSearchPanel,
					BindingMode.OneWay, new ShowSearchPanelModeConverter());
				trv.BindTo(EditorButtonShowModeProperty, () => gridControl.GridContext.ShowEditorButtonsAlways,
					BindingMode.OneWay, new ShowEditorButtonsAlwaysConverter());


				// Only a NorrorelGridControl gets a total summary and the footer template built
				// from it.
				if (gridControl is NorrorelGridControl norrorelGridControl)
				{
					trv.ShowTotalSummary = true;
					trv.FooterTemplate = NorrorelGridViewHelper.CreateFooterTemplate(norrorelGridControl);
				}

				// The current value of EnableCustomRowColoring decides which source feeds the
				// alternate background. With it on, AlternateRowColor is used; with it off, the
				// odd-row style is used together with BackgroundRowColor.
				if (trv.EnableCustomRowColoring)
				{
					trv.BindTo(AlternateRowBackgroundProperty, () => gridControl.GridContext.AlternateRowColor, BindingMode.OneWay, new ConvertNorrorelColorToBrush());
				}
				else
				{
					trv.BindTo(RowStyleProperty, () => NorrorelTableView.CreateOddRowBackgroundStyle(gridControl));
					trv.BindTo(AlternateRowBackgroundProperty, () => gridControl.GridContext.BackgroundRowColor, BindingMode.OneWay, new ConvertNorrorelColorToBrush());
				}

				// A context that is a NorrorelGridContext<T>, with T implementing
				// IHierarchicalTreeListViewItem, uses the HierarchicalKey pair. A null context or
				// any other type falls back to the default names.
				if (gridControl.GridContext is not null && gridControl.GridContext.GetType()
						.IsAssignableToGenericType(typeof(NorrorelGridContext<>)) &&
					typeof(IHierarchicalTreeListViewItem).IsAssignableFrom(gridControl.GridContext.GetType()
						.GetGenericTypeArgumentFor(typeof(NorrorelGridContext<>))))
				{
					trv.KeyFieldName = "HierarchicalKey";
					trv.ParentFieldName = "ParentHierarchicalKey";
				}
				else
				{
                    SetHierarchicalFieldNames(trv);
				}
			}
		}

		public void Dispose()
		{
			// Handlers are only attached in OnInitialized, so an uninitialized view has nothing to
			// detach.
			if (!IsInitialized)
				return;

			// Removes the bindings OnGridControlChanged set up, along with any other bindings on
			// this view.
			BindingOperations.ClearAllBindings(this);
			PreviewKeyDown -= NorrorelTreeListView_PreviewKeyDown;
			CellValueChanging -= OnCellValueChanging;
			CellValueChanged -= OnCellValueChanged;
			ShowGridMenu -= OnShowGridMenu;
			LostFocus -= OnLostFocus;
			ProcessEditorActivationAction -= NorrorelGridControlEditorHelper.OnProcessEditorActivationAction;
			GetIsEditorActivationAction -= NorrorelGridControlEditorHelper.OnIsEditorActivationAction;
		}

		/// <summary>
		/// Applies the default key and parent field names. It is public and static so callers can
		/// apply the same names to another view.
		/// </summary>
		public static void SetHierarchicalFieldNames(NorrorelTreeListView view)
		{
			view.KeyFieldName = "HierarchicalId";
			view.ParentFieldName = "ParentId";
		}
	}
}
