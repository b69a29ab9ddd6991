/*
 * WPF user control on NorrorelUserControl whose constructor just loads its XAML-defined content.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Procision.ProductionOrders.Controls.NutrientControl;

/// <summary>
/// Interaction logic for ProductionOrderNutrientControlLotCompositionView.xaml
/// </summary>
public partial class ProductionOrderNutrientControlLotCompositionView : NorrorelUserControl
{
    /// <summary>
    /// Public and parameterless so markup can instantiate it.
    /// </summary>
    public ProductionOrderNutrientControlLotCompositionView()
    {
        InitializeComponent();
    }
}
