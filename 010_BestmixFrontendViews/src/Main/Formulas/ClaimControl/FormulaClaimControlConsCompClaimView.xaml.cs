/*
 * Code-behind for a user control whose content and bindings are all declared in its XAML markup.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Formulas.ClaimControl;

/// <summary>
/// Interaction logic for FormulaClaimControlConsCompClaimView.xaml
/// </summary>
public partial class FormulaClaimControlConsCompClaimView : NorrorelUserControl
{
    public FormulaClaimControlConsCompClaimView()
    {
        // Loads the paired XAML into this control.
        InitializeComponent();
    }
}
