/*
 * Declares how a model is filled before commit: variables are added singly or in bulk and bounded,
 * and constraints are built from SolverTerm values, with overloads adding objective-denominator
 * transformation and scale-down flags.
 */
using System.Collections.Generic;

namespace Bestmix.Optimization.Solvers
{
    public interface ISolverMatrix
    {
        void AddVariable(SolverVariable solverVariable);
        void AddVariables(IEnumerable<SolverVariable> solverVariables);
        void SetVariableBound(SolverVariable solverVariable, double? minimum, double? maximum);
        SolverConstraint AddConstraint(string name, SolverTerm solverTerm);
        SolverConstraint AddConstraint(string name, SolverTerm solverTerm, bool transformForObjectiveDenominator);
        SolverConstraint AddConstraint(string name, SolverTerm solverTerm, bool transformForObjectiveDenominator, bool scaleDown);
        void SetObjectiveDenominator(SolverTerm objective);
        void SetObjectiveHasDenominator();
    }
}
