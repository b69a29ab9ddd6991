/*
 * WPF view class for RationChangeNutrientConstraintsProcessingView; its constructor does nothing
 * except load the paired XAML markup.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.BatchProcessingPerf.FormulaNutrientConstraints;

/// <summary>
/// Interaction logic for RationChangeNutrientConstraintsProcessingView.xaml
/// </summary>
public partial class RationChangeNutrientConstraintsProcessingView : NorrorelUserControl
{
    public RationChangeNutrientConstraintsProcessingView()
    {
        // Named elements declared in the markup stay null until this call has returned.
        InitializeComponent();
    }
}
