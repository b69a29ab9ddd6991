/*
 * Code-behind for a XAML user control; the class holds no state and only loads its markup.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Formulas.ClaimControl;

/// <summary>
/// Interaction logic for FormulaClaimControlConsCompMaterialView.xaml
/// </summary>
public partial class FormulaClaimControlConsCompMaterialView : NorrorelUserControl
{
    public FormulaClaimControlConsCompMaterialView()
    {
        // Named elements become usable only after this call.
        InitializeComponent();
    }
}
