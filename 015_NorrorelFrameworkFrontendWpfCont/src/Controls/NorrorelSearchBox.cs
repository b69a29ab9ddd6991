/*
 * Text editor that sends typed text to a grid context for searching and commits a found item on
 * Enter. Every edit-value change is passed to GridContext.SearchTextChanged, including changes
 * already marked handled. When Enter is pressed and SearchedItem is set, the item is awaited
 * through GridContext.SelectedItemChanged and the box is reset. GridContext must be set before the
 * user types or presses Enter, because both paths call into it.
 */
using Norrorel.Framework.Frontend.Classes.Grid;
using DevExpress.Xpf.Editors;
using System.Windows;

namespace Norrorel.Framework.Frontend.WpfControls.Controls;

public class NorrorelSearchBox : NorrorelTextBox
{
    public static readonly DependencyProperty SearchTextProperty =
        DependencyProperty.Register(
            nameof(SearchText),
            typeof(string),
            typeof(NorrorelSearchBox),
            new PropertyMetadata(default(string), OnSearchTextChanged));

    public static readonly DependencyProperty SearchedItemProperty =
        DependencyProperty.Register(
            nameof(SearchedItem),
            typeof(object),
            typeof(NorrorelSearchBox),
            new PropertyMetadata(default(object), null));

    public static readonly DependencyProperty GridContextProperty =
        DependencyProperty.Register(
            nameof(GridContext),
            typeof(INorrorelGridContext),
            typeof(NorrorelSearchBox),
            new PropertyMetadata(default(INorrorelGridContext), null));

    private string newInputText = string.Empty;

    public NorrorelSearchBox()
    {
        AddHandler(EditValueChangedEvent, new RoutedEventHandler(HandleEditValueChanged), true);
    }

    public string SearchText
    {
        get => (string)GetValue(SearchTextProperty);
        set => SetValue(SearchTextProperty, value);
    }

    public object SearchedItem
    {
        get => GetValue(SearchedItemProperty);
        set => SetValue(SearchedItemProperty, value);
    }

    public INorrorelGridContext GridContext
    {
        get => (INorrorelGridContext)GetValue(GridContextProperty);
        set => SetValue(GridContextProperty, value);
    }

    private static void OnSearchTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var edit = (NorrorelSearchBox)d;
        var newText = e.NewValue?.ToString();
        // Setting SearchText to null from outside clears the editor. Any non-null value leaves the
        // typed text as it is.
        if (newText is null) edit.EditValue = null;
    }

    private void HandleEditValueChanged(object sender, RoutedEventArgs e)
    {
        var ea = e as EditValueChangedEventArgs;
        newInputText = ea.NewValue?.ToString();

        GridContext.SearchTextChanged.Invoke(newInputText);
    }

    protected override async void OnKeyDown(System.Windows.Input.KeyEventArgs e)
    {
        if (e.Key == System.Windows.Input.Key.Enter && SearchedItem != null)
        {
            await GridContext.SelectedItemChanged.Invoke(SearchedItem);
            // Clearing the text and both properties after the await resets the box for the next
            // search. Setting SearchText to null also clears EditValue through
            // OnSearchTextChanged.
            Clear();
            SearchedItem = SearchText = null;
        }
    }
}
