/*
 * WPF user control derived from NorrorelUserControl; its constructor merely loads the
 * markup-declared content.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Procision.ProductionOrders;

/// <summary>
/// Interaction logic for ProductionOrderOverviewView.xaml
/// </summary>
public partial class ProductionOrderOverviewView : NorrorelUserControl
{
    public ProductionOrderOverviewView()
    {
        // Skipping it leaves nothing on screen.
        InitializeComponent();
    }
}
