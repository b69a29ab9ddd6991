/*
 * Partial WPF view class in the MultiUserDataControl namespace, built on NorrorelUserControl with
 * only a constructor.
 */
using System.Windows;
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Common.MultiUserDataControl
{
    /// <summary>
    /// Interaction logic for MultiUserDataControlView.xaml
    /// </summary>
    public partial class MultiUserDataControlView : NorrorelUserControl
    {
        /// <summary>
        /// The implicit base constructor runs before this empty body.
        /// </summary>
        public MultiUserDataControlView()
        {
        }
    }
}
