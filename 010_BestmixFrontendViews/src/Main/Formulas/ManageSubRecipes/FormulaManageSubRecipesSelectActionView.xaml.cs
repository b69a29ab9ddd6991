using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Formulas.ManageSubRecipes;

/// <summary>
/// Interaction logic for FormulaManageSubRecipesSelectActionView.xaml
/// </summary>
public partial class FormulaManageSubRecipesSelectActionView : NorrorelUserControl
{
    public FormulaManageSubRecipesSelectActionView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
