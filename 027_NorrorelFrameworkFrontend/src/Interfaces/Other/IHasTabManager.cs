/*
 * Exposes a single tab manager; IHasTabManagers holds several.
 */
namespace Norrorel.Framework.Frontend.Interfaces.Other;

public interface IHasTabManager
{
    ITabManager TabManager { get; }
}
