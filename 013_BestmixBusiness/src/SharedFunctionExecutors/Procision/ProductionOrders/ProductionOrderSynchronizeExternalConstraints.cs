/*
 * Refreshes the external constraints held in client-side shared state from the domain object
 * cache, replacing ExternalConstraintsById with a new dictionary keyed by constraint id.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.SharedFunctions;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;

[ExecutesSharedFunction(nameof(SharedFunction.ProductionOrderSynchronizeExternalConstraints))]
public class ProductionOrderSynchronizeExternalConstraints : BestmixSharedFunctionExecutor<ProductionOrder>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, $"{nameof(IProcisionSharedState)} needs to remain client side and {nameof(args.PassThroughObject)} is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(SharedFunction.ProductionOrderSynchronizeExternalConstraints)} requires {nameof(IProcisionSharedState)}");

        IProcisionSharedState sharedState = (IProcisionSharedState)args.PassThroughObject;
        var externalConstraints = await BusinessServices.DomainObjectCache.Cache<ExternalConstraint>(true);
        // The dictionary is replaced, not merged, so constraints no longer in the cache disappear
        // from the state; ToDictionary throws if two constraints share an id.
        sharedState.ExternalConstraintsById = externalConstraints.ToDictionary(x => x.Id);

        return FunctionResponse.Ok();
    }
}
