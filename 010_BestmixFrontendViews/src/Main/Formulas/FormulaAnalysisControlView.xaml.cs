/*
 * Code-behind for a XAML user control; all of its layout lives in the markup.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Formulas;

/// <summary>
/// Interaction logic for FormulaAnalysisControlView.xaml
/// </summary>
public partial class FormulaAnalysisControlView : NorrorelUserControl
{
    public FormulaAnalysisControlView()
    {
        // Loads the paired XAML and creates its elements.
        InitializeComponent();
    }
}
