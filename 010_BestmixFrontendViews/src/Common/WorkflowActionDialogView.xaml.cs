/*
 * Code-behind half of a partial dialog view deriving from NorrorelUserControl, declaring nothing
 * but a constructor.
 */
using System.Windows;
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;
using Bestmix.Frontend.ViewModels.Common;

namespace Bestmix.Frontend.Views.Common
{
    /// <summary>
    /// Interaction logic for WorkflowActionDialogView.xaml
    /// </summary>
    public partial class WorkflowActionDialogView : NorrorelUserControl
    {
        /// <summary>
        /// Public and parameterless, so XAML can create it; the base constructor runs first.
        /// </summary>
        public WorkflowActionDialogView()
        {
        }
    }
}
