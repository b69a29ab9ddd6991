/*
 * Carries the name of the newly chosen composition value type to event handlers.
 */
namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Business;

public class ProductionOrderSnapshotCompositionValueTypedChangedEventArgs(string compositionValueTypeName) : EventArgs
{
	public string CompositionValueTypeName { get; } = compositionValueTypeName;
}
