/*
 * WPF view class for ProductMasterDetailProcessingView, a NorrorelUserControl whose constructor
 * just loads its paired XAML markup.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.BatchProcessingPerf.ProductMasterDetail;

/// <summary>
/// Interaction logic for ProductMasterDetailProcessingView.xaml
/// </summary>
public partial class ProductMasterDetailProcessingView : NorrorelUserControl
{
    public ProductMasterDetailProcessingView()
    {
        // Named elements declared in the markup stay null until this call returns.
        InitializeComponent();
    }
}
