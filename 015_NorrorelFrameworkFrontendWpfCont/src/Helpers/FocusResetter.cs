/*
 * Records the element that has keyboard focus when constructed, clears focus, and pushes any
 * pending edits from that element's bindings into their sources. When resetFocusOnDispose is set,
 * Dispose gives focus back to the recorded element; otherwise focus stays cleared. All focus
 * changes go through the application dispatcher.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Norrorel.Framework.Frontend.WpfControls.Controls;
using Norrorel.Framework.Helpers;

namespace Norrorel.Framework.Frontend.WpfControls.Helpers;

public class FocusResetter : IFocusResetter, IDisposable
{
    private readonly bool _resetFocusOnDispose;
    private readonly FrameworkElement _element;

    public FocusResetter(bool resetFocusOnDispose)
    {
        _resetFocusOnDispose = resetFocusOnDispose;
        // Only a FrameworkElement is kept; any other focused input element becomes null, so
        // Dispose would then clear focus instead of restoring it.
        _element = Keyboard.FocusedElement as FrameworkElement;
        SetFocus(null);
        ForceBindingUpdates(_element);
    }

    /// <summary>
    /// Runs three independent checks, each of which can apply: an enclosing DevExpress BaseEdit,
    /// the element itself as a TextBox, and an enclosing NorrorelRichEditControl. Each one's
    /// binding is written back only when IsDirty, so unchanged values are not pushed. A null
    /// element does nothing.
    /// </summary>
    public static void ForceBindingUpdates(FrameworkElement element)
    {
        if (element != null)
        {
            BaseEdit baseEdit = NorrorelVisualTreeHelper.FindParent<BaseEdit>(element);
            if (baseEdit != null)
            {
                BindingExpressionBase expr = BindingOperations.GetBindingExpressionBase(baseEdit, BaseEdit.EditValueProperty);
                if (expr != null && expr.IsDirty)
                {
                    expr.UpdateSource();
                }

                // After the edit value is committed, closes the in-place editor of any enclosing
                // TableView or TreeListView.
                CloseGridControlEditors(baseEdit);
            }

            if (element is TextBox textBox)
            {
                BindingExpressionBase expr = BindingOperations.GetBindingExpressionBase(element, TextBox.TextProperty);
                if (expr != null && expr.IsDirty)
                {
                    expr.UpdateSource();
                }
            }

            var norrorelRichEditControl = NorrorelVisualTreeHelper.FindParent<NorrorelRichEditControl>(element);
            if (norrorelRichEditControl != null)
            {
                BindingExpressionBase expr = BindingOperations.GetBindingExpressionBase(norrorelRichEditControl, DevExpress.Xpf.RichEdit.RichEditControl.ContentProperty);
                if (expr != null && expr.IsDirty)
                {
                    expr.UpdateSource();
                }
            }
        }
    }

    private static void CloseGridControlEditors(FrameworkElement editor)
    {
        TableView tableView = NorrorelVisualTreeHelper.FindParent<TableView>(editor);
        tableView?.CloseEditor();
        TreeListView treeListView = NorrorelVisualTreeHelper.FindParent<TreeListView>(editor);
        treeListView?.CloseEditor();
    }

    /// <summary>
    /// Returns the element with focus (can be NULL)
    /// </summary>
    public object GetFocus()
    {
        return Keyboard.FocusedElement as FrameworkElement;
    }

    /// <summary>
    /// Invoke blocks until focus is set on the UI thread. A null argument or a non-FrameworkElement
    /// clears keyboard focus.
    /// </summary>
    public void SetFocus(object element)
    {
        Application.Current.Dispatcher.Invoke(() => Keyboard.Focus(element as FrameworkElement));
    }

    public void Dispose()
    {
        if (_resetFocusOnDispose)
        {
            SetFocus(_element);
        }
    }
}
