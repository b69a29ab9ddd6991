using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.BatchProcessing.FormulasEquationExecution;

/// <summary>
/// Interaction logic for FormulasEquationProcessingView.xaml
/// </summary>
public partial class FormulasEquationProcessingView : NorrorelUserControl
{
    public FormulasEquationProcessingView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
