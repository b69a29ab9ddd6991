/*
 * Menu button size choices, numbered 0 to 3 from All.
 */
namespace Norrorel.Framework.Frontend.Classes.Menu;

public enum NorrorelMenuItemButtonSize
{
    All,
    Large,
    Small,
    SmallNoText,
}
