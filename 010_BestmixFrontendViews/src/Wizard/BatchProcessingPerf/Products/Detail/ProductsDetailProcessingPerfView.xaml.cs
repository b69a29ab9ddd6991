/*
 * WPF view class for ProductsDetailProcessingPerfView; the constructor only loads the paired XAML
 * markup, adding no logic.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.BatchProcessingPerf.Products.Detail;

/// <summary>
/// Interaction logic for ProductsDetailProcessingPerfView.xaml
/// </summary>
public partial class ProductsDetailProcessingPerfView : NorrorelUserControl
{
    public ProductsDetailProcessingPerfView()
    {
        // Named XAML elements are unset before this call completes.
        InitializeComponent();
    }
}
