/*
 * Code-behind half of a partial WPF view class derived from NorrorelUserControl; its layout comes
 * from the matching XAML file.
 */
using System.Windows;
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;
using Bestmix.Domain;
using Bestmix.Frontend.ViewModels;
using Bestmix.Frontend.ViewModels.Common;

namespace Bestmix.Frontend.Views.Common
{
    /// <summary>
    /// Interaction logic for EditUserSettingsDialogView.xaml
    /// </summary>
    public partial class EditUserSettingsDialogView : NorrorelUserControl
    {
        /// <summary>
        /// Public and parameterless, so XAML and view-locating code can create the view.
        /// </summary>
        public EditUserSettingsDialogView()
        {
        }
    }
}
