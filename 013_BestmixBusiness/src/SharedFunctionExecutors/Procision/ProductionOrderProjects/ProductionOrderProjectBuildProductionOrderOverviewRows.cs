/*
 * Builds the production order overview rows of a project, together with two flags that tell
 * whether all of its orders are approved or all are unapproved. Execute runs on the client and
 * looks up the cached list objects for the project's production orders. It sorts them by the
 * project template's sorting method and the project's optimization type, and turns each into a row
 * with its quantities converted from base units into the working unit system. It then asks an API
 * function which orders have combination constraints, and SetApplyCombinationConstraints marks the
 * rows from that answer and from each order's own ApplyCombinationConstraint setting.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.FunctionArguments.ProductionOrderProjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Procision;
using Bestmix.Domain.SharedFunctions;
using Newtonsoft.Json;
using System.Linq;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects;

[ExecutesSharedFunction(nameof(SharedFunction.ProductionOrderProjectBuildProductionOrderOverviewRows))]
public class ProductionOrderProjectBuildProductionOrderOverviewRows : BestmixSharedFunctionExecutor<ProductionOrderProject>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderProjectSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderProjectBuildProductionOrderOverviewRows requires ProductionOrderProjectSharedState");
        var sharedState = (ProductionOrderProjectSharedState)args.PassThroughObject;
        var unitConverterComposition = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);
        // The entity's orders, keyed by id, supply the Use flag for each row and the ids for the
        // cache lookup. ToDictionary throws if two orders share an id.
        var productionOrdersById = Entity.ProductionOrders.ToDictionary(x => x.Id);
        var productionOrders = BusinessServices.ListObjectCache.Get<ListProductionOrder>(productionOrdersById.Keys);
        var productionOrderRows = new ProductionOrderProjectProductionOrderRowCollection(ProductionOrderHelper.OrderBySortingMethod(productionOrders, Entity.OptimizationTypeName, sharedState.ProjectTemplate.SortingMethodName).Select(po =>
            new ProductionOrderProjectProductionOrderRow(po)
            {
                Use = productionOrdersById[po.Id].Use,
                VisualQuantity = unitConverterComposition.ConvertValueFromBaseToUnitSystem(po.Quantity),
                VisualIngoingQuantity = unitConverterComposition.ConvertValueFromBaseToUnitSystem(po.IngoingQuantity)
            }));

        // With no production orders, both counts are 0, so both flags below come out true.
        var (approvedProductionOrders, unapprovedProductionOrders) = productionOrders.Partition(x => x.IsApproved);
        var allProductionOrdersInProjectAreApproved = approvedProductionOrders.Count == productionOrders.Count;
        var allProductionOrdersInProjectAreUnapproved = unapprovedProductionOrders.Count == productionOrders.Count;

        var allProductionOrderIds = productionOrdersById.Keys.ToList();
        // The API call is skipped for a project without orders, since there are then no rows to
        // mark.
        if (allProductionOrderIds.Count > 0)
        {
            var arg = new ProductionOrderProjectGetHasCombinationConstraintsArg(allProductionOrderIds);
            var poIdsThatHaveCombinationConstraints =
                (await ExecuteFunction(ApiFunction.ProductionOrderProjectGetHasCombinationConstraints, arg)).Result.Json
                .FromJson<ProductionOrderProjectGetHasCombinationConstraintsResult>()!
                .ProductionOrderIdsThatHaveCombinationConstraints.ToHashSet();
            SetApplyCombinationConstraints(productionOrderRows, poIdsThatHaveCombinationConstraints);
        }

        return FunctionResponse.Ok(new ProductionOrderProjectBuildProductionOrderOverviewRowsResult(productionOrderRows, allProductionOrdersInProjectAreApproved, allProductionOrdersInProjectAreUnapproved));
    }

    /// <summary>
    /// Default er altid ApplyCombination = true, hvor det kun skal være de der har combination constraints
    /// Kunne have brugt linq til dette, men det er nemmere at overskue med for loop
    /// </summary>
    private void SetApplyCombinationConstraints(ProductionOrderProjectProductionOrderRowCollection productionOrderRows, HashSet<int> poIdsThatHaveCombinationConstraints)
    {
        // A row's ApplyCombination ends up true only when its entity order has
        // ApplyCombinationConstraint set and its id is in the returned set. For example, an order
        // with the flag on but no combination constraints gets both HasCombinationConstraints and
        // ApplyCombination set to false.
        foreach (var row in productionOrderRows)
        {
            var productionOrderCb = Entity.ProductionOrders.Find(NorrorelTypedId.Create(Domain.DomainTypes.BestmixDomainType.ProductionOrder.Name, row.Id));
            row.HasCombinationConstraints = poIdsThatHaveCombinationConstraints.Contains(row.Id);
            row.ApplyCombination = productionOrderCb.ApplyCombinationConstraint && row.HasCombinationConstraints;
        }
    }
}
