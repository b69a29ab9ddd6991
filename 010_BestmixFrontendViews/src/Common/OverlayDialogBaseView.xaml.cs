/*
 * Partial code-behind for an overlay dialog view built on NorrorelUserControl, declaring nothing
 * but a constructor.
 */
using System.Windows;
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Common
{
    /// <summary>
    /// Interaction logic for OverlayDialogBaseView.xaml
    /// </summary>
    public partial class OverlayDialogBaseView : NorrorelUserControl
    {
        /// <summary>
        /// Only the base NorrorelUserControl constructor does work before this body.
        /// </summary>
        public OverlayDialogBaseView()
        {
        }
    }
}
