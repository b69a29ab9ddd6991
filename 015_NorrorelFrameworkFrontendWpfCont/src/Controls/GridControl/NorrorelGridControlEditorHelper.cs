/*
 * Handles editor activation and type-to-edit for a grid. The two static handlers decide which
 * activation actions open a cell editor. OnPreviewTextInput works on the grid given to the
 * constructor: when the user types with no editor open, it shows the editor on the current cell.
 * It then registers a one-shot ShownEditor handler that copies the typed text into the new editor.
 */
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.GridControl;

public class NorrorelGridControlEditorHelper
{
    private readonly NorrorelGridControlBase _grid;

    public NorrorelGridControlEditorHelper(NorrorelGridControlBase grid)
    {
        _grid = grid;
    }

    /// <summary>
    /// Every action counts as an activation except when the column forbids editing or the action is
    /// None or KeyDown; typed characters reach the editor through OnPreviewTextInput instead.
    /// </summary>
    public static void OnIsEditorActivationAction(object sender, GetIsEditorActivationActionEventArgs e)
    {
        if (e.Column.AllowEditing.Equals(DevExpress.Utils.DefaultBoolean.False))
        {
            return;
        }

        if (e.ActivationAction.Equals(ActivationAction.None))
        {
            return;
        }

        if (e.ActivationAction.Equals(ActivationAction.KeyDown))
        {
            return;
        }

        e.IsActivationAction = true;
    }

    public static void OnProcessEditorActivationAction(object sender, ProcessEditorActivationActionEventArgs e)
    {
        e.RaiseEventAgain = true;
    }

    public void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        // Typing into an open editor, or into the editor part itself, is left alone so ShowEditor
        // is not called again and the editor's own text handling stays in charge.
        if (_grid.View.ActiveEditor != null)
        {
            return;
        }

        if (e.OriginalSource is FrameworkElement { Name: "PART_Editor" })
        {
            return;
        }

        if (sender is NorrorelGridControl gridControl && gridControl.CurrentColumn.AllowEditing.Equals(DevExpress.Utils.DefaultBoolean.False))
        {
            return;
        }

        // ShowEditor returns nothing, so the new editor is reached later through the view's
        // ShownEditor event.
        _grid.View.ShowEditor();

        SetTextInShownEditor(_grid.View, e.Text);
    }

    private static void SetTextInShownEditor(DataViewBase? view, string text)
    {
        // Views other than TreeListView and TableView get the editor shown but no text copied into
        // it.
        switch (view)
        {
            case TreeListView treeListView:
                SetTreeListViewTextInShownEditor(treeListView, text);
                break;
            case TableView tableView:
                SetTableViewTextInShownEditor(tableView, text);
                break;
        }
    }

    private static void SetTreeListViewTextInShownEditor(TreeListView view, string text)
    {
        // The local handler removes itself on its first call, so the text goes into the next
        // editor shown and is not written again on later edits.
        view.ShownEditor += ShowEditor;
        return;

        void ShowEditor(object? _, TreeListEditorEventArgs args)
        {
            SetTextInEditor(args.Editor, text);
            // ReSharper disable once AccessToModifiedClosure
            view.ShownEditor -= ShowEditor;
        }
    }

    private static void SetTableViewTextInShownEditor(TableView view, string text)
    {
        view.ShownEditor += ShowEditor;
        return;

        void ShowEditor(object? _, EditorEventArgs args)
        {
            SetTextInEditor(args.Editor, text);

            // ReSharper disable once AccessToModifiedClosure
            view.ShownEditor -= ShowEditor;
        }
    }

    private static void SetTextInEditor(IBaseEdit? editor, string text)
    {
        switch (editor)
        {
            // LookUpEditBase derives from TextEditBase, so it is matched first to leave lookup
            // editors' text unchanged.
            case LookUpEditBase:
                return;
            case TextEditBase textEditBase:
                textEditBase.Text = text;
                break;
        }
    }
}
