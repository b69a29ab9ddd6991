using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.BatchProcessingPerf.Generic;

/// <summary>
/// Interaction logic for SaveConfigurationPerfView.xaml
/// </summary>
public partial class SaveConfigurationPerfView : NorrorelUserControl
{
    public SaveConfigurationPerfView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
