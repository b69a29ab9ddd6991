/*
 * WPF view class for RationProcessingChangeConsolidatedMaterialConstraintsView, derived from
 * NorrorelUserControl; its constructor only loads the paired XAML markup and adds no logic.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.BatchProcessingPerf.ChangeComposition.RationComposition;

/// <summary>
/// Interaction logic for RationProcessingChangeConsolidatedMaterialConstraintsView.xaml
/// </summary>
public partial class RationProcessingChangeConsolidatedMaterialConstraintsView : NorrorelUserControl
{
    public RationProcessingChangeConsolidatedMaterialConstraintsView()
    {
        // Named elements declared in the markup stay null until this call returns, so code using
        // them follows it.
        InitializeComponent();
    }
}
