/*
 * WPF view class for LotAnalysisProcessingPerfView; its constructor does nothing except load the
 * matching XAML markup.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.BatchProcessingPerf.LotAnalysis;

/// <summary>
/// Interaction logic for LotAnalysisProcessingPerfView.xaml
/// </summary>
public partial class LotAnalysisProcessingPerfView : NorrorelUserControl
{
    public LotAnalysisProcessingPerfView()
    {
        // Named elements from the markup exist only after this returns.
        InitializeComponent();
    }
}
