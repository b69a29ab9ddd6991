/*
 * NorrorelUserControl code-behind; the constructor just loads the markup-defined content and adds
 * nothing else.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Procision.ProductionOrderProjects.Nutrients;

/// <summary>
/// Interaction logic for ProductionOrderProjectNutrientsView.xaml
/// </summary>
public partial class ProductionOrderProjectNutrientsView : NorrorelUserControl
{
    public ProductionOrderProjectNutrientsView()
    {
        // Generated from the XAML file.
        InitializeComponent();
    }
}
