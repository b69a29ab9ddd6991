using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.MaterialPriceLists;

public partial class ManageMultipleCustomerOverlayMaterialPricesView : NorrorelUserControl
{
}
