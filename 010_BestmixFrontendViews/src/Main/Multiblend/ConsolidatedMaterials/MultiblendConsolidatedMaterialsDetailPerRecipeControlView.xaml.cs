using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Multiblend.ConsolidatedMaterials;

public partial class MultiblendConsolidatedMaterialsDetailPerRecipeControlView : NorrorelUserControl
{
}
