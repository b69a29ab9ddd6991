using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Formulas;

/// <summary>
/// Interaction logic for SelectDeclarationIngredientDialogView.xaml
/// </summary>
public partial class SelectDeclarationIngredientDialogView : NorrorelUserControl
{
    public SelectDeclarationIngredientDialogView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
