/*
 * Code-behind for a NorrorelUserControl view that declares only a constructor; its layout lives in
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;
using Bestmix.Frontend.ViewModels.Common;

namespace Bestmix.Frontend.Views.Common
{
    /// <summary>
    /// Interaction logic for SupplierConnectorView.xaml
    /// </summary>
    public partial class SupplierConnectorView : NorrorelUserControl
    {
        /// <summary>
        /// Only the base constructor's work runs before this body.
        /// </summary>
        public SupplierConnectorView()
        {
        }
    }
}
