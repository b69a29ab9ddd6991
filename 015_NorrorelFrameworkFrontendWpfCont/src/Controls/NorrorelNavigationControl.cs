/*
 * Hosts a DevExpress navigation bar that shows one group per navigation item and persists the
 * group order and selection through user settings. Assigning NavigationItems clears the groups and
 * registers with UserSettings. It then adds the groups, either in the saved NavigationItemsOrder
 * or in collection order, and finally selects either the saved index or the collection's default
 * index. IsLoading and _unloading suppress the items' OnSelected callbacks while groups are
 * rebuilt or the control unloads. On unload, the displayed order is captured as item indices
 * before unregistering. FilterText hides items in the first group whose translated token does not
 * contain the text.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Navigation;
using Norrorel.Framework.Frontend.WpfControls.Controls.Navigation;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.UserSettings.Controls;
using DevExpress.Xpf.NavBar;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;

namespace Norrorel.Framework.Frontend.WpfControls.Controls;

public class NorrorelNavigationControl : NavBarControl, ISupportsUserSettings
{
    public static readonly DependencyProperty IsLoadingProperty = DependencyProperty.Register("IsLoading", typeof(bool), typeof(NorrorelNavigationControl), new PropertyMetadata(false));
    public static readonly DependencyProperty NavigationItemsProperty = DependencyProperty.Register("NavigationItems", typeof(NorrorelNavigationItemCollection), typeof(NorrorelNavigationControl), new PropertyMetadata(null, OnNavigationItemsChanged));
    public static readonly DependencyProperty FilterTextProperty = DependencyProperty.Register("FilterText", typeof(string), typeof(NorrorelNavigationControl), new PropertyMetadata(null, OnFilterTextChanged));
    public static readonly DependencyProperty UserSettingsProperty = DependencyProperty.Register("UserSettings", typeof(IControlUserSetting), typeof(NorrorelNavigationControl), new PropertyMetadata(null));

    /// <summary>
    /// This is true only while OnUnloaded runs, so selection changes triggered during unregistering
    /// do not invoke OnSelected.
    /// </summary>
    private bool _unloading;
    /// <summary>
    /// This is an index into NavigationItems. It is kept between rebuilds and takes priority over
    /// the collection's DefaultSelectedIndex.
    /// </summary>
    private int? _selectedIndex;
    /// <summary>
    /// Each position holds the NavigationItems index shown there. For example, [2,0,1] shows item 2
    /// first. It is used only when its length equals the item count.
    /// </summary>
    private int[] _navigationItemsOrder;
    /// <summary>
    /// Visibility each item had before the first filter was applied to it.
    /// </summary>
    private static readonly ConditionalWeakTable<NavBarItem, object> ConfiguredVisibility = new ConditionalWeakTable<NavBarItem, object>();

    private static bool IsConfiguredVisible(NavBarItem navBarItem)
    {
        // GetValue stores the item's IsVisible the first time the item is seen and returns that
        // stored value afterward, so filtering never overwrites the baseline it restores to.
        return (bool)ConfiguredVisibility.GetValue(navBarItem, x => x.IsVisible);
    }

    public int? SelectedIndex
    {
        get => _selectedIndex;
        set
        {
            // Nullable.Equals compares values, so assigning the same index raises no change
            // notification.
            if (Nullable.Equals(_selectedIndex, value))
            {
                return;
            }

            _selectedIndex = value;
            RaisePropertyChanged(nameof(SelectedIndex));
        }
    }

    public int[] NavigationItemsOrder
    {
        get => _navigationItemsOrder;
        set
        {
            // For arrays, Equals compares references, so a new array with identical contents still
            // notifies.
            if (Equals(_navigationItemsOrder, value))
            {
                return;
            }

            _navigationItemsOrder = value;
            RaisePropertyChanged(nameof(NavigationItemsOrder));
        }
    }

    public NorrorelNavigationControl()
    {
        View = new NavigationPaneView();
        Unloaded += OnUnloaded;
        // Starts in the loading state so no OnSelected callback runs until
        // OnNavigationItemsChanged finishes and resets the flag in its finally block.
        IsLoading = true;
        Compact = false;
    }

    public bool IsLoading
    {
        get => (bool)GetValue(IsLoadingProperty);
        set
        {
            if (IsLoading == value)
            {
                return;
            }

            SetValue(IsLoadingProperty, value);
            RaisePropertyChanged(nameof(IsLoading));
        }
    }

    private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
    {
        if (Groups is null || NavigationItems is null)
        {
            return;
        }

        _unloading = true;

        if (UserSettings is not null)
        {
            // Records, for each group in display order, the index of its item. For example, groups
            // showing items C, A, B from [A, B, C] give [2, 0, 1].
            System.Collections.Generic.List<int> navigationItemsIndices = [];
            foreach (NavBarGroup group in Groups)
            {
                navigationItemsIndices.Add(GetIndexForGroup(group));
            }

            // The order is assigned before Unregister, so anything read from the control during
            // that call sees the current order.
            NavigationItemsOrder = navigationItemsIndices.ToArray();
            UserSettings.Unregister(this, true);
        }

        _unloading = false;
    }

    private int GetIndexForGroup(NavBarGroup group)
    {
        // Searches linearly, matching a group's Tag by reference. No match, including a null
        // group, returns 0, which cannot be told apart from the first item.
        int count = 0;
        foreach (NorrorelNavigationItemBase itemBase in NavigationItems)
        {
            if (group?.Tag == itemBase)
            {
                return count;
            }

            count++;
        }

        return 0;
    }

    public int GetSelectedIndex()
    {
        int selectedIndex = GetIndexForGroup(SelectedGroup as NavBarGroup);
        return selectedIndex;
    }

    public void SetSelectedindex(int selectedIndex)
    {
        if (NavigationItems is null)
        {
            return;
        }

        // An index at or beyond Count leaves the selected group unchanged but is still stored
        // below, so a later rebuild with more items can use it.
        if (selectedIndex < NavigationItems.Count)
        {
            SelectedGroup = Groups.FirstOrDefault(x => x.Tag == NavigationItems[selectedIndex]);
        }
        SelectedIndex = selectedIndex;

    }

    protected override async void OnSelectedGroupChanged(object oldValue)
    {
        base.OnSelectedGroupChanged(oldValue);

        // Selections made while groups are rebuilt or unloaded do not run the item's callback.
        if (IsLoading || _unloading)
        {
            return;
        }

        NorrorelNavigationItemBase itemBase = (SelectedGroup as NavBarGroup)?.Tag as NorrorelNavigationItemBase;

        if (itemBase?.OnSelected != null)
        {
            // The method is async void, so callers continue without waiting for OnSelected to
            // finish.
            await itemBase.OnSelected(itemBase);
        }
    }

    public NorrorelNavigationItemCollection NavigationItems
    {
        get => (NorrorelNavigationItemCollection)GetValue(NavigationItemsProperty);
        set
        {
            if (Equals(NavigationItems, value))
            {
                return;
            }

            SetValue(NavigationItemsProperty, value);
            RaisePropertyChanged(nameof(NavigationItems));
        }
    }

    private static void OnNavigationItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        NorrorelNavigationControl nav = d as NorrorelNavigationControl;
        if (nav is null)
        {
            return;
        }

        if (e.NewValue is not NorrorelNavigationItemCollection items)
        {
            return;
        }

        try
        {
            // Loading is set before registering and adding groups, so settings applied during
            // Register and the group additions do not fire OnSelected. NavigationItemsOrder and
            // SelectedIndex are read only after Register.
            nav.Groups.Clear();
            nav.IsLoading = true;
            nav.UserSettings?.Register(nav);

            int[] navigationItemsOrder = nav.NavigationItemsOrder;

            // A saved order of the wrong length falls back to collection order. For example, [1,0]
            // with three items is ignored.
            if (navigationItemsOrder is not null && navigationItemsOrder.Count() == items.Count)
            {
                foreach (int index in navigationItemsOrder)
                {
                    AddItem(nav, items[index]);
                }
            }
            else
            {
                foreach (NorrorelNavigationItemBase itemBase in items)
                {
                    AddItem(nav, itemBase);
                }
            }

            // A selection index restored earlier wins over the collection's DefaultSelectedIndex.
            if (nav.SelectedIndex.HasValue)
            {
                nav.SetSelectedindex(nav.SelectedIndex.Value);
            }
            else if (items.DefaultSelectedIndex < items.Count)
            {
                nav.SetSelectedindex(items.DefaultSelectedIndex);
            }
        }
        finally
        {
            // The finally block clears loading even when AddItem throws for an unsupported item
            // type.
            nav.IsLoading = false;
        }
    }

    public string FilterText
    {
        get => (string)GetValue(FilterTextProperty);
        set
        {
            if (string.Equals(FilterText, value, StringComparison.Ordinal))
            {
                return;
            }

            SetValue(FilterTextProperty, value);
            RaisePropertyChanged(nameof(FilterText));
        }
    }

    private static async void OnFilterTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        string filterText = e.NewValue as string;

        NorrorelNavigationControl nav = d as NorrorelNavigationControl;

        NavBarItem itemToSelect;

        // A null or empty filter restores each first-group item to its configured visibility.
        if (string.IsNullOrEmpty(filterText))
        {
            if (nav.Groups.Any())
            {
                foreach (NavBarItem navBarItem in nav.Groups[0].Items)
                {
                    navBarItem.IsVisible = IsConfiguredVisible(navBarItem);
                }
            }
            return;
        }

        if (!nav.Groups.Any())
        {
            return;
        }

        NavBarGroup group = nav.Groups[0];

        foreach (NavBarItem navBarItem in group.Items)
        {
            // Case-insensitive match on the translated token; every item in the first group must
            // have a NorrorelNavigationItem tag.
            navBarItem.IsVisible = IsConfiguredVisible(navBarItem) && ((NorrorelNavigationItem)navBarItem.Tag).Token.TokenTranslatedValue.ToUpper().Contains(filterText.ToUpper());
        }

        // Selects the first visible item. This is null when nothing matches, which clears the
        // selection.
        itemToSelect = group.Items.FirstOrDefault(x => ((NavBarItem)x).IsVisible) as NavBarItem;

        nav.SelectedItem = itemToSelect;

        if (itemToSelect != null)
        {
            // The callback is awaited here for the newly chosen item, and this path is not guarded
            // by IsLoading.
            if (((NavBarItem)itemToSelect).Tag is NorrorelNavigationItem { OnSelected: not null } itemToSelectTag)
            {
                await itemToSelectTag.OnSelected(itemToSelectTag);
            }
        }
    }

    private static void AddItem(NorrorelNavigationControl nav, NorrorelNavigationItemBase itemBase)
    {
        if (itemBase is NorrorelNavigationItemGridTree gridTree)
        {
            nav.Groups.Add(NorrorelNavigationGroupBuilder.Create(gridTree));
        }
        else if (itemBase is NorrorelNavigationItemSubNavigation subNavigation)
        {
            nav.Groups.Add(NorrorelNavigationGroupBuilder.Create(subNavigation));
        }
        else if (itemBase is NorrorelNavigationItemViewModel viewModel)
        {
            nav.Groups.Add(NorrorelNavigationGroupBuilder.Create(viewModel));
        }
        else if (itemBase is NorrorelNavigationItemList itemlist)
        {
            NorrorelNavBarGroup group = NorrorelNavigationGroupBuilder.Create(itemlist);
            nav.Groups.Add(group);
            // The two-way binding lets the group's selected item index and the list item's
            // SelectedIndex drive each other.
            group.BindTo(NavBarGroup.SelectedItemIndexProperty, () => itemlist.SelectedIndex, BindingMode.TwoWay);
        }
        else
        {
            // Any item type not listed above stops the build with an exception.
            throw new NorrorelException(NorrorelExceptionCode.ToRefactor, $"This type of NavigationItem for '{itemBase.Token.TokenTranslatedValue}' is not valid here: {itemBase.GetType()}");
        }
    }

    public string ReadUserSettingsFromControl()
    {
        // Captures the control's state into a settings object and serializes it to JSON.
        NorrorelNavigationControlSettings navigationControlSettings = new NorrorelNavigationControlSettings(this);
        string serializedNavigationControlSettings = navigationControlSettings.ToJson();
        return serializedNavigationControlSettings;
    }

    public void ApplyUserSettingsToControl(string serializedSettings)
    {
        // A null or empty string leaves the control unchanged.
        if (!string.IsNullOrEmpty(serializedSettings))
        {
            NorrorelNavigationControlSettings navigationControlSettings = serializedSettings.FromJson<NorrorelNavigationControlSettings>();
            navigationControlSettings.ApplySettings(this);
        }
    }

    public IControlUserSetting UserSettings
    {
        get => (IControlUserSetting)GetValue(UserSettingsProperty);
        set
        {
            if (Equals(UserSettings, value))
            {
                return;
            }

            SetValue(UserSettingsProperty, value);
            RaisePropertyChanged(nameof(UserSettings));
        }
    }
}
