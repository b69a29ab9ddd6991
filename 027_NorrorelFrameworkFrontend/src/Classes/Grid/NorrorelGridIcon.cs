using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;

namespace Norrorel.Framework.Frontend.Classes.Grid
{
    public class NorrorelGridIcon
    {
        /// <summary>
        /// The token is translated once here and Tooltip holds the resulting string; a null token
        /// leaves Tooltip null.
        /// </summary>
        public NorrorelGridIcon(NorrorelImage image, NorrorelTranslateToken tooltip = null, IList<NorrorelMenuItem> conBestmixMenuItems = null)
        {
            Image = image;
            Tooltip = tooltip?.TokenTranslatedValue;
            ContextMenuItems = conBestmixMenuItems;
        }

        /// <summary>
        /// Tooltip holds the view model itself, which is why the property is typed as object.
        /// </summary>
        public NorrorelGridIcon(NorrorelImage image, INorrorelViewModel tooltip, IList<NorrorelMenuItem> conBestmixMenuItems = null)
        {
            Image = image;
            Tooltip = tooltip;
            ContextMenuItems = conBestmixMenuItems;
        }

        public NorrorelImage Image { get; set; }

        public object? Tooltip { get; set; }

        public IList<NorrorelMenuItem>? ContextMenuItems { get; set; }
    }
}
