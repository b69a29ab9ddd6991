// Stand-in for DevExpress WPF (DevExpress.Xpf.Grid), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.Grid
{
    // Stand-in for DevExpress DevExpress.Xpf.Grid.GridViewNavigationStyle.
    public enum GridViewNavigationStyle { Row, Cell, None }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.DXGridDataController: the grids' thread check switch.
    public static class DXGridDataController
    {
        public static bool DisableThreadingProblemsDetection { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.ActivationAction.
    public enum ActivationAction { KeyDown, None }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.BaseColumn.
    public class BaseColumn : FrameworkContentElement, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        public static readonly DependencyProperty AllowMovingProperty = DependencyProperty.Register("AllowMoving", typeof(DevExpress.Utils.DefaultBoolean), typeof(BaseColumn), new PropertyMetadata(DevExpress.Utils.DefaultBoolean.Default));
        public DevExpress.Utils.DefaultBoolean AllowMoving { get => (DevExpress.Utils.DefaultBoolean)GetValue(AllowMovingProperty); set => SetValue(AllowMovingProperty, value); }
        public static readonly DependencyProperty AllowResizingProperty = DependencyProperty.Register("AllowResizing", typeof(bool), typeof(BaseColumn), new PropertyMetadata(false));
        public bool AllowResizing { get => (bool)GetValue(AllowResizingProperty); set => SetValue(AllowResizingProperty, value); }
        public static readonly DependencyProperty HeaderStyleProperty = DependencyProperty.Register("HeaderStyle", typeof(Style), typeof(BaseColumn), new PropertyMetadata(null));
        public Style HeaderStyle { get => (Style)GetValue(HeaderStyleProperty); set => SetValue(HeaderStyleProperty, value); }
        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register("Image", typeof(ImageSource), typeof(BaseColumn), new PropertyMetadata(null));
        public ImageSource Image { get => (ImageSource)GetValue(ImageProperty); set => SetValue(ImageProperty, value); }
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(BaseColumn), new PropertyMetadata(null));
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(GridColumnWidth), typeof(BaseColumn), new PropertyMetadata(new GridColumnWidth(double.NaN)));
        public GridColumnWidth Width { get => (GridColumnWidth)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
        public static readonly DependencyProperty MinWidthProperty = DependencyProperty.Register("MinWidth", typeof(double), typeof(BaseColumn), new PropertyMetadata(0.0));
        public double MinWidth { get => (double)GetValue(MinWidthProperty); set => SetValue(MinWidthProperty, value); }
        public static readonly DependencyProperty MaxWidthProperty = DependencyProperty.Register("MaxWidth", typeof(double), typeof(BaseColumn), new PropertyMetadata(double.PositiveInfinity));
        public double MaxWidth { get => (double)GetValue(MaxWidthProperty); set => SetValue(MaxWidthProperty, value); }
        public object HeaderCaption => Header;
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.CellValueChangedEventArgs.
    public class CellValueChangedEventArgs : EventArgs
    {
        public ColumnBase Column { get; set; }
        public object OldValue { get; set; }
        public object Row { get; set; }
        public object Value { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.ColumnBase.
    public class ColumnBase : BaseColumn
    {
        public static readonly DependencyProperty AllowEditingProperty = DependencyProperty.Register("AllowEditing", typeof(bool), typeof(ColumnBase), new PropertyMetadata(false));
        public bool AllowEditing { get => (bool)GetValue(AllowEditingProperty); set => SetValue(AllowEditingProperty, value); }
        public static readonly DependencyProperty SortModeProperty = DependencyProperty.Register("SortMode", typeof(object), typeof(ColumnBase), new PropertyMetadata(null));
        public dynamic SortMode { get => GetValue(SortModeProperty); set => SetValue(SortModeProperty, value); }
        public DataViewBase View { get; set; }
        public static readonly DependencyProperty AllowSortingProperty = DependencyProperty.Register("AllowSorting", typeof(DevExpress.Utils.DefaultBoolean), typeof(ColumnBase), new PropertyMetadata(DevExpress.Utils.DefaultBoolean.Default));
        public DevExpress.Utils.DefaultBoolean AllowSorting { get => (DevExpress.Utils.DefaultBoolean)GetValue(AllowSortingProperty); set => SetValue(AllowSortingProperty, value); }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.ColumnFilterMode.
    public enum ColumnFilterMode { DisplayText, Value }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.ColumnFilterPopupMode.
    public enum ColumnFilterPopupMode { List }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.CurrentColumnChangedEventArgs.
    public class CurrentColumnChangedEventArgs : EventArgs
    {
        public dynamic NewColumn { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.CustomColumnDisplayTextEventArgs.
    public class CustomColumnDisplayTextEventArgs : EventArgs
    {
        public dynamic Column { get; set; }
        public string DisplayText { get; set; }
        public object Row { get; set; }
        public object Value { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.CustomColumnSortEventArgs.
    public class CustomColumnSortEventArgs : RoutedEventArgs
    {
        public ColumnBase Column { get; set; }
        public int ListSourceRowIndex1 { get; set; }
        public int ListSourceRowIndex2 { get; set; }
        public int Result { get; set; }
        public DevExpress.Data.ColumnSortOrder SortOrder { get; set; }
        public object Value1 { get; set; }
        public object Value2 { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.DataControlBase.
    public class DataControlBase : Control, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        public static readonly DependencyProperty ShowLoadingPanelProperty = DependencyProperty.Register("ShowLoadingPanel", typeof(bool), typeof(DataControlBase), new PropertyMetadata(false));
        public bool ShowLoadingPanel { get => (bool)GetValue(ShowLoadingPanelProperty); set => SetValue(ShowLoadingPanelProperty, value); }
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(DataControlBase), new PropertyMetadata(null));
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public static readonly DependencyProperty SelectionModeProperty = DependencyProperty.Register("SelectionMode", typeof(MultiSelectMode), typeof(DataControlBase), new PropertyMetadata(MultiSelectMode.None));
        public MultiSelectMode SelectionMode { get => (MultiSelectMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public static bool AllowInfiniteGridSize { get; set; }
        public static int NewItemRowHandle { get; set; }
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(object), typeof(DataControlBase), new PropertyMetadata(null));
        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public event RoutedEventHandler FilterChanged;
        /// <summary>
        /// Unlike DevExpress, where VisibleItems follows the grid's current filtering and sorting,
        /// this stub returns ItemsSource in source order. A list is returned as is, any other
        /// enumerable is copied once per call, and null gives an empty list. FilterString,
        /// SearchString and SortInfo have no effect on it.
        /// </summary>
        public System.Collections.IList VisibleItems => ItemsSource as System.Collections.IList ?? (ItemsSource as System.Collections.IEnumerable)?.Cast<object>().ToList() ?? new List<object>();
        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register("View", typeof(DataViewBase), typeof(DataControlBase), new PropertyMetadata(null));
        public DataViewBase View { get => (DataViewBase)GetValue(ViewProperty); set => SetValue(ViewProperty, value); }
        public bool IsGroupRowHandle(int rowHandle) => rowHandle < 0 && rowHandle != NewItemRowHandle;
        public const int InvalidRowHandle = int.MinValue + 1;
        public ObservableCollection<GridSortInfo> SortInfo { get; } = new ObservableCollection<GridSortInfo>();
        /// <summary>
        /// Always empty in this stub, whatever SelectedItem or SelectedItems hold; DevExpress
        /// returns the handles of the selected rows.
        /// </summary>
        public int[] GetSelectedRowHandles() => Array.Empty<int>();
        /// <summary>
        /// Here a row handle is just an index into ItemsSource, and only when ItemsSource is an
        /// IList. DevExpress maps handles through sorting and grouping, so handle 0 is the first
        /// displayed row there, not the first source item. Negative, out-of-range or non-list cases
        /// give null.
        /// </summary>
        public object GetRow(int rowHandle) => (ItemsSource as System.Collections.IList) is { } list && rowHandle >= 0 && rowHandle < list.Count ? list[rowHandle] : null;
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.DataControlDetailDescriptor.
    public class DataControlDetailDescriptor
    {
        public dynamic DataControl { get; set; }
        public string ItemsSourcePath { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.DataViewBase.
    public class DataViewBase : Control, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        public BarManagerActionCollection ColumnMenuCustomizations { get; } = new BarManagerActionCollection();
        /// <summary>
        /// This stub's ShowPrintPreview, PostEditor and CloseEditor do nothing. In DevExpress they
        /// open a preview window and post or close the active cell editor.
        /// </summary>
        public void ShowPrintPreview(FrameworkElement owner) { }
        public void PostEditor() { }
        public void CloseEditor() { }
        public dynamic ActiveEditor { get; set; }
        /// <summary>
        /// The search text is only stored in this stub and no rows are filtered. DevExpress filters
        /// and highlights rows by it.
        /// </summary>
        public static readonly DependencyProperty SearchStringProperty = DependencyProperty.Register("SearchString", typeof(object), typeof(DataViewBase), new PropertyMetadata(null));
        public dynamic SearchString { get => GetValue(SearchStringProperty); set => SetValue(SearchStringProperty, value); }
        public DataControlBase DataControl { get; set; }
        /// <summary>
        /// These three hit-test helpers return fixed values in this stub: null, InvalidRowHandle
        /// and null. DevExpress resolves the row element, row handle or column under the given
        /// position.
        /// </summary>
        public FrameworkElement GetRowElementByRowHandle(int rowHandle) => null;
        public int GetRowHandleByMouseEventArgs(System.Windows.Input.MouseEventArgs e) => DataControlBase.InvalidRowHandle;
        public ColumnBase GetColumnByMouseEventArgs(System.Windows.Input.MouseEventArgs e) => null;
        /// <summary>
        /// ScrollIntoView, CommitEditing and ShowEditor have empty bodies here, and their arguments
        /// are ignored. DevExpress scrolls to the item, commits the edit and opens the focused
        /// cell's editor.
        /// </summary>
        public void ScrollIntoView(object item) { }
        public void CommitEditing(bool force = false, bool closeEditor = false) { }
        public void ShowEditor(bool selectAll = false) { }
        /// <summary>
        /// No file is written by this stub, unlike DevExpress, which exports the view to the given
        /// path.
        /// </summary>
        public void ExportToXlsx(string filePath, DevExpress.XtraPrinting.XlsxExportOptions options) { }
        public EditorShowMode EditorShowMode { get; set; }
        public bool ShowSelectionRectangle { get; set; }
        public bool AllowSorting { get; set; } = true;
        public SearchControl SearchControl { get; set; }
        public BarManagerActionCollection RowCellMenuCustomizations { get; } = new BarManagerActionCollection();
        public static readonly DependencyProperty ShowSearchPanelModeProperty = DependencyProperty.Register("ShowSearchPanelMode", typeof(ShowSearchPanelMode), typeof(DataViewBase), new PropertyMetadata(ShowSearchPanelMode.Default));
        public ShowSearchPanelMode ShowSearchPanelMode { get => (ShowSearchPanelMode)GetValue(ShowSearchPanelModeProperty); set => SetValue(ShowSearchPanelModeProperty, value); }
        /// <summary>
        /// The moveFocus argument is ignored; this stub only switches ShowSearchPanelMode to
        /// Always, and HideSearchPanel below switches it to Never.
        /// </summary>
        public void ShowSearchPanel(bool moveFocus) { ShowSearchPanelMode = ShowSearchPanelMode.Always; }
        public void HideSearchPanel() { ShowSearchPanelMode = ShowSearchPanelMode.Never; }
        public int FocusedRowHandle { get; set; }
        public bool IsEditing { get; set; }
        public GridViewNavigationStyle NavigationStyle { get; set; }
        public string SearchColumns { get; set; }
        public bool AllowEditing { get; set; } = true;
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.DropTargetType.
    public enum DropTargetType { DataArea, InsertRowsAfter, InsertRowsBefore, InsertRowsIntoNode, None }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.EditGridCellData.
    public class EditGridCellData
    {
        public ColumnBase Column { get; set; }
        public object DisplayMemberBindingValue { get; set; }
        public object Row { get; set; }
        public object Value { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.EditorButtonShowMode.
    public enum EditorButtonShowMode { ShowAlways, ShowForFocusedRow }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.EditorEventArgs.
    public class EditorEventArgs : EventArgs
    {
        public dynamic Editor { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.EditorShowMode.
    public enum EditorShowMode { MouseDown }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.ExceptionMode.
    public enum ExceptionMode { DisplayError, Ignore, NoAction, ThrowException }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.FitRowContentPresenter.
    public class FitRowContentPresenter
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.FixedStyle.
    public enum FixedStyle { Left, None }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.FocusedRowHandleChangedEventArgs.
    public class FocusedRowHandleChangedEventArgs : EventArgs
    {
        public dynamic RowData { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.FormatConditionBase.
    public class FormatConditionBase : DependencyObject
    {
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(FormatConditionBase), new PropertyMetadata(true));
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.GetIsEditorActivationActionEventArgs.
    public class GetIsEditorActivationActionEventArgs : EventArgs
    {
        public dynamic ActivationAction { get; set; }
        public dynamic Column { get; set; }
        public bool IsActivationAction { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.GridBandMenuInfo.
    public class GridBandMenuInfo : GridMenuInfo
    {
        public dynamic Band { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.GridCellData.
    public class GridCellData
    {
        public dynamic RowData { get; set; }
        public object Value { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.GridColumn.
    public class GridColumn : ColumnBase
    {
        public int VisibleIndex { get; set; }
        public double ActualWidth { get; set; }
        protected virtual void OnActualHeaderWidthChanged() { }
        protected virtual void OnVisibleChanged() { }
        public double ActualHeaderWidth { get; set; }
        /// <summary>
        /// This stub's Visible is a plain bool that starts false, while DevExpress columns are
        /// visible by default. Nothing here reads it to hide a column.
        /// </summary>
        public bool Visible { get; set; }
        public DevExpress.Data.Filtering.Helpers.ClauseType AutoFilterCriteria { get; set; }
        public Style AutoFilterRowCellStyle { get; set; }
        public ControlTemplate AutoFilterRowDisplayTemplate { get; set; }
        public ControlTemplate AutoFilterRowEditTemplate { get; set; }
        public System.Windows.Data.BindingBase Binding { get; set; }
        public DataTemplate CellDisplayTemplate { get; set; }
        public DataTemplateSelector CellDisplayTemplateSelector { get; set; }
        public DataTemplate CellEditTemplate { get; set; }
        public DataTemplateSelector CellEditTemplateSelector { get; set; }
        public DataTemplate CellTemplate { get; set; }
        public DataTemplateSelector CellTemplateSelector { get; set; }
        public dynamic CellToolTipBinding { get; set; }
        public dynamic ColumnFilterMode { get; set; }
        public Style ColumnHeaderContentStyle { get; set; }
        public dynamic EditSettings { get; set; }
        public string FieldName { get; set; }
        public dynamic Fixed { get; set; }
        public DataTemplate HeaderCustomizationAreaTemplate { get; set; }
        public static readonly DependencyProperty HeaderToolTipProperty = DependencyProperty.Register("HeaderToolTip", typeof(object), typeof(GridColumn), new PropertyMetadata(null));
        public dynamic HeaderToolTip { get => GetValue(HeaderToolTipProperty); set => SetValue(HeaderToolTipProperty, value); }
        public static readonly DependencyProperty HorizontalHeaderContentAlignmentProperty = DependencyProperty.Register("HorizontalHeaderContentAlignment", typeof(object), typeof(GridColumn), new PropertyMetadata(null));
        public dynamic HorizontalHeaderContentAlignment { get => GetValue(HorizontalHeaderContentAlignmentProperty); set => SetValue(HorizontalHeaderContentAlignmentProperty, value); }
        public bool ShowInColumnChooser { get; set; }
        public int SortIndex { get; set; }
        public DevExpress.Data.ColumnSortOrder SortOrder { get; set; }
        public dynamic UnboundType { get; set; }
        public bool ReadOnly { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.GridColumnDataEventArgs.
    public class GridColumnDataEventArgs : EventArgs
    {
        public dynamic Column { get; set; }
        public bool IsGetData { get; set; }
        public bool IsSetData { get; set; }
        public int ListSourceRowIndex { get; set; }
        public dynamic Source { get; set; }
        public object Value { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.GridColumnMenuInfo.
    public class GridColumnMenuInfo : GridMenuInfo
    {
        public dynamic Column { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.GridColumnUnitType.
    public enum GridColumnUnitType { Pixel, Star }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.GridColumnWidth.
    [System.ComponentModel.TypeConverter(typeof(GridColumnWidthConverter))]
    public struct GridColumnWidth
    {
        public GridColumnWidth(double value) : this(value, GridColumnUnitType.Pixel) { }
        public GridColumnWidth(double value, GridColumnUnitType unitType) { Value = value; UnitType = unitType; }
        public double Value { get; }
        public GridColumnUnitType UnitType { get; }
        public bool IsStar => UnitType == GridColumnUnitType.Star;
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.GridColumnWidthConverter: "25" is pixels, "2*" is stars.
    public class GridColumnWidthConverter : System.ComponentModel.TypeConverter
    {
        public override bool CanConvertFrom(System.ComponentModel.ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);

        public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is not string text)
                return base.ConvertFrom(context, culture, value);
            text = text.Trim();
            if (text.EndsWith("*", StringComparison.Ordinal))
            {
                var stars = text.Length == 1 ? 1.0 : double.Parse(text.Substring(0, text.Length - 1), System.Globalization.CultureInfo.InvariantCulture);
                return new GridColumnWidth(stars, GridColumnUnitType.Star);
            }
            return new GridColumnWidth(double.Parse(text, System.Globalization.CultureInfo.InvariantCulture), GridColumnUnitType.Pixel);
        }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.GridControl.
    public class GridControl : GridDataControlBase
    {
        protected virtual void OnLoaded(object sender, RoutedEventArgs e) { }
        protected virtual void OnUpdateRowsCore() { }
        public ObservableCollection<GridControlBand> Bands { get; } = new ObservableCollection<GridControlBand>();
        /// <summary>
        /// BeginDataUpdate, EndDataUpdate and RefreshData are empty in this stub. In DevExpress
        /// they suspend and resume updates and reload the data.
        /// </summary>
        public void BeginDataUpdate() { }
        /// <summary>
        /// Only column and SortInfo state is reset here. Rows are never reordered in this stub,
        /// since VisibleItems ignores sorting; DevExpress re-sorts the data.
        /// </summary>
        public void ClearSorting()
        {
            foreach (var column in Columns)
            {
                column.SortOrder = DevExpress.Data.ColumnSortOrder.None;
                column.SortIndex = -1;
            }
            SortInfo.Clear();
        }
        public GridColumnCollection Columns { get; } = new GridColumnCollection();
        public dynamic CurrentColumn { get; set; }
        /// <summary>
        /// No event declared on this stub class is ever raised by it, including
        /// CurrentColumnChanged, CustomColumnSort, CustomRowFilter, CustomUnboundColumnData and
        /// SelectionChanged. DevExpress raises them as the grid works.
        /// </summary>
        public event EventHandler<CurrentColumnChangedEventArgs> CurrentColumnChanged;
        public static readonly DependencyProperty CurrentItemProperty = DependencyProperty.Register("CurrentItem", typeof(object), typeof(GridControl), new PropertyMetadata(null));
        public dynamic CurrentItem { get => GetValue(CurrentItemProperty); set => SetValue(CurrentItemProperty, value); }
        public event EventHandler<CustomColumnDisplayTextEventArgs> CustomColumnDisplayText;
        public event EventHandler<CustomColumnSortEventArgs> CustomColumnSort;
        public event EventHandler<RowFilterEventArgs> CustomRowFilter;
        public event EventHandler<GridColumnDataEventArgs> CustomUnboundColumnData;
        public dynamic DetailDescriptor { get; set; }
        public void EndDataUpdate() { }
        /// <summary>
        /// The filter is only stored in this stub; rows are not filtered, unlike DevExpress.
        /// </summary>
        public static readonly DependencyProperty FilterStringProperty = DependencyProperty.Register("FilterString", typeof(object), typeof(GridControl), new PropertyMetadata(null));
        public dynamic FilterString { get => GetValue(FilterStringProperty); set => SetValue(FilterStringProperty, value); }
        /// <summary>The handle (list index) of the first row whose field has the value; InvalidRowHandle when none has.</summary>
        public int FindRowByValue(string fieldName, object value)
        {
            // The search runs in ItemsSource order, so the result is a source index, not a handle
            // in displayed order as in DevExpress. A dotted path such as "Customer.Name" reads
            // Customer and then its Name by reflection. A missing property or null along the way
            // gives null, which matches a null value.
            var rows = VisibleItems;
            for (int i = 0; i < rows.Count; i++)
            {
                object fieldValue = rows[i];
                foreach (var name in fieldName.Split('.'))
                    fieldValue = fieldValue?.GetType().GetProperty(name)?.GetValue(fieldValue);
                if (Equals(fieldValue, value))
                    return i;
            }
            return InvalidRowHandle;
        }
        public dynamic FixedFilter { get; set; }
        public object GetRowByListIndex(int listSourceRowIndex) => VisibleItems is { } rows && listSourceRowIndex >= 0 && listSourceRowIndex < rows.Count ? rows[listSourceRowIndex] : null;
        public dynamic IsDataRowHandle(params object[] args) => null;
        public bool IsLoading { get; set; }
        public void RefreshData() { }
        public event EventHandler<SelectedItemChangedEventArgs> SelectedItemChanged;
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register("SelectedItems", typeof(System.Collections.IList), typeof(GridControl), new PropertyMetadata(null));
        public System.Collections.IList SelectedItems { get => (System.Collections.IList)GetValue(SelectedItemsProperty); set => SetValue(SelectedItemsProperty, value); }
        public event EventHandler<GridSelectionChangedEventArgs> SelectionChanged;
        /// <summary>
        /// Example: with two entries already in SortInfo and the default sortIndex of -1, the
        /// column gets SortIndex 2 and a third entry is added. Unlike DevExpress, this stub never
        /// reorders rows.
        /// </summary>
        public void SortBy(GridColumn column, DevExpress.Data.ColumnSortOrder sortOrder = DevExpress.Data.ColumnSortOrder.Ascending, int sortIndex = -1)
        {
            column.SortOrder = sortOrder;
            column.SortIndex = sortIndex < 0 ? SortInfo.Count : sortIndex;
            SortInfo.Add(new GridSortInfo
            {
                FieldName = column.FieldName,
                SortOrder = sortOrder == DevExpress.Data.ColumnSortOrder.Descending ? System.ComponentModel.ListSortDirection.Descending : System.ComponentModel.ListSortDirection.Ascending,
                SortIndex = column.SortIndex
            });
        }
        public int VisibleRowCount { get; set; }
        public GridControl() { }
        protected GridControl(IDataControlOriginationElement dataControlOriginationElement) { }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.GridDataViewBase.
    public class GridDataViewBase : DataViewBase
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.GridMenuEventArgs.
    public class GridMenuEventArgs : EventArgs
    {
        public BarManagerActionCollection Customizations { get; } = new BarManagerActionCollection();
        public GridMenuInfo MenuInfo { get; set; }
        public GridMenuType MenuType { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.GridMenuInfo.
    public class GridMenuInfo
    {
        public PopupMenu Menu { get; set; }
        public dynamic Column { get; set; }
        public dynamic DataControl { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.GridMenuType.
    public enum GridMenuType { Column, RowCell, Band, TotalSummary, GroupPanel }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.GridRowValidationEventArgs.
    public class GridRowValidationEventArgs : EventArgs
    {
        public bool IsValid { get; set; }
        public object Row { get; set; }
        public int RowHandle { get; set; }
        public object ErrorContent { get; set; }
        public void SetError(object errorContent)
        {
            ErrorContent = errorContent;
            IsValid = false;
        }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.GridSelectionChangedEventArgs.
    public class GridSelectionChangedEventArgs : RoutedEventArgs
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.GridStartDragEventArgs.
    public class GridStartDragEventArgs : EventArgs
    {
        public bool CanDrag { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.GridViewBase.
    public class GridViewBase : GridDataViewBase
    {
        public GridControl Grid => DataControl as GridControl;
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.InvalidRowExceptionEventArgs.
    public class InvalidRowExceptionEventArgs : EventArgs
    {
        public dynamic ExceptionMode { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.MultiSelectMode.
    public enum MultiSelectMode { None, Row }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.NoRecordsControl: the grid's empty-area control, telling whether its data control shows no rows.
    public class NoRecordsControl : Control, System.ComponentModel.INotifyPropertyChanged
    {
        public DataControlBase DataControl
        {
            get => field;
            set { field = value; PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(DataControl))); }
        }

        public bool NoRecords
        {
            get => field;
            set { field = value; PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(NoRecords))); }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.NewItemRowPosition.
    public enum NewItemRowPosition { Bottom, None, Top }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.PastingFromClipboardEventArgs.
    public class PastingFromClipboardEventArgs : EventArgs
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.ProcessEditorActivationActionEventArgs.
    public class ProcessEditorActivationActionEventArgs : EventArgs
    {
        public dynamic RaiseEventAgain { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.RowControl.
    public class RowControl
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.RowEventArgs.
    public class RowEventArgs : EventArgs
    {
        public object Row { get; set; }
        public int RowHandle { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.RowFilterEventArgs.
    public class RowFilterEventArgs : RoutedEventArgs
    {
        public int ListSourceRowIndex { get; set; }
        public bool Visible { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.RowHandle: a row's handle as the row data carries it.
    public class RowHandle
    {
        public RowHandle(int value) { Value = value; }
        public int Value { get; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.SelectionState: a row's selection state, as row styles test it.
    public enum SelectionState { None }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.RowMarginControl.
    public class RowMarginControl : Control
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.ScrollBarAnnotationInfo.
    public class ScrollBarAnnotationInfo
    {
        public dynamic Alignment { get; set; }
        public Brush Brush { get; set; }
        public double MinHeight { get; set; }
        public double Width { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.ScrollBarAnnotationMode.
    public enum ScrollBarAnnotationMode { InvalidRows, SearchResult }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.ScrollBarCustomRowAnnotationEventArgs.
    public class ScrollBarCustomRowAnnotationEventArgs : EventArgs
    {
        public object Row { get; set; }
        public dynamic ScrollBarAnnotationInfo { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.SelectedItemChangedEventArgs.
    public class SelectedItemChangedEventArgs : RoutedEventArgs
    {
        public dynamic NewItem { get; set; }
        public dynamic OldItem { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.ShowFilterPanelMode.
    public enum ShowFilterPanelMode { Never }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.ShowSearchPanelMode.
    public enum ShowSearchPanelMode { Default, Always, Never }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.TableView.
    public class TableView : GridViewBase
    {
        public bool PrintSelectedRowsOnly { get; set; }
        protected virtual SelectionStrategyBase CreateSelectionStrategy() => default;
        public BarManagerActionCollection BandMenuCustomizations { get; } = new BarManagerActionCollection();
        public ObservableCollection<FormatConditionBase> FormatConditions { get; } = new ObservableCollection<FormatConditionBase>();
        public dynamic GridMenu { get; set; }
        /// <summary>
        /// Here ShowIndicator, ShowColumnHeaders, ShowGroupPanel and ShowVerticalLines default to
        /// false, and ShowHorizontalLines to false as a plain bool. DevExpress shows all of these
        /// by default.
        /// </summary>
        public static readonly DependencyProperty ShowIndicatorProperty = DependencyProperty.Register("ShowIndicator", typeof(bool), typeof(TableView), new PropertyMetadata(false));
        public bool ShowIndicator { get => (bool)GetValue(ShowIndicatorProperty); set => SetValue(ShowIndicatorProperty, value); }
        public event EventHandler<EditorEventArgs> ShownEditor;
        /// <summary>
        /// No row is added and AddingNewRow is not raised by this stub. DevExpress adds a new row.
        /// </summary>
        public void AddNewRow() { }
        public event EventHandler<System.ComponentModel.AddingNewEventArgs> AddingNewRow;
        public static readonly DependencyProperty AllowBandMultiRowProperty = DependencyProperty.Register("AllowBandMultiRow", typeof(bool), typeof(TableView), new PropertyMetadata(false));
        public bool AllowBandMultiRow { get => (bool)GetValue(AllowBandMultiRowProperty); set => SetValue(AllowBandMultiRowProperty, value); }
        public bool AllowCascadeUpdate { get; set; }
        public static readonly DependencyProperty AllowColumnFilteringProperty = DependencyProperty.Register("AllowColumnFiltering", typeof(bool), typeof(TableView), new PropertyMetadata(false));
        public bool AllowColumnFiltering { get => (bool)GetValue(AllowColumnFilteringProperty); set => SetValue(AllowColumnFilteringProperty, value); }
        public bool AllowConditionalFormattingManager { get; set; }
        public bool AllowConditionalFormattingMenu { get; set; }
        public bool AllowGroupSummaryCascadeUpdate { get; set; }
        public bool AllowGrouping { get; set; }
        public bool AllowHorizontalScrollingVirtualization { get; set; }
        public static readonly DependencyProperty AlternateRowBackgroundProperty = DependencyProperty.Register("AlternateRowBackground", typeof(Brush), typeof(TableView), new PropertyMetadata(null));
        public Brush AlternateRowBackground { get => (Brush)GetValue(AlternateRowBackgroundProperty); set => SetValue(AlternateRowBackgroundProperty, value); }
        public bool AutoWidth { get; set; }
        public dynamic BandCellSeparatorColor { get; set; }
        public dynamic BandHeaderSeparatorColor { get; set; }
        public double BandSeparatorWidth { get; set; }
        public int BestFitMaxRowCount { get; set; }
        public event CellValueChangedEventHandler CellValueChanged;
        public event CellValueChangedEventHandler CellValueChanging;
        public dynamic ColumnFilterPopupMode { get; set; }
        public static readonly DependencyProperty EditorButtonShowModeProperty = DependencyProperty.Register("EditorButtonShowMode", typeof(object), typeof(TableView), new PropertyMetadata(null));
        public dynamic EditorButtonShowMode { get => GetValue(EditorButtonShowModeProperty); set => SetValue(EditorButtonShowModeProperty, value); }
        public static readonly DependencyProperty FixedBottomRowsProperty = DependencyProperty.Register("FixedBottomRows", typeof(object), typeof(TableView), new PropertyMetadata(null));
        public dynamic FixedBottomRows { get => GetValue(FixedBottomRowsProperty); set => SetValue(FixedBottomRowsProperty, value); }
        public static readonly DependencyProperty FixedTopRowsProperty = DependencyProperty.Register("FixedTopRows", typeof(object), typeof(TableView), new PropertyMetadata(null));
        public dynamic FixedTopRows { get => GetValue(FixedTopRowsProperty); set => SetValue(FixedTopRowsProperty, value); }
        public dynamic FocusedRowData { get; set; }
        public event EventHandler<FocusedRowHandleChangedEventArgs> FocusedRowHandleChanged;
        public DataTemplate FooterTemplate { get; set; }
        public event EventHandler<GetIsEditorActivationActionEventArgs> GetIsEditorActivationAction;
        public static readonly DependencyProperty HighlightItemOnHoverProperty = DependencyProperty.Register("HighlightItemOnHover", typeof(object), typeof(TableView), new PropertyMetadata(null));
        public dynamic HighlightItemOnHover { get => GetValue(HighlightItemOnHoverProperty); set => SetValue(HighlightItemOnHoverProperty, value); }
        public dynamic HorizontalScrollbarVisibility { get; set; }
        public static readonly DependencyProperty ImmediateUpdateRowPositionProperty = DependencyProperty.Register("ImmediateUpdateRowPosition", typeof(object), typeof(TableView), new PropertyMetadata(null));
        public dynamic ImmediateUpdateRowPosition { get => GetValue(ImmediateUpdateRowPositionProperty); set => SetValue(ImmediateUpdateRowPositionProperty, value); }
        public event EventHandler<InvalidRowExceptionEventArgs> InvalidRowException;
        public static readonly DependencyProperty IsColumnMenuEnabledProperty = DependencyProperty.Register("IsColumnMenuEnabled", typeof(bool), typeof(TableView), new PropertyMetadata(false));
        public bool IsColumnMenuEnabled { get => (bool)GetValue(IsColumnMenuEnabledProperty); set => SetValue(IsColumnMenuEnabledProperty, value); }
        public void MoveNextRow() { if (DataControl != null && FocusedRowHandle < DataControl.VisibleItems.Count - 1) FocusedRowHandle++; }
        public static readonly DependencyProperty NewItemRowPositionProperty = DependencyProperty.Register("NewItemRowPosition", typeof(NewItemRowPosition), typeof(TableView), new PropertyMetadata(null));
        public NewItemRowPosition NewItemRowPosition { get => (NewItemRowPosition)GetValue(NewItemRowPositionProperty); set => SetValue(NewItemRowPositionProperty, value); }
        public event EventHandler<ProcessEditorActivationActionEventArgs> ProcessEditorActivationAction;
        public static readonly DependencyProperty RowStyleProperty = DependencyProperty.Register("RowStyle", typeof(Style), typeof(TableView), new PropertyMetadata(null));
        public Style RowStyle { get => (Style)GetValue(RowStyleProperty); set => SetValue(RowStyleProperty, value); }
        public event EventHandler<RowEventArgs> RowUpdated;
        public dynamic ScrollBarAnnotationMode { get; set; }
        public static readonly DependencyProperty ShowAutoFilterRowProperty = DependencyProperty.Register("ShowAutoFilterRow", typeof(bool), typeof(TableView), new PropertyMetadata(false));
        public bool ShowAutoFilterRow { get => (bool)GetValue(ShowAutoFilterRowProperty); set => SetValue(ShowAutoFilterRowProperty, value); }
        public bool ShowBandsPanel { get; set; }
        public static readonly DependencyProperty ShowCheckBoxSelectorColumnProperty = DependencyProperty.Register("ShowCheckBoxSelectorColumn", typeof(bool), typeof(TableView), new PropertyMetadata(false));
        public bool ShowCheckBoxSelectorColumn { get => (bool)GetValue(ShowCheckBoxSelectorColumnProperty); set => SetValue(ShowCheckBoxSelectorColumnProperty, value); }
        public static readonly DependencyProperty ShowColumnHeadersProperty = DependencyProperty.Register("ShowColumnHeaders", typeof(bool), typeof(TableView), new PropertyMetadata(false));
        public bool ShowColumnHeaders { get => (bool)GetValue(ShowColumnHeadersProperty); set => SetValue(ShowColumnHeadersProperty, value); }
        public static readonly DependencyProperty ShowCriteriaInAutoFilterRowProperty = DependencyProperty.Register("ShowCriteriaInAutoFilterRow", typeof(bool), typeof(TableView), new PropertyMetadata(false));
        public bool ShowCriteriaInAutoFilterRow { get => (bool)GetValue(ShowCriteriaInAutoFilterRowProperty); set => SetValue(ShowCriteriaInAutoFilterRowProperty, value); }
        public static readonly DependencyProperty ShowEmptyTextProperty = DependencyProperty.Register("ShowEmptyText", typeof(bool), typeof(TableView), new PropertyMetadata(false));
        public bool ShowEmptyText { get => (bool)GetValue(ShowEmptyTextProperty); set => SetValue(ShowEmptyTextProperty, value); }
        public ShowFilterPanelMode ShowFilterPanelMode { get; set; }
        public event GridMenuEventHandler ShowGridMenu;
        public static readonly DependencyProperty ShowGroupPanelProperty = DependencyProperty.Register("ShowGroupPanel", typeof(bool), typeof(TableView), new PropertyMetadata(false));
        public bool ShowGroupPanel { get => (bool)GetValue(ShowGroupPanelProperty); set => SetValue(ShowGroupPanelProperty, value); }
        public bool ShowHorizontalLines { get; set; }
        public static readonly DependencyProperty ShowSearchPanelMRUButtonProperty = DependencyProperty.Register("ShowSearchPanelMRUButton", typeof(bool), typeof(TableView), new PropertyMetadata(false));
        public bool ShowSearchPanelMRUButton { get => (bool)GetValue(ShowSearchPanelMRUButtonProperty); set => SetValue(ShowSearchPanelMRUButtonProperty, value); }
        public bool ShowTotalSummary { get; set; }
        public static readonly DependencyProperty ShowVerticalLinesProperty = DependencyProperty.Register("ShowVerticalLines", typeof(bool), typeof(TableView), new PropertyMetadata(false));
        public bool ShowVerticalLines { get => (bool)GetValue(ShowVerticalLinesProperty); set => SetValue(ShowVerticalLinesProperty, value); }
        public static readonly DependencyProperty TopRowIndexProperty = DependencyProperty.Register("TopRowIndex", typeof(int), typeof(TableView), new PropertyMetadata(0));
        public int TopRowIndex { get => (int)GetValue(TopRowIndexProperty); set => SetValue(TopRowIndexProperty, value); }
        public event EventHandler<GridRowValidationEventArgs> ValidateRow;
        public dynamic VerticalScrollbarVisibility { get; set; }
        public Style WaitIndicatorStyle { get; set; }
        public dynamic WaitIndicatorType { get; set; }
        public TableView() { }
        /// <summary>
        /// The arguments are ignored in this stub; DevExpress uses them to set up a detail view.
        /// </summary>
        protected TableView(MasterNodeContainer masterRootNode, MasterRowsContainer masterRootDataItem, DataControlDetailDescriptor detailDescriptor) { }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.TreeDerivationMode.
    public enum TreeDerivationMode { Selfreference }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.TreeListCellValueChangedEventArgs.
    public class TreeListCellValueChangedEventArgs : EventArgs
    {
        public ColumnBase Column { get; set; }
        public dynamic Node { get; set; }
        public object OldValue { get; set; }
        public object Row { get; set; }
        public object Value { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.TreeListColumn.
    public class TreeListColumn : ColumnBase
    {
        public DataTemplate CellTemplate { get; set; }
        public bool ReadOnly { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.TreeListColumnMenuInfo.
    public class TreeListColumnMenuInfo : GridMenuInfo
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.TreeListControl.
    public class TreeListControl : GridDataControlBase
    {
        public event EventHandler<TreeListSelectionChangedEventArgs> SelectionChanged;
        protected virtual void OnItemsSourceChanged(object oldValue, object newValue) { }
        public ObservableCollection<TreeListColumn> Columns { get; } = new ObservableCollection<TreeListColumn>();
        public dynamic View { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.TreeListCustomColumnSortEventArgs.
    public class TreeListCustomColumnSortEventArgs : RoutedEventArgs
    {
        public dynamic Column { get; set; }
        public dynamic Node1 { get; set; }
        public dynamic Node2 { get; set; }
        public dynamic Result { get; set; }
        public DevExpress.Data.ColumnSortOrder SortOrder { get; set; }
        public dynamic Value1 { get; set; }
        public dynamic Value2 { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.TreeListEditorEventArgs.
    public class TreeListEditorEventArgs : EventArgs
    {
        public dynamic Editor { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.TreeListLineStyle.
    public enum TreeListLineStyle { None, Solid }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.TreeListNode.
    public class TreeListNode
    {
        public bool IsVisible { get; set; } = true;
        public int Level { get; set; }
        public TreeListNode ParentNode { get; set; }
        public int RowHandle { get; set; }
        public object Content { get; set; }
        public ObservableCollection<TreeListNode> Nodes { get; } = new ObservableCollection<TreeListNode>();
        public bool IsExpanded { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.TreeListNodeEventArgs.
    public class TreeListNodeEventArgs : EventArgs
    {
        public object Row { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.TreeListNodeIterator.
    public class TreeListNodeIterator : IEnumerable<TreeListNode>
    {
        private readonly IEnumerable<TreeListNode> _nodes;
        public TreeListNodeIterator(IEnumerable<TreeListNode> nodes) { _nodes = nodes; }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        public IEnumerator<TreeListNode> GetEnumerator() { foreach (var node in _nodes) { yield return node; foreach (var child in new TreeListNodeIterator(node.Nodes)) yield return child; } }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.TreeListRowData.
    public class TreeListRowData
    {
        public dynamic Node { get; set; }
        public RowHandle RowHandle { get; set; }
        public dynamic View { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.TreeListSelectionChangedEventArgs.
    public class TreeListSelectionChangedEventArgs : EventArgs
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.TreeListUnboundColumnDataEventArgs.
    public class TreeListUnboundColumnDataEventArgs : EventArgs
    {
        public dynamic Column { get; set; }
        public bool IsGetData { get; set; }
        public bool IsSetData { get; set; }
        public dynamic Node { get; set; }
        public object Value { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.TreeListView.
    public class TreeListView : GridDataViewBase
    {
        public bool PrintSelectedRowsOnly { get; set; }
        public dynamic DataControlMenu { get; set; }
        public ObservableCollection<FormatConditionBase> FormatConditions { get; } = new ObservableCollection<FormatConditionBase>();
        /// <summary>
        /// This stub never builds nodes from ItemsSource through KeyFieldName and ParentFieldName.
        /// Nodes stays empty unless filled directly. DevExpress builds the tree itself. The expand,
        /// collapse and lookup methods below see only the nodes put here.
        /// </summary>
        public ObservableCollection<TreeListNode> Nodes { get; } = new ObservableCollection<TreeListNode>();
        public double RowIndent { get; set; }
        public event EventHandler<TreeListEditorEventArgs> ShownEditor;
        public Brush ActualAlternateRowBackground { get; set; }
        public bool AllowBestFit { get; set; }
        public bool AllowCascadeUpdate { get; set; }
        public static readonly DependencyProperty AllowColumnFilteringProperty = DependencyProperty.Register("AllowColumnFiltering", typeof(bool), typeof(TreeListView), new PropertyMetadata(false));
        public bool AllowColumnFiltering { get => (bool)GetValue(AllowColumnFilteringProperty); set => SetValue(AllowColumnFilteringProperty, value); }
        public bool AllowConditionalFormattingManager { get; set; }
        public bool AllowConditionalFormattingMenu { get; set; }
        public bool AllowHorizontalScrollingVirtualization { get; set; }
        public static readonly DependencyProperty AllowRecursiveNodeCheckingProperty = DependencyProperty.Register("AllowRecursiveNodeChecking", typeof(bool), typeof(TreeListView), new PropertyMetadata(false));
        public bool AllowRecursiveNodeChecking { get => (bool)GetValue(AllowRecursiveNodeCheckingProperty); set => SetValue(AllowRecursiveNodeCheckingProperty, value); }
        public static readonly DependencyProperty AlternateRowBackgroundProperty = DependencyProperty.Register("AlternateRowBackground", typeof(Brush), typeof(TreeListView), new PropertyMetadata(null));
        public Brush AlternateRowBackground { get => (Brush)GetValue(AlternateRowBackgroundProperty); set => SetValue(AlternateRowBackgroundProperty, value); }
        public bool AutoExpandAllNodes { get; set; }
        public int BestFitMaxRowCount { get; set; }
        public event TreeListCellValueChangedEventHandler CellValueChanged;
        public event TreeListCellValueChangedEventHandler CellValueChanging;
        public static readonly DependencyProperty CheckBoxFieldNameProperty = DependencyProperty.Register("CheckBoxFieldName", typeof(string), typeof(TreeListView), new PropertyMetadata(null));
        public string CheckBoxFieldName { get => (string)GetValue(CheckBoxFieldNameProperty); set => SetValue(CheckBoxFieldNameProperty, value); }
        public void CollapseAllNodes() { foreach (var node in new TreeListNodeIterator(Nodes)) node.IsExpanded = false; }
        public dynamic ColumnFilterPopupMode { get; set; }
        public dynamic CustomColumnSort { get; set; }
        public dynamic CustomUnboundColumnData { get; set; }
        public static readonly DependencyProperty EditorButtonShowModeProperty = DependencyProperty.Register("EditorButtonShowMode", typeof(object), typeof(TreeListView), new PropertyMetadata(null));
        public dynamic EditorButtonShowMode { get => GetValue(EditorButtonShowModeProperty); set => SetValue(EditorButtonShowModeProperty, value); }
        public bool EnableDynamicLoading { get; set; }
        public dynamic EndSorting { get; set; }
        public void ExpandAllNodes() { foreach (var node in new TreeListNodeIterator(Nodes)) node.IsExpanded = true; }
        public dynamic ExpandCollapseNodesOnNavigation { get; set; }
        public void ExpandNode(int rowHandle) { foreach (var node in new TreeListNodeIterator(Nodes).Where(x => x.RowHandle == rowHandle)) node.IsExpanded = true; }
        public dynamic FadeSelectionOnLostFocus { get; set; }
        public dynamic FocusedRowData { get; set; }
        public DataTemplate FooterTemplate { get; set; }
        public event EventHandler<GetIsEditorActivationActionEventArgs> GetIsEditorActivationAction;
        /// <summary>The node whose row has the key value in its KeyFieldName property; null when none has.</summary>
        public TreeListNode GetNodeByKeyValue(object keyValue) =>
            new TreeListNodeIterator(Nodes).FirstOrDefault(x => x.Content != null && Equals(x.Content.GetType().GetProperty(KeyFieldName ?? string.Empty)?.GetValue(x.Content), keyValue));
        public static readonly DependencyProperty HighlightItemOnHoverProperty = DependencyProperty.Register("HighlightItemOnHover", typeof(object), typeof(TreeListView), new PropertyMetadata(null));
        public dynamic HighlightItemOnHover { get => GetValue(HighlightItemOnHoverProperty); set => SetValue(HighlightItemOnHoverProperty, value); }
        public dynamic HorizontalScrollbarVisibility { get; set; }
        public dynamic ImmediateUpdateRowPosition { get; set; }
        public string KeyFieldName { get; set; }
        public void MoveNextRow() { if (DataControl != null && FocusedRowHandle < DataControl.VisibleItems.Count - 1) FocusedRowHandle++; }
        public event EventHandler<TreeListNodeEventArgs> NodeCheckStateChanged;
        public string ParentFieldName { get; set; }
        public event EventHandler<ProcessEditorActivationActionEventArgs> ProcessEditorActivationAction;
        private readonly Dictionary<object, bool> _savedNodesState = new Dictionary<object, bool>();
        public void RestoreNodesState()
        {
            foreach (var node in new TreeListNodeIterator(Nodes))
                if (node.Content != null && _savedNodesState.TryGetValue(node.Content, out var isExpanded))
                    node.IsExpanded = isExpanded;
        }
        public static readonly DependencyProperty RowStyleProperty = DependencyProperty.Register("RowStyle", typeof(Style), typeof(TreeListView), new PropertyMetadata(null));
        public Style RowStyle { get => (Style)GetValue(RowStyleProperty); set => SetValue(RowStyleProperty, value); }
        public void SaveNodesState()
        {
            _savedNodesState.Clear();
            foreach (var node in new TreeListNodeIterator(Nodes))
                if (node.Content != null)
                    _savedNodesState[node.Content] = node.IsExpanded;
        }
        public dynamic ScrollBarAnnotationMode { get; set; }
        public static readonly DependencyProperty ShowAutoFilterRowProperty = DependencyProperty.Register("ShowAutoFilterRow", typeof(bool), typeof(TreeListView), new PropertyMetadata(false));
        public bool ShowAutoFilterRow { get => (bool)GetValue(ShowAutoFilterRowProperty); set => SetValue(ShowAutoFilterRowProperty, value); }
        public static readonly DependencyProperty ShowCheckboxesProperty = DependencyProperty.Register("ShowCheckboxes", typeof(bool), typeof(TreeListView), new PropertyMetadata(false));
        public bool ShowCheckboxes { get => (bool)GetValue(ShowCheckboxesProperty); set => SetValue(ShowCheckboxesProperty, value); }
        public static readonly DependencyProperty ShowColumnHeadersProperty = DependencyProperty.Register("ShowColumnHeaders", typeof(bool), typeof(TreeListView), new PropertyMetadata(false));
        public bool ShowColumnHeaders { get => (bool)GetValue(ShowColumnHeadersProperty); set => SetValue(ShowColumnHeadersProperty, value); }
        public static readonly DependencyProperty ShowCriteriaInAutoFilterRowProperty = DependencyProperty.Register("ShowCriteriaInAutoFilterRow", typeof(bool), typeof(TreeListView), new PropertyMetadata(false));
        public bool ShowCriteriaInAutoFilterRow { get => (bool)GetValue(ShowCriteriaInAutoFilterRowProperty); set => SetValue(ShowCriteriaInAutoFilterRowProperty, value); }
        public static readonly DependencyProperty ShowEmptyTextProperty = DependencyProperty.Register("ShowEmptyText", typeof(bool), typeof(TreeListView), new PropertyMetadata(false));
        public bool ShowEmptyText { get => (bool)GetValue(ShowEmptyTextProperty); set => SetValue(ShowEmptyTextProperty, value); }
        public ShowFilterPanelMode ShowFilterPanelMode { get; set; }
        public event GridMenuEventHandler ShowGridMenu;
        public bool ShowHorizontalLines { get; set; }
        public bool ShowIndicator { get; set; }
        public static readonly DependencyProperty ShowSearchPanelMRUButtonProperty = DependencyProperty.Register("ShowSearchPanelMRUButton", typeof(bool), typeof(TreeListView), new PropertyMetadata(false));
        public bool ShowSearchPanelMRUButton { get => (bool)GetValue(ShowSearchPanelMRUButtonProperty); set => SetValue(ShowSearchPanelMRUButtonProperty, value); }
        public bool ShowTotalSummary { get; set; }
        public static readonly DependencyProperty ShowVerticalLinesProperty = DependencyProperty.Register("ShowVerticalLines", typeof(bool), typeof(TreeListView), new PropertyMetadata(false));
        public bool ShowVerticalLines { get => (bool)GetValue(ShowVerticalLinesProperty); set => SetValue(ShowVerticalLinesProperty, value); }
        public static readonly DependencyProperty TopRowIndexProperty = DependencyProperty.Register("TopRowIndex", typeof(int), typeof(TreeListView), new PropertyMetadata(0));
        public int TopRowIndex { get => (int)GetValue(TopRowIndexProperty); set => SetValue(TopRowIndexProperty, value); }
        public dynamic TreeDerivationMode { get; set; }
        public TreeListLineStyle TreeLineStyle { get; set; }
        public bool UseExtendedMouseScrolling { get; set; }
        public dynamic VerticalScrollbarVisibility { get; set; }
        public Style WaitIndicatorStyle { get; set; }
        public dynamic WaitIndicatorType { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.WaitIndicatorType.
    public enum WaitIndicatorType { Spinner, Style }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.ColumnTemplateSelector.
    public class ColumnTemplateSelector : DataTemplateSelector
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.GridSortInfo.
    public class GridSortInfo
    {
        public string FieldName { get; set; }
        public System.ComponentModel.ListSortDirection SortOrder { get; set; }
        public int SortIndex { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.GridDataControlBase.
    public class GridDataControlBase : DataControlBase
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.MasterNodeContainer.
    public class MasterNodeContainer
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.MasterRowsContainer.
    public class MasterRowsContainer
    {
    }
}
