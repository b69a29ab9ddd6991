/*
 * Code-behind with no state of its own; its content comes only from the XAML markup.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.FormulaProjects;

/// <summary>
/// Interaction logic for FormulaProjectNutrientsView.xaml
/// </summary>
public partial class FormulaProjectNutrientsView : NorrorelUserControl
{
    public FormulaProjectNutrientsView()
    {
        // Loads the paired markup into this instance.
        InitializeComponent();
    }
}
