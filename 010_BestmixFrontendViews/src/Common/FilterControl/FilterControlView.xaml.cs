/*
 * Partial code-behind for a WPF view built on NorrorelUserControl, adding no members beyond its
 * constructor.
 */
using System.Windows;
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Common.FilterControl
{
    /// <summary>
    /// Interaction logic for FilterControlView.xaml
    /// </summary>
    public partial class FilterControlView : NorrorelUserControl
    {
        /// <summary>
        /// Only the implicit NorrorelUserControl constructor runs before this empty body.
        /// </summary>
        public FilterControlView()
        {
        }
    }
}
