using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Dialogs;

/// <summary>
/// Interaction logic for FormulaInfeasibleDialogView.xaml
/// </summary>
public partial class FormulaInfeasibleDialogView : NorrorelUserControl
{
    public FormulaInfeasibleDialogView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
