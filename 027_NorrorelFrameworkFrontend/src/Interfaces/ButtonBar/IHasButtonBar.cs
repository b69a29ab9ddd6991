/*
 * Exposes the menu items a view model shows as its button bar.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes.Menu;

namespace Norrorel.Framework.Frontend.Interfaces.ButtonBar;

public interface IHasButtonBar : IHasButtonBarAutomationID
{
    NorrorelMenuItemCollection Buttons { get; }
}
