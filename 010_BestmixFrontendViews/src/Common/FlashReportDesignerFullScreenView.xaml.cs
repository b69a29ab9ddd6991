/*
 * Code-behind for a NorrorelUserControl view declared in the Reporting namespace, which the
 * x:Class in its XAML must match.
 */
using System.Windows;
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Reporting
{
    /// <summary>
    /// Interaction logic for FlashReportDesignerFullScreenView.xaml
    /// </summary>
    public partial class FlashReportDesignerFullScreenView : NorrorelUserControl
    {
        /// <summary>
        /// Public parameterless constructor, so XAML can create the view.
        /// </summary>
        public FlashReportDesignerFullScreenView()
        {
        }
    }
}
