using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Multiblend.FormulaDetail;

public partial class MultiblendFormulaAnalysisControlView : NorrorelUserControl
{
}
