/*
 * Code-behind that only loads this dialog control's XAML markup; no other code runs here.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Dialogs;

/// <summary>
/// Interaction logic for FormulaMessagesDialogView.xaml
/// </summary>
public partial class FormulaMessagesDialogView : NorrorelUserControl
{
    public FormulaMessagesDialogView()
    {
        InitializeComponent();
    }
}
