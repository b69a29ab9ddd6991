using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Formulas;

/// <summary>
/// Interaction logic for FormulaGeneralView.xaml
/// </summary>
public partial class FormulaGeneralView : NorrorelUserControl
{
    public FormulaGeneralView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
