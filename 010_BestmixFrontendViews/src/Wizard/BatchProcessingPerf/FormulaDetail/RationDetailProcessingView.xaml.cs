/*
 * WPF view class for RationDetailProcessingView; the constructor just loads the paired XAML
 * markup, adding no logic.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.BatchProcessingPerf.FormulaDetail;

/// <summary>
/// Interaction logic for RationDetailProcessingView.xaml
/// </summary>
public partial class RationDetailProcessingView : NorrorelUserControl
{
    public RationDetailProcessingView()
    {
        // Named XAML elements are null before this call.
        InitializeComponent();
    }
}
