/*
 * WPF view class for IngredientAnalysisProcessingView; its constructor does nothing but load the
 * paired XAML markup.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.BatchProcessingPerf.IngredientAnalysis;

/// <summary>
/// Interaction logic for IngredientAnalysisProcessingView.xaml
/// </summary>
public partial class IngredientAnalysisProcessingView : NorrorelUserControl
{
    public IngredientAnalysisProcessingView()
    {
        // Any use of named XAML elements must follow this call.
        InitializeComponent();
    }
}
