/*
 * Keeps the grid in step with a GridContext object and forwards user actions to it. When the
 * context changes, the items, the selection, the current item and the footer and formatting flags
 * are bound to the context's properties, and most of those bindings are removed again when the
 * context is unbound. A double-click on a data cell, Ctrl+Shift+V and selection changes call async
 * delegates on the context when they are set. TotalRowCount is recomputed from ItemsSource after
 * each row update, and SelectedItemCount from SelectedItems on each selection event.
 * DisableConditionalFormatting turns off the view's enabled format conditions and records them, so
 * that only those are turned back on later.
 */
using System.Collections;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Data;
using System.Windows.Input;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.Automation;
using DevExpress.Xpf.Grid.Native;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid.TreeList;
using Norrorel.Framework.Frontend.WpfControls.Controls.GridControlPerf.Column;
using Norrorel.Framework.Helpers;

namespace Norrorel.Framework.Frontend.WpfControls.Controls;

public sealed class NorrorelGridControl : NorrorelGridControlBase
{
    public static readonly DependencyProperty TotalRowCountProperty =
        DependencyProperty.Register("TotalRowCount", typeof(int), typeof(NorrorelGridControl), new PropertyMetadata(0));

    public static readonly DependencyProperty FooterContentProperty = DependencyProperty.Register("FooterContent",
        typeof(FrameworkElement), typeof(NorrorelGridControl), new PropertyMetadata(null));

    /// <summary>
    /// Only this property has a change callback; setting it toggles format conditions on the
    /// current view, not just a stored flag.
    /// </summary>
    public static readonly DependencyProperty DisableConditionalFormattingProperty =
        DependencyProperty.Register("DisableConditionalFormatting", typeof(bool), typeof(NorrorelGridControl),
            new PropertyMetadata(false, OnDisableConditionalFormattingChanged));

    public static readonly DependencyProperty IsFooterVisibleProperty = DependencyProperty.Register("IsFooterVisible",
        typeof(bool), typeof(NorrorelGridControl), new PropertyMetadata(true));

    public static readonly DependencyProperty IsSelectedOnFooterVisibleProperty =
        DependencyProperty.Register("IsSelectedOnFooterVisible", typeof(bool), typeof(NorrorelGridControl),
            new PropertyMetadata(false));

    public static readonly DependencyProperty IsTotalOnFooterVisibleProperty = DependencyProperty.Register(
        "IsTotalOnFooterVisible", typeof(bool), typeof(NorrorelGridControl), new PropertyMetadata(false));

    /// <summary>
    /// Holds only the conditions that were enabled when the flag went to true, so restoring never
    /// re-enables a condition that was already off.
    /// </summary>
    private readonly List<FormatConditionBase> _conditionsDisabledByDisableConditionalFormattingProperty = [];

    /// <summary>
    /// Backing field of a plain CLR property rather than a dependency property, so change
    /// notification comes only from RaisePropertyChanged in its setter.
    /// </summary>
    private int _selectedItemCount;

    public NorrorelGridControl() : this(null)
    {
    }

    public NorrorelGridControl(IDataControlOriginationElement dataControlOriginationElement) : base(
        dataControlOriginationElement)
    {
    }

    protected override AutomationPeer OnCreateAutomationPeer()
    {
        return new NorrorelGridControlAutomationPeer(this);
    }

    /// <summary>
    /// Base teardown runs first, then the bindings set up in OnGridContextChanged are detached.
    /// </summary>
    protected override void UnbindGridContext()
    {
        base.UnbindGridContext();

        this.UnBindFrom(DynamicItemsProperty);
        this.UnBindFrom(SelectedItemsProperty);
        this.UnBindFrom(SelectedItemProperty);
        this.UnBindFrom(CurrentItemProperty);
        this.UnBindFrom(IsFooterVisibleProperty);
        this.UnBindFrom(IsTotalOnFooterVisibleProperty);
    }


    /// <summary>
    /// SelectedItem and CurrentItem are bound TwoWay, so selection made in the grid is written back
    /// to the context. Binding DisableConditionalFormatting means a context value reaches the view
    /// through OnDisableConditionalFormattingChanged.
    /// </summary>
    protected override void OnGridContextChanged()
    {
        base.OnGridContextChanged();

        this.BindTo(DynamicItemsProperty, () => GridContext.DynamicItems);
        this.BindTo(SelectedItemsProperty, () => GridContext.SelectedItems);
        this.BindTo(SelectedItemProperty, () => GridContext.SelectedItem, BindingMode.TwoWay);
        this.BindTo(CurrentItemProperty, () => GridContext.CurrentItem, BindingMode.TwoWay);
        this.BindTo(IsFooterVisibleProperty, () => GridContext.ShowFooter);
        this.BindTo(IsSelectedOnFooterVisibleProperty, () => GridContext.ShowSelectedOnFooter);
        this.BindTo(IsTotalOnFooterVisibleProperty, () => GridContext.ShowTotalOnFooter);
        this.BindTo(DisableConditionalFormattingProperty, () => GridContext.DisableConditionalFormatting);
    }

    protected override void OnUpdateRowsCore()
    {
        base.OnUpdateRowsCore();
        // Counts only when ItemsSource is an IList; a null source or a plain IEnumerable gives 0,
        // for example a LINQ query of 50 items still shows 0.
        TotalRowCount = (ItemsSource as IList)?.Count ?? 0;
    }


    /// <summary>
    /// Handlers are attached before the base ones here and detached symmetrically in UnbindEvents,
    /// so rebinding does not add duplicate subscriptions.
    /// </summary>
    protected override void BindEvents()
    {
        MouseDoubleClick += OnMouseDoubleClick;
        SelectedItemChanged += OnSelectedItemChanged;
        SelectionChanged += OnSelectionChanged;
        KeyDown += OnKeyDown;
        base.BindEvents();
    }


    protected override void UnbindEvents()
    {
        MouseDoubleClick -= OnMouseDoubleClick;
        SelectedItemChanged -= OnSelectedItemChanged;
        SelectionChanged -= OnSelectionChanged;
        KeyDown -= OnKeyDown;
        base.UnbindEvents();
    }

    /// <summary>
    /// Fires the context's paste handler only for V pressed while either Shift and either Ctrl are
    /// held; plain Ctrl+V is left to the grid.
    /// </summary>
    private async void OnKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.V)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) ||
                Keyboard.IsKeyDown(Key.RightShift))
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) ||
                    Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    // Null event args are passed because the paste routine never reads them.
                    await OnShiftPastingFromClipboard(sender, null);
                }
            }
        }
    }

    private async void OnMouseDoubleClick(object s, MouseButtonEventArgs e)
    {
        // The row and column are taken from the mouse position, so clicks on group rows, headers
        // or empty space end here without calling the context.
        var rowHandle = this.View.GetRowHandleByMouseEventArgs(e);

        if (!IsDataRowHandle(rowHandle))
            return;

        if (this.View.GetColumnByMouseEventArgs(e) == null)
            return;

        // The context receives SelectedItem, not the row under the mouse, and only when both the
        // current and the selected item are set.
        if (CurrentItem != null && SelectedItem != null)
        {
            if (GridContext?.RowDoubleClicked != null)
                await GridContext.RowDoubleClicked(SelectedItem);
        }
    }

    public int SelectedItemCount
    {
        get => _selectedItemCount;
        set
        {
            if (_selectedItemCount == value) return;
            _selectedItemCount = value;
            RaisePropertyChanged(nameof(SelectedItemCount));
        }
    }

    private async void OnSelectedItemChanged(object s, SelectedItemChangedEventArgs e)
    {
        // The count is updated before the same-item check, so it stays correct even when the event
        // is otherwise ignored.
        SelectedItemCount = SelectedItems?.Count ?? 0;

        //Ignore selected item changed when the new and old items are the same
        if (ReferenceEquals(e.OldItem, e.NewItem))
        {
            return;
        }

        if (GridContext?.SelectedItemChanged != null)
        {
            await GridContext.SelectedItemChanged(SelectedItem);
        }

        e.Handled = true;
    }

    private async void OnSelectionChanged(object sender, GridSelectionChangedEventArgs e)
    {
        SelectedItemCount = SelectedItems?.Count ?? 0;

        if (GridContext?.SelectedItemsChanged != null)
        {
            await GridContext.SelectedItemsChanged(SelectedItems);
        }

        e.Handled = true;
    }

    /// <summary>
    /// Writing through this setter skips the SetValue and the notification when the value is
    /// unchanged; values set by a binding go straight to the dependency property and do not raise
    /// PropertyChanged here.
    /// </summary>
    public int TotalRowCount
    {
        get => (int)GetValue(TotalRowCountProperty);
        set
        {
            if (TotalRowCount == value) return;
            SetValue(TotalRowCountProperty, value);
            RaisePropertyChanged(nameof(TotalRowCount));
        }
    }

    public FrameworkElement FooterContent
    {
        get => (FrameworkElement)GetValue(FooterContentProperty);
        set
        {
            if (Equals(FooterContent, value)) return;
            SetValue(FooterContentProperty, value);
            RaisePropertyChanged(nameof(FooterContent));
        }
    }

    public bool DisableConditionalFormatting
    {
        get => (bool)GetValue(DisableConditionalFormattingProperty);
        set
        {
            if (DisableConditionalFormatting == value) return;
            SetValue(DisableConditionalFormattingProperty, value);
            RaisePropertyChanged(nameof(DisableConditionalFormatting));
        }
    }


    /// <summary>
    /// Example: a view with three conditions, two enabled; setting true disables those two and
    /// records them, and setting false re-enables just those two and clears the list, leaving the
    /// third off. Views that are neither TableView nor TreeListView are left untouched.
    /// </summary>
    private static void OnDisableConditionalFormattingChanged(
        DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        var gridControl = (NorrorelGridControl)d;

        // TableView is tried first; a TreeListView is used only when the view is not a table view.
        var formatConditions = (gridControl.View as TableView)?.FormatConditions ??
                               (gridControl.View as TreeListView)?.FormatConditions;

        if (formatConditions == null)
            return;

        if ((bool)e.NewValue)
        {
            foreach (var condition in formatConditions.Where(x => x.IsEnabled))
            {
                condition.IsEnabled = false;
                gridControl._conditionsDisabledByDisableConditionalFormattingProperty.Add(condition);
            }
        }
        else if (gridControl._conditionsDisabledByDisableConditionalFormattingProperty.Any())
        {
            // Restores from the recorded list rather than from the view, so conditions added or
            // disabled in the meantime keep their state.
            foreach (var condition in gridControl._conditionsDisabledByDisableConditionalFormattingProperty)
            {
                condition.IsEnabled = true;
            }

            // Clearing keeps the list from growing across toggles and from re-enabling the same
            // conditions on a later restore.
            gridControl._conditionsDisabledByDisableConditionalFormattingProperty.Clear();
        }
    }

    public bool IsFooterVisible
    {
        get => (bool)GetValue(IsFooterVisibleProperty);
        set
        {
            if (IsFooterVisible == value) return;
            SetValue(IsFooterVisibleProperty, value);
            RaisePropertyChanged(nameof(IsFooterVisible));
        }
    }

    public bool IsSelectedOnFooterVisible
    {
        get => (bool)GetValue(IsSelectedOnFooterVisibleProperty);
        set
        {
            if (IsSelectedOnFooterVisible == value) return;
            SetValue(IsSelectedOnFooterVisibleProperty, value);
            RaisePropertyChanged(nameof(IsSelectedOnFooterVisible));
        }
    }

    public bool IsTotalOnFooterVisible
    {
        get => (bool)GetValue(IsTotalOnFooterVisibleProperty);
        set
        {
            if (IsTotalOnFooterVisible == value) return;
            SetValue(IsTotalOnFooterVisibleProperty, value);
            RaisePropertyChanged(nameof(IsTotalOnFooterVisible));
        }
    }

    /// <summary>
    /// Nothing happens without a paste handler on the context or when the clipboard text is null,
    /// empty or whitespace.
    /// </summary>
    private async Task OnShiftPastingFromClipboard(object sender, PastingFromClipboardEventArgs e)
    {
        if (GridContext?.PasteContentHandler == null)
            return;

        var textToPaste = Clipboard.GetText();

        if (string.IsNullOrWhiteSpace(textToPaste))
            return;

        // Captions of visible columns are taken in the order of the Columns collection; the
        // sequence is lazy and is enumerated by the handler.
        var fieldCaptions = Columns
            .Where(x => x.Visible)
            .Select(x => x.HeaderCaption.ToString());

        await GridContext.PasteContentHandler.HandlePasteContent(
            GridContext,
            textToPaste,
            VisibleItems,
            fieldCaptions);
    }
}
