using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Multiblend.Materials.Consumption;

public partial class MultiblendMaterialsConsumptionDetailTransferControlView : NorrorelUserControl
{
}
