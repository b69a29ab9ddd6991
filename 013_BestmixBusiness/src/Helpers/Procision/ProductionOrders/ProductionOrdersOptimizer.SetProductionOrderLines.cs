/*
 * Appends solver-ready internal material constraints to a production order's optimisation data, in
 * three passes that each add new entries to InternalMaterialConstraints. The first pass takes
 * material constraints, either the order's merged ones or the formula version's actual ones, drops
 * those that are switched off, have no usable lots or lack enough stock, and turns the rest into
 * sum constraints over materials. The second pass rebuilds the internal constraints that existed
 * before the call, and the third pass does the same for external constraints. A single counter
 * numbers every constraint added, so ids run 1, 2, 3… across all passes in that order.
 */
using Norrorel.Framework;
using Norrorel.Framework.Backend;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ObjectInterfaces;
using Bestmix.Business.Helpers.Bestmix.Materials;
using Bestmix.Business.Helpers.Bestmix.Optimization;
using Bestmix.Business.Helpers.Procision.Lots;
using Bestmix.Business.Solver;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Cache;
using Bestmix.Domain.Cache.Materials;
using Bestmix.Domain.Cache.Procision;
using Bestmix.Domain.Dtos.Bestmix;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Helpers.Bestmix;
using Bestmix.Domain.Helpers.Procision;
using Bestmix.Domain.HelperInterfaces;
using Bestmix.Domain.Helpers;
using Bestmix.Reporting.Reports.Procision.ControlCards;
using System;
using System.Collections.Generic;
using System.Linq;
using Bestmix.Domain.DomainObjects.Procision;

namespace Bestmix.Business.Helpers.Procision.ProductionOrders
{
	public partial class ProductionOrdersOptimizer
	{
        private void setProductionOrderLines(ProductionOrder productionOrder, List<SolverColumn> solverColumns, List<NorrorelTypedId> disabledMaterialTypedIds, ProductionOrdersOptimizerOptimizeResult productionOrdersOptimizerOptimizeResult, bool reportUnavailableMaterials, List<Lot> lots, BestmixFormulaVersionInformation formulaVersionInformation, Unit? unit, ProductionOrderCanOptimize productionOrderCanOptimize, bool relative = false, bool useCombinationConstraints = false, bool checkQuantity = false, int? procisionReferenceNutrientId = default(int?), double productReferenceExternalConstraintFactor = 1, double minTotalWeight = 0, bool applyForMinTotalWeights = false)
        {
            // Lots are matched to a constraint through this lot-id-to-material map, not through
            // the lot's own fields.
            var lotIdToLinkedMaterialTypedIdMapper = this.getLotIdToLinkedMaterialTypedIdMapper(lots);
            // The lot ids reported as unavailable for this order go into a set, which keeps the
            // per-lot exclusion check in the material pass cheap and collapses repeated ids.
            var notUsedLots = new HashSet<int>((Domain.Cache.Procision.LinkedMaterialUnavailable.GetAll(productionOrder, true, 0)).Select(x => x.LotId));
            // This counter is shared by all three passes through the lambdas, so the ids it hands
            // out are unique only within this call.
            var id = 0;
            var existingInternalMaterialConstraints = productionOrderCanOptimize.InternalMaterialConstraints.ToList();
            // Each material constraint first gets a use decision and, if still used, becomes one
            // internal Sum or MainSum constraint.
            Action<MaterialConstraint> action = (x) =>
            {
                // These are the lots mapped to this constraint's material, minus any in the
                // unavailable set; they feed the no-lots and quantity checks below.
                var lots2 = lots.Where(y => lotIdToLinkedMaterialTypedIdMapper.GetValueForKey(y.Id) == x.MaterialTypedId && !notUsedLots.Contains(y.Id)).ToList();
                // Availability is checked only for amount-type constraints (Amount, AmountRecipe,
                // AmountExternalSum or no type) that have a minimum; any other constraint keeps
                // its own Use flag without lot checks.
                var use = x.Use;
                if (x.Minimum != null && (x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.Amount.Name || x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountRecipe.Name || x.ConstraintTypeName == null || x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountExternalSum.Name))
                {
                    // The constraint is already off, so nothing changes except the report entry.
                    if (!x.Use)
                    {
                        if (reportUnavailableMaterials)
                        {
                            productionOrdersOptimizerOptimizeResult.ProductionOrderReportUnavailableMaterialsResults.Add(new ProductionOrderReportUnavailableMaterialsResult(productionOrderCanOptimize.Id, x.MaterialTypedId, x.Code, ReasonMaterialUnavailable.NotUsedInProductionOrderConstraint));
                        }
                    }
                    else if (!lots2.Any())
                    {
                        // A required material with no usable lot is dropped rather than left for
                        // the solver to fail on.
                        use = false;
                        if (reportUnavailableMaterials)
                        {
                            productionOrdersOptimizerOptimizeResult.ProductionOrderReportUnavailableMaterialsResults.Add(new ProductionOrderReportUnavailableMaterialsResult(productionOrderCanOptimize.Id, x.MaterialTypedId, x.Code, ReasonMaterialUnavailable.NoLotsFound));
                        }
                    }
                    else if (checkQuantity)
                    {
                        // The required quantity is the minimum, scaled by the external factor for
                        // AmountExternalSum without a reference nutrient, then by minTotalWeight;
                        // e.g. minimum 0.05, factor 2, minTotalWeight 1000 gives 100.
                        var num = x.Minimum;
                        if (x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountExternalSum.Name && !procisionReferenceNutrientId.HasValue)
                        {
                            num = x.Minimum * productReferenceExternalConstraintFactor;
                        }
                        // With the default minTotalWeight of 0 the requirement is 0, so this check
                        // drops nothing unless lot quantities sum below zero.
                        num *= minTotalWeight;
                        // One lot with unlimited quantity makes the sum infinite, so the
                        // constraint is kept; otherwise lots of 40 and 50 against a requirement of
                        // 100 sum to 90 and the constraint is dropped.
                        if (lots2.Sum(lot => lot.HasUnlimitedQuantity ? Double.PositiveInfinity : lot.AvailableQuantity) < num)
                        {
                            use = false;
                            if (reportUnavailableMaterials)
                            {
                                productionOrdersOptimizerOptimizeResult.ProductionOrderReportUnavailableMaterialsResults.Add(new ProductionOrderReportUnavailableMaterialsResult(productionOrderCanOptimize.Id, x.MaterialTypedId, x.Code, ReasonMaterialUnavailable.MinimumMoreThenAvailableQuantity));
                            }
                        }
                    }
                }
                if (use)
                {
                    var internalMaterialConstraint = new InternalMaterialConstraint();
                    internalMaterialConstraint.Id = ++id;
                    // Multilevel orders get MainSum, all others Sum; the same choice is repeated
                    // in the other two passes.
                    internalMaterialConstraint.DomainSubTypeName = productionOrderCanOptimize.ProductionOrder.AllowMultilevel ? BestmixInternalMaterialConstraintType.MainSum.Name : BestmixInternalMaterialConstraintType.Sum.Name;
                    internalMaterialConstraint.Constraints = new ExtraConstraints();
                    internalMaterialConstraint.Minimum = x.Minimum;
                    internalMaterialConstraint.Maximum = x.Maximum;
                    internalMaterialConstraint.LowerLimit = x.LowerLimit;
                    internalMaterialConstraint.UpperLimit = x.UpperLimit;
                    // AmountExternalSum without a reference nutrient stays AmountExternalSum,
                    // AmountDM and AmountRef map to their Main forms, and the three Absolute types
                    // keep their names; every other type becomes AmountMain, including Amount,
                    // AmountRecipe, a missing type and AmountExternalSum with a reference
                    // nutrient.
                    internalMaterialConstraint.ConstraintTypeName = x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountExternalSum.Name && !procisionReferenceNutrientId.HasValue ? BestmixFormulaExtraMaterialConstraintType.AmountExternalSum.Name : x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountDM.Name ? BestmixFormulaExtraMaterialConstraintType.AmountDMMain.Name : x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountRef.Name ? BestmixFormulaExtraMaterialConstraintType.AmountRefMain.Name : x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.Absolute.Name ? BestmixFormulaExtraMaterialConstraintType.Absolute.Name : x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AbsoluteDM.Name ? BestmixFormulaExtraMaterialConstraintType.AbsoluteDM.Name : x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AbsoluteRef.Name ? BestmixFormulaExtraMaterialConstraintType.AbsoluteRef.Name : BestmixFormulaExtraMaterialConstraintType.AmountMain.Name;
                    // With a reference nutrient, AmountExternalSum takes the factor into its
                    // bounds instead of its type; e.g. minimum 0.1 with factor 3 becomes 0.3, and
                    // a null bound stays null.
                    if (procisionReferenceNutrientId.HasValue && x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountExternalSum.Name)
                    {
                        internalMaterialConstraint.Minimum *= productReferenceExternalConstraintFactor;
                        internalMaterialConstraint.Maximum *= productReferenceExternalConstraintFactor;
                        internalMaterialConstraint.LowerLimit *= productReferenceExternalConstraintFactor;
                        internalMaterialConstraint.UpperLimit *= productReferenceExternalConstraintFactor;
                    }
                    // An ingredient constraint sums only its own material, with weight 1.
                    if (x.IsIngredient)
                    {
                        internalMaterialConstraint.Constraints.NumeratorConstraints.Add(new ExtraConstraintValue(x.MaterialTypeName, x.Id, false)
                        {
                            Factor = 1f
                        });
                    }
                    else
                    {
                        // Otherwise every distinct linked material of the lots mapped to this
                        // material becomes a numerator term with weight 1; this join uses the full
                        // lot list, not the filtered lots2.
                        lotIdToLinkedMaterialTypedIdMapper.Where(y => y.Value == x.MaterialTypedId).Join(lots, y => y.Key, y => y.Id, (y, z) => z.LinkedMaterialTypedId).Distinct()
                            .ForEach(y =>
                            {
                                internalMaterialConstraint.Constraints.NumeratorConstraints.Add(new ExtraConstraintValue(y.DomainTypeName, y.Id, false)
                                {
                                    Factor = 1
                                });
                            });
                    }
                    // The detail info is copied only when the optimiser's subOptimal settings ask
                    // for overrule details.
                    if (subOptimal.Contains(SubOptimal.UseOverruleConstraintDetails))
                    {
                        internalMaterialConstraint.ConstraintDetailInfoOverrule = x.GetConstraintDetailInfo();
                    }
                    productionOrderCanOptimize.InternalMaterialConstraints.Add(internalMaterialConstraint);
                }
            };
            // Quantity checking works on the order's merged constraints; without it the formula
            // version's actual constraints are used.
            if (checkQuantity)
            {
                productionOrderCanOptimize.MergedMaterialConstraints.ForEach(action);
            }
            else
            {
                formulaVersionInformation.ActualMaterialConstraints.ForEach(action);
            }
            // This pass enumerates a copy of the constraints present before this method added
            // any, so the constraints added here are not processed again.
            existingInternalMaterialConstraints.Where(internalMaterialConstraint => internalMaterialConstraint.ExtraConstraintTypeName != BestmixInternalMaterialConstraintType.MainComb.Name | useCombinationConstraints).Where(x => productionOrderCanOptimize.ProductionOrder.AllowMultilevel || x.ExtraConstraintTypeName != BestmixInternalMaterialConstraintType.MainComb.Name).ForEach(internalMaterialConstraint =>
            {
                // Only snapshot entries that pass the filter above reach this step: MainComb
                // combination constraints need both useCombinationConstraints and a multilevel
                // order, and all other kinds always pass.
                var minimum = internalMaterialConstraint.Minimum;
                var maximum = internalMaterialConstraint.Maximum;
                var flag = minimum != null | maximum != null;
                // With a unit, unit bounds are preferred, each falling back to the plain bound,
                // but the constraint is kept only if a unit bound exists; one with only plain
                // bounds is skipped in that case.
                if (unit != null)
                {
                    minimum = internalMaterialConstraint.UnitMinimum ?? internalMaterialConstraint.Minimum;
                    maximum = internalMaterialConstraint.UnitMaximum ?? internalMaterialConstraint.Maximum;
                    flag = internalMaterialConstraint.UnitMinimum != null | internalMaterialConstraint.UnitMaximum != null;
                }
                if (flag)
                {
                    var internalMaterialConstraint2 = new InternalMaterialConstraint();
                    internalMaterialConstraint2.Id = ++id;
                    internalMaterialConstraint2.DomainSubTypeName = productionOrderCanOptimize.ProductionOrder.AllowMultilevel ? BestmixInternalMaterialConstraintType.MainSum.Name : BestmixInternalMaterialConstraintType.Sum.Name;
                    internalMaterialConstraint2.Constraints = new ExtraConstraints();
                    internalMaterialConstraint2.Minimum = minimum;
                    internalMaterialConstraint2.Maximum = maximum;
                    internalMaterialConstraint2.LowerLimit = internalMaterialConstraint.LowerLimit;
                    internalMaterialConstraint2.UpperLimit = internalMaterialConstraint.UpperLimit;
                    // MainComb maps to AmountMain, RefComb to AmountRefMain, and any other kind to
                    // AbsoluteDM.
                    internalMaterialConstraint2.ConstraintTypeName = internalMaterialConstraint.ExtraConstraintTypeName == BestmixInternalMaterialConstraintType.MainComb.Name ? BestmixFormulaExtraMaterialConstraintType.AmountMain.Name : internalMaterialConstraint.ExtraConstraintTypeName == BestmixInternalMaterialConstraintType.RefComb.Name ? BestmixFormulaExtraMaterialConstraintType.AmountRefMain.Name : BestmixFormulaExtraMaterialConstraintType.AbsoluteDM.Name;
                    internalMaterialConstraint2.ConstraintDetailInfoOverrule = internalMaterialConstraint.ConstraintDetailInfo;
                    // Each numerator term's factor is divided by 100, e.g. 25 becomes 0.25; a
                    // missing factor becomes 0 through GetValueOrDefault.
                    internalMaterialConstraint.CloneCollectionTo(x =>
                    {
                        ExtraConstraintValue extraConstraintValue = x.Clone();
                        extraConstraintValue.Factor = extraConstraintValue.Factor.ConvertToNullable().GetValueOrDefault() / 100.0;
                        internalMaterialConstraint2.Constraints.NumeratorConstraints.Add(extraConstraintValue);
                    }, x => x.Constraints.NumeratorConstraints);
                    productionOrderCanOptimize.InternalMaterialConstraints.Add(internalMaterialConstraint2);
                }
            });
            // External constraints use the same filter as the second pass, keyed on the Comb
            // sub-type.
            productionOrderCanOptimize.ExternalMaterialConstraints.Where(externalMaterialConstraint => externalMaterialConstraint.ExternalConstraint.DomainSubTypeName != BestmixExternalMaterialConstraintType.Comb.Name | useCombinationConstraints).Where(x => productionOrderCanOptimize.ProductionOrder.AllowMultilevel || x.ExternalConstraint.DomainSubTypeName != BestmixExternalMaterialConstraintType.Comb.Name).ForEach(externalMaterialConstraint =>
            {
                // As in the second pass, whether a unit is given decides which pair of bounds must
                // be present.
                var flag2 = externalMaterialConstraint.ExternalConstraint.Minimum != null | externalMaterialConstraint.ExternalConstraint.Maximum != null;
                if (unit != null)
                {
                    flag2 = externalMaterialConstraint.ExternalConstraint.UnitMinimum != null | externalMaterialConstraint.ExternalConstraint.UnitMaximum != null;
                }
                if (flag2)
                {
                    var minimum2 = externalMaterialConstraint.ExternalConstraint.Minimum;
                    var maximum2 = externalMaterialConstraint.ExternalConstraint.Maximum;
                    // With a unit the bounds come from UnitExternalConstraint, with no fallback to
                    // the plain bounds.
                    if (unit != null)
                    {
                        minimum2 = externalMaterialConstraint.UnitExternalConstraint.Minimum;
                        maximum2 = externalMaterialConstraint.UnitExternalConstraint.Maximum;
                    }
                    var internalMaterialConstraint3 = new InternalMaterialConstraint();
                    internalMaterialConstraint3.Id = ++id;
                    internalMaterialConstraint3.DomainSubTypeName = productionOrderCanOptimize.ProductionOrder.AllowMultilevel ? BestmixInternalMaterialConstraintType.MainSum.Name : BestmixInternalMaterialConstraintType.Sum.Name;
                    internalMaterialConstraint3.Constraints = new ExtraConstraints();
                    internalMaterialConstraint3.Minimum = minimum2;
                    internalMaterialConstraint3.Maximum = maximum2;
                    internalMaterialConstraint3.LowerLimit = externalMaterialConstraint.ExternalConstraint.LowerLimit;
                    internalMaterialConstraint3.UpperLimit = externalMaterialConstraint.ExternalConstraint.UpperLimit;
                    // The external constraint type is passed through unchanged, unlike in the
                    // other two passes.
                    internalMaterialConstraint3.ConstraintTypeName = externalMaterialConstraint.ExternalConstraint.ConstraintTypeName;
                    internalMaterialConstraint3.ConstraintDetailInfoOverrule = externalMaterialConstraint.ExternalConstraint.ConstraintDetailInfo;
                    // Numerator and denominator terms are both rescaled by 1/100, so the
                    // constraint keeps both sides of its terms.
                    externalMaterialConstraint.ExternalConstraint.Constraints.CloneCollectionTo(x =>
                    {
                        ExtraConstraintValue extraConstraintValue2 = x.Clone();
                        extraConstraintValue2.Factor = extraConstraintValue2.Factor.ConvertToNullable().GetValueOrDefault() / 100.0;
                        internalMaterialConstraint3.Constraints.NumeratorConstraints.Add(extraConstraintValue2);
                    }, x => x.NumeratorConstraints);
                    externalMaterialConstraint.ExternalConstraint.Constraints.CloneCollectionTo(x =>
                    {
                        ExtraConstraintValue extraConstraintValue3 = x.Clone();
                        extraConstraintValue3.Factor = extraConstraintValue3.Factor.ConvertToNullable().GetValueOrDefault() / 100.0;
                        internalMaterialConstraint3.Constraints.DenominatorConstraints.Add(extraConstraintValue3);
                    }, x => x.DenominatorConstraints);
                    // External constraints are appended last, so they take the highest ids from
                    // the shared counter.
                    productionOrderCanOptimize.InternalMaterialConstraints.Add(internalMaterialConstraint3);
                }
            });
        }
    }
}
