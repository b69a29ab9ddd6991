/*
 * Menu item built from a translation token alone, passing a null image to the NorrorelMenuItem
 * constructor.
 */
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.Frontend.Classes.Menu
{
    public class NorrorelMenuSplitButtonLink : NorrorelMenuItem
    {
        public NorrorelMenuSplitButtonLink(NorrorelTranslateToken token) 
            : base(token, null)
        {

        }
    }
}
