/*
 * Declares the contract a solver backend implements: creating and clearing a model, filling a
 * matrix through ISolverMatrix and committing it, setting objectives, bounds and options, then
 * solving to a SolverSolution. IDisposable lets a backend free what it holds. ObjectiveKind and
 * SolverStatus are backend-neutral values passed in and reported back.
 */
using System;
using System.Collections.Generic;

namespace Bestmix.Optimization.Solvers
{
    public interface ISolver : IDisposable
    {
        void CreateModel();
        void CreateModel(SolverSettings solverSettings);
        string GetVersionInfo();
        int SetParameters(string parameters);
        ISolverMatrix CreateMatrix();
        void ClearModel();
        bool HasModel();
        bool HasNewPercentage();
        /// <summary>
        /// The objective term is optional and defaults to null.
        /// </summary>
        void SetObjective(string name, ObjectiveKind objectiveKind, SolverTerm objective = null);
        /// <summary>
        /// rows is a params array, so the call also compiles with no row indices.
        /// </summary>
        void SetRowFunction(TypeRowFunction rowFunction, params int[] rows);
        void CommitMatrix(ISolverMatrix solverMatrix);
        int SetSolutions(int poolSearchMode, int count);
        void SetMIPGap(double value);
        int SetVariablesDifferentSolutions(List<SolverVariable> variables);
        SolverSolution Solve(SolverOptions solverOptions);
        void LogMPS();
        void Loglp();
        bool SolveGOP { get; set; }
        /// <summary>
        /// Either limit may be null.
        /// </summary>
        void SetVariableBound(SolverVariable solverVariable, double? minimum, double? maximum);
        void SetVariablesBound(List<SolverVariableBound> variableBounds);
        void SetObjective(SolverVariable solverVariable, double objective);
        void SetConstraintRange(SolverConstraint solverConstraint, double? minimum, double? maximum);
        Dictionary<SolverVariable, double> GetConstraintRow(SolverConstraint solverConstraint);
        void SetConstraintValue(SolverConstraint solverConstraint, SolverVariable solverVariable, double value);
    }

    public enum ObjectiveKind
    {
        Minimize,
        Maximize
    }

    public enum SolverStatus
    {
        Optimal,
        Infeasible,
        Feasible,
        Unbounded,
        /// <summary>No solution has been computed.</summary>
        Undefined,
        /// <summary>Stopped at the maximum relative MIP gap; the values are those of the best solution found.</summary>
        RelativeGapMaximumReached
    }
}
