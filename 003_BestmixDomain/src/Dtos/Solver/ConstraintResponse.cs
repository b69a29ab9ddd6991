/*
 * Carries a batch of solver constraints and relax requests together with bounds, denominator
 * columns and a delegate. It holds no logic, and the RestartLocal data classes each keep one in a
 * settable property.
 */
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using Bestmix.Optimization.Solvers;

namespace Bestmix.Domain.Dtos.Solver;

public class ConstraintResponse
{
    public List<SolverConstraint> Constraints { get; set; }
    public List<(SolverVariable Variable, RelaxType RequestType)> Relax { get; set; }
    public List<SolverColumn> ColumnsDenominator { get; set; }
    public double DenominatorBasisValue { get; set; }
    /// <summary>
    /// Returns a double from a column, an optimizable entity, two strings and an object.
    /// </summary>
    public Func<SolverColumn, ICanOptimize, string, string, object, double> ResolveFactorDenominator { get; set; }
    public ICanOptimize Entity { get; set; }
    public string DomainKeyConstraint { get; set; }
    public string DomainKeyDenominator { get; set; }
    public object CustomData { get; set; }
    public double? Minimum { get; set; }
    public double? Maximum { get; set; }
    public bool IsFixed { get; set; }
    public bool IsSwingOnlyConstraint { get; set; }
}
