/*
 * Code-behind for a user control whose content comes entirely from its XAML file.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Formulas;

/// <summary>
/// Interaction logic for FormulaLoadingSheetView.xaml
/// </summary>
public partial class FormulaLoadingSheetView : NorrorelUserControl
{
    public FormulaLoadingSheetView()
    {
        // Generated method that builds the declared elements.
        InitializeComponent();
    }
}
