using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.Copy.Formulas;

/// <summary>
/// Interaction logic for ChangeMultipleRecipesDialogView.xaml
/// </summary>
public partial class ChangeMultipleRecipesDialogView : NorrorelUserControl
{
    public ChangeMultipleRecipesDialogView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
