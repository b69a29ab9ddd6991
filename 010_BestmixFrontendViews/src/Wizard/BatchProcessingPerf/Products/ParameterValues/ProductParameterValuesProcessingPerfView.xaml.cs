/*
 * WPF view class for ProductParameterValuesProcessingPerfView, a NorrorelUserControl whose
 * constructor only loads its matching XAML markup.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.BatchProcessingPerf.Products.ParameterValues;

/// <summary>
/// Interaction logic for ProductParameterValuesProcessingPerfView.xaml
/// </summary>
public partial class ProductParameterValuesProcessingPerfView : NorrorelUserControl
{
    public ProductParameterValuesProcessingPerfView()
    {
        // Any code that touches named markup elements must come after this call.
        InitializeComponent();
    }
}
