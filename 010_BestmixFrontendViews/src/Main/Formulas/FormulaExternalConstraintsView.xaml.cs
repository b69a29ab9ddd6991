/*
 * Code-behind for a user control whose whole content is declared in its XAML markup.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Formulas;

/// <summary>
/// Interaction logic for FormulaExternalConstraintsView.xaml
/// </summary>
public partial class FormulaExternalConstraintsView : NorrorelUserControl
{
    public FormulaExternalConstraintsView()
    {
        // Loads the paired XAML and sets named fields.
        InitializeComponent();
    }
}
