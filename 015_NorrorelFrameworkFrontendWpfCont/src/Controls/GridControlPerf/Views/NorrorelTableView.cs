/*
 * Extends a DevExpress TableView so that a Norrorel grid control drives its look and behaviour.
 * When GridControl is set, most view options are bound to properties of that control's
 * GridContext, and adding, validating and confirming new rows are all delegated to the same
 * context. The constructor sets fixed defaults and hooks layout serialization so the search text
 * is neither saved nor restored. OnInitialized wires the editing, key and menu events, and Dispose
 * detaches them again and clears all bindings. Row colours come either from a style built from the
 * context's colours or, with EnableCustomRowColoring, from colour properties on each data item.
 */
using System;
using System.Collections;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.WpfControls.Controls.GridControl;
using Norrorel.Framework.Frontend.WpfControls.Controls.GridControl.Converters;
using Norrorel.Framework.Frontend.WpfControls.Converters;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Serialization;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using System.ComponentModel;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.GridControlPerf.Views;

/// <summary>
/// Owners must call Dispose to release the bindings and event handlers that OnGridControlChanged
/// and OnInitialized attach.
/// </summary>
public class NorrorelTableView : TableView, INorrorelGridView, IDisposable
{
    #region Constructors

    /// <summary>
    /// Setting this property, through the CLR setter or a binding, runs OnGridControlChanged, which
    /// wires the view's options to the new control's GridContext.
    /// </summary>
    public static readonly DependencyProperty GridControlProperty = DependencyProperty.Register(nameof(GridControl),
        typeof(NorrorelGridControlBase), typeof(NorrorelTableView), new PropertyMetadata(default(NorrorelGridControlBase),
            OnGridControlChanged));

    /// <summary>
    /// Passes no master node, master rows or detail descriptor to the full constructor.
    /// </summary>
    public NorrorelTableView() : this(null, null, null)
    {

    }

    public NorrorelTableView(MasterNodeContainer masterRootNode, MasterRowsContainer masterRootDataItem,
        DataControlDetailDescriptor detailDescriptor) : base(masterRootNode, masterRootDataItem, detailDescriptor)
    {
        AutoWidth = false;
        AllowGrouping = true;
        AllowGroupSummaryCascadeUpdate = true;

        // WPF throws when metadata is overridden twice for the same type, so the override of the
        // group panel default (hidden) runs only for the first instance created.
        if (!DependencyPropertyHelper2.IsMetadataOverriden(ShowGroupPanelProperty,
            typeof(NorrorelTableView)))
            ShowGroupPanelProperty.OverrideMetadata(
                typeof(NorrorelTableView),
                new FrameworkPropertyMetadata(false));

        WaitIndicatorType = WaitIndicatorType.Style;
        // If the resource is missing or is not a Style, the `as` cast leaves WaitIndicatorStyle
        // null.
        WaitIndicatorStyle = Application.Current.Resources["NorrorelSpinnerWaitIndicatorStyle"] as Style;

        VerticalScrollbarVisibility = ScrollBarVisibility.Auto;
        HorizontalScrollbarVisibility = ScrollBarVisibility.Auto;
        ImmediateUpdateRowPosition = false;
        AllowCascadeUpdate = false;
        AllowHorizontalScrollingVirtualization = true;
        AllowConditionalFormattingManager = true;
        AllowConditionalFormattingMenu = true;
        ShowFilterPanelMode = ShowFilterPanelMode.Never;
        ShowSearchPanelMRUButton = true;
        ShowIndicator = false;
        ShowTotalSummary = true;
        ShowTotalSummary = false;
        ColumnFilterPopupMode = ColumnFilterPopupMode.List;
        ScrollBarAnnotationMode = (ScrollBarAnnotationMode)12;
        ShowHorizontalLines = false;

        // Limits best-fit column sizing to measuring at most 1000 rows.
        BestFitMaxRowCount = 1000;
        Loaded += OnLoaded;

        // These handlers tie into DevExpress layout save and restore: the search string is kept
        // out of it, and the search panel is hidden once a layout has been restored.
        AddHandler(DXSerializer.AllowPropertyEvent,
            new AllowPropertyEventHandler(AllowPropertyEventHandler));
        AddHandler(DXSerializer.EndDeserializingEvent,
            new EndDeserializingEventHandler(EndDeserializingEventHandler));

        EditorButtonShowMode = EditorButtonShowMode.ShowAlways;
    }

    private void EndDeserializingEventHandler(object sender, EndDeserializingEventArgs e) =>
        HideSearchPanel();

    /// <summary>
    /// Refuses only SearchStringProperty; every other property keeps the serializer's default
    /// decision.
    /// </summary>
    private void AllowPropertyEventHandler(object sender, AllowPropertyEventArgs e)
    {
        if(e.DependencyProperty == SearchStringProperty)
            e.Allow = false;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Runs on Loaded rather than in the constructor, so that any RowStyle assigned in markup
        // already exists and can be copied into the new style.
        if(EnableCustomRowColoring)
            RowStyle = CreateCustomColoringRowStyle();
    }

    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);

        this.AddColumnCustomizations<NorrorelTableView>();

        // Each handler added here is removed in Dispose, which is why Dispose returns early on an
        // uninitialized view.
        PreviewKeyDown += NorrorelTableView_PreviewKeyDown;
        CellValueChanging += OnCellValueChanging;
        CellValueChanged += OnCellValueChanged;
        ShowGridMenu += OnShowGridMenu;
        LostFocus += OnLostFocus;
        AddingNewRow += NorrorelTableView_AddingNewRow;
        FocusedRowHandleChanged += NorrorelTableView_FocusedRowHandleChanged;
        RowUpdated += NorrorelTableView_RowUpdated;

        // Editor activation events
        ProcessEditorActivationAction += NorrorelGridControlEditorHelper.OnProcessEditorActivationAction;
        GetIsEditorActivationAction += NorrorelGridControlEditorHelper.OnIsEditorActivationAction;
    }

    #endregion Constructors

    #region NorrorelGridControl delegation

    /// <summary>
    /// Finds the first column whose header text, with a null header treated as an empty string,
    /// equals the context's FocusedAutoFilterCell; when none matches, nothing happens.
    /// </summary>
    public void ApplyFocusedAutoFilterCell()
    {
        var columnToFocus =
            Grid.Columns.FirstOrDefault(c => (c.Header?.ToString() ?? "") == GridControl.FocusedAutoFilterCell);

        if (columnToFocus != null)
        {
            // Deferred to Loaded priority so the row handle, current column and editor are set
            // after pending layout work has run.
            Dispatcher.BeginInvoke(() =>
            {
                FocusedRowHandle = -2147483645;
                Grid.CurrentColumn = columnToFocus;
                ShowEditor();
            }, DispatcherPriority.Loaded);
        }
    }

    /// <summary>
    /// Only the new item row triggers the context callback, and only while a new item row is shown;
    /// edits to existing rows are ignored here.
    /// </summary>
    private async void NorrorelTableView_RowUpdated(object sender, RowEventArgs e)
    {
        if(NewItemRowPosition != NewItemRowPosition.None)
        {
            if(e.RowHandle == DataControlBase.NewItemRowHandle)
            {
                await GridControl.GridContext.OnNewItemAdded(e.Row);
            }
        }
    }

    /// <summary>
    /// When focus lands on the new item row before it has a data object, AddNewRow is called so the
    /// row gets one.
    /// </summary>
    private void NorrorelTableView_FocusedRowHandleChanged(object sender, FocusedRowHandleChangedEventArgs e)
    {
        if(NewItemRowPosition != NewItemRowPosition.None)
        {
            if(e.RowData.RowHandle.Value == DataControlBase.NewItemRowHandle && e.RowData.Row == null)
                AddNewRow();
        }
    }

    /// <summary>
    /// The new row object comes from the context's AddNewItem rather than from the view's default
    /// construction.
    /// </summary>
    private async void NorrorelTableView_AddingNewRow(object sender, AddingNewEventArgs e)
    {
        e.NewObject = await this.GridControl.GridContext.AddNewItem();
    }

    /// <summary>
    /// Translates the context's validation exception mode into DevExpress terms, e.g. Alert becomes
    /// ThrowException and Continue becomes NoAction; any other value throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    private static void NorrorelTableView_InvalidRowException(object sender, InvalidRowExceptionEventArgs e)
    {
        e.ExceptionMode = ((NorrorelTableView)sender).GridControl.GridContext.RowValidationExceptionMode switch
        {
            NorrorelRowValidationExceptionMode.Ignore => ExceptionMode.Ignore,
            NorrorelRowValidationExceptionMode.Alert => ExceptionMode.ThrowException,
            NorrorelRowValidationExceptionMode.Continue => ExceptionMode.NoAction,
            NorrorelRowValidationExceptionMode.Display => ExceptionMode.DisplayError,
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    /// <summary>
    /// Attached only while EnableRowValidation is true, but it still checks the context's own
    /// EnableRowValidation flag and returns without touching the event args when that flag is off.
    /// </summary>
    private static async void OnValidateRow(object sender, GridRowValidationEventArgs e)
    {
        var gridView = (NorrorelTableView)sender;

        if(!gridView.GridControl.GridContext.EnableRowValidation)
            return;

        // The new item row is checked with CanAddNewItem, and every other row with ValidateRow; in
        // both cases the returned flag and message are copied into the event args.
        if(gridView.NewItemRowPosition != NewItemRowPosition.None && e.RowHandle == DataControlBase.NewItemRowHandle)
        {
            var (isValid, errorMessage) = await gridView.GridControl.GridContext.CanAddNewItem(e.Row);
            e.IsValid = isValid;
            e.SetError(errorMessage);
        }
        else
        {
            var (isValid, errorMessage) = await gridView.GridControl.GridContext.ValidateRow(e.Row);
            e.IsValid = isValid;
            e.SetError(errorMessage);
        }
    }

    #endregion NorrorelGridControl delegation

    #region Key handling

    /// <summary>
    /// Handles only Enter while a cell editor is open: the edit is committed, focus moves one row
    /// down, and an editor is reopened there. Other keys, and Enter with no open editor, pass
    /// through untouched.
    /// </summary>
    private void NorrorelTableView_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
            if (IsEditing)
            {
                // Leaves e.Handled false so the lookup editor still receives the key.
                if (ActiveEditor is NorrorelLookUpEditControl)
                {
                    // Allow the NorrorelLookUpEditControl to handle the Enter key itself

                    return;
                }

                // Committing before closing keeps the edited value; closing first would lose it.
                CommitEditing(true);
                CloseEditor();

                MoveNextRow();

                // Keeps the grid control's SelectedItem in step with the row that MoveNextRow just
                // focused.
                if (GridControl != null)
                    GridControl.SelectedItem = FocusedRowData.Row;

                // Moving past the last row at the bottom lands on the new item row; there the
                // editor opens in the context's configured default column instead of the current
                // one.
                if (NewItemRowPosition == NewItemRowPosition.Bottom &&
                    FocusedRowHandle == DataControlBase.NewItemRowHandle)
                {
                    if (GridControl?.GridContext?.NewItemRowDefaultFocusedColumn != null)
                    {
                        var columnToFocus =
                            Grid.Columns.FirstOrDefault(c =>
                                c.Name == GridControl?.GridContext?.NewItemRowDefaultFocusedColumn);

                        // When no column has that name, the method returns without marking the key
                        // handled and without reopening an editor.
                        if (columnToFocus == null) return;
                        
                        e.Handled = true;
                        
                        Dispatcher.BeginInvoke(() =>
                        {
                            Grid.CurrentColumn = columnToFocus;
                            ShowEditor();
                        }, DispatcherPriority.Loaded);

                        return;
                    }
                }

                // Reopens the editor in the same column of the newly focused row once the
                // dispatcher reaches Loaded priority.
                e.Handled = true;
                Dispatcher.BeginInvoke(() =>
                {
                    ShowEditor();
                }, DispatcherPriority.Loaded);
            }
    }

    #endregion Key handling

    #region DataValueChanging

    /// <summary>
    /// These three handlers only forward the event data to shared generic helpers used by the other
    /// Norrorel grid views.
    /// </summary>
    private void OnCellValueChanging(object sender, CellValueChangedEventArgs args)
    {
        this.OnCellValueChanging<NorrorelTableView>(args.Column, args.Row, args.OldValue, args.Value);
    }

    private void OnCellValueChanged(object sender, CellValueChangedEventArgs args)
    {
        this.OnCellValueChanged<NorrorelTableView>(args.Column, args.Row, args.OldValue, args.Value);
    }

    private void OnShowGridMenu(object sender, GridMenuEventArgs args)
    {
        this.OnShowGridMenu<NorrorelTableView>(args);
    }

    /// <summary>
    /// Reports a value change for a numeric editor losing focus, which may not have raised
    /// CellValueChanged on its own.
    /// </summary>
    private void OnLostFocus(object sender, RoutedEventArgs args)
    {
        if(!NorrorelGridViewHelper.TryGetNumericTextBox(args.Source, out var numericTextBox))
            return;

        if(!numericTextBox.IsValueChanged)
            return;

        var editData =(EditGridCellData)numericTextBox.DataContext;
        // Continues only when the bound value is non-null and already equals the editor value, so
        // the value passed as old and the value passed as new are equal here.
        if (editData.DisplayMemberBindingValue == null || !editData.DisplayMemberBindingValue.Equals(numericTextBox.EditValue))
            return;

        this.OnCellValueChanged<NorrorelTableView>(editData.Column, editData.Row, editData.DisplayMemberBindingValue,numericTextBox.EditValue);
    }

    #endregion

    #region Declaration and Initialization

    public NorrorelGridControlBase GridControl
    {
        get => (NorrorelGridControlBase)GetValue(GridControlProperty);
        set
        {
            // Skipping an equal value avoids a redundant SetValue and property-changed
            // notification.
            if(Equals(GridControl, value))
                return;

            SetValue(GridControlProperty, value);
            RaisePropertyChanged(nameof(GridControl));
        }
    }

    /// <summary>
    /// A null value or another type leaves existing bindings in place; nothing is unbound when the
    /// grid control is removed.
    /// </summary>
    private static void OnGridControlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if(d is not NorrorelTableView gridView) return;
        if(e.NewValue is not NorrorelGridControlBase gridControl) return;

        // The auto-filter row and the filter criteria shown in it both follow the same
        // ShowAutoFilterRow flag.
        gridView.BindTo(ShowAutoFilterRowProperty, () => gridControl.GridContext.ShowAutoFilterRow);

        gridView.BindTo(ShowCriteriaInAutoFilterRowProperty, () => gridControl.GridContext.ShowAutoFilterRow);

        gridView.BindTo(ShowColumnHeadersProperty, () => gridControl.GridContext.ShowColumnHeaders);

        // TwoWay bindings (group panel, top row index, empty text) also write user changes in the
        // view back into the GridContext.
        gridView.BindTo(ShowGroupPanelProperty, () => gridControl.GridContext.ShowGroupPanel,
            mode: BindingMode.TwoWay);

        gridView.BindTo(ShowCheckBoxSelectorColumnProperty, () => gridControl.GridContext.ShowCheckBoxes);

        gridView.BindTo(TopRowIndexProperty, () => gridControl.GridContext.TopRowIndex, mode: BindingMode.TwoWay);

        gridView.BindTo(DynamicBottomRowsProperty, () => gridControl.GridContext.DynamicBottomItems);

        gridView.BindTo(DynamicTopRowsProperty, () => gridControl.GridContext.DynamicTopItems);


        gridView.BindTo(ImmediateUpdateRowPositionProperty, () => gridControl.GridContext.ImmediateUpdateRowPosition);

        // AlternateRowBackground is bound again below once the colouring mode is known.
        gridView.BindTo(AlternateRowBackgroundProperty, () => gridControl.GridContext.BackgroundRowColor,
            converter: new ConvertNorrorelColorToBrush());

        gridView.BindTo(HighlightItemOnHoverProperty, () => gridControl.GridContext.HighlightItemOnHover);

        gridView.BindTo(NewItemRowPositionProperty, () => gridControl.GridContext.NewItemRowPosition,
            converter: new NewItemRowPositionConverter());

        gridView.BindTo(EnableRowValidationProperty, () => gridControl.GridContext.EnableRowValidation);

        gridView.BindTo(EnableCustomRowColoringProperty, () => gridControl.GridContext.EnableCustomRowColoring);

        gridView.BindTo(AllowBandMultiRowProperty, () => gridControl.GridContext.AllowBandMultiRow);

        gridView.BindTo(IsColumnMenuEnabledProperty, () => gridControl.GridContext.EnableColumnMenu);

        gridView.BindTo(AllowColumnFilteringProperty, () => gridControl.GridContext.AllowColumnFiltering);

        gridView.BindTo(ShowSearchPanelMRUButtonProperty, () => gridControl.GridContext.ShowSearchPanelMRUButton);

        gridView.BindTo(ShowEmptyTextProperty, () => gridControl.GridContext.ShowEmptyStates,
            mode: BindingMode.TwoWay);

        gridView.BindTo(ShowSearchPanelModeProperty, () => gridControl.GridContext.AllowSearchPanel,
            converter: new ShowSearchPanelModeConverter());

        gridView.BindTo(EditorButtonShowModeProperty, () => gridControl.GridContext.ShowEditorButtonsAlways,
            converter: new ShowEditorButtonsAlwaysConverter());

        // Band separators are styled once here, e.g. width 2 and black brushes, and the bands
        // panel is hidden.
        if(gridControl.GridContext != null && gridControl.GridContext.AddBandSeparator)
        {
            gridView.BandSeparatorWidth = 2;
            gridView.BandHeaderSeparatorColor = gridView.BandCellSeparatorColor = System.Windows.Media.Brushes.Black;
            gridView.ShowBandsPanel = false;
        }

        // Only a NorrorelGridControl gets the total summary footer. Other grid controls keep the
        // summary off, as set in the constructor.
        if(gridControl is NorrorelGridControl ac)
        {
            gridView.ShowTotalSummary = true;
            gridView.FooterTemplate = NorrorelGridViewHelper.CreateFooterTemplate(ac);
        }

        // The flag, just bound from the context, is read only once here, so changing it later does
        // not switch between the two colouring branches.
        if(gridView.EnableCustomRowColoring)
            gridView.BindTo(AlternateRowBackgroundProperty, () => gridControl.GridContext.AlternateRowColor,
                converter: new ConvertNorrorelColorToBrush());
        else
        {
            // Without custom colouring, non-alternate rows get AlternateRowColor through this
            // style and alternate rows get BackgroundRowColor through AlternateRowBackground.
            gridView.BindTo(RowStyleProperty, () => CreateOddRowBackgroundStyle(gridControl));

            gridView.BindTo(AlternateRowBackgroundProperty, () => gridControl.GridContext.BackgroundRowColor,
                converter: new ConvertNorrorelColorToBrush());
        }

        gridView.BindTo(ShowVerticalLinesProperty, () => gridControl.GridContext.ShowGridLines);
    }

    /// <summary>
    /// Returns null when there is no control or context, which leaves the view without a row style.
    /// </summary>
    public static Style CreateOddRowBackgroundStyle(NorrorelGridControlBase gridControl)
    {
        if (gridControl?.GridContext == null)
            return null;

        // The colour is converted to a brush once, so this style keeps that brush even if
        // AlternateRowColor changes afterwards.
        var rowColor = gridControl.GridContext.AlternateRowColor;
        var rowColorBrush = new ConvertNorrorelColorToBrush().Convert(rowColor, typeof(System.Windows.Media.Brush), null,
            System.Globalization.CultureInfo.CurrentUICulture);

        var rowStyle = new Style(typeof(RowControl));
        // The trigger applies only when the row is not selected and AlternateRow is false, so the
        // selection highlight still wins over the background.
        var evenTrigger = new MultiDataTrigger();
        evenTrigger.Conditions.Add(new System.Windows.Condition(
            new Binding("SelectionState"), SelectionState.None));
        evenTrigger.Conditions.Add(new System.Windows.Condition(
            new Binding() { Path = new PropertyPath("AlternateRow") }, false));
        evenTrigger.Setters.Add(new Setter(BackgroundProperty, rowColorBrush));
        rowStyle.Triggers.Add(evenTrigger);

        return rowStyle;
    }

    #endregion

    #region EnableCustomRowColoring

    /// <summary>
    /// Property tells the GridView whether to bind AlternateRowBackground of the gridview to the AlternateRowColor property of the NorrorelGridControl
    /// </summary>
    public bool EnableCustomRowColoring
    {
        get => (bool)GetValue(EnableCustomRowColoringProperty);
        set
        {
            if(EnableCustomRowColoring == value) return;
            SetValue(EnableCustomRowColoringProperty, value);
            RaisePropertyChanged(nameof(EnableCustomRowColoring));
        }
    }

    public static readonly DependencyProperty EnableCustomRowColoringProperty =
        DependencyProperty.Register(nameof(EnableCustomRowColoring), typeof(bool), typeof(NorrorelTableView),
            new PropertyMetadata(false));

    /// <summary>
    /// Builds a row style that colours each unselected row from its data item: Row.RowColor for
    /// normal rows and Row.AlternateRowColor for alternate rows.
    /// </summary>
    private Style CreateCustomColoringRowStyle()
    {
        Style rowStyle = RowStyle;
        // A new Style is built instead of editing RowStyle, because a Style in use is sealed and
        // rejects further changes.
        Style newStyle = new Style(typeof(RowControl));

        if(rowStyle != null)
        {
            // Copies the existing setters and triggers so the new style keeps the previous row
            // behaviour and only adds the colour triggers after it.
            newStyle.Setters.AddRange(rowStyle.Setters);
            newStyle.Triggers.AddRange(rowStyle.Triggers);
        }

        newStyle.Triggers.Add(CreateRowTrigger(false, "RowColor"));
        newStyle.Triggers.Add(CreateRowTrigger(true, "AlternateRowColor"));

        return newStyle;

        MultiDataTrigger CreateRowTrigger(bool isAlternate, string bindingPath)
        {
            MultiDataTrigger rowTrigger = new MultiDataTrigger();
            rowTrigger.Conditions.Add(new System.Windows.Condition(
                new Binding("SelectionState"), SelectionState.None));
            rowTrigger.Conditions.Add(new System.Windows.Condition(
                new Binding("AlternateRow"), isAlternate));
            // The background binds to the data item's colour property through the converter; when
            // the path cannot be resolved, normal rows fall back to the view's
            // AlternateRowBackground as it was when the style was built, and alternate rows fall
            // back to null.
            rowTrigger.Setters.Add(new Setter(BackgroundProperty,
                new Binding()
                {
                    Path = new PropertyPath($"Row.{bindingPath}"),
                    Converter = new ConvertNorrorelColorToBrush(),
                    FallbackValue = isAlternate ? null : AlternateRowBackground
                }));
            return rowTrigger;
        }
    }

    #endregion

    #region EnableRowValidation

    /// <summary>
    /// Asks the context's OnScrollbarDecorating callback for a decoration of each row; a missing
    /// callback, row or decoration leaves the row without a scrollbar annotation.
    /// </summary>
    private void OnScrollBarCustomRowAnnotation(object sender, ScrollBarCustomRowAnnotationEventArgs e)
    {
        var onScrollbarDecoratingFunc = GridControl?.GridContext?.OnScrollbarDecorating;
        if (onScrollbarDecoratingFunc == null || e.Row == null)
            return;

        var decoration = onScrollbarDecoratingFunc(e.Row);
        if (decoration == null)
            return;

        // Bottom, Middle and Top each map to their own fixed alignment value, and any other
        // alignment maps to a fourth; Height becomes the minimum annotation height.
        e.ScrollBarAnnotationInfo = new ScrollBarAnnotationInfo()
        {
            Alignment = decoration.Align == NorrorelGridScrollbarDecoration.Alignment.Bottom ? (ScrollBarAnnotationAlignment)0 :
                        decoration.Align == NorrorelGridScrollbarDecoration.Alignment.Middle ? (ScrollBarAnnotationAlignment)2 :
                        decoration.Align == NorrorelGridScrollbarDecoration.Alignment.Top ? (ScrollBarAnnotationAlignment)1 : (ScrollBarAnnotationAlignment)3,
            Brush = decoration.NorrorelColor.ToSolidColorBrush(),
            MinHeight = (double)decoration.Height,
            Width = (double)decoration.Width
        };
    }

    /// <summary>
    /// Property tells the GridView whether to validate the row
    /// </summary>
    public bool EnableRowValidation
    {
        get => (bool)GetValue(EnableRowValidationProperty);
        set
        {
            if(EnableRowValidation == value) return;

            SetValue(EnableRowValidationProperty, value);
            RaisePropertyChanged(nameof(EnableRowValidation));
        }
    }

    public static readonly DependencyProperty EnableRowValidationProperty =
        DependencyProperty.Register(nameof(EnableRowValidation), typeof(bool), typeof(NorrorelTableView),
            new PropertyMetadata(false, EnableRowValidationChanged));

    /// <summary>
    /// WPF calls this only when the value actually changes, so each handler is added at most once;
    /// removing the static handlers when they were never added is harmless.
    /// </summary>
    private static void EnableRowValidationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // This activates the row validation events
        var tableView = (NorrorelTableView)d;

        // A non-bool value leaves the current subscriptions unchanged.
        if(e.NewValue is not bool value) return;

        if(value)
        {
            tableView.ValidateRow += OnValidateRow;
            tableView.InvalidRowException += NorrorelTableView_InvalidRowException;
        }
        else
        {
            tableView.ValidateRow -= OnValidateRow;
            tableView.InvalidRowException -= NorrorelTableView_InvalidRowException;
        }
    }

    #endregion EnableRowValidation

    #region DynamicRows

    protected System.Linq.Expressions.Expression DynamicTopRows
    {
        get => (System.Linq.Expressions.Expression)GetValue(DynamicTopRowsProperty);
        set
        {
            if(Equals(DynamicTopRows, value))
            {
                return;
            }

            SetValue(DynamicTopRowsProperty, value);
            RaisePropertyChanged(nameof(DynamicTopRows));
        }
    }

    /// <summary>
    /// Accepts only a LambdaExpression and re-creates it as a Func&lt;IEnumerable&gt; with the same
    /// body, so FixedTopRows is bound to whatever collection the lambda returns.
    /// </summary>
    protected virtual void OnDynamicTopRowsChanged(DependencyPropertyChangedEventArgs args)
    {
        if(args.NewValue is LambdaExpression)
        {
            var expression = args.NewValue as LambdaExpression;
            // Expression.Lambda throws when the body is not assignable to IEnumerable or when the
            // lambda has parameters, since Func<IEnumerable> takes none.
            var convertedExpression =
                System.Linq.Expressions.Expression.Lambda<Func<IEnumerable>>(expression.Body, expression.Parameters);

            this.BindTo(FixedTopRowsProperty, convertedExpression);
        }
        else
        {
            // Any other value, including null, clears the fixed top rows rather than leaving the
            // old ones.
            FixedTopRows = null;
        }
    }

    protected static readonly DependencyProperty DynamicTopRowsProperty =
        DependencyProperty.Register("DynamicTopRowsProperty", typeof(System.Linq.Expressions.Expression), typeof(NorrorelTableView),
            new PropertyMetadata(null, (o, args) =>
            {
                if (o is not NorrorelTableView gridControl)
                    return;

                gridControl.OnDynamicTopRowsChanged(args);
            }
            ));

    protected System.Linq.Expressions.Expression DynamicBottomRows
    {
        get => (System.Linq.Expressions.Expression)GetValue(DynamicBottomRowsProperty);
        set
        {
            if(Equals(DynamicBottomRows, value))
            {
                return;
            }

            SetValue(DynamicBottomRowsProperty, value);
            RaisePropertyChanged(nameof(DynamicBottomRows));
        }
    }

    /// <summary>
    /// Works like OnDynamicTopRowsChanged, but binds or clears FixedBottomRows.
    /// </summary>
    protected virtual void OnDynamicBottomRowsPropertyChanged(DependencyPropertyChangedEventArgs args)
    {
        if(args.NewValue is LambdaExpression)
        {
            var expression = args.NewValue as LambdaExpression;
            var convertedExpression =
                System.Linq.Expressions.Expression.Lambda<Func<IEnumerable>>(expression.Body, expression.Parameters);

            this.BindTo(FixedBottomRowsProperty, convertedExpression);
        }
        else
        {
            FixedBottomRows = null;
        }
    }

    protected static readonly DependencyProperty DynamicBottomRowsProperty =
        DependencyProperty.Register("DynamicBottomRowsProperty", typeof(System.Linq.Expressions.Expression), typeof(NorrorelTableView),
            new PropertyMetadata(null, (o, args) =>
            {
                if (o is not NorrorelTableView gridControl)
                    return;

                gridControl.OnDynamicBottomRowsPropertyChanged(args);
            }
            ));


    #endregion


    /// <summary>
    /// Gets rid of the binding memory leaks
    /// </summary>
    public void Dispose()
    {
        // An uninitialized view never ran OnInitialized, so it has none of the handlers removed
        // below.
        if(!IsInitialized)
            return;

        // Clears every binding on the view, including those made by OnGridControlChanged and the
        // dynamic row properties.
        BindingOperations.ClearAllBindings(this);

        this.PreviewKeyDown -= NorrorelTableView_PreviewKeyDown;
        this.CellValueChanging -= OnCellValueChanging;
        this.CellValueChanged -= OnCellValueChanged;
        this.ShowGridMenu -= OnShowGridMenu;
        this.LostFocus -= OnLostFocus;
        this.AddingNewRow -= NorrorelTableView_AddingNewRow;
        this.FocusedRowHandleChanged -= NorrorelTableView_FocusedRowHandleChanged;
        this.RowUpdated -= NorrorelTableView_RowUpdated;
        this.InvalidRowException -= NorrorelTableView_InvalidRowException;
        this.ValidateRow -= OnValidateRow;

        this.ProcessEditorActivationAction -= NorrorelGridControlEditorHelper.OnProcessEditorActivationAction;
        this.GetIsEditorActivationAction -= NorrorelGridControlEditorHelper.OnIsEditorActivationAction;
    }
}
