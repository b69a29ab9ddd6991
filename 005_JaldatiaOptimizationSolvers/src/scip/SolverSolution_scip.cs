/*
 * Reads results back from the SCIP model after a solve and maps them to the generic solution
 * interface. Solution handles are fetched lazily under a lock and cached until a different
 * solution number is loaded; number 0 means the best solution. Values are mapped back from the
 * model's scaling and ratio rewrite. Variable values are divided by the value of the denominator
 * variable t, and the objective and duals are divided by the stored scale factors. Public reads
 * first check that the solver still has its model, because the handles point into it.
 */
using System;
using static Bestmix.Optimization.Solvers.scip.scip;

namespace Bestmix.Optimization.Solvers.scip
{
    internal class SolverSolution_scip : SolverSolution
    {
        private readonly Solver_scip solverscip;
        private readonly nint model;
        /// <summary>
        /// Handle of the loaded solution, where 0 means not fetched yet or not available.
        /// </summary>
        private nint sol = 0;
        /// <summary>
        /// All stored solutions, fetched once on the first request for a number other than 0.
        /// </summary>
        private nint[] sols = null;
        private int _solutionNumber = 0;
        private readonly object _solutionLock = new object();
        private readonly object _sensitivity_objLock = new object();
        private readonly object _sensitivity_rhsLock = new object();

        public SolverSolution_scip(ISolver solver) : base(solver)
        {
            this.solverscip = solver as Solver_scip;
            this.model = this.solverscip.model;
        }

        private void CheckHasModel()
        {
            if (!Solver.HasModel()) throw new Exception("Solution is not valid anymore. Probably ClearModel() was already called");
        }

        public override SolverStatus Status
        {
            get
            {
                CheckHasModel();
                // Time, gap and solution limits report Optimal alongside proven optimality; any
                // other status reports Infeasible.
                switch (solverscip.solvestat.Value)
                {
                    case SCIP_STATUS.SCIP_STATUS_OPTIMAL:
                    case SCIP_STATUS.SCIP_STATUS_TIMELIMIT:
                    case SCIP_STATUS.SCIP_STATUS_GAPLIMIT:
                    case SCIP_STATUS.SCIP_STATUS_SOLLIMIT:
                        return SolverStatus.Optimal;
                }
                return SolverStatus.Infeasible;
            }
        }

        public override double ObjectiveValue()
        {
            CheckHasModel();

            double val = 0;
            // For solution 0 the dual bound is returned, not the best solution's objective.
            if (_solutionNumber == 0)
                val = NativeMethods.SCIPgetDualbound(model);
            else
            {
                LoadSolution();
                val = NativeMethods.SCIPgetSolOrigObj(model, sol);
            }

            // With a ratio objective the denominator was normalized to _scaleObjectiveDenominator.
            // For a target of 3 and a numerator scale of 1, a model value of 12 gives a ratio of
            // 4.
            val /= solverscip._scaleObjectiveNumerator;
            if (solverscip._objectiveDenominatorVariable != null) val /= solverscip._scaleObjectiveDenominator;
            return val;
        }

        private nint variable(SolverVariable solverVariable) => solverscip.Variables[solverVariable];

        public override void LoadSolution()
        {
            LoadSolution(_solutionNumber);
        }

        public override int LoadSolution(int solutionNumber)
        {
            // Switching to another number clears the cached handle. The method returns -1 when no
            // solution exists for that number, otherwise 0.
            if (solutionNumber != _solutionNumber)
            {
                sol = 0;
                _solutionNumber = solutionNumber;
            }
            getSolution();
            return sol == 0 ? -1 : 0;
        }

        private void getSolution()
        {
            if (sol == 0)
            {
                // The outer test skips the lock once a handle is cached; the inner test stops two
                // threads from fetching it twice.
                lock (_solutionLock)
                {
                    if (sol == 0)
                    {
                        if (_solutionNumber == 0)
                        {
                            if (sols != null)
                            {
                                sol = sols[_solutionNumber];
                            }
                            else
                            {
                                sol = NativeMethods.SCIPgetBestSol(model);
                            }
                        }
                        else
                        {
                            if (sols == null)
                            {
                                sols = NativeMethods.SCIPgetSols(model);
                            }
                            // A number past the stored solutions leaves sol at 0.
                            sol = _solutionNumber < sols.Length ? sols[_solutionNumber] : 0;
                        }
                    }
                }
            }
        }

        public override double VariableValue(SolverVariable solverVariable)
        {
            CheckHasModel();

            getSolution();
            var varnumber = variable(solverVariable);
            var val = NativeMethods.SCIPgetSolVal(model, sol, varnumber);

            // Under the rewrite each column holds the value multiplied by t, so dividing by t's
            // value recovers it. t itself is returned raw, and t = 0 gives 0.
            if (!ReferenceEquals(solverVariable, solverscip._objectiveDenominatorVariable))
            {
                var denomvalue = ObjectiveDenominatorValue();
                if (denomvalue.HasValue)
                {
                    if (denomvalue.Value == 0) return 0;
                    val = val / denomvalue.Value;
                }
            }
            return val;
        }

        /// <summary>
        /// Null when there is no ratio objective; otherwise t's raw value read through
        /// VariableValue.
        /// </summary>
        private double? ObjectiveDenominatorValue() => solverscip._objectiveDenominatorVariable == null ? null : new Nullable<double>(VariableValue(solverscip._objectiveDenominatorVariable));

        public override void LoadSensitivity()
        {
            
        }

        private void get_sensitivity_obj() { }

        public override double? VariableLower(SolverVariable solverVariable)
        {
            CheckHasModel();
            get_sensitivity_obj();
            return null;
        }

        public override double? VariableUpper(SolverVariable solverVariable)
        {
            CheckHasModel();
            get_sensitivity_obj();
            return null;
        }

        public override double? VariableFromValue(SolverVariable solverVariable)
        {
            CheckHasModel();
            if (solverscip._objectiveDenominatorVariable != null) return null;
            get_sensitivity_obj();
            return null;
        }

        private void get_sensitivity_rhs() { }
        public override double? VariableDual(SolverVariable solverVariable)
        {
            CheckHasModel();

            var varNumber = variable(solverVariable);
            // A variable whose bounds became a bound row reports that row's dual instead of its
            // reduced cost.
            if (solverscip._variableBoundConstraint != null && solverscip._variableBoundConstraint.ContainsKey(varNumber))
                return ConstraintDual(solverscip._variableBoundConstraint[varNumber]);

            double? val = NativeMethods.SCIPgetVarRedcost(model, varNumber);
            if (val == 0) val = null;
            if (val.HasValue)
            {
                // equal to minimum or maximum, then no effect possible, so we return no value
                var value = VariableValue(solverVariable);
                // A reduced cost that is zero or of magnitude 1e99 or more gives null. So does one
                // for a variable within 1e-6 of its minimum or maximum. Any remaining value is
                // divided by the numerator scale.
                if (Math.Abs(val.Value) >= 1e+99 || (solverVariable.Minimum != null && Math.Abs(value - solverVariable.Minimum.Value) < 1e-6) || (solverVariable.Maximum != null && Math.Abs(solverVariable.Maximum.Value - value) < 1e-6))
                    val = null;
            }
            val /= solverscip._scaleObjectiveNumerator;
            return val;
        }

        public override double? VariableDualFrom(SolverVariable solverVariable)
        {
            CheckHasModel();
            if (solverscip._objectiveDenominatorVariable != null) return null;
            get_sensitivity_rhs();
            return null;
        }

        public override double? VariableDualTill(SolverVariable solverVariable)
        {
            CheckHasModel();
            if (solverscip._objectiveDenominatorVariable != null) return null;
            get_sensitivity_rhs();
            return null;
        }

        public override double? ConstraintDual(SolverConstraint solverConstraint)
        {
            CheckHasModel();
            get_sensitivity_rhs();
            var cons = solverConstraint as SolverConstraint_scip;
            double val = 0;
            int returnA = 0;
            var rc = NativeMethods.SCIPgetDualSolVal(model, cons.Cons, ref val, ref returnA);

            var scaleFactor = cons.ScaleFactor;
            // For a two-row range the first row's dual is zero when only the upper end binds, so
            // the second row is read together with its own scale factor.
            if (val == 0 && cons.Cons2 != 0)
            {
                rc = NativeMethods.SCIPgetDualSolVal(model, cons.Cons2, ref val, ref returnA);
                scaleFactor = cons.ScaleFactor2;
            }
            scaleFactor /= solverscip._scaleObjectiveNumerator;
            double? dual = val;
            if (dual == 0) dual = null;
            if (dual.HasValue)
            {
                if (Math.Abs(dual.Value) >= 1e+99) dual = null;
                else
                {
                    // The sign is flipped when SCIPgetDualSolVal sets returnA to a nonzero value.
                    if (returnA != 0) dual = -dual;
                    // With a raw dual of 2, a row factor of 0.5 and a numerator scale of 1, the
                    // result is 1. Under a ratio objective it is further multiplied by t /
                    // _scaleObjectiveDenominator.
                    dual = dual * scaleFactor;
                    var value = ObjectiveDenominatorValue();
                    if (value.HasValue)
                    {
                        dual = dual * (value.Value / solverscip._scaleObjectiveDenominator);
                    }
                }
            }

            return dual;
        }

        public override double? ConstraintDualFrom(SolverConstraint solverConstraint)
        {
            CheckHasModel();
            if (solverscip._objectiveDenominatorVariable != null) return null;
            get_sensitivity_rhs();
            return null;
        }

        public override double? ConstraintDualTill(SolverConstraint solverConstraint)
        {
            CheckHasModel();
            if (solverscip._objectiveDenominatorVariable != null) return null;
            get_sensitivity_rhs();
            return null;
        }

        public override string ToString()
        {
            // Checked first, because Status and ObjectiveValue would throw once the model is gone.
            if (!Solver.HasModel()) return "Solution is not valid anymore. Probably ClearModel() was already called";
            if (Status == SolverStatus.Infeasible) return "Infeasible";
            return string.Format("Feasible. Objective value = {0}", ObjectiveValue());
        }
    }
}
