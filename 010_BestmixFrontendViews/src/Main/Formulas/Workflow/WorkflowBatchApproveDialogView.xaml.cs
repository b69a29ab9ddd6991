/*
 * Code-behind for WorkflowBatchApproveDialogView, a NorrorelUserControl that adds nothing beyond
 * loading its markup.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Formulas.Workflow;

/// <summary>
/// Interaction logic for WorkflowBatchApproveDialogView.xaml
/// </summary>
public partial class WorkflowBatchApproveDialogView : NorrorelUserControl
{
    public WorkflowBatchApproveDialogView()
    {
        // Creates the elements declared in the XAML.
        InitializeComponent();
    }
}
