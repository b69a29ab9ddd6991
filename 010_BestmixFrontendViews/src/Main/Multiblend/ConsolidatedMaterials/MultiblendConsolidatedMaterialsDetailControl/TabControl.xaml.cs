using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Multiblend.ConsolidatedMaterials.MultiblendConsolidatedMaterialsDetailControl;

public partial class TabControl : NorrorelGroupBox
{
}
