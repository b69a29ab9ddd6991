/*
 * Partial WPF view class over NorrorelUserControl, with no members of its own beyond a
 * constructor.
 */
using System.Windows;
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Common
{
    /// <summary>
    /// Interaction logic for LabelDesignerFullScreenView.xaml
    /// </summary>
    public partial class LabelDesignerFullScreenView : NorrorelUserControl
    {
        /// <summary>
        /// Public and parameterless, so the view can be created from XAML.
        /// </summary>
        public LabelDesignerFullScreenView()
        {
        }
    }
}
