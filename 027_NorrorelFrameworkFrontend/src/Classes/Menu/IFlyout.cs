/*
 * A flyout whose only operation is Close, taking no arguments.
 */
namespace Norrorel.Framework.Frontend.Classes.Menu;

public interface IFlyout
{
    void Close();
}
