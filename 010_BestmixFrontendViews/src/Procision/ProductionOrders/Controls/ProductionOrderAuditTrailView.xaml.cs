/*
 * NorrorelUserControl code-behind; its constructor does nothing but load the matching XAML.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Procision.ProductionOrders.Controls;

/// <summary>
/// Interaction logic for ProductionOrderAuditTrailView.xaml
/// </summary>
public partial class ProductionOrderAuditTrailView : NorrorelUserControl
{
    public ProductionOrderAuditTrailView()
    {
        // Generated from the markup file.
        InitializeComponent();
    }
}
