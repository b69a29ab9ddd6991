using Norrorel.Framework.Attributes;
using Bestmix.Domain.DomainObjects.Procision;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders
{
	/// <summary>
	/// Registers the executor for this shared function name with no members of its own, so it
	/// relies on the base class behaviour.
	/// </summary>
	[ExecutesSharedFunction("ProductionOrderInitializeLinkedProductForInclude")]
	public class ProductionOrderInitializeLinkedProductForInclude : BestmixSharedFunctionExecutor<ProductionOrder>
	{
	}
}
