/*
 * WPF view class for IngredientSiteOverlayAnalysisProcessingView, a NorrorelUserControl whose
 * constructor only loads its paired XAML markup.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.BatchProcessingPerf.IngredientOverlayAnalysis;

/// <summary>
/// Interaction logic for IngredientSiteOverlayAnalysisProcessingView.xaml
/// </summary>
public partial class IngredientSiteOverlayAnalysisProcessingView : NorrorelUserControl
{
    public IngredientSiteOverlayAnalysisProcessingView()
    {
        // Any code using named XAML elements has to come after this call.
        InitializeComponent();
    }
}
