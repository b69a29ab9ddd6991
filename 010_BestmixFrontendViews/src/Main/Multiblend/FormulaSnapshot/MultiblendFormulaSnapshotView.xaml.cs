using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Multiblend.FormulaSnapshot;

public partial class MultiblendFormulaSnapshotView : NorrorelUserControl
{
}
