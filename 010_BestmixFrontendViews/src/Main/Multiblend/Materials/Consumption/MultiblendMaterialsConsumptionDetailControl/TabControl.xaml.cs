using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Multiblend.Materials.Consumption.MultiblendMaterialsConsumptionDetailControl;

public partial class TabControl : NorrorelGroupBox
{
}
