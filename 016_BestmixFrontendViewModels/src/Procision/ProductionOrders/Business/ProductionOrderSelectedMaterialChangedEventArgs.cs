/*
 * Carries the selected material's typed id, the parent production order and node ids that locate
 * it, and its product master id to handlers.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Business;

public class ProductionOrderSelectedMaterialChangedEventArgs(
	NorrorelTypedId materialTypedId,
	int parentProductionOrderId,
	int parentNodeId,
	int productMasterId
	)
: EventArgs
{
	public NorrorelTypedId MaterialTypedId { get; } = materialTypedId;

	public int ParentProductionOrderId { get; } = parentProductionOrderId;

	public int ParentNodeId { get; } = parentNodeId;

	public int ProductMasterId { get; } = productMasterId;
}
