using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Multiblend.ExternalConstraints;

public partial class MultiblendExternalSumDetailPerRecipeControlView : NorrorelUserControl
{
}
