/*
 * Adds capacity, step and full-packaging constraints to a solver model for a production order and
 * its included production orders. The capacity and step methods both walk the main order plus its
 * included orders whose CloneFromId is zero. For each order they pick its solver columns and pass
 * each used material constraint to the Optimizer. Step and full-packaging constraints express a
 * weight as a fraction of an order's TotalWeight, scaled by the main order's NrOfBatches. That
 * TotalWeight is overwritten for the calculation and restored after each Optimizer call.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Solver;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.TranslateTokens;
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Microsoft.Extensions.Logging;
using Bestmix.Domain.DomainObjects.Formulas;
#nullable enable
namespace Bestmix.Business.Helpers.Procision.ProductionOrders;
public partial class ProductionOrdersOptimizer
{
    /// <summary>
    /// Turns every material constraint with Use set and a Capacity above zero into a capacity
    /// constraint for the order it belongs to.
    /// </summary>
    private void CreateCapacityConstraints(SolverModel model, SolverSubModel subModel, List<SolverColumn> solverColumns, Optimizer optimizer, ProductionOrderCanOptimize productionOrderCanOptimize, List<Lot> lots,
        Dictionary<int, NorrorelTypedId> lotIdToLinkedMaterialTypedIdMapper, string? productionParameterConstraintsInIncludeName)
    {
        // The main order is appended to its includes, OfType keeps only production orders, and
        // CloneFromId == 0 drops cloned ones, so the main order itself is skipped if it is a
        // clone.
        var allPocoColumns = productionOrderCanOptimize.Includes.Append((productionOrderCanOptimize as ICanOptimize)!)
            .OfType<ProductionOrderCanOptimize>().Where(x => x.CloneFromId == 0).ToList();
        foreach (var productionOrderCanOptimizeCurrent in allPocoColumns)
        {
            // Relative mode applies only to an included order, and only when the include setting
            // is InclPOProductBatchWeight.
            var relative = productionOrderCanOptimizeCurrent != productionOrderCanOptimize && productionParameterConstraintsInIncludeName == nameof(BestmixProductionParameterConstraintsInInclude.InclPOProductBatchWeight);
            // The main order uses all columns. For an include, relative mode matches the include's
            // id anywhere in EntityIdTree, otherwise in BaseIdTree.
            var solverColumnsCurrent = productionOrderCanOptimizeCurrent == productionOrderCanOptimize ? solverColumns
                :relative ? solverColumns.Where(x => x.EntityIdTree.Any(y => y.Item2.Id == productionOrderCanOptimizeCurrent.Id)).ToList()
                : solverColumns.Where(x => x.BaseIdTree.Any(y => y.Item2.Id == productionOrderCanOptimizeCurrent.Id)).ToList();
            productionOrderCanOptimizeCurrent.ProductionOrder.ProductionOrderMaterialConstraintsWithAddedMaterialConstraints()
                .Where(x => x is { Use: true, Capacity: > 0 }).ForEach(x =>
            {
                // The name joins the material type name and constraint id, so material type
                // "Protein" with Id 7 gives "Protein7". Both the full and the order's own column
                // lists are passed.
                optimizer.ApplyCapacity(model, subModel, productionOrderCanOptimize, productionOrderCanOptimizeCurrent, null, solverColumns, solverColumnsCurrent, x.Maximum, x.ConstraintType, SolverColumn.eConstraintAsBound.No, capacity: x.Capacity!.Value, name: $"{x.MaterialTypeName}{x.Id}", prefix: "", relative: relative, slackMaterialConstraintsDic: null);
            });
        }
    }
    private static void CreateStepConstraints(SolverModel model, SolverSubModel subModel, List<SolverColumn> solverColumns, Optimizer optimizer, ProductionOrderCanOptimize productionOrderCanOptimize, List<Lot> lots,
        Dictionary<int, NorrorelTypedId> lotIdToLinkedMaterialTypedIdMapper, string? productionParameterConstraintsInIncludeName)
    {
        var allPocoColumns = productionOrderCanOptimize.Includes.Append((productionOrderCanOptimize as ICanOptimize)!)
            .OfType<ProductionOrderCanOptimize>().Where(x => x.CloneFromId == 0).ToList();
        foreach (var productionOrderCanOptimizeCurrent in allPocoColumns)
        {
            var relative = productionOrderCanOptimizeCurrent != productionOrderCanOptimize && productionParameterConstraintsInIncludeName == nameof(BestmixProductionParameterConstraintsInInclude.InclPOProductBatchWeight);
                var solverColumnsCurrent = productionOrderCanOptimizeCurrent == productionOrderCanOptimize ? solverColumns
                    :relative ? solverColumns.Where(x => x.EntityIdTree.Any(y => y.Item2.Id == productionOrderCanOptimizeCurrent.Id)).ToList()
                    : solverColumns.Where(x => x.BaseIdTree.Any(y => y.Item2.Id == productionOrderCanOptimizeCurrent.Id)).ToList();

            // Only used constraints with a StepValue above zero become step constraints.
            productionOrderCanOptimizeCurrent.ProductionOrder.ProductionOrderMaterialConstraintsWithAddedMaterialConstraints()
                .Where(x=> x is { Use: true, StepValue: > 0 })
                .ForEach(x =>
{
    // Finds lots whose material matches a used lot constraint of this order and that the mapper
    // links to this constraint's material, then joins them to the order's columns by material. One
    // lot matching several lot constraints or columns yields a column for each match.
    var lotColumns = productionOrderCanOptimizeCurrent.ProductionOrder.ProductionOrderLotConstraints.Where(a => a.Use).Join(
        lots,
        y => y.MaterialTypedId,
        y => y.MaterialTypedId,
        (materialConstraint, lot) => lot).Where(y => lotIdToLinkedMaterialTypedIdMapper.GetValueForKey(y.Id) == x.MaterialTypedId)
        .Join(solverColumnsCurrent, y => y.MaterialTypedId, y => y.MaterialConstraint!.MaterialTypedId,
            (lot, column) => column).ToList();
    
    //Scale down total weight, because we want to get an average percentage
    var oldTotalWeight = productionOrderCanOptimizeCurrent.TotalWeight;
    // In relative mode the weight becomes the include's product batch weight times the main
    // order's batch count, e.g. 500 * 4 = 2000.
    if (relative)
    {
        productionOrderCanOptimizeCurrent.TotalWeight =
            productionOrderCanOptimizeCurrent.Product.BatchWeight * productionOrderCanOptimize.ProductionOrder.NrOfBatches!.Value;
    }

    // A zero weight would make the division below divide by zero, so it is replaced by 1.
    if (productionOrderCanOptimizeCurrent.TotalWeight == 0)
    {
        productionOrderCanOptimizeCurrent.TotalWeight = 1;
    }

    // Step fraction is StepValue / TotalWeight * NrOfBatches, e.g. a step of 25 with TotalWeight
    // 2000 and 4 batches gives 0.05.
    optimizer.ApplyStepValue(model, subModel, productionOrderCanOptimize, productionOrderCanOptimizeCurrent, null, solverColumnsCurrent, lotColumns,
        ((double)x.StepValue! / productionOrderCanOptimizeCurrent.TotalWeight!.Value) * productionOrderCanOptimize.ProductionOrder.NrOfBatches!.Value,$"{x.MaterialTypeName}{x.Id}","",relative);
    // Restores the original weight so later constraints and other code see the unchanged value.
    productionOrderCanOptimizeCurrent.TotalWeight = oldTotalWeight;
});
        }
    }
    /// <summary>
    /// Adds one step constraint per lot and column pair whose lot packaging is named in the
    /// production rule, so the optimized amount comes in whole packages.
    /// </summary>
    private static void CreateFullPackagingConstraints(SolverModel model, SolverSubModel subModel, List<SolverColumn> allSolverColumns, Optimizer optimizer, ProductionOrderCanOptimize mainProductionOrderCanOptimize, List<Lot> lots, ProductionRule productionRule, Dictionary<int, LotPackaging> fullPackagingsById)
    {
        // This constraint is not combined with minimum price per reference nutrient; the error is
        // set on the submodel and no constraints are added.
        if (model.OptimizeMinPricePerRefNutr)
        {
            subModel.Error = new(BestmixToken.ErrMsg_OptimizeNotPossibleProductionRuleOptimizeMinPricePerRefNutr);
            return;
        }
        // Maps each order id to the ids of its optimization infos flagged IgnoreCompletePackaging.
        // Orders with no flagged info get no entry and fall back to an empty set below. Unlike the
        // methods above, cloned includes are not filtered out.
        var ignoreFullPackagingsByProductionOrderId = mainProductionOrderCanOptimize.Includes.OfType<ProductionOrderCanOptimize>().Append(mainProductionOrderCanOptimize)
            .SelectMany(x => x.ProductionOrder.ProductionOrderOptimizationInfos, (productionOrderCanOptimize, productionOrderOptimizationInfo) => new{productionOrderCanOptimize, productionOrderOptimizationInfo})
            .Where(x => x.productionOrderOptimizationInfo.IgnoreCompletePackaging)
            .Select(x => (x.productionOrderCanOptimize.Id, x.productionOrderOptimizationInfo.Id))
            .GroupBy(x => x.Item1, x => x.Item2).ToDictionary(x => x.Key, x => x.ToHashSet());

            // The rule definitions' EntityIds are the packaging ids. Only lots whose
            // LotPackagingId is among them take part.
            var packagingIds = productionRule.RuleDefinitions.Select(x => x.EntityId).ToHashSet();
        var lotsWithPackings = lots.Where(x => x.LotPackagingId.HasValue && packagingIds.Contains(x.LotPackagingId.Value))
            .ToList();

        //In a single recipe, we can have 0 or more productionorders. For each production order we want to have a full package constraint.
        //For each productionorder, lets find the materials / solverColumns
        allSolverColumns.GroupBy(x => x.EntityTypedId).Select(x => (Key: x.Key, Value: x.ToList())).ForEach(dataPerProductionOrder =>
        {
            // Both values are resolved on the first lot with a positive packaging size in this
            // group and reused for later lots.
            ProductionOrderCanOptimize? productionOrderCanOptimize = null;
            List<SolverColumn>? solverColumns = null;
            var entityTypedId = dataPerProductionOrder.Item1;
            // Lot ids are compared against the flagged optimization info ids to skip those lots.
            var ignoreFullPackagings = ignoreFullPackagingsByProductionOrderId.GetValueForKey(entityTypedId.Id) ?? new HashSet<int>();
            lotsWithPackings.Where(lot => !ignoreFullPackagings.Contains(lot.Id))
                .Join(
                    dataPerProductionOrder.Item2, 
                    lot => lot.MaterialTypedId, 
                    solverColumn => solverColumn.MaterialTypedId,
                    (lot, column) => (lot, column))
                .ForEach(x =>
                {
                    //If we have an own packagingAverage take that one, else take the one from the packaging itself.
                    var fullPackaging = x.lot.AveragePackagingWeight ?? fullPackagingsById.GetValueForKey(x.lot.LotPackagingId!.Value)?.Size;
                    // A null size compares false here, so lots without an average weight or a
                    // known packaging are skipped.
                    if (fullPackaging > 0)
                    {
                        productionOrderCanOptimize ??= mainProductionOrderCanOptimize.GetSelfOrInclude(entityTypedId) as ProductionOrderCanOptimize;
                        // The order's columns are those whose EntityIdTree contains this group's
                        // entity typed id.
                        solverColumns ??= allSolverColumns.Where(i => i.EntityIdTree.Any(y => y.Item2 == entityTypedId)).ToList();
                        var oldTotalWeight = productionOrderCanOptimize!.TotalWeight;
                        //Else we get a divide by zero
                        if (productionOrderCanOptimize.TotalWeight == 0)
                        {
                            productionOrderCanOptimize.TotalWeight = 1;
                        }
                        // Each lot gets its own constraint on just its column. A package of 25
                        // with TotalWeight 1000 and 2 batches gives 25 / 1000 * 2 = 0.05.
                        optimizer.ApplyStepValue(model, subModel, mainProductionOrderCanOptimize, productionOrderCanOptimize, null, solverColumns, new() { x.column },
                            ((double)fullPackaging.Value / productionOrderCanOptimize.TotalWeight.Value) * mainProductionOrderCanOptimize.ProductionOrder.NrOfBatches!.Value, $"{x.lot.MaterialTypeName}{x.lot.Id}", "");
                        // Restores the weight that may have been set to 1 above.
                        productionOrderCanOptimize.TotalWeight = oldTotalWeight;
                    }
                });
        });
    }
}
