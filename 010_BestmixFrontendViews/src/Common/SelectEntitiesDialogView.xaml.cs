/*
 * Code-behind for a dialog view deriving from NorrorelUserControl, adding only a constructor.
 */
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Common
{
    /// <summary>
    /// Interaction logic for SelectEntitiesDialogView.xaml
    /// </summary>
    public partial class SelectEntitiesDialogView : NorrorelUserControl
    {
        /// <summary>
        /// Public and parameterless, so XAML can create it.
        /// </summary>
        public SelectEntitiesDialogView()
        {
        }
    }
}
