/*
 * Switches the approval of a production order project's orders, working on client-side shared
 * state handed in as the pass-through object. It loads the optimize data first and picks the
 * orders whose approval actually has to flip. It widens that set to every order sharing one of
 * their PO numbers and sends the batch to the Procision_ChangeApproval API. Only if the server
 * reports no permission or amount problems does it copy the returned save data and approval stamps
 * back into the shared state and notify it.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.FunctionArguments.ProductionOrderProjects;
using System.Collections.Generic;
using Bestmix.Domain.SharedFunctions;
using System.Linq;
using Bestmix.Domain.ApiFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects;

[ExecutesSharedFunction("ProductionOrderProjectHandleApproval")]
public class ProductionOrderProjectHandleApproval : BestmixSharedFunctionExecutor<ProductionOrderProject>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderProjectSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderProjectHandleApproval requires ProductionOrderProjectSharedState");
        ProductionOrderProjectSharedState sharedState = (ProductionOrderProjectSharedState)args.PassThroughObject;
        // True approves and false revokes approval; the flag must be set, because reading Value on
        // an empty nullable throws.
        bool approve = args.Bool.Value;

        // This must run before any lookup in ProductionOrdersById or the participating ids, which
        // the code below relies on being filled.
        await ExecuteSharedFunction(SharedFunction.ProductionOrderProjectEnsureDataForOptimize, Entity, new FunctionArgument().WithPassThroughObject(sharedState));

        // Approving only considers orders marked Use that are also participating, while revoking
        // considers every order of the project.
        List<int> productionOrderIds = approve ?
            Entity.ProductionOrders.Where(x => x.Use).Select(x => x.Id).Where(sharedState.ProductionOrderProjectRelatedData.ParticiptatingProductionOrderIds.Contains).ToList() :
            Entity.ProductionOrders.Select(x => x.Id).ToList();

        // Orders already in the target state drop out; for example, approving three candidates of
        // which one is already approved leaves two.
        var availableProductionOrders = productionOrderIds.Select(id => sharedState.ProductionOrdersById.GetValueForKey(id))
            .Where(po => po.IsApproved != approve).ToHashSet();
        HashSet<int> mainProductionOrderNumbers = availableProductionOrders.Select(x => x.PONumber).ToHashSet();
        // This can include orders outside the candidate list, so all orders with one PO number are
        // sent to the server together.
        List<ProductionOrder> productionOrdersWithSameNumber = sharedState.ProductionOrdersById.Values.Where(x => mainProductionOrderNumbers.Contains(x.PONumber)).ToList();

        ProductionOrderProjectApprovalResult approvalResult;
        // When nothing needs to change, the server is not called and an empty result is returned.
        if (availableProductionOrders.Count > 0)
        {
            if (approve)
            {
                await ExecuteSharedFunction(SharedFunction.ProductionOrderProjectCalculateAnalysisValues, Entity, new FunctionArgument().WithPassThroughObject(sharedState));//recalculating the values with all lots in case that some lot needs to be substituted
            }

            Procision_ApprovalArg approvalArg = new(approve, productionOrdersWithSameNumber);
            var approvalResponse = await ExecuteFunction(ApiFunction.Procision_ChangeApproval, Entity, approvalArg);
            approvalResult = approvalResponse.Result.Json.FromJson<ProductionOrderProjectApprovalResult>();

            // The working copy is refreshed right after the server change.
            await ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy);

            // If either flag is set, the shared state is left untouched and the result is still
            // returned so the caller can report the problem.
            if (!approvalResult.InsufficientPermissionsLots && !approvalResult.LotsHaveInsufficientAvailableAmounts)
            {
                foreach (var changedProductionOrder in approvalResult.ChangedProductionOrderResults)
                {
                    var productionOrder = sharedState.ProductionOrdersById[changedProductionOrder.GenericSaveData.Id];
                    productionOrder.RestoreSaveData(changedProductionOrder.GenericSaveData);
                    productionOrder.ApprovedOn = changedProductionOrder.ApprovedOn;
                    productionOrder.ApprovedBy = changedProductionOrder.ApprovedBy;

                    //set the state of current PO
                    //and also the state of other POs which have the same po_number
                    foreach (var poWithSameNumber in sharedState.ProductionOrdersById.Values.Where(x => x.PONumber == productionOrder.PONumber))
                    {
                        poWithSameNumber.ApprovedOn = changedProductionOrder.ApprovedOn;
                        poWithSameNumber.ApprovedBy = changedProductionOrder.ApprovedBy;
                    }
                }

                // The notification gets the full candidate id list, not only the ids the server
                // changed.
                sharedState.OnAfterApprovalChanged(productionOrderIds);
            }
        }
        else
        {
            // The result has no changed orders and all of its flags are false.
            approvalResult = new ProductionOrderProjectApprovalResult(new List<ProductionOrderProjectProductionOrderApprovalChangeResult>(), false, false, false);
        }

        return FunctionResponse.Ok(approvalResult);
    }
}
