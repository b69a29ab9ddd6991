using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;

namespace Norrorel.Framework.Frontend.Classes;

/// <summary>
/// Keeps most-recently-activated tabs first so that closing the active tab returns to the one used
/// before it, rather than to a neighbour by position.
/// </summary>
public class TabNavigationHistory
{
    private readonly Conductor<IScreen>.Collection.OneActive _conductor;
    private readonly LinkedList<IScreen> _navigationHistory;


    public TabNavigationHistory(Conductor<IScreen>.Collection.OneActive conductor)
    {
        _conductor = conductor;
        _navigationHistory = new LinkedList<IScreen>();
    }
    
    public void OnTabActivated(IScreen screen)
    {
        // Drops screens that have left the conductor before recording the new one, so the history
        // never grows with closed tabs.
        CleanUpNavigationHistory();
        
        if (_conductor.Items.Contains(screen) == false)
        {
            // Not our responsibility (see usage)
            return;
        }

        if (_navigationHistory.Contains(screen))
        {
            _navigationHistory.Remove(screen);
        }

        _navigationHistory.AddFirst(screen);
    }

    /// <summary>
    /// Find the screen to activate when the currently active screen is closed.
    /// </summary>
    /// <remarks>
    /// The screen following the currently active screen in the navigation
    /// history is always preferred.
    /// </remarks>
    public IScreen? DetermineNextItemToActivate(IList<IScreen> list, int lastIndex, Func<IScreen, bool> shouldRemoveNavItem)
    {
        // Only valid for this history's own conductor; any other list throws.
        if (_conductor.Items != list)
        {
            throw new InvalidOperationException();
        }

        if (list.Count == 0 || lastIndex < 0)
        {
            return null;
        }

        // If I'm the one being closed, clean up the navigation history so that
        // next tab to activate is determined by the order in the history.
        var items = _navigationHistory.Where(navItem => !list.Contains(navItem) || shouldRemoveNavItem(navItem)).ToList();

        var fallbackItem = list[lastIndex];
        items.Add(fallbackItem);
        items.ForEach(item => _navigationHistory.Remove(item));
        
        return _navigationHistory.FirstOrDefault();
    }

    private void CleanUpNavigationHistory()
    {
        var screensToRemove = _navigationHistory.ToList().Where(screen => _conductor.Items.Contains(screen) == false);
        foreach (var screen in screensToRemove)
        {
            _navigationHistory.Remove(screen);
        }
    }
}
