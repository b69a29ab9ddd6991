/*
 * Reads the results of a solved lp_solve model and maps them back to variables and constraints,
 * checking before most reads that the solver still has a model. Under a ratio objective it undoes
 * the scaling: variable values are divided by the denominator column's value, the objective by the
 * denominator scale, and duals are rescaled, while range figures return null. Sensitivity arrays
 * are fetched once on first use and cached, and lookups treat the infinite value as no limit,
 * returning null.
 */
using System;
using System.Linq;

namespace Bestmix.Optimization.Solvers.LpSolve55
{
    internal class SolverSolution_lpsolve55 : SolverSolution
    {
        private readonly Solver_lpsolve55 solverlpsolve55;
        private readonly IntPtr model;
        private double infinite;
        private double[] objFrom = null;
        private double[] objTill = null;
        private double[] objFromValue = null;
        private double[] objTillValue = null;
        private double[] duals = null;
        private double[] dualsFrom = null;
        private double[] dualsTill = null;
        private readonly object _sensitivity_objLock = new object();
        private readonly object _sensitivity_rhsLock = new object();

        /// <summary>
        /// Caches the model handle and lp_solve's infinite value, against which sensitivity results
        /// are compared.
        /// </summary>
        public SolverSolution_lpsolve55(ISolver solver)
            : base(solver)
        {
            solverlpsolve55 = solver as Solver_lpsolve55;
            model = solverlpsolve55.model;
            infinite = lpsolve.NativeMethods.get_infinite(model);
        }

        private void CheckHasModel()
        {
            if (!Solver.HasModel())
                throw new Exception("Solution is not valid anymore. Probably ClearModel() was already called");
        }

        /// <summary>
        /// OPTIMAL, SUBOPTIMAL and PRESOLVED count as Optimal; any other stored status reads as
        /// Infeasible.
        /// </summary>
        public override SolverStatus Status
        {
            get
            {
                CheckHasModel();
                var r = solverlpsolve55.solvestat.Value;
                if (r == lpsolve.lpsolve_return.OPTIMAL ||
                    r == lpsolve.lpsolve_return.SUBOPTIMAL || r == lpsolve.lpsolve_return.PRESOLVED)
                {
                    return SolverStatus.Optimal;
                }
                return SolverStatus.Infeasible;
            }
        }

        public override double ObjectiveValue()
        {
            CheckHasModel();
            var v = lpsolve.NativeMethods.get_objective(model);
            // The denominator row pins the denominator expression to the scale rather than 1, so
            // dividing recovers the ratio; with scale 3, an objective of 6 gives 2.
            if (solverlpsolve55.ObjectiveDenominatorVariableColumn != 0)
                v /= solverlpsolve55._scaleObjectiveDenominator;
            return v;
        }

        private int column(SolverVariable solverVariable)
        {
            return solverlpsolve55.Variables[solverVariable];
        }

        public override void LoadSolution()
        {
        }

        /// <summary>
        /// Only one solution is offered: number 0 is accepted and any other throws.
        /// </summary>
        public override int LoadSolution(int solutionNumber)
        {
            if (solutionNumber != 0)
                throw new Exception("Solver_lpsolve55: LoadSolution not supported for a solutionNumber different from 0");
            else
                return 0;
        }

        public override double VariableValue(SolverVariable solverVariable)
        {
            CheckHasModel();
            var c = column(solverVariable);
            // lp_solve's primal result vector holds the objective at 0, then rows 1..NRows, then
            // columns, so column c sits at NRows + c.
            var vv = lpsolve.NativeMethods.get_var_primalresult(model, solverlpsolve55.NRows + c);
            // Model columns hold values multiplied by the denominator variable t, so dividing by t
            // restores them, and a zero t gives 0. The denominator itself is returned raw, which
            // also keeps ObjectiveDenominatorValue from recursing.
            if (c != solverlpsolve55.ObjectiveDenominatorVariableColumn)
            {
                double? od = ObjectiveDenominatorValue();
                if (od != null)
                {
                    if (od == 0)
                        return 0;
                    return vv / (double)od;
                }
            }
            return vv;
        }

        /// <summary>
        /// Null unless a ratio objective is set; otherwise the raw value of the denominator
        /// variable.
        /// </summary>
        private double? ObjectiveDenominatorValue()
        {
            if (solverlpsolve55.ObjectiveDenominatorVariableColumn == 0)
                return null;
            return (VariableValue(solverlpsolve55._objectiveDenominatorVariable));
        }

        public override void LoadSensitivity()
        {
            get_sensitivity_obj();
            get_sensitivity_rhs();
        }

        /// <summary>
        /// Loads objective ranging once; on failure every range is set to the infinite sentinels so
        /// lookups report no limit. Lookups read column - 1 because these arrays start at the first
        /// column.
        /// </summary>
        private void get_sensitivity_obj()
        {
            if (objFrom == null)
            {
                lock (_sensitivity_objLock)
                {
                    if (objFrom == null)
                    {
                        var zto = new double[1 + solverlpsolve55.NColumns];
                        var zfrom = new double[1 + solverlpsolve55.NColumns];
                        var zfromval = new double[1 + solverlpsolve55.NColumns];
                        if (lpsolve.NativeMethods.get_sensitivity_objex(model, zto, zfrom, zfromval, objTillValue) == 0)
                        {
                            for (int i = 0; i <= solverlpsolve55.NColumns; i++)
                            {
                                zto[i] = -infinite;
                                zfrom[i] = infinite;
                                zfromval[i] = -infinite;
                            }
                        }
                        objFrom = zto;
                        objTill = zfrom;
                        objFromValue = zfromval;
                    }
                }
            }
        }

        public override double? VariableLower(SolverVariable solverVariable)
        {
            CheckHasModel();
            get_sensitivity_obj();
            double? x = objFrom[column(solverVariable) - 1];
            return x == -infinite ? null : x;
        }

        public override double? VariableUpper(SolverVariable solverVariable)
        {
            CheckHasModel();
            get_sensitivity_obj();
            double? x = objTill[column(solverVariable) - 1];
            return x == infinite ? null : x;
        }

        public override double? VariableFromValue(SolverVariable solverVariable)
        {
            CheckHasModel();
            if (solverlpsolve55.ObjectiveDenominatorVariableColumn != 0)
                return null;
            get_sensitivity_obj();
            var x = objFromValue[column(solverVariable) - 1];
            return x == -infinite ? null : x;
        }

        /// <summary>
        /// Loads duals and their ranges once, laid out with row r at r - 1 and column c at NRows +
        /// c - 1. If sensitivity fails, plain duals are fetched and shifted down one into that
        /// layout, with ranges set to infinite.
        /// </summary>
        private void get_sensitivity_rhs()
        {
            if (duals == null)
            {
                lock (_sensitivity_rhsLock)
                {
                    if (duals == null)
                    {
                        var duals = new double[solverlpsolve55.NRows + solverlpsolve55.NColumns + 1];
                        var dualsfrom = new double[solverlpsolve55.NRows + solverlpsolve55.NColumns];
                        var dualstill = new double[solverlpsolve55.NRows + solverlpsolve55.NColumns];
                        if (lpsolve.NativeMethods.get_sensitivity_rhs(model, duals, dualsfrom, dualstill) == 0)
                        {
                            lpsolve.NativeMethods.get_dual_solution(model, duals);
                            int m = solverlpsolve55.NRows + solverlpsolve55.NColumns;
                            for (int i = 0; i < m; i++)
                            {
                                duals[i] = duals[i + 1];
                                dualsfrom[i] = -infinite;
                                dualstill[i] = infinite;
                            }
                        }
                        this.duals = duals;
                        this.dualsFrom = dualsfrom;
                        this.dualsTill = dualstill;
                    }
                }
            }
        }

        /// <summary>
        /// A variable with a bound row reports that row's dual through ConstraintDual; otherwise
        /// its reduced cost, with zero reported as null.
        /// </summary>
        public override double? VariableDual(SolverVariable solverVariable)
        {
            CheckHasModel();
            int column = this.column(solverVariable);
            if (solverlpsolve55._variableBoundConstraint != null && solverlpsolve55._variableBoundConstraint.ContainsKey(column))
                return ConstraintDual(solverlpsolve55._variableBoundConstraint[column]);
            get_sensitivity_rhs();
            double? x = duals[solverlpsolve55.NRows + column - 1];
            if (x == 0.0)
                return null;
            return x;
        }

        /// <summary>
        /// Range figures are not offered under a ratio objective.
        /// </summary>
        public override double? VariableDualFrom(SolverVariable solverVariable)
        {
            CheckHasModel();
            if (solverlpsolve55.ObjectiveDenominatorVariableColumn != 0)
                return null;
            get_sensitivity_rhs();
            var x = dualsFrom[solverlpsolve55.NRows + column(solverVariable) - 1];
            return x == -infinite ? null : x;
        }

        public override double? VariableDualTill(SolverVariable solverVariable)
        {
            CheckHasModel();
            if (solverlpsolve55.ObjectiveDenominatorVariableColumn != 0)
                return null;
            get_sensitivity_rhs();
            var x = dualsTill[solverlpsolve55.NRows + column(solverVariable) - 1];
            return x == infinite ? null : x;
        }

        /// <summary>
        /// A rewritten range constraint has two rows; when the first row's dual is zero the
        /// second's is used. Under a ratio objective the dual is multiplied by t divided by the
        /// scale, e.g. t = 0.5 and scale 2 multiply it by 0.25.
        /// </summary>
        public override double? ConstraintDual(SolverConstraint solverConstraint)
        {
            CheckHasModel();
            get_sensitivity_rhs();
            SolverConstraint_lpsolve55 sc = solverConstraint as SolverConstraint_lpsolve55;
            double? c = duals[sc.Row - 1];
            if (c == 0 && sc.Row2 != 0)
                c = duals[sc.Row2 - 1];
            if (c == 0)
                c = null;
            if (c != null)
            {
                var od = ObjectiveDenominatorValue();
                if (od != null)
                    c *= (double)od / solverlpsolve55._scaleObjectiveDenominator;
            }
            return c;
        }

        public override double? ConstraintDualFrom(SolverConstraint solverConstraint)
        {
            CheckHasModel();
            if (solverlpsolve55.ObjectiveDenominatorVariableColumn != 0)
                return null;
            get_sensitivity_rhs();
            SolverConstraint_lpsolve55 sc = solverConstraint as SolverConstraint_lpsolve55;
            // The range is taken from the same row whose dual ConstraintDual would use.
            double? cd = dualsFrom[sc.Row - 1];
            if (duals[sc.Row - 1] == 0 && sc.Row2 != 0)
                cd = dualsFrom[sc.Row2 - 1];
            return cd == -infinite ? null : cd;
        }

        public override double? ConstraintDualTill(SolverConstraint solverConstraint)
        {
            CheckHasModel();
            if (solverlpsolve55.ObjectiveDenominatorVariableColumn != 0)
                return null;
            get_sensitivity_rhs();
            SolverConstraint_lpsolve55 sc = solverConstraint as SolverConstraint_lpsolve55;
            double? cd = dualsTill[sc.Row - 1];
            if (duals[sc.Row - 1] == 0 && sc.Row2 != 0)
                cd = dualsTill[sc.Row2 - 1];
            return cd == infinite ? null : cd;
        }

        /// <summary>
        /// Model presence is checked first because Status and ObjectiveValue throw without one.
        /// </summary>
        public override string ToString()
        {
            if (!Solver.HasModel())
                return "Solution is not valid anymore. Probably ClearModel() was already called";
            else if (Status == SolverStatus.Infeasible)
                return "Infeasible";
            else
                return string.Format("Feasible. Objective value = {0}", ObjectiveValue());
        }
    }
}
