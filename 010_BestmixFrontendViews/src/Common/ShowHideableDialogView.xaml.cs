/*
 * Partial code-behind for a dialog view deriving from NorrorelUserControl.
 */
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Common
{
    /// <summary>
    /// Interaction logic for ShowHideableDialogView.xaml
    /// </summary>
    public partial class ShowHideableDialogView : NorrorelUserControl
    {
        /// <summary>
        /// Public and parameterless, for XAML creation.
        /// </summary>
        public ShowHideableDialogView()
        {
        }
    }
}
