/*
 * Partial code-behind class deriving from NorrorelUserControl, with no logic of its own.
 */
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Norrorel.Framework.Frontend.Views.CommonControls
{
    public partial class FolderNavigationView : NorrorelUserControl
    {
        public FolderNavigationView()
        {
        }
    }
}
