/*
 * Partial WPF view in the TableParameter namespace, built on NorrorelUserControl with only a
 * constructor.
 */
using System.Windows;
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Common.TableParameter
{
    /// <summary>
    /// Interaction logic for TableEditDialogView.xaml
    /// </summary>
    public partial class TableEditDialogView : NorrorelUserControl
    {
        /// <summary>
        /// Public parameterless constructor used for XAML creation.
        /// </summary>
        public TableEditDialogView()
        {
        }
    }
}
