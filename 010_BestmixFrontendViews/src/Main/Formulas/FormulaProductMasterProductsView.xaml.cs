/*
 * Code-behind for FormulaProductMasterProductsView, a NorrorelUserControl whose only work is
 * loading its XAML markup.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Formulas;

/// <summary>
/// Interaction logic for FormulaProductMasterProductsView.xaml
/// </summary>
public partial class FormulaProductMasterProductsView : NorrorelUserControl
{
    public FormulaProductMasterProductsView()
    {
        // Creates the visual tree declared in markup.
        InitializeComponent();
    }
}
