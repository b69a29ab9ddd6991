/*
 * Code-behind for a XAML user control that holds no logic of its own.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Formulas;

/// <summary>
/// Interaction logic for FormulaGhsView.xaml
/// </summary>
public partial class FormulaGhsView : NorrorelUserControl
{
    public FormulaGhsView()
    {
        // Builds the elements from the markup.
        InitializeComponent();
    }
}
