/*
 * Code-behind whose constructor builds the control's XAML-defined content through
 * InitializeComponent.
 */
namespace Bestmix.Frontend.Views.Main.Formulas.Swing;

using Norrorel.Framework.Frontend.WpfControls.Controls;

public partial class RecipeSwingExternalMaterialTabView : NorrorelUserControl
{
    public RecipeSwingExternalMaterialTabView()
    {
        this.InitializeComponent();
    }
}
