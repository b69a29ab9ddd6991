/*
 * Code-behind for RecipeDeclarationView, a NorrorelUserControl adding no members beyond its
 * constructor.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Formulas;

/// <summary>
/// Interaction logic for RecipeDeclarationView.xaml
/// </summary>
public partial class RecipeDeclarationView : NorrorelUserControl
{
    public RecipeDeclarationView()
    {
        // Generated from the XAML; builds the element tree.
        InitializeComponent();
    }
}
