/*
 * Carries to event handlers the typed id of the consolidated material that became selected.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Business;

public class ProductionOrderSelectedConsolidatedMaterialChangedEventArgs(
	NorrorelTypedId materialTypedId
	)
: EventArgs
{
	public NorrorelTypedId MaterialTypedId { get; } = materialTypedId;
}
