/*
 * Turns constraint and variable definitions into numbered text lines for a solver model, and
 * supports an objective that is a ratio by routing bounds through a shared denominator variable.
 * AddConstraint sums linear and quadratic coefficients per variable, drops near-zero entries and
 * picks the relation. It scales the coefficients through the solver proxy's scale helper and
 * writes one or two lines, taking row numbers from the proxy's shared NRows counter. AddVariable
 * assigns column numbers from NColumns. SetObjectiveHasDenominator must come before
 * ratio-transformed constraints are added, and SetObjectiveDenominator may run only once per
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Optimization.Solvers.proxy
{
    internal class SolverMatrix_proxy : ISolverMatrix
    {
        private readonly Solver_proxy _solver_proxy;

        /// <summary>
        /// Set by the first SetObjectiveDenominator call so that a second call throws.
        /// </summary>
        private bool _objectiveDenominatorSet = false;

        public SolverMatrix_proxy(Solver_proxy Solver_proxy)
        {
            _solver_proxy = Solver_proxy;
        }

        /// <summary>
        /// Defaults to applying the denominator transform and to scaling down.
        /// </summary>
        public SolverConstraint AddConstraint(string name, SolverTerm solverTerm)
        {
            return AddConstraint(name, solverTerm, true);
        }

        public SolverConstraint AddConstraint(string name, SolverTerm solverTerm, bool transformForObjectiveDenominator)
        {
            return AddConstraint(name, solverTerm, transformForObjectiveDenominator, true);
        }

        public SolverConstraint AddConstraint(string name, SolverTerm solverTerm, bool transformForObjectiveDenominator, bool scaleDown)
        {
            _solver_proxy.CheckHasModel();

            // LESolverTerm's coefficient acts as the lower bound (written with >=) and
            // GESolverTerm's as the upper bound (written with <=). A bound at or beyond the
            // proxy's infinite value counts as absent.
            var LESolverTerm   = solverTerm.GE;
            if (LESolverTerm != null && LESolverTerm.Coefficient <= -_solver_proxy.infinite) 
                LESolverTerm = null;
            var GESolverTerm = solverTerm.LE;
            if (GESolverTerm != null && GESolverTerm.Coefficient >= _solver_proxy.infinite) 
                GESolverTerm = null;

            // A sums coefficients per variable, for example 2 x + 3 x gives A[x] = 5. QA sums per
            // ordered pair, so (x, y) and (y, x) are separate keys.
            Dictionary<SolverVariable, double> A = new Dictionary<SolverVariable, double>();
            Dictionary<(SolverVariable Var1, SolverVariable Var2), double> QA = new Dictionary<(SolverVariable, SolverVariable), double>();

            for (; solverTerm != null; solverTerm = solverTerm.Next())
            {
                // Constant terms (no variable) and zero coefficients never reach the matrix.
                if (solverTerm.Variable != null && !solverTerm.Coefficient.Equals(0))
                {
                    SolverVariable variable;

                    var value = solverTerm.Coefficient;

                    // The throw happens while only local dictionaries are filled, so the model is
                    // left unchanged.
                    if (transformForObjectiveDenominator && _solver_proxy._objectiveDenominatorVariable != null)
                    {
                        if (solverTerm.Variable.Integer)
                        {
                            throw new Exception("Variable cannot be integer if objective is a ratio");
                        }

                        if (solverTerm.Variable.SemiContinuous)
                        {
                            throw new Exception("Variable cannot be semi-continuous if objective is a ratio");
                        }
                    }

                    variable = solverTerm.Variable;
                    if (solverTerm.Variable2 == null)
                    {
                        double a = 0;
                        A.TryGetValue(variable, out a);
                        A[variable] = a + value;
                    }
                    else
                    {
                        var variable2 = solverTerm.Variable2;
                        var velems = (Var1:variable, Var2:variable2);
                        double a = 0;
                        QA.TryGetValue(velems, out a);
                        QA[velems] = a + value;
                    }
                }
            }

            if (transformForObjectiveDenominator && _solver_proxy._objectiveDenominatorVariable != null)
            {
                var variable = _solver_proxy._objectiveDenominatorVariable;

                A[variable] = -(LESolverTerm?.Coefficient ?? GESolverTerm?.Coefficient ?? 0);
            }

            var solverConstraint = new SolverConstraint_proxy();

            // ToList takes a snapshot so entries can be removed during the loop. The denominator
            // entry is dropped too when its bound is near zero.
            foreach (var kvp in A.ToList())
                if (Math.Abs(kvp.Value) < SolverSettings.Small_matrix_value)
                        A.Remove(kvp.Key);
            
            foreach (var kvp in QA.ToList())
                if (Math.Abs(kvp.Value) < SolverSettings.Small_matrix_value)
                    QA.Remove(kvp.Key);

            var minimum = transformForObjectiveDenominator && _solver_proxy._objectiveDenominatorVariable != null ? 0 :
                (LESolverTerm != null ? LESolverTerm.Coefficient : GESolverTerm != null ? GESolverTerm.Coefficient : 0);

            // A set minimum alone gives >=, a set maximum alone gives <=, and equal values give =.
            // Under the transform with two equal bounds, both become 0, giving "= 0".
            double? scalableMinimum = null;
            double? scalableMaximum = null;
            if (transformForObjectiveDenominator && _solver_proxy._objectiveDenominatorVariable != null
                && GESolverTerm != null && LESolverTerm != null && 
                GESolverTerm.Coefficient == LESolverTerm.Coefficient)
            {
                scalableMaximum = minimum;
                scalableMinimum = scalableMaximum;
            }
            else if (LESolverTerm != null)
            {
                scalableMinimum = minimum;
            }
            else if (GESolverTerm != null)
            {
                scalableMaximum = minimum;
            }

            if (LESolverTerm != null && GESolverTerm != null)
                if (!transformForObjectiveDenominator || _solver_proxy._objectiveDenominatorVariable == null)
                    scalableMaximum = GESolverTerm.Coefficient;

            name = name.ToAnsi();

            // __n indexes the next free slot in solverConstraint.Line, and __s builds the shared
            // left-hand side text.
            int __n = 0;
            string __s = "";
            var A_alist = A.Values.ToArray();
            var QA_alist = QA.Values.ToArray();

            double sf;
            // In the linear case, the factor comes from the bound and A_alist, and A_alist is what
            // gets printed. Quadratic terms get one factor for both arrays and mark the constraint
            // NonLinear.
            if (!QA.Any())
            {
                sf = _solver_proxy._scaleHelper.ScaleVector(scalableMinimum ?? scalableMaximum, scaleDown, A_alist);
            }
            else
            {
                sf = _solver_proxy._scaleHelper.ScaleFactor(scalableMinimum ?? scalableMaximum, scaleDown, A_alist, A_alist.Length, QA_alist, QA_alist.Length);
                _solver_proxy._scaleHelper.ScaleVector(A_alist, A_alist.Length, sf);
                _solver_proxy._scaleHelper.ScaleVector(QA_alist, QA_alist.Length, sf);
                solverConstraint.NonLinear = true;
            }

            // A Dictionary's Keys and Values enumerate in the same order, so A_keys[i] pairs with
            // A_alist[i].
            var A_keys = A.Keys.ToArray();
            for (int i = 0; i < A.Count; i++)
                __s += FormattableString.Invariant($" {(A_alist[i] >= 0 ? "+" : "")}{A_alist[i]} {A_keys[i].Name}");

            if (solverConstraint.NonLinear)
            {
                // Joins the quadratic block to a non-empty linear part, e.g. " +2 x + [ +1 x * y
                // ]".
                if (!string.IsNullOrWhiteSpace(__s)) __s += " +";
                __s += " [";
                var QA_keys1 = QA.Keys.Select(x => x.Var1).ToArray();
                var QA_keys2 = QA.Keys.Select(x => x.Var2).ToArray();

                for (int i = 0; i < QA.Count; i++)
                    __s += FormattableString.Invariant($" {(QA_alist[i] >= 0 ? "+" : "")}{QA_alist[i]} {QA_keys1[i].Name} * {QA_keys2[i].Name}");
                __s += " ]";
            }


            // The right side is multiplied by the same sf as the coefficients so the constraint
            // keeps its meaning. A range takes two rows, "_lo" in Row and "_up" in Row2. With no
            // bound at all, no line is written and Row is not assigned.
            if (scalableMinimum != null && scalableMaximum != null)
            {
                if (scalableMinimum == scalableMaximum)
                {
                    solverConstraint.Line[__n++] = FormattableString.Invariant($" {name}:{__s} = {scalableMinimum * sf}");
                    solverConstraint.Row = ++_solver_proxy.NRows;
                }
                else
                {
                    solverConstraint.Line[__n++] = FormattableString.Invariant($" {name}_lo:{__s} >= {scalableMinimum * sf}");
                    solverConstraint.Row = ++_solver_proxy.NRows;

                    solverConstraint.Line[__n++] = FormattableString.Invariant($" {name}_up:{__s} <= {scalableMaximum * sf}"); solverConstraint.Row2 = ++_solver_proxy.NRows;
                }
            }
            else if (scalableMinimum != null)
            {
                solverConstraint.Line[__n++] = FormattableString.Invariant($" {name}:{__s} >= {scalableMinimum * sf}");
                solverConstraint.Row = ++_solver_proxy.NRows;
            }
            else if (scalableMaximum != null)
            {
                solverConstraint.Line[__n++] = FormattableString.Invariant($" {name}:{__s} <= {scalableMaximum * sf}");
                solverConstraint.Row = ++_solver_proxy.NRows;
            }
            solverConstraint.ScaleFactor = sf;

            // Writes the upper side of a ratio-transformed range as its own row: sum - U t <= 0,
            // where U is GESolverTerm's coefficient.
            if (LESolverTerm != null && GESolverTerm != null && transformForObjectiveDenominator && _solver_proxy._objectiveDenominatorVariable != null &&
                GESolverTerm.Coefficient != LESolverTerm.Coefficient)
            {
                var variable = _solver_proxy._objectiveDenominatorVariable;

                A[variable] = -GESolverTerm.Coefficient;

                // A still holds unscaled sums, since the earlier arrays were copies. This line is
                // scaled on its own, with its factor kept in ScaleFactor2.
                A_alist = A.Values.ToArray();
                sf = _solver_proxy._scaleHelper.ScaleVector((double?)0,scaleDown, A_alist);

                var A_keys2 = A.Keys.ToArray();

                __s = $" {name}_2:";
                for (int i = 0; i < A.Count; i++)
                    __s += FormattableString.Invariant($" {(A_alist[i] >= 0 ? "+" : "")}{A_alist[i]} {A_keys2[i].Name}");

                __s += $" <= 0.0";
                solverConstraint.Line[__n++] = __s;
                solverConstraint.Row2 = ++_solver_proxy.NRows;
                solverConstraint.ScaleFactor2 = sf;
            }

            // Each constraint is registered, including one that wrote no line.
            _solver_proxy.solverConstraints.Add(solverConstraint);

            var sc = solverConstraint;
            return sc;
        }

        public void AddVariable(SolverVariable solverVariable)
        {
            _solver_proxy.CheckHasModel();

            double? minimum = solverVariable.Minimum;
            double? maximum = solverVariable.Maximum;

            var name = solverVariable.Name.ToAnsi();

            // Columns are numbered from 1 by pre-increment. Dictionary.Add throws if the variable
            // was already added.
            _solver_proxy.Variables.Add(solverVariable, ++_solver_proxy.NColumns);
            // Clearing the bounds stops SetVariableBound's equality shortcut from skipping them,
            // so the ratio check is applied to the captured bounds.
            solverVariable.SetBound(null, null);

            SetVariableBound(solverVariable, minimum, maximum);
        }

        public void SetVariableBound(SolverVariable solverVariable, double? minimum, double? maximum)
        {
            // Unchanged bounds return before the model check.
            if (minimum == solverVariable.Minimum && maximum == solverVariable.Maximum)
                return;

            if (!_solver_proxy.HasModel()) throw new Exception("CreateModel must be called first");
            // Throws KeyNotFoundException for a variable never passed to AddVariable.
            var col = _solver_proxy.Variables[solverVariable];

            // Under a ratio objective, only integer variables, a fixed zero upper bound with a
            // non-negative lower bound, or a zero lower bound with no upper bound are accepted.
            // Any other bound would have to be scaled by the denominator.
            if (_solver_proxy._objectiveDenominatorVariable == null || solverVariable.Integer 
                    || ((minimum ?? 0) >= 0 && maximum == 0)
                    || ((minimum ?? 0) == 0 && maximum == null))
            {
                // OK
            }
            else
            {
                throw new NotImplementedException("SetVariableBound not implemented when there is an objective denominator");
            }

            solverVariable.SetBound(minimum, maximum);
        }

        public void AddVariables(IEnumerable<SolverVariable> solverVariables)
        {
            foreach (SolverVariable solverVariable in solverVariables)
                AddVariable(solverVariable);
        }

        /// <summary>
        /// Creates the denominator variable only once, so repeated calls do nothing.
        /// </summary>
        public void SetObjectiveHasDenominator()
        {
            if (_solver_proxy._objectiveDenominatorVariable == null)
            {
                _solver_proxy._objectiveDenominatorVariable = new SolverVariable("objectiveDenominator");
                AddVariable(_solver_proxy._objectiveDenominatorVariable);
            }
        }

        public void SetObjectiveDenominator(SolverTerm objective)
        {
            if (_objectiveDenominatorSet)
                throw new Exception("Solver_proxy.SetObjectiveDenominator: Objective denominator already set");

            // Set before any work, so even a call that fails later blocks a retry.
            _objectiveDenominatorSet= true;

            var objectiveDenominatorVariable = _solver_proxy._objectiveDenominatorVariable;
            // Clearing the variable makes the AddConstraint call below skip the transform and the
            // integer and semi-continuous checks. It is restored afterwards.
            _solver_proxy._objectiveDenominatorVariable = null;

            var solverTerm = objective;
            _solver_proxy._scaleObjectiveDenominator = 0;
            long n_nonzero = 0;
            // Averages the absolute nonzero coefficients, so 2 x - 4 y gives (2 + 4) / 2 = 3. With
            // no nonzero term, the scale falls back to 1.
            for (; solverTerm != null; solverTerm = solverTerm.Next())
            {
                if (solverTerm.Variable != null)
                {
                    double coefficient = solverTerm.Coefficient;

                    if (!coefficient.Equals(0))
                    {
                        _solver_proxy._scaleObjectiveDenominator += Math.Abs(coefficient);
                        n_nonzero++;
                    }
                }
            }

            if (n_nonzero > 0)
                _solver_proxy._scaleObjectiveDenominator /= n_nonzero;
            if (_solver_proxy._scaleObjectiveDenominator == 0)
                _solver_proxy._scaleObjectiveDenominator = 1;

            // Fixes the denominator expression to the scale with an equality row, e.g. 3 <=
            // objective <= 3.
            AddConstraint("ObjectiveDenominator", (_solver_proxy._scaleObjectiveDenominator <= objective <= _solver_proxy._scaleObjectiveDenominator));

            _solver_proxy._objectiveDenominatorVariable = objectiveDenominatorVariable;

            // Creates the denominator variable here if none existed before the call.
            SetObjectiveHasDenominator();

            //a bound must be specified for variables
            foreach (var kvp in _solver_proxy.Variables)
                if ((kvp.Key.Minimum ?? 0) != 0 || kvp.Key.Maximum != null)
                { 
                    var kvminimum = kvp.Key.Minimum;
                    var kvmaximum = kvp.Key.Maximum;

                    kvp.Key.SetBound(null, null);
                    SetVariableBound(kvp.Key, kvminimum, kvmaximum);
                }
        }
    }
}
