/*
 * Collects the results of sub-model solves in thread-safe collections: solver columns per formula,
 * overlay prices keyed by solver variable, and formula error and warning rows.
 */
using Bestmix.Domain;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Optimization.Solvers;
using System.Collections.Concurrent;

namespace Bestmix.Business.Helpers.Multiblend;

public class MultiblendSubModelsResult
{
    public ConcurrentBag<SolverColumnsForFormula> SolverColumns { get; init; }
    public ConcurrentDictionary<SolverVariable, (int? segmentStepId, int dimensionId, int slaveId, double price, double characteristicPrice)> OverlayPrices { get; init; }
    public ConcurrentQueue<FormulaMessageRow> FormulaErrors { get; init; }
    public ConcurrentQueue<FormulaMessageRow> FormulaWarnings { get; init; }
}
