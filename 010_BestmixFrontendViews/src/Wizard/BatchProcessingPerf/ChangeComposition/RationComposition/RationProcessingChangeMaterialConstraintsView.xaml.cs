/*
 * WPF view class for RationProcessingChangeMaterialConstraintsView, a NorrorelUserControl whose
 * constructor just loads its paired XAML markup.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.BatchProcessingPerf.ChangeComposition.RationComposition;

/// <summary>
/// Interaction logic for RationProcessingChangeMaterialConstraintsView.xaml
/// </summary>
public partial class RationProcessingChangeMaterialConstraintsView : NorrorelUserControl
{
    public RationProcessingChangeMaterialConstraintsView()
    {
        // Named elements declared in the markup exist only after this call has returned.
        InitializeComponent();
    }
}
