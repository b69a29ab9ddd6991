/*
 * Reports solver results for a model built through the solver proxy. Status comes from the proxy's
 * solvestat flag. The objective is divided by the proxy's numerator scale, and also by the
 * denominator scale when the objective is a ratio. Variable values are looked up by the column
 * number the proxy assigned to each variable. The getters that call CheckHasModel throw once the
 * model is gone.
 */
using System;
using System.Collections.Generic;

namespace Bestmix.Optimization.Solvers.proxy
{
    internal class SolverSolution_proxy : SolverSolution
    {
        readonly Solver_proxy solverproxy;
        /// <summary>
        /// Raw objective as stored, before the numerator and denominator scales are removed.
        /// </summary>
        internal double _objectiveValue;
        /// <summary>
        /// Keyed by column number from Solver_proxy.Variables.
        /// </summary>
        internal Dictionary<int, double> _variableValues;
        private int _solutionNumber = 0;

        public SolverSolution_proxy(ISolver solver) : base(solver) 
        {
            // All proxy fields below are read through this cast.
            solverproxy = solver as Solver_proxy;
        }

        private void CheckHasModel()
        {
            if (!Solver.HasModel()) throw new Exception("Solution is not valid anymore. Probably ClearModel() was already called");
        }

        public override SolverStatus Status
        {
            get
            {
                CheckHasModel(); ;
                return solverproxy.solvestat ? SolverStatus.Feasible : SolverStatus.Infeasible;
            }
        }

        public override double ObjectiveValue()
        {
            CheckHasModel();

            // A raw 12 with numerator scale 4 and denominator scale 3 gives 12 / 4 / 3 = 1.
            // Without a denominator variable the result would be 3.
            var result = _objectiveValue;
            result /= solverproxy._scaleObjectiveNumerator;
            if (solverproxy._objectiveDenominatorVariable != null)
                result /= solverproxy._scaleObjectiveDenominator;

            return result;
        }

        private int variable(SolverVariable solverVariable)
        {
            return solverproxy.Variables[solverVariable];
        }

        public override void LoadSolution()
        {
            LoadSolution(_solutionNumber);
        }

        /// <summary>
        /// Records the requested number and always returns 0.
        /// </summary>
        public override int LoadSolution(int solutionNumber)
        {
            if (solutionNumber != _solutionNumber)
            {
                _solutionNumber = solutionNumber;
            }
            
            getSolution();
            return 0;
        }

        private void getSolution()
        {
        }

        public override double VariableValue(SolverVariable solverVariable)
        {
            CheckHasModel();
            getSolution();
            var index = variable(solverVariable);
            // A column with no stored value reads as 0.
            if(!_variableValues.TryGetValue(index, out var ret))
                ret = 0;
            return ret;
        }

        public override void LoadSensitivity()
        {
        }

        private void get_sensitivity_obj()
        {
        }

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
            if (solverproxy._objectiveDenominatorVariable != null)
                return null;

            get_sensitivity_obj();

            return null; 
        }

        public override double? VariableDual(SolverVariable solverVariable)
        {
            CheckHasModel();
            return null;
        }

        public override double? VariableDualFrom(SolverVariable solverVariable)
        {
            return null;
        }

        public override double? VariableDualTill(SolverVariable solverVariable)
        {
            return null;
        }

        public override double? ConstraintDual(SolverConstraint solverConstraint)
        {
            return null;
        }

        public override double? ConstraintDualFrom(SolverConstraint solverConstraint)
        {
            return null;
        }

        public override double? ConstraintDualTill(SolverConstraint solverConstraint)
        {
            return null;
        }

        public override string ToString()
        {
            // The model check comes first because Status and ObjectiveValue below would throw
            // without a model.
            if (!Solver.HasModel()) return "Solution is not valid anymore. Probably ClearModel() was already called";

            if (Status == SolverStatus.Infeasible) return "Infeasible";
            
            return string.Format("Feasible. Objective value = {0}", ObjectiveValue());
        }
    }
}
