using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Formulas;

/// <summary>
/// Interaction logic for FormulaCompositionView.xaml
/// </summary>
public partial class FormulaCompositionView : NorrorelUserControl
{
    public FormulaCompositionView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
