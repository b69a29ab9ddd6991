/*
 * WPF view class for CoefficientSetProcessingView, a NorrorelUserControl whose constructor only
 * loads its paired XAML markup.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.BatchProcessingPerf.CoefficientSet;

/// <summary>
/// Interaction logic for CoefficientSetProcessingView.xaml
/// </summary>
public partial class CoefficientSetProcessingView : NorrorelUserControl
{
    public CoefficientSetProcessingView()
    {
        // Named XAML elements stay null until this returns.
        InitializeComponent();
    }
}
