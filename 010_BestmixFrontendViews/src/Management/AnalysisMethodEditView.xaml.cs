using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management;

/// <summary>
/// Interaction logic for AnalysisMethodEditView.xaml
/// </summary>
public partial class AnalysisMethodEditView : NorrorelUserControl
{
    public AnalysisMethodEditView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
