/*
 * Copies the product's parameter values onto the production order, overwriting values whose
 * parameter already exists and appending new ones after the order's highest sequence.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;

[ExecutesSharedFunction(nameof(SharedFunction.ProductionOrderApplyParameterValuesFromProduct))]
public sealed class ProductionOrderApplyParameterValuesFromProduct : BestmixSharedFunctionExecutor<ProductionOrder>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // An order without a product returns Ok unchanged.
        if (Entity.ProductId == 0)
        {
            return FunctionResponse.Ok();
        }

        Domain.DomainObjects.Formulas.Product product = await BusinessServices.DomainObjectCache.Cache<Domain.DomainObjects.Formulas.Product>(Entity.ProductId);
        // Each ParameterId must appear at most once on the order, because ToDictionary throws on a
        // duplicate key.
        Dictionary<int, ParameterValue> existingValuesByParameterId = Entity.ParameterValues.ToDictionary(x => x.ParameterId);
        // Example: existing sequences 3 and 8 give a next sequence of 9; no existing values give
        // 1.
        int nextSequence = (Entity.ParameterValues.Any() ? Entity.ParameterValues.Max(x => x.Sequence) : 0) + 1;

        foreach (ParameterValue productParameterValue in product.ParameterValues)
        {
            if (existingValuesByParameterId.TryGetValue(productParameterValue.ParameterId, out ParameterValue? existingValue))
            {
                // The existing sequence is saved and restored around OverwriteFrom, so an updated
                // value keeps its place in the order.
                int sequence = existingValue.Sequence;
                existingValue.OverwriteFrom(productParameterValue);
                existingValue.Sequence = sequence;
                continue;
            }

            // New values start with only ParameterId set, are filled from the product value, and
            // are then numbered consecutively.
            ParameterValue parameterValue = new ParameterValue { ParameterId = productParameterValue.ParameterId };
            parameterValue.OverwriteFrom(productParameterValue, false);
            parameterValue.Sequence = nextSequence++;
            Entity.ParameterValues.Add(parameterValue);
        }

        return FunctionResponse.Ok();
    }
}
