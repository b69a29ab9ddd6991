/*
 * Hands out an IFlyout, which can then be closed.
 */
namespace Norrorel.Framework.Frontend.Classes.Menu;

public interface IFlyoutProvider
{
    IFlyout GetFlyout();
}
