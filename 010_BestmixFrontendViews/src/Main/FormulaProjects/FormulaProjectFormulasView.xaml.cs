/*
 * Code-behind for a user control whose layout lives entirely in its XAML file.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.FormulaProjects;

/// <summary>
/// Interaction logic for FormulaProjectFormulasView.xaml
/// </summary>
public partial class FormulaProjectFormulasView : NorrorelUserControl
{
    public FormulaProjectFormulasView()
    {
        // Creates the elements and wires the named fields.
        InitializeComponent();
    }
}
