namespace Bestmix.Frontend.Views.Main.Formulas.AllergenControl;

using Norrorel.Framework.Frontend.WpfControls.Controls;

public partial class FormulaAllergenControlConsCompAllergenView : NorrorelUserControl
{
}
