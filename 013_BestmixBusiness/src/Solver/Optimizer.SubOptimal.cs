/*
 * After a solve, these members read the model's relaxation variables to report which formulas and
 * which constraints had to be relaxed, and to adjust the objective value. SubOptimalFormulas and
 * SubOptimalConstraints pair every constrained entry that has a Relax list with each of its relax
 * requests, then compare that request's variable value in the solution against _tol.
 * GetCorrectedObjectiveValue removes the cost of high-cost relax variables from the solver
 * objective. GetOverlayCorrection adds, for each nonzero overlay variable, the gap between its
 * overlay price and the price-list price. Every method reads the same SolverModel and
 * SolverSolution, so the solution passed in must come from solving that model.
 */
using Norrorel.Framework;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Enums;
using Bestmix.Optimization.Solvers;
using System.Collections.Concurrent;

namespace Bestmix.Business.Solver
{
    public sealed partial class Optimizer
    {
        /// <summary>
        /// SlackSolverVariables has only an internal setter and no initializer, so it stays null
        /// until code in this assembly assigns it after construction.
        /// </summary>
        public class SlackMaterialConstraint(MaterialConstraint materialConstraint, double? minimum = null, double? maximum = null)
        {
            public MaterialConstraint MaterialConstraint { get; } = materialConstraint;
            public double? Minimum { get; } = minimum;
            public double? Maximum { get; } = maximum;
            public List<SolverVariable> SlackSolverVariables { get; internal set; }
        }

        /// <summary>
        /// Links a material constraint to the typed id of the formula it belongs to.
        /// </summary>
        public class MaterialSensitivity(NorrorelTypedId formulaTypedId, MaterialConstraint materialConstraint)
        {
            public NorrorelTypedId FormulaTypedId { get; } = formulaTypedId;
            public MaterialConstraint MaterialConstraint { get; } = materialConstraint;
        }

        /// <summary>
        /// Links a restriction that has sensitivity data to the typed id of the formula it belongs
        /// to.
        /// </summary>
        public class RestrictionSensitivity(NorrorelTypedId formulaTypedId, IHasRestrictionSensitivity restriction)
        {
            public NorrorelTypedId FormulaTypedId { get; } = formulaTypedId;
            public IHasRestrictionSensitivity Restriction { get; } = restriction;
        }

        /// <summary>
        /// Returns an empty list when there is no solution, when the solution is unbounded, or when
        /// the model's SubOptimal setting is None. The HashSet means an entity with several relaxed
        /// constraints is listed once.
        /// </summary>
        public List<NorrorelTypedId> SubOptimalFormulas(SolverModel model, SolverSolution solverSolution, ICanOptimize mainEntity = null, int? mappedDimensionId = null)
        {
            var subOptimalSet = new HashSet<NorrorelTypedId>();
            if (solverSolution != null && solverSolution.Status != SolverStatus.Unbounded && model.SubOptimal != SubOptimal.None)
            {
                var mainEntityTypedId = mainEntity?.GetTypedId();
                // With a main entity, only the entries for that entity and dimension are scanned.
                // SelectMany yields one (entry, request) pair per relax request, so an entry with
                // two requests is checked twice.
                foreach (var withConstraint in (mainEntity == null ? model.WithConstraint : model.WithConstraintForMainEntity(mainEntityTypedId, mappedDimensionId))
                    .Where(x => x.ConstraintResponse.Relax != null)
                    .SelectMany(x => x.ConstraintResponse.Relax, (x, y) => (x, y))
                    .ToList())
                {
                    // Comparing against _tol rather than zero keeps tiny numerical leftovers in
                    // slack variables from marking a formula as sub-optimal.
                    if (solverSolution.VariableValue(withConstraint.y.Variable) > _tol)
                    {
                        subOptimalSet.Add(withConstraint.x.ConstraintResponse.Entity.GetTypedId());
                    }
                }
            }
            return [.. subOptimalSet];
        }

        /// <summary>
        /// Unlike SubOptimalFormulas, an unbounded solution is not skipped here. Its relax values
        /// are read as 0, so only constraints for which Relax returns false are reported.
        /// </summary>
        public List<SubOptimalConstraint> SubOptimalConstraints(ICanOptimize mainFormula, SolverModel model,
            SolverSolution solverSolution, List<FormulaNoRelaxConstraint> formulaNoRelaxConstraints,
            ICanOptimize mainEntity = null, int? mappedDimensionId = null)
        {
            var subOptimalSet = new HashSet<SubOptimalConstraint>();
            if (solverSolution != null)
            {
                if (model.SubOptimal != SubOptimal.None)
                {
                    // Groups the no-relax rows into a set of (RelaxType, DomainKeyConstraint)
                    // pairs per formula id, which collapses duplicate rows. A null list leaves the
                    // dictionary null, and it is passed to Relax that way.
                    var formulaNoRelaxConstraintDictionary = formulaNoRelaxConstraints?.GroupBy(x => x.FormulaTypedId)
                        .ToDictionary(g => g.Key, g => g.Select(x => (x.RelaxType, x.DomainKeyConstraint)).ToHashSet());

                    var mainEntityTypedId = mainEntity == null ? null : mainEntity?.GetTypedId();

                    foreach (var withConstraint in (mainEntity == null ? model.WithConstraint : model.WithConstraintForMainEntity(mainEntityTypedId, mappedDimensionId))
                                                                        .Where(x => x.ConstraintResponse.Relax != null)
                                                                        .SelectMany(x => x.ConstraintResponse.Relax, (x, y) => (x, y))
                                                                        .ToList())
                    {
                        double variableValue = 0;
                        if (solverSolution.Status != SolverStatus.Unbounded)
                        {
                            variableValue = solverSolution.VariableValue(withConstraint.y.Variable);
                        }
                        // A constraint is reported either when its slack is actually used or when
                        // Relax rejects this entity, relax type and domain key, based on the
                        // no-relax dictionary.
                        if (variableValue > _tol || !Relax(formulaNoRelaxConstraintDictionary, withConstraint.x.ConstraintResponse.Entity, withConstraint.y.RequestType, withConstraint.x.ConstraintResponse.DomainKeyConstraint))
                        {
                            var entity = withConstraint.x.ConstraintResponse.Entity;
                            var entityTypedId = entity.GetTypedId();
                            // A nonzero CloneFromId sends the report to the entity it was cloned
                            // from, resolved through mainFormula, so the entity and its typed id
                            // both refer to the source entity.
                            if (entity.CloneFromId != 0)
                            {
                                var x = new NorrorelTypedId() { DomainTypeName = entityTypedId.DomainTypeName, Id = entity.CloneFromId };
                                entity = mainFormula.GetSelfOrInclude(x);
                                entityTypedId = entity.GetTypedId();
                            }

                            string relaxKey = withConstraint.x.ConstraintResponse.DomainKeyConstraint;
                            if (!string.IsNullOrWhiteSpace(relaxKey))
                            {
                                // Only the four material-constraint relax types carry a domain key
                                // that may need remapping. Other keys are reported as they are.
                                if (withConstraint.y.RequestType == RelaxType.LowerMaterialConstraint ||
                                    withConstraint.y.RequestType == RelaxType.UpperMaterialConstraint ||
                                    withConstraint.y.RequestType == RelaxType.LowerMaterialConstraintOnSite ||
                                    withConstraint.y.RequestType == RelaxType.UpperMaterialConstraintOnSite)
                                {
                                    // The key is remapped only when it has exactly three parts:
                                    // the prefix followed by an integer id, the Recipe type name,
                                    // and a boolean. The id must also be negative. For a key of
                                    // the form prefix -5, Recipe, true, recipe -5 is looked up and
                                    // the key is rebuilt from its CloneFromId with maximum true.
                                    var keyParts = relaxKey.Split(Constants.DOMAINKEYSEPARATOR);
                                    if (keyParts.Length == 3 && keyParts[0].StartsWith(Constants.DOMAINKEYPREFIX) &&
                                        keyParts[1] == BestmixDomainType.Recipe.Name && int.TryParse(keyParts[0].Substring(Constants.DOMAINKEYPREFIX.Length), out var entityId) &&
                                        bool.TryParse(keyParts[2], out var maximumValue) && entityId < 0)
                                    {
                                        var x = new NorrorelTypedId() { DomainTypeName = keyParts[1], Id = entityId };
                                        entity = mainFormula.GetSelfOrInclude(x);
                                        relaxKey = new MaterialConstraint(keyParts[1], entity.CloneFromId, maximumValue).DomainKey;
                                    }
                                }
                            }

                            // The result of Add is discarded. Duplicates, as defined by
                            // SubOptimalConstraint's equality, are dropped.
                            _ = subOptimalSet.Add(new SubOptimalConstraint(withConstraint.x.MainEntityTypedId, entityTypedId, withConstraint.y.RequestType, withConstraint.x.ConstraintDetailInfo, relaxKey));
                        }
                    }
                }
            }
            return [.. subOptimalSet];
        }

        /// <summary>
        /// Example: an objective of 1000 with one high-cost relax variable at quantity 2 and
        /// objective coefficient 100 gives 1000 - 200 = 800. A null solution returns 0. All
        /// WithConstraint entries are scanned, not only those of one main entity.
        /// </summary>
        public double GetCorrectedObjectiveValue(SolverModel model, SolverSolution solverSolution)
        {
            double highCostsCompensation = 0;
            if (solverSolution != null && solverSolution.Status != SolverStatus.Unbounded && model.SubOptimal != SubOptimal.None)
            {
                #region Calculate high costs compensation
                foreach (var withConstraint in model.WithConstraint.Where(x => x.ConstraintResponse.Relax != null)
                                                .SelectMany(x => x.ConstraintResponse.Relax, (x, y) => (x, y))
                                                .Where(x => RelaxNeedsHighCost(x.y.RequestType)).ToList())
                {
                    var quantity = solverSolution.VariableValue(withConstraint.y.Variable);

                    if (quantity > _tol)
                    {
                        // The unit cost is this variable's own coefficient in the objective, so
                        // subtracting quantity times cost removes exactly what the variable added.
                        double cost = GetCostForSolverVariable(model, withConstraint.y.Variable);
                        highCostsCompensation += quantity * cost;
                    }
                }
                #endregion
            }

            // When no compensation applies, the raw objective is returned unchanged.
            return (solverSolution?.ObjectiveValue() ?? 0) - highCostsCompensation;
        }

        /// <summary>
        /// Only overlay entries whose mappedDimensionId equals the argument are used, and a null
        /// argument matches only null entries. Example: quantity 10, overlay price 2.5, price-list
        /// price 2.0 and conversion factor 1 add 10 × 0.5 × 1 = 5.
        /// </summary>
        public double GetOverlayCorrection(int? mappedDimensionId, int ingredientPricelistId, SolverModel model, SolverSolution solverSolution, ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>> pricesCacheBySiteAndPriceListId)
        {
            double overlayCorrection = 0;
            ConcurrentDictionary<SolverVariable, (int? mappedDimensionId, int ingredientId, int ingredientTypedIdSite, double conversionFactor, double priceKgCurrency)> overlayPrices = model.OverlayPrices;
            if (overlayPrices != null)
            {
                // Lazy builds the CostsHelper only when a price is missing from the cache, so runs
                // where the cache has every price never create one.
                var costsHelper = new Lazy<CostsHelper>(() => new CostsHelper(_businessServices, _unitConverterPrice, _overrideCurrencyId, _overridePriceWeightUnitId));
                foreach (var overlayPrice in overlayPrices.Where(x => x.Value.mappedDimensionId == mappedDimensionId))
                {
                    var quantity = solverSolution.VariableValue(overlayPrice.Key);
                    if (quantity != 0)
                    {
                        // The cache is keyed by site, then price list, then ingredient id. Any
                        // missing level, or a null cache, gives 0.
                        var ingredientPricelistPrice = pricesCacheBySiteAndPriceListId?.GetValueForKey(overlayPrice.Value.ingredientTypedIdSite)?.GetValueForKey(ingredientPricelistId)?.GetValueForKey(NorrorelTypedId.Create(BestmixDomainType.Ingredient, overlayPrice.Value.ingredientId))?.VisualPriceOnProduct ?? 0;
                        // A zero price, whether missing or stored as zero, falls back to the price
                        // CostsHelper applies for a missing ingredient price. If that is null, the
                        // price stays 0.
                        if (ingredientPricelistPrice == 0)
                        {
                            var (price, _) = costsHelper.Value.ApplyPriceForMissingIngredientPriceIfRequired(ingredientPricelistId, null, BestmixDomainType.Recipe.Name);
                            ingredientPricelistPrice = price ?? 0;
                        }
                        overlayCorrection += quantity * (overlayPrice.Value.priceKgCurrency - ingredientPricelistPrice) * overlayPrice.Value.conversionFactor;
                    }
                }
            }
            return overlayCorrection;
        }

        /// <summary>
        /// Walks the objective's linked list of terms through Next() and adds up the coefficients
        /// of every term for this variable. Repeated terms are summed, and a variable that does not
        /// appear returns 0.
        /// </summary>
        static double GetCostForSolverVariable(SolverModel model, SolverVariable solverVariable)
        {
            double sum = 0;
            var solverTerm = model.Objective;
            while (solverTerm != null)
            {
                if (solverTerm.Variable == solverVariable)
                {
                    sum += solverTerm.Coefficient;
                }

                solverTerm = solverTerm.Next();
            }

            return sum;
        }
    }
}
