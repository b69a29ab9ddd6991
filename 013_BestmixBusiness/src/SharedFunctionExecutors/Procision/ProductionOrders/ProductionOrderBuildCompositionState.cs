/*
 * Builds the composition state for a single production order. It delegates to
 * ProcisionCompositionStateHelper with the shared state taken from the pass-through object, and it
 * returns an empty success response. Unlike its sibling executors, it expects the concrete
 * ProductionOrderSharedState type.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;

[ExecutesSharedFunction(nameof(ProductionOrderBuildCompositionState), false)]
public class ProductionOrderBuildCompositionState : BestmixSharedFunctionExecutor<ProductionOrder>
{
	public override async Task<FunctionResponse> Execute(FunctionArgument args)
	{
		Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
		Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderBuildCompositionState requires ProductionOrderSharedState");
		// The cast throws InvalidCastException if the pass-through object is a different type.
		ProductionOrderSharedState sharedState = (ProductionOrderSharedState)(object)args.PassThroughObject;

		ProcisionCompositionStateHelper procisionCompositionStateHelper = new(BusinessServices, sharedState);
		// The helper accepts a list of ids. Here it receives a one-element list holding the
		// entity's id.
		await procisionCompositionStateHelper.BuildCompositionState(new List<int> { Entity.Id });

		return FunctionResponse.Ok();
	}
}
