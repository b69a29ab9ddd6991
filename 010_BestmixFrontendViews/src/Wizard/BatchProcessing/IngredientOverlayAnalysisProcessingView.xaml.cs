/*
 * WPF view class for IngredientOverlayAnalysisProcessingView; its constructor does nothing beyond
 * loading the paired XAML markup.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.BatchProcessing;

/// <summary>
/// Interaction logic for IngredientOverlayAnalysisProcessingView.xaml
/// </summary>
public partial class IngredientOverlayAnalysisProcessingView : NorrorelUserControl
{
    public IngredientOverlayAnalysisProcessingView()
    {
        // Named elements declared in the markup exist only after this returns.
        InitializeComponent();
    }
}
