/*
 * Hosts screens as flyout tabs in the order given. On activation the first tab is activated
 * synchronously, and a flyout provider is passed on to each tab that implements IFlyoutAware.
 */
using System.Linq;
using System.Threading;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Caliburn.Micro;

namespace Norrorel.Framework.Frontend.ViewModels.CommonControls;

public class TabbedFlyoutViewModel : ViewModelBase, IFlyoutAware
{
    public TabbedFlyoutViewModel(params IScreen[] tabViewModels)
    {
        Tabs = new NorrorelObservableCollection<IScreen>();
        Tabs.AddRange(tabViewModels);

        // The handler does its work synchronously and returns a completed task.
        Activated += (sender, e) => { OnActivated(sender, e); return Task.CompletedTask; };
    }

    public NorrorelObservableCollection<IScreen> Tabs { get; }


    public void SetFlyoutProvider(IFlyoutProvider flyoutProvider)
    {
        foreach (var flyoutAwareTab in Tabs.OfType<IFlyoutAware>())
        {
            flyoutAwareTab.SetFlyoutProvider(flyoutProvider);
        }
    }

    private void OnActivated(object sender, ActivationEventArgs e)
    {
        if (Tabs.Any())
        {
            // Waits for activation to finish; with no tabs, nothing is activated.
            AsyncHelpers.RunSync(() => ActivateItemAsync(Tabs[0], CancellationToken.None));
        }
    }
}
