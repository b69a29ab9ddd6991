using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Formulas.Workflow;

/// <summary>
/// Interaction logic for WorkflowVisualizationView.xaml
/// </summary>
public partial class WorkflowVisualizationView : NorrorelUserControl
{
    public WorkflowVisualizationView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
