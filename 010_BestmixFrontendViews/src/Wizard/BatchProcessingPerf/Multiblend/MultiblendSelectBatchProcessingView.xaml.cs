using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.BatchProcessingPerf.Multiblend;

/// <summary>
/// Interaction logic for MultiblendSelectBatchProcessingView.xaml
/// </summary>
public partial class MultiblendSelectBatchProcessingView : NorrorelUserControl
{
    public MultiblendSelectBatchProcessingView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
