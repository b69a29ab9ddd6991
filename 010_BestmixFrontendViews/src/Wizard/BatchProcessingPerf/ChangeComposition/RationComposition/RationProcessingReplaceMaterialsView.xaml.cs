/*
 * WPF view class for RationProcessingReplaceMaterialsView, a NorrorelUserControl whose constructor
 * only loads its paired XAML markup.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.BatchProcessingPerf.ChangeComposition.RationComposition;

/// <summary>
/// Interaction logic for RationProcessingReplaceMaterialsView.xaml
/// </summary>
public partial class RationProcessingReplaceMaterialsView : NorrorelUserControl
{
    public RationProcessingReplaceMaterialsView()
    {
        // Named elements declared in the markup stay null until this call returns.
        InitializeComponent();
    }
}
