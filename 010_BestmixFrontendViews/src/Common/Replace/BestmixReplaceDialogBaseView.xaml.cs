/*
 * Partial code-behind for a dialog view in the Replace namespace, derived from
 * NorrorelUserControl.
 */
using System.Windows;
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Common.Replace
{
    /// <summary>
    /// Interaction logic for BestmixReplaceDialogBaseView.xaml
    /// </summary>
    public partial class BestmixReplaceDialogBaseView : NorrorelUserControl
    {
        /// <summary>
        /// Public and parameterless, so the view can be created from XAML.
        /// </summary>
        public BestmixReplaceDialogBaseView()
        {
        }
    }
}
