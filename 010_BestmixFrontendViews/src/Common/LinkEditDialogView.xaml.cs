/*
 * Partial code-behind for a dialog-style view deriving from NorrorelUserControl, declaring only a
 * constructor.
 */
using System.Windows;
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Common
{
    /// <summary>
    /// Interaction logic for LinkEditDialogView.xaml
    /// </summary>
    public partial class LinkEditDialogView : NorrorelUserControl
    {
        /// <summary>
        /// Public parameterless constructor used when the view is instantiated.
        /// </summary>
        public LinkEditDialogView()
        {
        }
    }
}
