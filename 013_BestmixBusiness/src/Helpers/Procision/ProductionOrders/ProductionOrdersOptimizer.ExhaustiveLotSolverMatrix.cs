/*
 * Builds mixed-integer constraints that tie how a production order may draw on lots to the order
 * in which those lots are meant to be used. One routine links each lot's three tuple variables to
 * the corresponding variables of the other lots in its set. It keeps a per-lot dictionary so that
 * a later call for the same lot can read the variable an earlier call stored. The other routine
 * sorts lots into priority groups and, for each adjacent pair of groups, adds a binary variable
 * per lot. That variable gates the lot's column variables and can only be switched on when shared
 * full-use binaries are set.
 */
using System.Data;
using Norrorel.Framework;
using Norrorel.Framework.Collections;
using Norrorel.Framework.Collections.ReadOnly;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Blobs;
using Bestmix.Business.Extensions;
using Bestmix.Business.Helpers.Solver;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision.RenreroImports;
using Bestmix.Domain.Dtos.Production;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Exporting;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Helpers.Blobs;
using Bestmix.Domain.Helpers.Procision;
using Bestmix.Domain.Procision;
using Bestmix.Optimization.Solvers;
using System.Diagnostics.CodeAnalysis;
using Bestmix.Domain.Helpers.Solver;

namespace Bestmix.Business.Helpers.Procision.ProductionOrders
{
    public partial class ProductionOrdersOptimizer
    {
        /// <summary>
        /// Adds at most one constraint per lot. Lots that count as started while the
        /// started-lot-first setting is on are skipped, as are lots with a column whose minimum
        /// reaches _tol; neither kind updates the dictionary.
        /// </summary>
        void CreateExhaustiveLotConstraint((Lot, List<SolverColumn>, SolverVariable, SolverVariable, SolverVariable) x,
            List<(Lot, List<SolverColumn>, SolverVariable, SolverVariable, SolverVariable)> exhaustiveLotsWithSolverColumnsExt,
            bool createExhaustiveConstraint, int n, ProductionOrder productionOrder,
            Dictionary<int, SolverVariable> solverVariableUseCumulBinaryPrevPerLot, ISolverMatrix solverMatrix)
        {
            if (!ProductionOrderHelper.StartedLotUseFirst || !x.Item1.IsStarted)
            {
                if (!x.Item2.Any(y => y.SolverVariable.Minimum.GetValueOrDefault() >= _tol))
                {
                    if (createExhaustiveConstraint)
                    {
                        SolverTerm term = null;
                        // Every other lot in the list adds its Item5 and subtracts its Item4. The
                        // lot itself is excluded by tuple equality.
                        exhaustiveLotsWithSolverColumnsExt.Where(y => y != x).ForEach(y =>
                        {
                            SolverTerm.Add(ref term, y.Item5);
                            SolverTerm.Add(ref term, -(SolverTerm)y.Item4);
                        });
                        // Reads the variable stored by an earlier call for this same lot id. If
                        // there is none, the term is simply left out.
                        var solverVariableUseCumulBinaryPrev = solverVariableUseCumulBinaryPrevPerLot.GetValueForKey(x.Item1.Id);
                        if (solverVariableUseCumulBinaryPrev != null)
                        {
                            SolverTerm.Add(ref term, -n * solverVariableUseCumulBinaryPrev);
                        }
                        SolverTerm.Add(ref term, -n * x.Item4);
                        SolverTerm.Add(ref term, n * x.Item3);
                        // Traced: with Item3 = 1, Item4 = 0 and no earlier variable, the
                        // constraint reduces to Σ(Item5 − Item4) ≤ 0 over the other lots. With
                        // Item4 = 1 instead, it becomes Σ ≤ n.
                        solverMatrix.AddConstraint($"RC{productionOrder.Id}_CanUseExh{x.Item1.Id}", term <= n);
                    }
                    // Stored even when no constraint was created, so that the next call for this
                    // lot id still finds it.
                    solverVariableUseCumulBinaryPrevPerLot[x.Item1.Id] = x.Item5;
                }
            }
        }

        /// <summary>
        /// Compares each priority group only with the group directly below it. The lowest group
        /// receives no constraints.
        /// </summary>
        void CreateProductionOrderExhaustiveSolverMatrixConstraints(ProductionOrder productionOrder, Dictionary<int, List<SolverColumn>> columnsByLotId,
            ISolverMatrix solverMatrix, Func<Lot, long?> priorityFunc, Dictionary<SolverVariable, HashSet<int>> allPriorities, double totalWeight)
        {
            // Lots whose priority is null, or which have no columns, are dropped before grouping.
            var lots = productionOrder.Lots.Where(x => priorityFunc(x).HasValue && columnsByLotId.ContainsKey(x.Id)).Select(x => (x, columnsByLotId[x.Id]))
                       .ToList();
            // Example: priorities 1, 1, 3 give the groups [a, b] and [c], so c is checked against
            // both a and b.
            var lotsByPriority = lots.OrderBy(x => priorityFunc(x.x).Value).GroupBy(x => priorityFunc(x.x).Value)
                                 .OrderBy(x => x.Key).ToList();
            for (var i = 1; i < lotsByPriority.Count; i++)
            {
                var lotsPreviousPriority = lotsByPriority[i - 1];
                var lotGroup = lotsByPriority[i];
                // Keyed by column EntityId and reset for each group, so lots in the same group
                // share one binary per entity.
                var solverVariablesFullUseBinAll = new Dictionary<int, SolverVariable>();
                lotGroup.Where(y => y.Item2.Any()).ForEach(y =>
                {
                    var solverVariablesFullUseBinary = new List<SolverVariable>();
                    lotsPreviousPriority
                            .Where(z => FulfillPriority(allPriorities, y.Item2, z.Item2))
                            .ForEach(z =>
                            {

                                foreach (var solverColumn in y.Item2)
                                {
                                    // Only the first variable that this column shares with the
                                    // earlier lot's columns is used; the break ends the search.
                                    foreach (var solverVariable in solverColumn.SolverVariables.Where(q => z.Item2.Select(c => c.SolverVariable).Contains(q)))
                                    {
                                        if (solverVariablesFullUseBinAll.TryGetValue(solverColumn.EntityId, out var solverVariableFullUseBin))
                                        {

                                            // The same binary can be added once for each earlier
                                            // lot that matches. Every copy raises the count used
                                            // by WillUse.
                                            solverVariablesFullUseBinary.Add(solverVariableFullUseBin);
                                        }
                                        else
                                        {

                                            solverVariableFullUseBin = new SolverVariable($"RC{productionOrder.Id}_{solverColumn.EntityId}_useTotal_bin",
                                                minimum: 0, maximum: 1);
                                            solverVariableFullUseBin.SetInteger();
                                            solverMatrix.AddVariable(solverVariableFullUseBin);
                                            solverVariablesFullUseBinAll[solverColumn.EntityId] = solverVariableFullUseBin;
                                            solverVariablesFullUseBinary.Add(solverVariableFullUseBin);
                                        }

                                        break;
                                    }
                                }
                            });
                    if (solverVariablesFullUseBinary.Any())
                    {
                        var solverVariableCanUse = new SolverVariable($"Lot{y.Item1.Id}_CanUse_bin",
                            minimum: 0, maximum: 1);
                        solverVariableCanUse.SetInteger();
                        solverMatrix.AddVariable(solverVariableCanUse);
                        // Comparing with a null maximum is false, so total never becomes null. It
                        // ends up as the largest of 0, the biggest column maximum and totalWeight.
                        double? total = 0;
                        SolverTerm term = null;
                        y.Item2.ForEach(x =>
                        {
                            var weight = x.SolverVariable.Maximum;
                            SolverTerm.Add(ref term, x.SolverVariable);
                            if (total == null || total < weight) total = weight;
                        });
                        if (total == null || total < totalWeight) total = totalWeight;
                        // When CanUse is 0, the lot's column variables must sum to at most 0. When
                        // it is 1, they are bounded by total.
                        solverMatrix.AddConstraint($"Lot{y.Item1.Id}_CanUse", term - total * solverVariableCanUse <= 0);

                        SolverTerm
                                solverTerm = solverVariablesFullUseBinary.Count * solverVariableCanUse;
                        solverVariablesFullUseBinary.ForEach(x => { SolverTerm.Add(ref solverTerm, -(SolverTerm)x); });
                        // With three listed binaries this reads 3·CanUse − (b1 + b2 + b3) ≤ 0.
                        // CanUse can therefore be 1 only if all three are 1.
                        solverMatrix.AddConstraint($"Lot{y.Item1.Id}_WillUse", solverTerm <= 0);
                    }
                });
            }
        }
    }
}
