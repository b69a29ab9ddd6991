/*
 * Code-behind for the dialog's content control. Its constructor does nothing but load the dialog's
 * XAML markup.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Dialogs;

/// <summary>
/// Interaction logic for FormulaInfeasibleConstraintsDialogView.xaml
/// </summary>
public partial class FormulaInfeasibleConstraintsDialogView : NorrorelUserControl
{
    public FormulaInfeasibleConstraintsDialogView()
    {
        InitializeComponent();
    }
}
