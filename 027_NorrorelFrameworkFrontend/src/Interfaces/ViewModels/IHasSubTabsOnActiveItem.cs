/*
 * Exposes one read-only flag for the tab error state toggle.
 */
namespace Norrorel.Framework.Frontend.Interfaces.ViewModels;

public interface IHasSubTabsOnActiveItem
{
    bool TabErrorStateToogle { get; }
}
