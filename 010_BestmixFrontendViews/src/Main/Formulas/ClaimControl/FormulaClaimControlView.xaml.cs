using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Formulas.ClaimControl;

/// <summary>
/// Interaction logic for FormulaClaimControlView.xaml
/// </summary>
public partial class FormulaClaimControlView : NorrorelUserControl
{
    public FormulaClaimControlView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
