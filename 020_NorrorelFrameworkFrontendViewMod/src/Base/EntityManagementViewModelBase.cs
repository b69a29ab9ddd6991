/*
 * Base for a container of entity tabs that closes its children one at a time. After a tab closes,
 * it chooses the next tab to activate from a TabNavigationHistory. Each activation is recorded in
 * that history once the base switch finishes. When asked for the next item, the history receives a
 * predicate that discards screens that are closing or closed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Norrorel.Framework.Frontend.ViewModels.Base.Strategies;
using Caliburn.Micro;
using Norrorel.Framework.Frontend.Classes;

namespace Norrorel.Framework.Frontend.ViewModels.Base;

public abstract class EntityManagementViewModelBase : ViewModelBase
{
    protected readonly TabNavigationHistory NavigationHistory;

    protected EntityManagementViewModelBase()
    {
        NavigationHistory = new TabNavigationHistory(this);
        CloseStrategy = CloseChildrenStrategy.OneByOne;
    }

    public Task<bool> Close()
    {
        return CloseAllChildItems();
    }

    protected override IScreen DetermineNextItemToActivate(IList<IScreen> list, int lastIndex)
    {
        return NavigationHistory.DetermineNextItemToActivate(list, lastIndex, ShouldRemoveNavigationItem);
    }

    protected override async Task ChangeActiveItemAsync(IScreen newItem, bool closePrevious, CancellationToken cancellationToken)
    {
        await base.ChangeActiveItemAsync(newItem, closePrevious, cancellationToken);
        // Recorded only after the base switch completes, so the history holds the item that
        // actually became active.
        NavigationHistory.OnTabActivated(newItem);
    }

    private bool ShouldRemoveNavigationItem(IScreen navItem)
    {
        // Screens that are not ViewModelBase are never treated as removable.
        return navItem is ViewModelBase vmb && (vmb.IsClosing || vmb.IsClosed);
    }
}
