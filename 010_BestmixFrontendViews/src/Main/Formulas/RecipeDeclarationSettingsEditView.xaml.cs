/*
 * Code-behind for RecipeDeclarationSettingsEditView; the constructor only builds the XAML-declared
 * content.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Formulas;

/// <summary>
/// Interaction logic for RecipeDeclarationSettingsEditView.xaml
/// </summary>
public partial class RecipeDeclarationSettingsEditView : NorrorelUserControl
{
    public RecipeDeclarationSettingsEditView()
    {
        // Loads the XAML; named elements exist only after it returns.
        InitializeComponent();
    }
}
