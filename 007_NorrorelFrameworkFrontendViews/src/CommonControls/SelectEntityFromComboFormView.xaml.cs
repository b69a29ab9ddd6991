/*
 * Shows the items of a SelectFromComboFormContext in a DevExpress ComboBoxEdit and keeps the two
 * in step. The context pushes changes through three events: content replaced, item edited and
 * selection moved. OnContextChanged wires these whenever Context changes. User selections flow
 * back through OnSelectedIndexChanged, which asks the context's OnItemSelectionAttempt before
 * committing CurrentItem and restores the combo if the attempt is refused. Display text, the form
 * button command and its enabled state all come from the context, and Dispose unhooks the events
 * and clears Context.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.WpfControls.Controls;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Popups;

namespace Norrorel.Framework.Frontend.Views.CommonControls;

public static class ComboBoxEditExtensions
{
    /// <summary>
    /// Returns null for an out-of-range index or a non-ComboFormItem entry; for example,
    /// SelectedIndex -1 gives null.
    /// </summary>
    public static ComboFormItem ComboFormItemAt(this ComboBoxEdit comboEdit, int idx)
    {
        if (idx < 0 || idx >= comboEdit.Items.Count)
        {
            return null;
        }

        return comboEdit.Items[idx] as ComboFormItem;
    }
}

public partial class SelectEntityFromComboFormView : NorrorelUserControl, IDisposable
{
    /// <summary>
    /// An int dependency property registered on this type, separate from FrameworkElement.Height,
    /// with a default of 17.
    /// </summary>
    public static readonly DependencyProperty HeightProperty =
        DependencyProperty.Register(nameof(Height), typeof(int), typeof(SelectEntityFromComboFormView), new PropertyMetadata(17, null));

    public static readonly DependencyProperty FormButtonPressedProperty =
        DependencyProperty.Register(nameof(FormButtonPressed), typeof(ICommand), typeof(SelectEntityFromComboFormView), new PropertyMetadata(null, null));

    /// <summary>
    /// WPF does not run the change callback for a default value, so the Empty default's events are
    /// never wired. Only an explicitly set context gets the handlers.
    /// </summary>
    public static readonly DependencyProperty ContextProperty =
        DependencyProperty.Register(nameof(Context), typeof(SelectFromComboFormContext), typeof(SelectEntityFromComboFormView), new PropertyMetadata(SelectFromComboFormContext.Empty, OnContextChanged));

    /// <summary>
    /// Reports false until the constructor points it at the context.
    /// </summary>
    private Func<bool> _formButtonEnabledFunc = () => false;

    public SelectEntityFromComboFormView()
    {
        InitializeComponent();

        FormButtonPressed = BuildFormButtonPressedCommand();
        // After this, FormButtonEnabled asks the current Context on each read. As a plain getter,
        // it raises no change notification.
        _formButtonEnabledFunc = OnFormButtonEnabled;
        comboEdit.CustomDisplayText += OnCustomDisplayText;
    }

    private void OnCustomDisplayText(object sender, CustomDisplayTextEventArgs e)
    {
        // The text comes from the committed CurrentItem rather than the combo's own selection, so
        // the box shows the committed item while a selection attempt is pending or after it is
        // refused. The text is null when there is no context or item.
        e.DisplayText = Context?.CurrentItem?.DisplayValue;
        e.Handled = true;
    }

    public int Height
    {
        get => (int)GetValue(HeightProperty);
        set => SetValue(HeightProperty, value);
    }

    public ICommand FormButtonPressed
    {
        get => (ICommand)GetValue(FormButtonPressedProperty);
        set => SetValue(FormButtonPressedProperty, value);
    }

    public bool FormButtonEnabled => _formButtonEnabledFunc();

    public SelectFromComboFormContext Context
    {
        get => (SelectFromComboFormContext)GetValue(ContextProperty);
        set => SetValue(ContextProperty, value);
    }

    /// <summary>
    /// The old context is unhooked and the new one is wired.
    /// </summary>
    private static void OnContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not SelectEntityFromComboFormView editor)
        {
            return;
        }

        if (e.OldValue is SelectFromComboFormContext oldContext)
        {
            oldContext.OnContentChanged -= editor.OnContentChangedHandler;
            oldContext.OnItemEdited -= editor.OnItemEditedHandler;
            oldContext.OnSelectedItemChanged -= editor.OnSelectedItemChangedHandler;
        }

        if (e.NewValue is not SelectFromComboFormContext newContext)
        {
            return;
        }

        // Removing before adding prevents double subscription if these handlers are already on the
        // new context; removing an absent handler does nothing.
        newContext.OnContentChanged -= editor.OnContentChangedHandler;
        newContext.OnItemEdited -= editor.OnItemEditedHandler;
        newContext.OnSelectedItemChanged -= editor.OnSelectedItemChangedHandler;

        newContext.OnContentChanged += editor.OnContentChangedHandler;
        newContext.OnItemEdited += editor.OnItemEditedHandler;
        newContext.OnSelectedItemChanged += editor.OnSelectedItemChangedHandler;
    }

    private async Task OnContentChangedHandler(System.Collections.Generic.List<ComboFormItem> items, int currentItemIdx)
    {
        // The items are replaced wholesale. CurrentItem and the selection change only when
        // currentItemIdx is inside the new list; for example, -1 with three items leaves
        // CurrentItem as it was.
        comboEdit.Items.Clear();

        comboEdit.Items.AddRange(items.ToArray());

        if (currentItemIdx >= 0 && currentItemIdx < items.Count)
        {
            // CurrentItem is set before the combo selection, so if that selection change reaches
            // OnSelectedIndexChanged, the Id check there matches and no selection attempt is made.
            Context.CurrentItem = items[currentItemIdx];
            comboEdit.SelectedItem = comboEdit.Items[currentItemIdx];
        }

        await Task.CompletedTask;
    }

    private async Task OnItemEditedHandler(ComboFormItem editedItem, int editedItemIdx)
    {
        // The existing entry is updated in place through EditFrom rather than replaced, so the
        // combo keeps its selection; out-of-range indexes are ignored.
        if (editedItemIdx >= 0 && editedItemIdx < comboEdit.Items.Count)
        {
            ((ComboFormItem)comboEdit.Items[editedItemIdx])?.EditFrom(editedItem);
        }

        await Task.CompletedTask;
    }

    private void OnSelectedItemChangedHandler(int selectedIndex)
    {
        comboEdit.SelectedIndex = selectedIndex;
    }

    private async void OnSelectedIndexChanged(object sender, RoutedEventArgs e)
    {
        // When SelectedIndex is int.MinValue, both the combo selection and CurrentItem are cleared
        // without consulting the context.
        if (comboEdit.SelectedIndex == int.MinValue)
        {
            comboEdit.SelectedItem = null;
            Context.CurrentItem = null;
            return;
        }

        ComboFormItem selectedItem = comboEdit.ComboFormItemAt(comboEdit.SelectedIndex);
        // Equal Ids, including both null, mean nothing changed. This also ends the re-entry caused
        // by restoring the previous item below.
        if (selectedItem?.Id == Context.CurrentItem?.Id)
        {
            return;
        }
            
        // The chosen item is shown tentatively while the context decides.
        comboEdit.SelectedItem = selectedItem;

        // A false result puts the committed item back in the combo; true commits the new item as
        // CurrentItem.
        if (await Context.OnItemSelectionAttempt(selectedItem) is false)
        {
            comboEdit.SelectedItem = Context.CurrentItem;
            return;
        }

        Context.CurrentItem = selectedItem;
    }

    /// <summary>
    /// Marks every key event it receives as handled, so those keys never reach the combo.
    /// </summary>
    private void RejectComboKeyDown(object sender, KeyEventArgs e)
    {
        e.Handled = true;
    }

    private ICommand BuildFormButtonPressedCommand()
    {
        // The lambda reads Context when the command runs, so it follows later context changes.
        return new CommandBuilder().Create(() => Context.OnFormButtonPressed());
    }

    private bool OnFormButtonEnabled()
    {
        return Context.FormButtonEnabled();
    }

    /// <summary>
    /// Clears the popup list's own selection when the pointer leaves it.
    /// </summary>
    private void PopupListBox_MouseLeave(object sender, MouseEventArgs e)
    {
        if (sender is not PopupListBox popupListBox)
        {
            return;
        }

        popupListBox.SelectedItem = null;
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// When called from the finalizer, only the flag is set, since the context may already be
    /// finalized.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (_disposed) return;
        if (disposing)
        {
            if (Context is { } ctx)
            {
                ctx.OnContentChanged -= OnContentChangedHandler;
                ctx.OnItemEdited -= OnItemEditedHandler;
                ctx.OnSelectedItemChanged -= OnSelectedItemChangedHandler;
                // Setting Context to null runs OnContextChanged, whose removals of the
                // already-removed handlers do nothing.
                Context = null;
            }
        }
        _disposed = true;
    }

    ~SelectEntityFromComboFormView()
    {
        Dispose(disposing: false);
    }

    private bool _disposed;
}
