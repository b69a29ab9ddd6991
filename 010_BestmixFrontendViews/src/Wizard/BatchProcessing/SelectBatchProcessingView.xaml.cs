using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.BatchProcessing;

/// <summary>
/// Interaction logic for SelectBatchProcessingView.xaml
/// </summary>
public partial class SelectBatchProcessingView : NorrorelUserControl
{
    public SelectBatchProcessingView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
