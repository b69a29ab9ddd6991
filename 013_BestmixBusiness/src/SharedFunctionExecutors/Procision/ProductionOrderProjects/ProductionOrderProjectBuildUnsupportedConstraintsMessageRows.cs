/*
 * Builds message rows for product constraints that could not be applied, pairing each production
 * order from the client-side shared state with the error text of its result. The pass-through
 * shared state and the JSON argument are both required. Each result in the argument becomes one
 * row, in the same order, and its error string is used as is, without any translation.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.FunctionArguments.ProductionOrderProjects;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects;

[ExecutesSharedFunction(nameof(SharedFunction.ProductionOrderProjectBuildUnsupportedConstraintsMessageRows))]
public class ProductionOrderProjectBuildUnsupportedConstraintsMessageRows : BestmixSharedFunctionExecutor<ProductionOrderProject>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The pass-through object does not cross the wire, so this only works where the shared
        // state is held on the client.
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderProjectSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(SharedFunction.ProductionOrderProjectBuildUnsupportedConstraintsMessageRows)} requires {nameof(ProductionOrderProjectSharedState)}");
        var sharedState = (ProductionOrderProjectSharedState)args.PassThroughObject;

        var argFromJson = args.Json.FromJson<ProductionOrderProjectBuildUnsupportedConstraintsMessageRowsArg>();

        Ensure.NotNull(argFromJson, $"SharedFunction {nameof(SharedFunction.ProductionOrderProjectBuildUnsupportedConstraintsMessageRows)} requires {nameof(ProductionOrderProjectBuildUnsupportedConstraintsMessageRowsArg)}");

        var productionOrders = sharedState.ProductionOrdersById;

        // A production order that appears in several results gets one row per result.
        return FunctionResponse.OkTask(new ProductionOrderFormulaMessageRowCollection(
            argFromJson.ApplyConstraintsFromProductResults
                .Select(x => new ProductionOrderFormulaMessageRow(
                    productionOrders.GetValueForKey(x.ProductionOrderId),
                    x.Error))
        ));
    }

}
