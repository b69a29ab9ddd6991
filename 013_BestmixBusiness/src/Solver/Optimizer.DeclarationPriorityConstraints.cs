/*
 * Builds solver constraints that keep label declarations in their priority order. For each
 * priority ordering, every constraint at one priority level is paired with every constraint at the
 * next level. The term passed to AddConstraintToModel is the first constraint's weighted
 * participation sum minus the second's, with a tolerance as its bounds. Water-declaring
 * constraints get a negative correction from the water-carrying columns of the top-level
 * constraint. Each compared pair of term lists is also appended to the model's declaration
 * priority terms. A public wrapper runs the equal-compositions overload inside a fresh submodel
 * and commits it.
 */
using Norrorel.Framework;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Enums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Optimization.Solvers;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Microsoft.CodeAnalysis.Scripting;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Business.Solver
{
    public sealed partial class Optimizer
    {
        /// <summary>
        /// Builds all priority constraints for mainEntity into subModel. It reads
        /// declarationConstraints, the optional extraDeclarationConstraints and solverColumns, and
        /// stops early with subModel.Error set when two paired constraints use different
        /// recalculate-to-hundred keys. It also stops early when a key is combined with
        /// recalculating to a hundred or a fixed total.
        /// </summary>
        private void CreateDeclarationPriorityConstraints(SolverModel model, SolverSubModel subModel, ICanOptimize mainEntity, int? mappedDimensionId, List<SolverColumn> solverColumns, double toleranceOnTotal, string prefix, string postfix, List<DeclarationConstraint> declarationConstraints, List<LabelingListOfIngredientDetailExtraConstraint> extraDeclarationConstraints, SubOptimal subOptimal, Dictionary<NorrorelTypedId, HashSet<(RelaxType, string)>> dontRelaxByFormulaTypedId)
        {

            // Rows without a priority level are skipped. The remaining rows are grouped by priority
            // id, so each group describes one label ordering. A constraint with several priority
            // rows can appear in more than one group.
            var declarationConstraintsWithPriority = (from ailod in declarationConstraints
                                                      from priority in ailod.Priorities ?? []
                                                      where priority.Priority != null
                                                      group (LabelingDetailPriorityRow: priority, Constraint: ailod) by priority.Id into g
                                                      where g.Any()
                                                      select g).ToList();

            // With no prioritised rows nothing is added, and the model's priority term list is not
            // fetched.
            if (declarationConstraintsWithPriority.Any())
            {
                // Columns that take part in the top-level constraint. Later they decide whether
                // the water correction is also added when recalculating to a hundred.
                var topColumns = new HashSet<SolverColumn>();
                var columnsWithWater = new List<(double, SolverColumn)>(); // multiplied by its quotient
                var equalCompositionsConstraint = declarationConstraints.FirstOrDefault(e => e.TopLevel); // make sure that the colums with equalCompositionsConstraint are included
                if (equalCompositionsConstraint != null)
                {
                    foreach (var solverColumn in solverColumns)
                    {
                        // Only columns with a nonzero participation in the top-level constraint
                        // count as top columns.
                        var declarationValue = equalCompositionsConstraint.MaterialsParticipationRehydrated.GetValueForKey(solverColumn.DeclarationKey);
                        if (declarationValue != 0)
                        {
                            topColumns.Add(solverColumn);
                        }
                        // The water factor of a column sums its participation over every Water
                        // constraint; for example, 0.3 and 0.1 give 0.4. Both lists stay empty
                        // when no top-level constraint exists.
                        declarationValue = declarationConstraints
                                            .Where(ec => ec.Water)
                                            .Sum(ec => ec.MaterialsParticipationRehydrated.GetValueForKey(solverColumn.DeclarationKey));
                        if (declarationValue != 0)
                        {
                            columnsWithWater.Add((declarationValue, solverColumn));
                        }
                    }
                }
                // When the evaporation sub-optimal option is on, the constraints may be relaxed
                // through the objective function and the declaration. Otherwise they are not
                // relaxed.
                RelaxType evaporationDependentMaterials = subOptimal.Contains(SubOptimal.EvaporationIngredientEqualsEvaporationIngredientOfFormula) ? RelaxType.TermInObjectiveFunction | RelaxType.Declaration : RelaxType.None;
                // Priority term pairs built below are appended to this list held by the model for
                // this entity and dimension.
                var declarationPriorityTerms = model.DeclarationPriorityTermsForEntity(mappedDimensionId, mainEntity.GetTypedId(), true);
                foreach (var priorityColumn in declarationConstraintsWithPriority)
                {
                    // Counts the rows in this ordering, not the distinct priority levels; the
                    // value 2 is tested when the constraint is added.
                    int numberOfOccurrences = priorityColumn.Count();
                    // do not relax when this declarationconstraint is also an extra constraint 
                    LabelingListOfIngredientDetailExtraConstraint declarationPriorityWithConstraint = extraDeclarationConstraints?.FirstOrDefault(e => e.PriorityId == priorityColumn.Key) ?? new LabelingListOfIngredientDetailExtraConstraint()
                    {
                        PriorityId = priorityColumn.Key,
                    };
                    // The cost fields of the matched or newly created extra constraint are cleared
                    // before it is passed along with the priority constraint.
                    declarationPriorityWithConstraint.VisualCostTill = null;
                    declarationPriorityWithConstraint.VisualCostFrom = null;
                    declarationPriorityWithConstraint.VisualCostUnit = null;
                    declarationPriorityWithConstraint.CostTill = null;
                    declarationPriorityWithConstraint.CostFrom = null;
                    declarationPriorityWithConstraint.CostUnit = null;

                    // Splits the ordering by priority value in ascending order. For example,
                    // priorities A=1, B=1, C=2, D=3 give levels {A,B}, {C}, {D}.
                    var equalPriorityDeclarationConstraints = priorityColumn.GroupBy(e => e.LabelingDetailPriorityRow.Priority, e => (e.Constraint, e.LabelingDetailPriorityRow.Priority)).OrderBy(e => e.Key).ToArray();
                    // Only neighbouring levels are compared, so the example yields the pairs A–C,
                    // B–C and C–D. An ordering with one level yields no constraint.
                    for (var index = 0; index < equalPriorityDeclarationConstraints.Length - 1; index++)
                    {
                        foreach (var equalPriorityDeclarationConstraint1 in equalPriorityDeclarationConstraints[index])
                        {
                            var declarationConstraint1 = equalPriorityDeclarationConstraint1.Constraint;
                            var id = equalPriorityDeclarationConstraint1.Priority;
                            // Every constraint of the lower level is paired with every constraint
                            // of the next level, so equal priorities are not compared with each
                            // other.
                            foreach (var equalPriorityDeclarationConstraint2 in equalPriorityDeclarationConstraints[index + 1])
                            {
                                var declarationConstraint2 = equalPriorityDeclarationConstraint2.Constraint;
                                // en nu bouwen we de sommen:
                                //       \ deel constraint prioriteit 1  \    \ deel constraint prioriteit 2  \   \deel constraint prioriteit 3 \ ... 
                                //     Som(d(1)xv(1) ... d(n)xv(n))  min  Som(d(m)xv(m) ... d(n)xv(n))  min  Som(d(m)xv(m)  ... d(n)xv(n))  min  ...
                                List<(double, SolverVariable)> varCol1 = new List<(double, SolverVariable)>(solverColumns.Count);
                                List<(double, SolverVariable)> varCol2 = new List<(double, SolverVariable)>(solverColumns.Count);
                                List<(DeclarationConstraint, List<(double, SolverVariable)>)> declarationConstraintWithTerms = new List<(DeclarationConstraint, List<(double, SolverVariable)>)>();
                                declarationConstraintWithTerms.Add((declarationConstraint1, varCol1));
                                declarationConstraintWithTerms.Add((declarationConstraint2, varCol2));
                                foreach (var declarationConstraintWithTerm in declarationConstraintWithTerms)
                                {
                                    // Collects a (participation, variable) term for every column
                                    // whose declaration key matches a material key. A key matching
                                    // several columns adds one term per column.
                                    declarationConstraintWithTerm.Item1.MaterialsParticipationRehydrated.ForEach(materialPart =>
                                    {
                                        foreach (var column in solverColumns)
                                        {
                                            if (column.DeclarationKey == materialPart.Key)
                                            {
                                                declarationConstraintWithTerm.Item2.Add((materialPart.Value, column.SolverVariable));
                                            }
                                        }
                                    });
                                    // A water constraint also gets each water column with a
                                    // negative factor, scaled by that column's inverse evaporation
                                    // factor.
                                    if (declarationConstraintWithTerm.Item1.Water)
                                    {
                                        foreach (var (factor, solverColumn) in columnsWithWater)
                                        {
                                            // we add these with -1. In other words the formula must contain this amount of water more than the product
                                            declarationConstraintWithTerm.Item2.Add((-factor * ResolveInvEvaporationFactor(solverColumn, mainEntity), solverColumn.SolverVariable));
                                        }
                                    }
                                }
                                // create sums and constraints if needed:
                                SolverTerm term = null;
                                // The term is the first constraint's weighted sum minus the
                                // second's. Its bounds come from the tolerance worked out below.
                                varCol1.ForEach(e => term += e.Item1 * e.Item2);
                                varCol2.ForEach(e => term -= e.Item1 * e.Item2);
                                // The minimum difference of the extra constraint is the tolerance;
                                // without one it is 0.
                                var tol = declarationPriorityWithConstraint.MinimumDifferencePerc ?? default;
                                if (tol != 0)
                                {
                                    // Tiny tolerances are snapped. A value of 5E-11 becomes 0,
                                    // 5E-07 becomes _tol, and 0.02 stays 0.02.
                                    if (tol <= 1.01E-10)
                                    {
                                        tol = 0;
                                    }
                                    else if (tol < 1.01E-06)
                                    {
                                        tol = _tol;
                                    }
                                }
                                // only if need to add some restriction: otherwise its empty
                                if (tol != 0)
                                {
                                    // Both constraints must share the same recalculate-to-hundred
                                    // key. Otherwise the error is set and the whole method
                                    // returns, leaving constraints already added in subModel.
                                    if (declarationConstraint1.RecalculateToHundredKey != declarationConstraint2.RecalculateToHundredKey)
                                    {
                                        subModel.Error = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeRecalculateToHundredQuadratic2);
                                        return;
                                    }
                                    var processSolverColumns = (IEnumerable<SolverColumn>)null;
                                    var recalculateToHundred = declarationConstraint1.RecalculateToHundred;
                                    var recalculateToHundredKey = declarationConstraint1.RecalculateToHundredKey;
                                    {
                                        // A total counts as fixed when the entity has an
                                        // evaporation limit or a total on a sub level.
                                        var hasTotal = mainEntity.HasEvaporationTill || mainEntity.HasTotalOnSub;
                                        var absTol = 1.0;
                                        // Only with no recalculation and no total does an absolute
                                        // composition matter. With a tight total tolerance and a
                                        // known TotalWeight, the tolerance becomes absolute; for
                                        // example, 0.02 times 1000 gives 20.
                                        if (!recalculateToHundred && recalculateToHundredKey == null && !hasTotal)
                                        {
                                            hasTotal = mainEntity.HasAbsoluteComposition;
                                            if (hasTotal)
                                            {
                                                if (toleranceOnTotal < _tol)
                                                {
                                                    var totalWeight = mainEntity.TotalWeight;
                                                    if (totalWeight != null)
                                                    {
                                                        hasTotal = false;
                                                        absTol = (double)totalWeight;
                                                    }
                                                }
                                            }
                                        }
                                        // Without a fixed total the tolerance is multiplied by
                                        // absTol, which is 1 unless the total weight was taken
                                        // above.
                                        if (!hasTotal)
                                        {
                                            tol = tol * absTol;
                                        }
                                        // A recalculate key cannot be combined with recalculating
                                        // to a hundred or with a fixed total. That case sets the
                                        // error and returns.
                                        if (recalculateToHundredKey != null)
                                        {
                                            if (recalculateToHundred || hasTotal)
                                            {
                                                subModel.Error = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeRecalculateToHundredQuadratic1);
                                                return;
                                            }
                                            // The separator keeps key "A" matching "A|x" but not
                                            // "AB|x".
                                            var key = recalculateToHundredKey + "|";
                                            processSolverColumns = solverColumns.Where(e => e.DeclarationKey.StartsWith(key)).ToList();
                                        }
                                        else if (recalculateToHundred || hasTotal)
                                        {
                                            processSolverColumns = solverColumns;
                                        }
                                    }
                                    // When columns were selected, by key, by recalculating to a
                                    // hundred or by a fixed total, their variables are added to
                                    // the term with coefficient 1.
                                    if (processSolverColumns != null)
                                    {
                                        processSolverColumns.ForEach(subSolverColumn => term += subSolverColumn.SolverVariable);
                                        // When recalculating to a hundred touches a top column,
                                        // the water columns are also subtracted with their water
                                        // factor.
                                        if (recalculateToHundred && processSolverColumns.Any(topColumns.Contains))
                                        {
                                            columnsWithWater.ForEach(columnWithWater => term += columnWithWater.Item1 * -1 * columnWithWater.Item2.SolverVariable);
                                        }
                                        // The selected columns replace the tolerance, so the
                                        // constraint is added with zero bounds.
                                        tol = 0;
                                    }
                                }
                                // The name joins the priority row key and both constraint keys.
                                // The extra constraint is passed only when the ordering has
                                // exactly two rows or evaporation relaxing is on.
                                AddConstraintToModel<DeclarationPriorityWithConstraint>(subModel, mainEntity, mainEntity, mappedDimensionId, prefix + "RC" + mainEntity.Id + "DeclarationPrio_" + priorityColumn.First().LabelingDetailPriorityRow.DomainKey + "_" + declarationConstraint1.DomainKey + "_" + declarationConstraint2.DomainKey + postfix, tol, null, tol, null,
                                    evaporationDependentMaterials, dontRelaxByFormulaTypedId,
                                    () => $"Prioriteit {id}/{id + 1} in {mainEntity.GetTypedId()}", declarationConstraint1.DomainKey + "|" + declarationConstraint2.DomainKey, term,
                                    (numberOfOccurrences == 2 || evaporationDependentMaterials == (RelaxType.TermInObjectiveFunction | RelaxType.Declaration)) ? declarationPriorityWithConstraint : null,
                                    declarationConstraints, true);
                                // The pair is recorded even when the tolerance is zero.
                                declarationPriorityTerms.Add((varCol1, varCol2));
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Builds the equal-compositions constraints in a submodel of its own and commits it into
        /// model after the overload finishes.
        /// </summary>
        public void CreateEqualCompositionsConstraints(SolverModel model, ConcurrentBag<SolverColumnsForFormula> allSolverColumnsForIncludedRecipesThatOccurMultipleTimes, bool removeRedundantFixedQuadraticConstraints, BlendOptimizationMethod blendOptimizationMethod, int blendOptimizationScaleFactor)
        {
            // A fresh submodel is created for each call, so the overload does not write into a
            // submodel shared with other constraint builders.
            var subModel = new SolverSubModel(model, 1);
            CreateEqualCompositionsConstraints(model, subModel, allSolverColumnsForIncludedRecipesThatOccurMultipleTimes, removeRedundantFixedQuadraticConstraints, blendOptimizationMethod, blendOptimizationScaleFactor);
            model.CommitSubModel(subModel);
        }
    }
}
