/*
 * NorrorelUserControl subclass with no code besides a constructor that loads its XAML.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Procision.ProductionOrders.Controls.NutrientControl;

/// <summary>
/// Interaction logic for ProductionOrderNutrientControlConsolidatedAnalysisView.xaml
/// </summary>
public partial class ProductionOrderNutrientControlConsolidatedAnalysisView : NorrorelUserControl
{
    /// <summary>
    /// Parameterless, so markup can create the control directly.
    /// </summary>
    public ProductionOrderNutrientControlConsolidatedAnalysisView()
    {
        InitializeComponent();
    }
}
