/*
 * A menu link item built from a translate token alone, with no image.
 */
namespace Norrorel.Framework.Frontend.Classes.Menu
{
    using NorrorelEnums;

    public class NorrorelMenuButtonLink : NorrorelMenuItem
    {
        public NorrorelMenuButtonLink(NorrorelTranslateToken token)
            : base(token, null)
        {
        }
    }
}
