using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Formulas;

/// <summary>
/// Interaction logic for FormulaRemoveFrameworkDialogView.xaml
/// </summary>
public partial class FormulaRemoveFrameworkDialogView : NorrorelUserControl
{
    public FormulaRemoveFrameworkDialogView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
