namespace Bestmix.Frontend.Views.Main.Formulas.Swing;

using Norrorel.Framework.Frontend.WpfControls.Controls;

public partial class RecipeSwingNutrientTabView : NorrorelUserControl
{
}
