/*
 * Code-behind for IngredientEquationResultDialogView; the constructor only builds the
 * XAML-declared content.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Ingredients;

/// <summary>
/// Interaction logic for IngredientEquationResultDialogView.xaml
/// </summary>
public partial class IngredientEquationResultDialogView : NorrorelUserControl
{
    public IngredientEquationResultDialogView()
    {
        // Any later constructor code must follow this call.
        InitializeComponent();
    }
}
