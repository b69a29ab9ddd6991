/*
 * WPF view class for RecipeMaterialCostConstraintsProcessingView; its constructor does nothing but
 * load the matching XAML markup.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.BatchProcessingPerf.FormulaCostConstraints;

/// <summary>
/// Interaction logic for RecipeMaterialCostConstraintsProcessingView.xaml
/// </summary>
public partial class RecipeMaterialCostConstraintsProcessingView : NorrorelUserControl
{
    public RecipeMaterialCostConstraintsProcessingView()
    {
        // Any code that uses named markup elements must come after this call.
        InitializeComponent();
    }
}
