using System.Collections.Generic;
using System.ComponentModel;
using Norrorel.Framework.UserSettings.Controls;
using Caliburn.Micro;

namespace Norrorel.Framework.Frontend.Classes.Accordion;

/// <summary>
///     Navigation item holder for the navigation menu used when NorrorelShell.UsingCommonShellWindow is set to true
/// </summary>
public class NorrorelAccordionContext : PropertyChangedBase
{
    private NorrorelAccordionMenuItem _selectedItem;
    private NorrorelAccordionMenuItemCollection _items;
    private IControlUserSetting _userSettings;
    
    /// <summary>
    ///     The items shown in the navigation menu
    /// </summary>
    public NorrorelAccordionMenuItemCollection Items
    {
        get => _items;
        set
        {
            if (Equals(_items, value))
                return;

            _items = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Items)));
        }
    }

    //
    // =================================================
    /// <summary>
    ///     Reference that provides access to user-settings (as the open view states)
    /// </summary>
    public IControlUserSetting UserSettings
    {
        get => _userSettings;
        set
        {
            if (Equals(_userSettings, value))
                return;

            _userSettings = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(UserSettings)));
        }
    }

    //
    // =================================================
    /// <summary>
    ///     The item that is currently selected in the menu.
    /// </summary>
    public NorrorelAccordionMenuItem SelectedItem
    {
        get => _selectedItem;
        set
        {
            if (Equals(_selectedItem, value))
                return;

            // Selecting an item runs its command first, with a null parameter; a null item or an
            // item with no command only raises the notification.
            if (value is not null && value.Command is not null)
                value.Command.Execute(null);

            // The setter never stores value in _selectedItem, so the getter still returns the old
            // item; only SetSelectedItem changes the backing field.
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedItem)));
        }
    }

    //
    // =================================================
    /// <summary>
    ///     Default constructor
    /// </summary>
    public NorrorelAccordionContext()
    {
        // Items starts as an empty collection, so AddItems can be called right after construction.
        Items = new();
    }

    //
    // =================================================
    /// <summary>
    ///     Encapsulation for the AddRange method of <see cref="Items" />
    /// </summary>
    public void AddItems(IEnumerable<NorrorelAccordionMenuItem> items)
    {
        Items.AddRange(items);
    }

    //
    // =================================================
    /// <summary>
    ///     Method that can be used by "item.Action" methods to select a specific tab.
    ///     <para>
    ///         Set the SelectedItem to null before calling this method in order to prevent "SelectedItem.ViewState" from
    ///         being set to STATE_VISIBLE. If not tab specified with the help of this method will be shown (being the
    ///         selected one)
    ///     </para>
    /// </summary>
    public void SetSelectedItem(NorrorelAccordionMenuItem item)
    {
        // This assigns the field directly and skips the setter, so the item's command does not
        // run.
        _selectedItem = item;
        NotifyOfPropertyChange(nameof(SelectedItem));
    }
}
