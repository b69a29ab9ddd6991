/*
 * Keeps track of the tabs hosted by one Caliburn conductor and of tabs popped out of it, so that
 * opening the same domain entity twice brings back its existing tab instead of adding another.
 * OpenTab records each tab opened with a domain type in _concurrentTabs by type, id and view mode.
 * Those records, and the popped-out entries, are removed only in TabWasClosed, and only once the
 * view model reports IsClosed. After opening and after that cleanup, the manager recomputes
 * AreDetailScreensOpen and raises DetailScreensStateChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.Builders;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Tracking;
using Caliburn.Micro;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.Frontend.Classes;

public class TabManager : ITabManager, INotifyPropertyChanged
{
    private readonly Conductor<IScreen>.Collection.OneActive _conductor;
    private readonly IWaitCursor _waitCursor;
    /// <summary>
    /// One entry per tab opened with a domain type. Several entries can share id int.MinValue,
    /// because OpenTab always adds a new entry for that id.
    /// </summary>
    private readonly List<TabIdentifier> _concurrentTabs;
    private bool _areDetailScreensOpen;
    /// <summary>
    /// Filled by PopOut and emptied by PopIn or TabWasClosed. While it holds any entry,
    /// UpdateAreDetailScreensOpen reports detail screens as open.
    /// </summary>
    private readonly List<INorrorelViewModel> _poppedOutTabs = [];

    public IList<IScreen> Tabs => _conductor.Items;
    public IList<INorrorelViewModel> PoppedOutTabs => _poppedOutTabs;
    public bool AreDetailScreensOpen
    {
        get => _areDetailScreensOpen;
        set
        {
            // Skips PropertyChanged when the value is unchanged. DetailScreensStateChanged is
            // still raised on every update, because UpdateAreDetailScreensOpen raises it
            // separately.
            if (_areDetailScreensOpen == value)
            {
                return;
            }

            _areDetailScreensOpen = value; 
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(AreDetailScreensOpen)));
        }
    }

    public TabManager(Conductor<IScreen>.Collection.OneActive conductor, IWaitCursor waitCursor)
    {
        _conductor = conductor;
        _waitCursor = waitCursor;
        _concurrentTabs = new List<TabIdentifier>();
    }

    public INorrorelViewModel GetEditTab<T>(int id) where T : IDomainObject
    {
        return GetEditTab(typeof(T), id);
    }

    public INorrorelViewModel? GetEditTab(Type type, int id)
    {
        // Matches on the Name of the domain type and on the id only, not on view mode, so it
        // returns whichever matching tab was registered first. It returns null when no tab
        // matches.
        return _concurrentTabs.FirstOrDefault(x => x.DomainType.Name == type.Name && x.Id == id)?.ViewModel;
    }

    public INorrorelViewModel? GetPoppedOutTab<T>(int id) where T : IDomainObject
    {
        return GetPoppedOutTab(typeof(T), id);
    }

    public INorrorelViewModel? GetPoppedOutTab(Type type, int id)
    {
        // Only view models that implement IManagesEntity are considered. The entity's runtime type
        // must equal the given type exactly, and an entity that does not implement IHasId gives a
        // null id, which never matches.
        return _poppedOutTabs.OfType<IManagesEntity>().FirstOrDefault(x => x.Entity?.GetType() == type && (x.Entity as IHasId)?.Id == id) as INorrorelViewModel;
    }

    /// <summary>
    /// Static, so every TabManager shares it. It must be assigned before ActivatePoppedOutTab is
    /// called.
    /// </summary>
    public static Func<INorrorelViewModel, Task>? ActivatePoppedOutTabWindow { get; set; }

    public Task ActivatePoppedOutTab(INorrorelViewModel vm)
    {
        return ActivatePoppedOutTabWindow!(vm);
    }

    public async Task OpenTab(INorrorelViewModel vm, NorrorelDomainType? type = null, int id = int.MinValue)
    {
        // True only for an IEditViewModel in view mode. Because view mode is part of the tab's
        // identity, the same entity can have a separate view tab and edit tab.
        bool isViewMode = vm is IEditViewModel { IsViewMode: true } ;

        using (_waitCursor.CreateWaitCursor())
        {
            using (new StopWatchTimer(vm.GetType().Name, NorrorelTrackCategory.VeryHigh, $"Open tab : {vm.DisplayName} (current open tabs : {_conductor.Items.Count})"))
            {
                // Only detail screens are shown in the BusyIndicator, not because it takes very long, but because the MasterScreen is clickable while loading. With Maindetail this is not the case.
                using (new BusyIndicator(_conductor as INorrorelViewModel)) // VeryHigh to keep loader shown a bit longer (to prevent layout size changes)
                {
                    // Without a type, the tab is activated but not recorded, so GetEditTab and
                    // WaitForClosingTabs never see it.
                    if (type != null)
                    {
                        if (!_concurrentTabs.Any(x =>
                                x.DomainType == type && x.Id == id && x.IsViewMode == isViewMode) ||
                            id == int.MinValue) // int.MinValue = template or edit/create new. For new only up to 1 tab, but when intiating tabs on startup we restore everything
                        {
                            _concurrentTabs.Add(new TabIdentifier(type, id, vm, isViewMode));
                            await _conductor.ActivateItemAsync(vm);
                        }
                        else
                        {
                            // Example: opening type X with id 5 in edit mode a second time
                            // activates the first view model. The newly passed vm is neither
                            // activated nor recorded.
                            await _conductor.ActivateItemAsync(_concurrentTabs.First(x =>
                                x.DomainType == type && x.Id == id && x.IsViewMode == isViewMode).ViewModel);
                        }
                    }
                    else
                    {
                        await _conductor.ActivateItemAsync(vm);
                    }
                }
                
            }
        }

        // Runs after the busy indicator and wait cursor are disposed, so the refresh and the
        // detail-screen state reflect the newly activated tab.
        _conductor.Refresh();
        UpdateAreDetailScreensOpen();
    }

    public async Task CloseTabWithForceCheck(INorrorelViewModel vm)
    {
        // Pinned tabs are ignored by every close path in this class, including CloseAllTabs and
        // CloseOtherTabs.
        if (vm.IsPinned)
        {
            return;
        }

        if (Keyboard.Modifiers == ModifierKeys.Shift) // shift+click = forceclose without check
        {
            // Removes the tab straight from the conductor's items without calling TryCloseAsync.
            _conductor.Items.Remove(vm);    
        }
        else
        {
            using (_waitCursor.CreateWaitCursor())
            {
                await vm.TryCloseAsync();
            }
        }
        
    }

    public async Task CloseTab(INorrorelViewModel vm)
    {
        if (vm.IsPinned)
        {
            return;
        }

        using (_waitCursor.CreateWaitCursor())
        {
            await vm.TryCloseAsync();
        }
    }

    public async Task TabWasClosed(INorrorelViewModel vm)
    {
        await Task.CompletedTask; // satisfy validity requirement
        
        // If closing was refused, the tab's records in _concurrentTabs and PoppedOutTabs stay in
        // place.
        if (!vm.IsClosed)
        {
            return;
        }

        // For a view model that was never recorded, FirstOrDefault yields null and Remove has no
        // effect.
        _concurrentTabs.Remove(_concurrentTabs.FirstOrDefault(x => x.ViewModel == vm));

        if (vm.IsPoppedOut && PoppedOutTabs.Contains(vm))
        {
            PoppedOutTabs.Remove(vm);
        }
        UpdateAreDetailScreensOpen();

        TabClosed?.Invoke(this, new (vm)); // MasterScreens listen to this event (note : when a tab inside a tabview is closed, the tabview is still alive). 
    }

    private IList<INorrorelViewModel>? GetAllTabsFromParentConductor(INorrorelViewModel vm)
    {
        // Only a parent that is a OneActive conductor yields tabs. Any other parent returns null,
        // and the CloseOtherTabs and CloseAllTabs(vm) calls then do nothing. ToList takes a copy
        // so that closing tabs does not change the list being looped over.
        if (vm is IChild { Parent: Conductor<IScreen>.Collection.OneActive conductor })
        {
            return conductor.Items.OfType<INorrorelViewModel>().ToList();
        }
        return null;
    }


    public async Task CloseOtherTabs(INorrorelViewModel vm)
    {
        IList<INorrorelViewModel>? tabs = GetAllTabsFromParentConductor(vm);

        if (tabs != null)
        {
            foreach (INorrorelViewModel item in tabs)
            {
                if (item != vm)
                {
                    await CloseTab(item);
                }
            }
        }
    }

    public async Task CloseAllTabs(INorrorelViewModel vm)
    {
        // A null vm falls back to closing every tab of this manager's own conductor.
        if (vm == null)
        {
            await CloseAllTabs();
        }
        else
        {
            IList<INorrorelViewModel>? tabs = GetAllTabsFromParentConductor(vm);

            if (tabs != null)
            {
                foreach (INorrorelViewModel item in tabs)
                {
                    await CloseTab(item);
                }
            }
        }
    }

    public async Task CloseAllTabs()
    {
        // Takes a copy, because a tab that closes leaves the conductor's items.
        foreach (var item in _conductor.Items.ToList())
        {
            await CloseTab(item as INorrorelViewModel);
        }
    }

    public async Task CloseAllPoppedOutTabs()
    {
        foreach (var item in _poppedOutTabs.ToList())
        {
            await CloseTab(item); // will remove from this.PoppedOutTabs
        }
    }

    public async Task CloseAll()
    {
        // Docked tabs are closed first and popped-out tabs after them.
        await CloseAllTabs();
        await CloseAllPoppedOutTabs();
        
    }

    public IList<NorrorelMenuItem> CreateDefaultTabButtons(INorrorelViewModel vm, ICommandBuilder commandbuilder)
    {
        NorrorelMenuItemCollection menuItems = new();

        // Only the Close command disables itself for a pinned tab. The other two commands have no
        // can-execute check, because CloseTab skips pinned tabs anyway.
        menuItems.Add(
            new NorrorelMenuButton(NorrorelTranslateToken.Tabmanager_CloseTab, NorrorelImage.Close, commandbuilder.CreateAsync(o => CloseTabWithForceCheck(vm), o => vm.IsPinned == false, Key.None, ModifierKeys.None, true),
                () => true));
        menuItems.Add(
            new NorrorelMenuButton(NorrorelTranslateToken.Tabmanager_CloseAllTabs, NorrorelImage.Close, commandbuilder.CreateAsync(o => CloseAllTabs(vm), null, Key.None, ModifierKeys.None, true),
                () => true));
        menuItems.Add(
            new NorrorelMenuButton(NorrorelTranslateToken.Tabmanager_CloseOtherTabs, NorrorelImage.Close, commandbuilder.CreateAsync(o => CloseOtherTabs(vm), null, Key.None, ModifierKeys.None, true),
                () => true));

        return menuItems;
    }

    public event Action? DetailScreensStateChanged;

    private void UpdateAreDetailScreensOpen()
    {
        // Any popped-out tab counts as an open detail screen, whether or not its IsDetailScreen is
        // set.
        if (PoppedOutTabs.IsNullOrEmpty() == false)
        {
            AreDetailScreensOpen = true;
            DetailScreensStateChanged?.Invoke();
        }
        else
        {
            foreach (IScreen vm in Tabs)
            {
                if (vm is INorrorelViewModel { IsDetailScreen: true })
                {
                    AreDetailScreensOpen = true;
                    DetailScreensStateChanged?.Invoke();
                    return;
                }
            }
            
            AreDetailScreensOpen = false;
            DetailScreensStateChanged?.Invoke();
        }
    }

    public Task TryCloseContainer()
    {
        return _conductor.TryCloseAsync();
    }

    public void UpdateConcurrentTab(INorrorelViewModel vm, int updatedId)
    {
        // Single throws when vm has no record or has more than one. Example: a tab opened with id
        // int.MinValue and then updated to 42 is afterwards found by GetEditTab(type, 42).
        TabIdentifier tabId = _concurrentTabs.Single(x => x.ViewModel == vm);
        tabId.Id = updatedId;
    }

    public bool IsEntityOpen<T>(int id) where T : IDomainObject
    {
        // find top-level open detail-screens
        if (GetEditTab(typeof(T), id) != null)
        {
            return true;
        }

        // find detail-screens open in detail-screens (sub-screens)  (example: edit a portfolio from interactions form a relation screen. Found in relation screen tabs)
        foreach (var item in ((_conductor.Parent as IHasTabManagers)!).TabManagers.SelectMany(x => x.Tabs))
        {
            if (item is IEditViewModel edit)
            {
                if (edit.DomainType.Name == typeof(T).Name && ((IHasId)edit.Entity).Id == id)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public async Task WaitForClosingTabs()
    {
        // Polls every 100 ms until no recorded tab reports IsClosing. Tabs opened without a domain
        // type are not waited for.
        while (_concurrentTabs.Any(x => x.ViewModel.IsClosing))
        {
            await Task.Delay(100);
        }
    }

    public event EventHandler<TabClosedEventArgs>? TabClosed;

    public void PopOut(INorrorelViewModel vm)
    {
        // Adding is idempotent, so popping out a tab twice keeps a single entry.
        if (PoppedOutTabs.Contains(vm) == false)
        {
            PoppedOutTabs.Add(vm);
        }
    }

    public void PopIn(INorrorelViewModel vm)
    {
        // Removing a tab that is not popped out does nothing.
        if (PoppedOutTabs.Contains(vm))
        {
            PoppedOutTabs.Remove(vm);
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
    {
        PropertyChanged?.Invoke(this, eventArgs);
    }

    /// <summary>
    /// The id is mutable so that UpdateConcurrentTab can re-key an existing tab. Identity still
    /// relies on the reference to the view model.
    /// </summary>
    private class TabIdentifier
    {
        public NorrorelDomainType DomainType { get; set; }
        public int Id { get; set; }
        public INorrorelViewModel ViewModel { get; set; }
        public bool IsViewMode { get; set; }

        public TabIdentifier(NorrorelDomainType domainType, int id, INorrorelViewModel viewModel, bool isViewMode)
        {
            DomainType = domainType;
            Id = id;
            ViewModel = viewModel;
            IsViewMode = isViewMode;
        }
    }
}
