/*
 * Empty menu item subclass that marks the divider between menu item groups.
 */
namespace Norrorel.Framework.Frontend.Classes.Menu
{
    public class NorrorelMenuSeparator : NorrorelMenuItem
    {
    }
}
