/*
 * Answers whether a production order's initialization phase can be treated as unchanged. It uses
 * client-side shared state from the pass-through object and a JSON argument that carries the order
 * id and the phase. It must run in a client context because the pass-through object is not
 * serialized.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.FunctionArguments.ProductionOrderProjects;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects
{
	[ExecutesSharedFunction(nameof(SharedFunction.ProductionOrderProjectVerifyProductionOrderInitializationPhase))]
	public class ProductionOrderProjectVerifyProductionOrderInitializationPhase : BestmixSharedFunctionExecutor<ProductionOrderProject>
	{
		public override Task<FunctionResponse> Execute(FunctionArgument args)
		{
			Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderProjectSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
			Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderProjectVerifyProductionOrderInitializationPhase requires ProductionOrderProjectSharedState");

			var sharedState = (ProductionOrderProjectSharedState)args.PassThroughObject;
			var verifyArgs = args.Json.FromJson<ProductionOrderProjectVerifyProductionOrderInitializationPhaseArg>()!;
			Ensure.NotNull(verifyArgs, "SharedFunction ProductionOrderProjectVerifyProductionOrderInitializationPhase requires ProductionOrderProjectVerifyProductionOrderInitializationPhaseArg");

			// True when the order is not in shared state at all, or when it is a main order whose
			// initialization phase is not dirty for the given phase. An order that exists but is
			// not main always yields false.
			var result = !sharedState.ProductionOrdersById.TryGetValue(verifyArgs.ProductionOrderId, out var productionOrder)
				|| (productionOrder.IsMain && !productionOrder.InitializationPhase.IsDirty(verifyArgs.InitializationPhase));
			return FunctionResponse.OkTask(result);
		}
	}
}
