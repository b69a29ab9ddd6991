/*
 * Drives keyboard movement in a flyout that has a search box, an entity list and a select button
 * inside a TabControl. Tab goes from the search box to the button, then to the next tab, wrapping
 * to the first. Shift+Tab goes from the button back to the search box, and from the search box to
 * the previous tab, wrapping to the last. That backward move sets
 * KeyboardNavigationBehavior.NavigationDirectionProperty on the TabControl to Previous, so the
 * Loaded handlers focus the button instead of the search box and then clear the flag. Unloading
 * the list clears its selection and scrolls it to the top.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Behaviors;
using Norrorel.Framework.Frontend.WpfControls.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls.ListView;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Caliburn.Micro;

namespace Norrorel.Framework.Frontend.Views.CommonControls;

public partial class SelectModelsFromSearchableFlyoutView : NorrorelUserControl
{
    public SelectModelsFromSearchableFlyoutView()
    {
        InitializeComponent();
    }

    private void ListView_OnUnLoaded(object sender, RoutedEventArgs e)
    {
        NorrorelListView listView = (NorrorelListView)sender;
        // An empty list is skipped; otherwise the list reopens unselected and scrolled to its
        // first item.
        if (listView.Items != null && listView.Items.Count > 0)
        {
            listView.UnselectAll();
            listView.ScrollIntoView(listView.Items[0]);
        }
    }

    private void ListView_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (e.OldValue is IScreen oldScreen)
        {
            oldScreen.Deactivated -= OnDeactivated;
        }

        if (e.NewValue is IScreen newScreen)
        {
            newScreen.Deactivated += OnDeactivated;
        }
    }

    /// <summary>
    /// Clears the search text each time the screen deactivates, so it opens empty next time.
    /// </summary>
    private Task OnDeactivated(object sender, DeactivationEventArgs e)
    {
        EntitySearchBar.Clear();
        return Task.CompletedTask;
    }

    private void SearchBox_OnLoaded(object sender, RoutedEventArgs e)
    {
        // The direction is null when no backward move is pending, and the search box then takes
        // focus.
        FocusNavigationDirection? direction = (FocusNavigationDirection?)NorrorelVisualTreeHelper
            .FindParent<TabControl>((DependencyObject)sender).GetValue(KeyboardNavigationBehavior.NavigationDirectionProperty);

        if (direction != FocusNavigationDirection.Previous)
        {
            Keyboard.Focus((NorrorelSearchBox)sender);
        }
    }

    private void SelectFromList_OnLoaded(object sender, RoutedEventArgs e)
    {
        var tabControl = NorrorelVisualTreeHelper.FindParent<TabControl>((DependencyObject)sender);

        FocusNavigationDirection? direction = (FocusNavigationDirection?)tabControl.GetValue(KeyboardNavigationBehavior.NavigationDirectionProperty);

        // The flag is cleared so later loads focus the search box again. The button, being the
        // last stop, takes focus when arriving backwards.
        if (direction == FocusNavigationDirection.Previous)
        {
            tabControl.SetValue(KeyboardNavigationBehavior.NavigationDirectionProperty, null);
            Keyboard.Focus((NorrorelButton)sender);    
        }
    }

    private void SelectFromList_OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Shift+Tab is checked before plain Tab because both report Key.Tab.
        if (e.Key == Key.Tab && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)))
        {
            EntitySearchBar.Focus();
            e.Handled = true;
            return;
        }

        if (e.Key == Key.Tab)
        {
            var tabControl = NorrorelVisualTreeHelper.FindParent<TabControl>((DependencyObject)sender);

            // Tab wraps at the end; for example, with three tabs, index 2 goes to 0.
            if (tabControl.SelectedIndex == tabControl.Items.Count - 1)
            {
                tabControl.SelectedIndex = 0;
            }
            else
            {
                tabControl.SelectedIndex++;
            }

            e.Handled = true;
        }
    }

    private void EntitySearchBar_OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Tab && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)))
        {
            var tabControl = NorrorelVisualTreeHelper.FindParent<TabControl>((DependencyObject)sender);
            // Shift+Tab wraps at the start; for example, with three tabs, index 0 goes to 2.
            if (tabControl.SelectedIndex == 0)
            {
                tabControl.SelectedIndex = tabControl.Items.Count - 1;
            }
            else
            {
                tabControl.SelectedIndex = tabControl.SelectedIndex - 1;
            }

            // This marks the move as backward for the Loaded handlers of the controls that appear
            // next.
            tabControl.SetValue(KeyboardNavigationBehavior.NavigationDirectionProperty, FocusNavigationDirection.Previous);
            e.Handled = true;
            return;
        }

        if (e.Key == Key.Tab)
        {
            SelectFromList.Focus();
            e.Handled = true;
            return;
        }

        if (e.Key == Key.Down)
        {
            // The key is marked handled only if the list accepted focus; otherwise Down is
            // processed normally.
            if (EntityList.Focus())
            {
                EntityList.FocusFirstItem();
                e.Handled = true;
            }
        }
    }
}
