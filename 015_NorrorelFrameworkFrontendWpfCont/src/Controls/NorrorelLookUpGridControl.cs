/*
 * A grid used as the list of a NorrorelLookUpEditControl popup. Its items come either from a path
 * on the current row given by GridField or from GridContext.DynamicItems, and its filter values
 * come either from GridField paths or from GridContext. These bindings are rebuilt when GridField
 * or the grid context changes and removed on unbind. When hosted in the editor's popup, the grid
 * mirrors the editor's display text and uses a table view whose row selection is not inverted by
 * Space.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.WpfControls.Controls.GridControlPerf.Views;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Popups;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.Native;
using System.Windows.Data;

namespace Norrorel.Framework.Frontend.WpfControls.Controls;

public sealed class NorrorelLookUpGridControl : NorrorelGridControlBase
{
    public NorrorelLookUpGridControl() : base(null)
    {
        SetValue(DevExpress.Xpf.Core.Serialization.DXSerializer.EnabledProperty, true);
        // Removes the search-text binding made in OnLoaded, so a later load binds it again to the
        // current editor.
        Unloaded += (s, e) => this.UnBindFrom(LookupEditSearchTextProperty);
    }

    protected override void OnLoaded(object sender, RoutedEventArgs e)
    {
        base.OnLoaded(sender, e);
        // Only a grid hosted in the popup of a NorrorelLookUpEditControl mirrors its display text
        // and preselects the first row when the editor has no value.
        if ((TemplatedParent as PopupContentControl)?.Parent is NorrorelLookUpEditControl lookup)
        {
            this.BindTo(LookupEditSearchTextProperty, () => lookup.DisplayText, BindingMode.OneWay);
            // A row is preselected only when the editor has no value and rows are already visible.
            if (lookup.EditValue == null && VisibleItems.Count > 0)
            {
                CurrentItem = VisibleItems[0];
            }
        }
    }

    public static readonly DependencyProperty LookupEditSearchTextProperty = DependencyProperty.Register("LookupEditSearchText", typeof(string), typeof(NorrorelLookUpGridControl),
        new PropertyMetadata(null));

    public string LookupEditSearchText
    {
        get => (string)GetValue(LookupEditSearchTextProperty);
        set
        {
            // Bindings write through the dependency property, not this setter; this check only
            // keeps an unchanged value set from code from raising PropertyChanged.
            if (string.Equals(LookupEditSearchText, value, StringComparison.Ordinal))
            {
                return;
            }
            SetValue(LookupEditSearchTextProperty, value);
            RaisePropertyChanged();
        }
    }

    public static readonly DependencyProperty GridFieldProperty = DependencyProperty.Register("GridField", typeof(NorrorelGridField), typeof(NorrorelLookUpGridControl),
        new PropertyMetadata(null, GridFieldChangedCallBack));

    public NorrorelGridField GridField
    {
        get => (NorrorelGridField)GetValue(GridFieldProperty);
        set
        {
            if (Equals(GridField, value))
            {
                return;
            }
            SetValue(GridFieldProperty, value);
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Runs on every GridField change, including one made by a binding, and swaps the old item and
    /// filter bindings for ones built from the new field.
    /// </summary>
    private static void GridFieldChangedCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        using (new WaitCursor().CreateWaitCursor(false))
        {
            if (d is NorrorelLookUpGridControl grid)
            {
                grid.UnbindLookUpBindings();
                grid.BindLookUpBindings();
            }
        }
    }

    /// <summary>
    /// Unbinding the grid context also drops the lookup bindings, because they read from
    /// GridContext or the current row.
    /// </summary>
    protected override void UnbindGridContext()
    {
        base.UnbindGridContext();
        UnbindLookUpBindings();
    }

    private void UnbindLookUpBindings()
    {
        this.UnBindFrom(ItemsSourceProperty);
        this.UnBindFrom(DynamicItemsProperty);
        this.UnBindFrom(DynamicFilterValuesProperty);
    }

    protected override void OnGridContextChanged()
    {
        base.OnGridContextChanged();
        BindLookUpBindings();
    }

    private void BindLookUpBindings()
    {
        if (!string.IsNullOrWhiteSpace(GridField?.ListValuesBindingPath))
        {
            // The path is read from the current row: a ListValuesBindingPath of "Countries" gives
            // the binding path "RowData.Row.Countries".
            SetBinding(ItemsSourceProperty, new Binding($"RowData.Row.{GridField.ListValuesBindingPath}") {Mode = BindingMode.OneWay});
        }
        else
        {
            this.BindTo(DynamicItemsProperty, () => GridContext.DynamicItems, BindingMode.OneWay);
        }

        if (GridField?.DynamicFilterValueBindingPaths != null)
        {
            SetBinding(DynamicFilterValuesProperty, DynamicFilterHelper.CreateDynamicFilterValuesBinding(GridField.DynamicFilterValueBindingPaths));
        }
        else
        {
            this.BindTo(DynamicFilterValuesProperty, () => GridContext.DynamicFixedFilterValues, BindingMode.OneWay);
        }
    }

    /// <summary>
    /// Any previous view that is IDisposable is disposed before the new one replaces it, and the
    /// row indicator follows GridContext.ShowIndicator.
    /// </summary>
    protected override void ApplyView()
    {
        (View as IDisposable)?.Dispose();
        NorrorelLookupTableView dynamicTableView = new NorrorelLookupTableView()
        {
            GridControl = this
        };
        dynamicTableView.BindTo(TableView.ShowIndicatorProperty, () => GridContext.ShowIndicator);
        View = dynamicTableView;
    }
}

public sealed class NorrorelLookupTableView : NorrorelTableView
{
    protected override SelectionStrategyBase CreateSelectionStrategy() => new NoSpaceInvertSelectionStrategy(this);

    #region Nested type: NoSpaceInvertSelectionStrategy

    public class NoSpaceInvertSelectionStrategy : SelectionStrategyRow
    {
        public NoSpaceInvertSelectionStrategy(GridViewBase view) : base(view)
        {
        }

        /// <summary>
        /// Returning false means that pressing Space does not invert the selection of the focused
        /// row.
        /// </summary>
        protected override bool ShouldInvertSelectionOnSpace() => false;
    }
    #endregion
}
