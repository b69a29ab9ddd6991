/*
 * Turns a production order's material settings into internal material constraints and solver rows
 * for the optimizer. One method builds internal constraints from each material constraint. It
 * skips materials that are switched off, have no usable lots or have too little stock, and can
 * record why. Two methods copy the order's stored internal and external constraints into the order
 * and each of its includes, dropping combination constraints when the settings ask for that. The
 * copy methods throw if the target lists already hold entries, so they must run before anything
 * else fills those lists. The last method adds production-minimum rows to the solver model for the
 * columns of each material's linked lots.
 */
using System.Collections.Concurrent;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Solver;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Ingredients;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Business.Helpers.Procision.ProductionOrders;

public partial class ProductionOrdersOptimizer
{
    /// <summary>
    /// Appends one internal constraint per usable material constraint to
    /// productionOrderCanOptimize.InternalMaterialConstraints, and adds reasons for excluded
    /// materials to the result when reportUnavailableMaterials is set.
    /// </summary>
    private void CreateInternalMaterialConstraintsFromMaterialConstraints(
        ProductionOrderCanOptimize productionOrderCanOptimize,
        List<Lot> lots,
        Dictionary<int, NorrorelTypedId> lotIdToLinkedMaterialTypedIdMapper,
        ProductionOrdersOptimizerOptimizeResult productionOrdersOptimizerOptimizeResult,
        SubOptimal subOptimal,
        int? procisionReferenceNutrientId,
        bool reportUnavailableMaterials,
        bool recalculateDryMatter,
        int? referenceExternalConstraintId,
        double minTotalWeight,
        bool checkQuantity
    )
    {
        // Computes the reference factor once per call. Absent ids are passed as 0. Depending on
        // procisionReferenceNutrientId, the factor scales either the quantity check for
        // AmountExternalSum or the bounds of the new constraint.
        var productReferenceExternalConstraintFactor =
            ProductionOrderExternalConstraintsHelper.CalculateReferenceExternalConstraintFactor(
                productionOrderCanOptimize.Product.ExternalMaterialConstraints,
                productionOrderCanOptimize.Product.Analysis, referenceExternalConstraintId ?? 0,
                procisionReferenceNutrientId ?? 0, productionOrderCanOptimize.Product.EvaporationFactor,
                recalculateDryMatter);

        // New ids continue after the highest existing one, so they do not collide with constraints
        // already in the list. Existing ids 3 and 7 give new ids 8, 9 and so on. An empty list
        // gives default 0, so numbering starts at 1.
        var id = productionOrderCanOptimize.InternalMaterialConstraints.Select(x => x.Id).DefaultIfEmpty().Max();
        // Only these types, including a missing type name, count as quantity restrictions that are
        // checked against lot stock below.
        Func<MaterialConstraint, bool> hasQuantityRestriction = x =>
            x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.Amount.Name ||
            x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountRecipe.Name ||
            x.ConstraintTypeName == null ||
            x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountExternalSum.Name;

        // Holds the ids of lot constraints marked as not used. Lots with these ids are left out of
        // the availability check.
        var productionOrderIdsLotsNotUse = productionOrderCanOptimize.ProductionOrder.ProductionOrderLotConstraints.Where(x => !x.Use)
            .Select(x => x.Id).ToHashSet();
        var includedProductionOrdersCanOptimizeOrdered = productionOrderCanOptimize.ProductionOrder
            .ProductionOrderMaterialConstraintsWithAddedMaterialConstraints();
        // Production-order entries are skipped, and so are constraints without any minimum,
        // maximum or limit.
        foreach (var materialConstraint in includedProductionOrdersCanOptimizeOrdered.Where(x =>
                     !x.IsProductionOrder && _hasMinMaxLowerUpperLimit.HasRestriction(x, false)))
        {
            // Collects the lots mapped to this material that are not excluded for this order.
            var linkedLots = lots.Where(y => lotIdToLinkedMaterialTypedIdMapper.GetValueForKey(y.Id) == materialConstraint.MaterialTypedId && !productionOrderIdsLotsNotUse.Contains(y.Id)).ToList();
            // A constraint that is off is dropped whatever its type. A reason is only reported
            // when it also carries a quantity minimum.
            var use = materialConstraint.Use;
            if (hasQuantityRestriction(materialConstraint) &&
                materialConstraint.Minimum != null)
            {
                // The three branches are tried in order: the user switched the material off, then
                // no lots exist, then the stock is too low. At most one reason is reported per
                // material.
                if (!materialConstraint.Use)
                {
                    if (reportUnavailableMaterials)
                    {
                        productionOrdersOptimizerOptimizeResult.ProductionOrderReportUnavailableMaterialsResults.Add(
                            new ProductionOrderReportUnavailableMaterialsResult(
                                productionOrderCanOptimize.Id,
                                materialConstraint.MaterialTypedId, materialConstraint.Code,
                                ReasonMaterialUnavailable.OrderToffStopGelegd));
                    }
                }
                else if (linkedLots.Count == 0)
                {
                    // With no usable lots the solver could never meet the minimum, so the
                    // constraint is dropped instead of added.
                    use = false;
                    if (reportUnavailableMaterials)
                    {
                        productionOrdersOptimizerOptimizeResult.ProductionOrderReportUnavailableMaterialsResults.Add(
                            new ProductionOrderReportUnavailableMaterialsResult(productionOrderCanOptimize.Id,
                                materialConstraint.MaterialTypedId, materialConstraint.Code,
                                ReasonMaterialUnavailable.OrderToffNietAanwezig));
                    }
                }
                else if (checkQuantity)
                {
                    // The minimum is a fraction of the batch weight here. With Minimum 0.1 and
                    // minTotalWeight 1000 the required stock is 100. Lots holding 40 and 50 give
                    // 90, which is less than 100, so the material is excluded.
                    double? minimum = materialConstraint.Minimum;
                    if (materialConstraint.ConstraintTypeName ==
                        BestmixFormulaMaterialConstraintType.AmountExternalSum.Name &&
                        !procisionReferenceNutrientId.HasValue)
                    {
                        minimum *= productReferenceExternalConstraintFactor;
                    }

                    // Without the reference nutrient, AmountExternalSum minimums are first scaled
                    // by the reference factor and then by the minimum total weight.
                    minimum *= minTotalWeight;

                    // A single lot with unlimited quantity makes the sum infinite, so the check
                    // always passes.
                    var sum = linkedLots.Sum(lot => lot.HasUnlimitedQuantity ? double.PositiveInfinity : lot.AvailableQuantity);
                    if (sum < minimum)
                    {
                        use = false;
                        if (reportUnavailableMaterials)
                        {
                            productionOrdersOptimizerOptimizeResult.ProductionOrderReportUnavailableMaterialsResults.Add(
                                new ProductionOrderReportUnavailableMaterialsResult(
                                    productionOrderCanOptimize.Id, materialConstraint.MaterialTypedId,
                                    materialConstraint.Code, ReasonMaterialUnavailable.OrderToffNietBeschikbaar));
                        }
                    }
                }
            }

            // The new constraint copies the bounds unchanged. Its type is mapped to the
            // extra-constraint counterpart. AmountExternalSum keeps its own type only without a
            // reference nutrient. With one, it falls through to AmountMain, as do Amount,
            // AmountRecipe and a null type. Multilevel orders get the MainSum subtype instead of
            // Sum.
            if (use)
            {
                var internalMaterialConstraint = new InternalMaterialConstraint
                {
                    Id = ++id,
                    DomainSubTypeName = productionOrderCanOptimize.ProductionOrder.AllowMultilevel
                        ? BestmixInternalMaterialConstraintType.MainSum.Name
                        : BestmixInternalMaterialConstraintType.Sum.Name,
                    Constraints = new ExtraConstraints(),
                    Minimum = materialConstraint.Minimum,
                    Maximum = materialConstraint.Maximum,
                    LowerLimit = materialConstraint.LowerLimit,
                    UpperLimit = materialConstraint.UpperLimit,
                    ConstraintTypeName = materialConstraint.ConstraintTypeName ==
                                         BestmixFormulaMaterialConstraintType.AmountExternalSum.Name &&
                                         !procisionReferenceNutrientId.HasValue
                        ? BestmixFormulaExtraMaterialConstraintType.AmountExternalSum.Name
                        : materialConstraint.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountDM.Name
                            ? BestmixFormulaExtraMaterialConstraintType.AmountDMMain.Name
                            : materialConstraint.ConstraintTypeName ==
                              BestmixFormulaMaterialConstraintType.AmountRef.Name
                                ? BestmixFormulaExtraMaterialConstraintType.AmountRefMain.Name
                                : materialConstraint.ConstraintTypeName ==
                                  BestmixFormulaMaterialConstraintType.Absolute.Name
                                    ? BestmixFormulaExtraMaterialConstraintType.Absolute.Name
                                    : materialConstraint.ConstraintTypeName ==
                                      BestmixFormulaMaterialConstraintType.AbsoluteDM.Name
                                        ? BestmixFormulaExtraMaterialConstraintType.AbsoluteDM.Name
                                        : materialConstraint.ConstraintTypeName ==
                                          BestmixFormulaMaterialConstraintType.AbsoluteRef.Name
                                            ? BestmixFormulaExtraMaterialConstraintType.AbsoluteRef.Name
                                            : BestmixFormulaExtraMaterialConstraintType.AmountMain.Name
                };
                // With a reference nutrient, AmountExternalSum bounds are rescaled here rather
                // than typed as AmountExternalSum. Bounds that are null stay null after the
                // multiplication.
                if (procisionReferenceNutrientId != null &&
                    materialConstraint.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountExternalSum.Name)
                {
                    internalMaterialConstraint.Minimum *= productReferenceExternalConstraintFactor;
                    internalMaterialConstraint.Maximum *= productReferenceExternalConstraintFactor;
                    internalMaterialConstraint.LowerLimit *= productReferenceExternalConstraintFactor;
                    internalMaterialConstraint.UpperLimit *= productReferenceExternalConstraintFactor;
                }

                // An ingredient sums itself. Any other material sums the distinct linked materials
                // of every lot mapped to it, each with factor 1.
                if (materialConstraint.IsIngredient)
                {
                    internalMaterialConstraint.Constraints.NumeratorConstraints.Add(new ExtraConstraintValue(materialConstraint.MaterialTypeName,
                        materialConstraint.Id, false)
                    { Factor = 1 });
                }
                else
                {
                    // Lots are joined by id to the mapper entries for this material. Distinct
                    // stops a linked material that serves several lots from being added twice.
                    lotIdToLinkedMaterialTypedIdMapper.Where(y => y.Value == materialConstraint.MaterialTypedId)
                        .Join(lots,
                            y => y.Key, y => y.Id, (y, z) => z.LinkedMaterialTypedId)
                        .Distinct().ForEach(y => internalMaterialConstraint.Constraints.NumeratorConstraints.Add(new ExtraConstraintValue(y.DomainTypeName, y.Id,
                            false) { Factor = 1 }));
                }

                // Detail info is only filled when sub-optimal reporting asks for information on
                // all batches in a green solution.
                if (subOptimal.Contains(SubOptimal.AllBatchesInGreenSolutionInformation))
                {
                    internalMaterialConstraint.ConstraintDetailInfoOverrule = materialConstraint.GetConstraintDetailInfo();
                }

                productionOrderCanOptimize.InternalMaterialConstraints.Add(internalMaterialConstraint);
            }
        }
    }

    /// <summary>
    /// Copies each order's stored internal constraints into its optimize entry, for the order
    /// itself and every include. The outer order's multilevel flag decides the filter for all of
    /// them.
    /// </summary>
    private void CreateConstraintsFromProductionOrderInternalMaterialConstraints(
        ProductionOrderCanOptimize productionOrderCanOptimize, ProductionOrdersOptimizerSettings optimizerSettings)
    {
        // Combination constraints are used unless they are ignored globally or for this order id.
        // Null settings leave them in use, because a null comparison is not equal to true.
        var useCombinationConstraints = optimizerSettings?.IgnoreCombinationConstraints != true &&
                                        optimizerSettings?.ProductionOrderIdsWithIgnoredCombinationConstraints
                                            .Contains(productionOrderCanOptimize.ProductionOrder.Id) != true;
        // In a multilevel order, every constraint is kept and MainComb ones only when combinations
        // are used. Otherwise only MainComb constraints are kept, and again only when combinations
        // are used.
        var filter = productionOrderCanOptimize.ProductionOrder.AllowMultilevel
            ? new Func<InternalMaterialConstraint, bool>(internalMaterialConstraint =>
                internalMaterialConstraint.ExtraConstraintTypeName !=
                BestmixInternalMaterialConstraintType.MainComb.Name || useCombinationConstraints)
            : internalMaterialConstraint =>
                internalMaterialConstraint.ExtraConstraintTypeName ==
                BestmixInternalMaterialConstraintType.MainComb.Name && useCombinationConstraints;
        // The includes come first and the order itself last. Each of them gets its own copy of its
        // own production order's constraints.
        foreach (ProductionOrderCanOptimize productionOrderCanOptimizeCurrent in productionOrderCanOptimize.Includes
                     .Append(productionOrderCanOptimize))
        {
            // Stops if the list is already filled, because a repeated call would add each
            // constraint twice.
            if (productionOrderCanOptimizeCurrent.InternalMaterialConstraints.Any())
            {
                throw new Exception(
                    "There should not be any internal constraints yet in productionOrderCanOptimize.InternalMaterialConstraints");
            }

            // The null passed to AddRange is a second argument of that extension; the shown code
            // gives no other meaning for it.
            productionOrderCanOptimizeCurrent.InternalMaterialConstraints.AddRange(productionOrderCanOptimizeCurrent
                .ProductionOrder
                .ProductionOrderInternalMaterialConstraints.Where(filter), null);

            // Clears the detail info of the copied constraints. In a non-multilevel order the
            // filter admitted only MainComb entries, so those keep theirs.
            productionOrderCanOptimizeCurrent.InternalMaterialConstraints
                .Where(x => productionOrderCanOptimize.ProductionOrder.AllowMultilevel ||
                            x.ExtraConstraintTypeName != BestmixInternalMaterialConstraintType.MainComb.Name)
                .ForEach(x =>
                {
                    x.ConstraintDetailInfoOverrule = "";
                });
        }
    }

    /// <summary>
    /// Works like the internal copy, but for external constraints. Here the filter depends only on
    /// the combination setting, not on multilevel.
    /// </summary>
    private void CreateConstraintsFromProductionOrderExternalMaterialConstraints(
        ProductionOrderCanOptimize productionOrderCanOptimize, ProductionOrdersOptimizerSettings optimizerSettings)
    {
        // The same rule as for internal constraints: null settings keep combination constraints in
        // use.
        var useCombinationConstraints = optimizerSettings?.IgnoreCombinationConstraints != true &&
                                        optimizerSettings?.ProductionOrderIdsWithIgnoredCombinationConstraints
                                            .Contains(productionOrderCanOptimize.ProductionOrder.Id) != true;
        // Keeps every external constraint whose subtype is not Comb, and keeps Comb ones only when
        // combinations are used.
        var filter =
            new Func<ExternalMaterialConstraint, bool>(externalMaterialConstraint =>
                externalMaterialConstraint.ExternalConstraint.DomainSubTypeName !=
                BestmixExternalMaterialConstraintType.Comb.Name || useCombinationConstraints);
        foreach (ProductionOrderCanOptimize productionOrderCanOptimizeCurrent in productionOrderCanOptimize.Includes
                     .Append(productionOrderCanOptimize))
        {
            if (productionOrderCanOptimizeCurrent.ExternalMaterialConstraints.Any())
            {
                throw new Exception(
                    "There should not be any external constraints yet in productionOrderCanOptimize.ExternalMaterialConstraints");
            }

            productionOrderCanOptimizeCurrent.ExternalMaterialConstraints.AddRange(
                productionOrderCanOptimizeCurrent.ProductionOrder
                    .ProductionOrderExternalMaterialConstraints.Where(filter), null);

            // Multilevel orders clear the detail info of every copied external constraint. Other
            // orders clear it only for non-Comb entries.
            productionOrderCanOptimizeCurrent.ExternalMaterialConstraints
                .Where(x => productionOrderCanOptimize.ProductionOrder.AllowMultilevel ||
                            x.ExternalConstraint.DomainSubTypeName !=
                            BestmixExternalMaterialConstraintType.Comb.Name)
                .ForEach(x =>
                {
                    x.ConstraintDetailInfoOverrule = "";
                });
        }
    }

    /// <summary>
    /// Adds a production-minimum row to the model for each used material constraint with a positive
    /// production minimum, in the order and in each include.
    /// </summary>
    private void CreateProductionMinimumConstraints(SolverModel model, SolverSubModel subModel,
        List<SolverColumn> solverColumns, Optimizer optimizer, ProductionOrderCanOptimize productionOrderCanOptimize,
        List<Lot> lots, Dictionary<int, NorrorelTypedId> lotIdToLinkedMaterialTypedIdMapper,
        string productionParameterConstraintsInIncludeName)
    {
        // Entries cloned from another order have a non-zero CloneFromId and are skipped. Only the
        // original entries get production-minimum rows.
        foreach (var productionOrderCanOptimizeCurrent in
                 productionOrderCanOptimize.Includes.Append(productionOrderCanOptimize).OfType<ProductionOrderCanOptimize>().Where(x => x.CloneFromId == 0).ToList())
        {
            // Only an include, never the order itself, is relative, and only when includes use the
            // product batch weight setting.
            var relative = productionOrderCanOptimizeCurrent != productionOrderCanOptimize && productionParameterConstraintsInIncludeName == BestmixProductionParameterConstraintsInInclude.InclPOProductBatchWeight.Name;
            // Only the order itself sees every column. An include keeps the columns whose entity
            // tree (relative) or base tree contains its id, as for capacity and step constraints.
            var solverColumnsCurrent = productionOrderCanOptimizeCurrent == productionOrderCanOptimize
                ? solverColumns
                : relative
                    ? solverColumns.Where(x => x.EntityIdTree.Any(y => y.Item2.Id == productionOrderCanOptimizeCurrent.Id)).ToList()
                    : solverColumns.Where(x => x.BaseIdTree.Any(y => y.Item2.Id == productionOrderCanOptimizeCurrent.Id)).ToList();
            // The constraint is only built when ProductionMinimum > 0, which guarantees the value
            // exists for the null-forgiving access below.
            productionOrderCanOptimizeCurrent.ProductionOrder.ProductionOrderMaterialConstraintsWithAddedMaterialConstraints().Where(x => x.Use && x.ProductionMinimum > 0).ForEach(materialConstraint =>
            {
                // The production minimum applies to the columns of the lots linked to this material.
                var productionSolverColumns = solverColumnsCurrent.Where(x => x.MaterialConstraint != null && lotIdToLinkedMaterialTypedIdMapper.GetValueForKey(x.MaterialConstraint.Id) == materialConstraint.MaterialTypedId).ToList();
                // If none of the current columns belong to the material's lots, no row is added.
                // The row name is the material type name followed by the constraint id.
                if (productionSolverColumns.Any())
                    optimizer.ApplyProductionMinimum(model, subModel, productionOrderCanOptimize, productionOrderCanOptimizeCurrent, null, solverColumnsCurrent, productionSolverColumns,
                        materialConstraint.Minimum, materialConstraint.ConstraintType, SolverColumn.eConstraintAsBound.No, materialConstraint.ProductionMinimum!.Value,
                        materialConstraint.Capacity, $"{materialConstraint.MaterialTypeName}{materialConstraint.Id}", "", relative, null);
            });
        }
    }
}
