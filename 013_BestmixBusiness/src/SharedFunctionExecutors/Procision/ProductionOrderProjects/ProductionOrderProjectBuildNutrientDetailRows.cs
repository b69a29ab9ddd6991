/*
 * Builds the per-production-order detail rows for one nutrient under one constraint type in a
 * production order project. Execute runs only on the client. It takes the project's shared state
 * from the pass-through object and the nutrient, constraint type and approval flag from the JSON
 * argument. It then resolves the participating production orders and hands everything to
 * GetNutrientDetailRowsForNutrientWithType. That method pairs each order with its product and
 * fills a row from the order's analysis value, the order's nutrient constraint and the product's
 * analysis value, making a fresh default for any of them that is missing.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.FunctionArguments.ProductionOrderProjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Newtonsoft.Json;
using System.Linq;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects;

[ExecutesSharedFunction(nameof(SharedFunction.ProductionOrderProjectBuildNutrientDetailRows))]
public class ProductionOrderProjectBuildNutrientDetailRows : BestmixSharedFunctionExecutor<ProductionOrderProject>
{
    public override Task<Norrorel.Framework.Core.FunctionResponse> Execute(Norrorel.Framework.Core.FunctionArgument args)
    {
        // The shared state travels only as a pass-through object, which is not serialized, so this
        // executor cannot do its work in a server context.
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderProjectSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderProjectBuildNutrientDetailRows requires ProductionOrderProjectSharedState");
        var sharedState = (ProductionOrderProjectSharedState)args.PassThroughObject;
        var arg = args.Json.FromJson<ProductionOrderProjectBuildNutrientDetailRowsArg>()!;
        Ensure.NotNull(arg,
            "SharedFunction ProductionOrderProjectBuildNutrientDetailRows requires ProductionOrderProjectBuildNutrientDetailRowsArg");
        var nutrientId = arg.NutrientId;
        var constraintTypeName = arg.ConstraintTypeName;
        var isAnyProductionOrderApprovedOrArchived = arg.IsAnyProductionOrderApprovedOrArchived;

        RequireCondition(constraintTypeName != null, "ConstraintTypeName cannot be null");

        var unitSystemId = WorkingDataSet.UnitSystemId;
        // The orders keep the sequence of the participating id list, so the rows come out in that
        // same order.
        var productionOrders = sharedState.ProductionOrderProjectRelatedData.ParticiptatingProductionOrderIds
            .Select(id => sharedState.ProductionOrdersById.GetValueForKey(id)).ToList();
        return FunctionResponse.OkTask(GetNutrientDetailRowsForNutrientWithType(nutrientId, constraintTypeName,
            isAnyProductionOrderApprovedOrArchived,
            productionOrders, sharedState.ProductsById, sharedState.ListNutrientsById, unitSystemId));
    }

    private static ProductionOrderProjectNutrientDetailRowCollection GetNutrientDetailRowsForNutrientWithType(int nutrientId, string constraintTypeName, bool isAnyProductionOrderApprovedOrArchived, List<ProductionOrder> productionOrders,
        IDictionary<int, Product> productsById, Dictionary<int, ListNutrient> allNutrientsById, int? unitSystemId)
    {
        var result = new ProductionOrderProjectNutrientDetailRowCollection();
        var listNutrient = allNutrientsById.GetValueForKey(nutrientId);

        foreach (var productionOrder in productionOrders)
        {
            // && binds tighter than ||, so an order is skipped only when the type is Absolute and
            // it lacks an absolute composition, or the type is OnRef and it lacks a valid
            // reference nutrient and value. Any other constraint type name keeps every order, and
            // if every order is skipped the collection is returned empty.
            if (constraintTypeName == BestmixFormulaNutrientValueType.Absolute.Name && !productionOrder.HasAbsoluteComposition ||
                constraintTypeName == BestmixFormulaNutrientValueType.OnRef.Name && !productionOrder.HasValidReferenceNutrientAndValue)
                continue;

            var product = productsById.GetValueForKey(productionOrder.ProductId);
            // The security flag belongs to the nutrient, not the order, so every row built in one
            // call receives the same value.
            var nutrientBlockedBySecurity = listNutrient.BlockedBySecurity;
            // When the order has no analysis value for this nutrient, a new one is made for the
            // current unit system and marked as manually calculated, so the row always has a value
            // to hold. The product's analysis value further down gets the same fallback.
            var productionOrderAnalysisValue = productionOrder.ProductionOrderAnalysis.GetByNutrientId(nutrientId) ?? new()
            {
                NutrientId = nutrientId,
                UnitSystemId = unitSystemId,
                Calculated = AnalysisValue.eCalculated.Manually
            };
            // A missing constraint is replaced by a new one of the requested constraint type with
            // Use set to true.
            var productionOrderNutrientConstraint = productionOrder.ProductionOrderNutrientConstraints.GetNutrientConstraint(constraintTypeName, nutrientId) ?? new()
            {
                NutrientId = nutrientId,
                ConstraintTypeName = constraintTypeName,
                Use = true
            };
            var productAnalysisValue = product.Analysis.GetByNutrientId(nutrientId) ?? new()
            {
                NutrientId = nutrientId,
                UnitSystemId = unitSystemId,
                Calculated = AnalysisValue.eCalculated.Manually
            };
            var item = new ProductionOrderProjectNutrientDetailRow(nutrientId, constraintTypeName, productionOrder, isAnyProductionOrderApprovedOrArchived, nutrientBlockedBySecurity)
                .SetAnalysisValue(productionOrderAnalysisValue)
                .SetNutrientConstraint(productionOrderNutrientConstraint)
                .SetProductAnalysisValue(productAnalysisValue);
            result.Add(item);
        }
        return result;
    }
}
