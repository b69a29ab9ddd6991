/*
 * WPF view class for IngredientCustomerOverlayAnalysisProcessingView; the constructor only loads
 * the paired XAML markup and adds no logic.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.BatchProcessingPerf.IngredientOverlayAnalysis;

/// <summary>
/// Interaction logic for IngredientCustomerOverlayAnalysisProcessingView.xaml
/// </summary>
public partial class IngredientCustomerOverlayAnalysisProcessingView : NorrorelUserControl
{
    public IngredientCustomerOverlayAnalysisProcessingView()
    {
        // Named elements declared in the markup are null until this call has returned.
        InitializeComponent();
    }
}
