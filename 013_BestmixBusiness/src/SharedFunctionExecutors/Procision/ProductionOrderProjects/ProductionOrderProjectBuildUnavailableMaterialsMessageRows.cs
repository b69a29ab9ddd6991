/*
 * Builds message rows for materials reported unavailable, pairing each affected production order
 * with a translated text chosen by the reason it is unavailable. Execute reads the production
 * orders from the client-side shared state passed in as the pass-through object, and reads the
 * reported results from the JSON argument. It then makes one row per result, in the same order.
 * ConvertResultToMessage picks the message token for each reason and fills in the material code.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.FunctionArguments.ProductionOrderProjects;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects;

[ExecutesSharedFunction(nameof(SharedFunction.ProductionOrderProjectBuildUnavailableMaterialsMessageRows))]
public class ProductionOrderProjectBuildUnavailableMaterialsMessageRows : BestmixSharedFunctionExecutor<ProductionOrderProject>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The shared state exists only in the client process, so calling this in any other context
        // fails here instead of later with a missing object.
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderProjectSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(SharedFunction.ProductionOrderProjectBuildUnavailableMaterialsMessageRows)} requires {nameof(ProductionOrderProjectSharedState)}");
        // The cast throws if the pass-through object is any other type.
        var sharedState = (ProductionOrderProjectSharedState)args.PassThroughObject;

        var argFromJson = args.Json.FromJson<ProductionOrderProjectBuildUnavailableMaterialsMessageRowsArg>();

        Ensure.NotNull(argFromJson, $"SharedFunction {nameof(SharedFunction.ProductionOrderProjectBuildUnavailableMaterialsMessageRows)} requires {nameof(ProductionOrderProjectBuildUnavailableMaterialsMessageRowsArg)}");

        var productionOrders = sharedState.ProductionOrdersById;

        // The production order is found by the id on each result, and the message comes from that
        // result's reason.
        return FunctionResponse.OkTask(new ProductionOrderFormulaMessageRowCollection(
            argFromJson.ResultReportedUnavailableMaterials
                .Select(x => new ProductionOrderFormulaMessageRow(
                    productionOrders.GetValueForKey(x.ProductionOrderId),
                    ConvertResultToMessage(x)))
        ));
    }

    private static string ConvertResultToMessage(ProductionOrderReportUnavailableMaterialsResult unavailableMaterialsResult)
    {
        // Only three reasons have a message; any other value throws NotImplementedException, which
        // stops the whole row collection from being built.
        return unavailableMaterialsResult.ReasonUnavailable switch
        {

            ReasonMaterialUnavailable.NoAvailableQuantity => 
                BestmixToken.MsgBox_Procision_FormulaMessage_UnavailableMaterials_NoAvailableQuantity.WithParams(unavailableMaterialsResult.Code).TokenTranslatedValue,

            ReasonMaterialUnavailable.InsufficientAmounts => 
                BestmixToken.MsgBox_Procision_FormulaMessage_UnavailableMaterials_InsufficientAmounts.WithParams(unavailableMaterialsResult.Code).TokenTranslatedValue,

            ReasonMaterialUnavailable.UseUnchecked => 
                BestmixToken.MsgBox_Procision_FormulaMessage_UnavailableMaterials_UseUnchecked.WithParams(unavailableMaterialsResult.Code).TokenTranslatedValue,

            _ => throw new NotImplementedException($"{nameof(ReasonMaterialUnavailable)} {unavailableMaterialsResult.ReasonUnavailable}")
        };
    }

}
