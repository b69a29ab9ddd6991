/*
 * Declares a view based on NorrorelUserControl whose empty constructor adds no logic of its own.
 */
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Procision.ProductionOrders;

public partial class ProductionOrderCreateDialogView : NorrorelUserControl
{
	public ProductionOrderCreateDialogView()
	{
	}
}
