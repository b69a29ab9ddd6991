/*
 * Builds the SCIP model's columns and rows from the generic solver terms and keeps the wrapper's
 * bookkeeping in step with the native model. AddConstraint walks a linked chain of terms and
 * merges repeated variables into linear and quadratic coefficient maps. It then scales those
 * coefficients and creates a linear or nonlinear SCIP constraint, numbering rows through the
 * solver's shared NRows counter. Once a denominator variable t exists for a ratio objective,
 * constraints added with the transform flag are rewritten against t. Bounds on non-integer
 * variables then turn into separate bound rows, recorded in _variableBoundConstraint.
 * SetObjectiveDenominator adds the normalization row untransformed and then re-applies bounds set
 * earlier, so those also become bound rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Bestmix.Optimization.Solvers.scip.scip;

namespace Bestmix.Optimization.Solvers.scip
{
    internal class SolverMatrix_scip : ISolverMatrix
    {
        /// <summary>
        /// Owning solver, which supplies the model handle, the Variables map, the row and column
        /// counters, the scaling helper and the ratio-objective state that this class reads and
        /// changes.
        /// </summary>
        private readonly Solver_scip _solver_scip;
        public SolverMatrix_scip(Solver_scip solver_scip)
        {
            _solver_scip = solver_scip;
        }
        /// <summary>
        /// Guards SetObjectiveDenominator so the normalization row is added only once for this
        /// matrix.
        /// </summary>
        private bool _objectiveDenominatorSet = false;
        /// <summary>
        /// Adds with the ratio rewrite applied and coefficient scaling allowed.
        /// </summary>
        public SolverConstraint AddConstraint(string name, SolverTerm solverTerm)
        {
            return AddConstraint(name, solverTerm, true);
        }
        public SolverConstraint AddConstraint(string name, SolverTerm solverTerm, bool transformForObjectiveDenominator)
        {
            return AddConstraint(name, solverTerm, transformForObjectiveDenominator, true);
        }
        /// <summary>
        /// Returns the SolverConstraint_scip that is also appended to the solver's constraint list.
        /// With a ratio objective and a range whose ends differ, it holds two SCIP rows (Cons and
        /// Cons2).
        /// </summary>
        public SolverConstraint AddConstraint(string name, SolverTerm solverTerm, bool transformForObjectiveDenominator, bool scaleDown)
        {
            _solver_scip.CheckHasModel();

            var st_minimum = solverTerm.GE;
            // A lower end at or below minus the solver's infinity counts as absent, so a term
            // built as -infinite <= x <= 5 keeps only its upper side.
            if (st_minimum != null && st_minimum.Coefficient <= -_solver_scip.infinite) st_minimum = null;

            var st_maximum = solverTerm.LE;
            if (st_maximum != null && st_maximum.Coefficient >= _solver_scip.infinite) st_maximum = null;

            // Coefficients are keyed by SCIP variable handle, so a variable repeated in the chain
            // is summed: 2x + 3x gives one entry of 5.
            var dict_var_value = new Dictionary<nint, double>();
            var dict_var_value_quadratic = new Dictionary<ValueTuple<nint, nint>, double>();
            while (solverTerm != null)
            {
                if (solverTerm.Variable != null)
                {
                    nint varNumber = 0;
                    var value = solverTerm.Coefficient;
                    // A zero coefficient keeps handle 0 and is removed later by the small-value
                    // filter. The integer and semi-continuous checks only run for nonzero terms,
                    // because under the rewrite the column stands for the value multiplied by t.
                    if (value != 0)
                    {
                        if (transformForObjectiveDenominator && _solver_scip._objectiveDenominatorVariable != null)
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
                        varNumber = _solver_scip.Variables[solverTerm.Variable];
                    }
                    if (solverTerm.Variable2 == null)
                    {
                        // add term
                        var curvalue = 0.0;
                        dict_var_value.TryGetValue(varNumber, out curvalue);
                        dict_var_value[varNumber] = curvalue + value;
                    }
                    else
                    {
                        // Quadratic keys are ordered pairs, so x*y and y*x are kept as separate
                        // entries.
                        var varNumber2 = _solver_scip.Variables[solverTerm.Variable2];
                        var key = new ValueTuple<nint, nint>(varNumber, varNumber2);
                        var curvalue = 0.0;
                        dict_var_value_quadratic.TryGetValue(key, out curvalue);
                        dict_var_value_quadratic[key] = curvalue + value;
                    }
                }
                solverTerm = solverTerm.Next();
            }
            if (transformForObjectiveDenominator && _solver_scip._objectiveDenominatorVariable != null)
            {
                var varNumber = _solver_scip.Variables[_solver_scip._objectiveDenominatorVariable];
                // The constant side moves to the left as a coefficient on t, taken from the lower
                // end when present: 2x + 3y >= 10 becomes 2x + 3y - 10t >= 0. This assignment
                // replaces any coefficient t already had in the term.
                dict_var_value[varNumber] = -(st_minimum?.Coefficient ?? st_maximum?.Coefficient ?? 0);
            }

            var scipConstraint = new SolverConstraint_scip();

            // Entries smaller in magnitude than SolverSettings.Small_matrix_value are dropped
            // before scaling. ToList takes a copy, so the dictionary can be changed while looping.
            foreach (var item in dict_var_value.ToList()) if (System.Math.Abs(item.Value) < SolverSettings.Small_matrix_value) dict_var_value.Remove(item.Key);
            foreach (var item in dict_var_value_quadratic.ToList()) if (System.Math.Abs(item.Value) < SolverSettings.Small_matrix_value) dict_var_value_quadratic.Remove(item.Key);
            // Under the rewrite the right side is 0. Otherwise it is the lower end, or the upper
            // end when there is no lower end.
            var minvalue = (transformForObjectiveDenominator && _solver_scip._objectiveDenominatorVariable != null) ? 0 : (st_minimum != null ? st_minimum.Coefficient : (st_maximum != null ? st_maximum.Coefficient : 0));
            double? scipMinValue = null, scipMaxvalue = null;
            // An equality under the rewrite becomes 0 <= ... <= 0. A range with different ends
            // keeps only its lower side in this row and gets its upper side as a second row
            // further down.
            if (transformForObjectiveDenominator && _solver_scip._objectiveDenominatorVariable != null && st_maximum != null && st_minimum != null && st_maximum.Coefficient == st_minimum.Coefficient)
            {
                scipMaxvalue = minvalue;
                scipMinValue = scipMaxvalue;
            }
            else if (st_minimum != null)
            {
                scipMinValue = minvalue;
            }
            else if (st_maximum != null)
            {
                scipMaxvalue = minvalue;
            }

            // Without the rewrite a range keeps both ends in one row, e.g. 2 <= x + y <= 8.
            if (st_minimum != null && st_maximum != null)
                if (!transformForObjectiveDenominator || _solver_scip._objectiveDenominatorVariable == null) scipMaxvalue = st_maximum.Coefficient;

            _solver_scip.SCIPfreeReoptSolve();
            name = Extensions.ToAnsi(name);

            var vals = dict_var_value.Values.ToArray();
            if (dict_var_value_quadratic.Any() == false)
            {
                // The factor is chosen from the coefficients and one bound, and both sides are
                // multiplied by it. A missing side stays null through the lifted multiplication
                // and falls back to the solver's infinity.
                scipConstraint.ScaleFactor = _solver_scip._scaleHelper.ScaleVector(scipMinValue ?? scipMaxvalue, scaleDown, vals);

                nint cons = 0;
                var rc = NativeMethods.SCIPcreateConsBasicLinear(_solver_scip.model, ref cons, name, dict_var_value.Count,
                   dict_var_value.Keys.ToArray(),
                   vals,
                   scipMinValue * scipConstraint.ScaleFactor ?? -_solver_scip.infinite, scipMaxvalue * scipConstraint.ScaleFactor ?? _solver_scip.infinite);
                if (rc != SCIP_RETCODE.SCIP_OKAY) throw new Exception("scip.SCIPcreateConsBasicLinear failed");

                rc = NativeMethods.SCIPaddCons(_solver_scip.model, cons);
                if (rc != SCIP_RETCODE.SCIP_OKAY) throw new Exception("scip.SCIPaddCons failed");
                scipConstraint.Cons = cons;
            }
            else
            {
                var valsquadratic = dict_var_value_quadratic.Values.ToArray();
                // For a quadratic row the factor is computed over the linear and quadratic
                // coefficients together, and then both arrays are scaled by it.
                scipConstraint.ScaleFactor = _solver_scip._scaleHelper.ScaleFactor(scipMinValue ?? scipMaxvalue, scaleDown, vals, vals.Length, valsquadratic, valsquadratic.Length);
                _solver_scip._scaleHelper.ScaleVector(vals, vals.Length, scipConstraint.ScaleFactor);
                _solver_scip._scaleHelper.ScaleVector(valsquadratic, valsquadratic.Length, scipConstraint.ScaleFactor);

                nint consExpr = 0;
                var rc = NativeMethods.SCIPcreateExprQuadratic(_solver_scip.model, ref consExpr, dict_var_value.Count,
                    dict_var_value.Keys.ToArray(),
                    vals,
                    dict_var_value_quadratic.Count, dict_var_value_quadratic.Keys.Select(x => x.Item1).ToArray(),
                    dict_var_value_quadratic.Keys.Select(x => x.Item2).ToArray(),
                    valsquadratic,
                    0,
                    0);
                if (rc != SCIP_RETCODE.SCIP_OKAY) throw new Exception("scip.SCIPcreateExprQuadratic failed");

                nint cons = 0;
                rc = NativeMethods.SCIPcreateConsBasicNonlinear(_solver_scip.model, ref cons, name, consExpr, scipMinValue * scipConstraint.ScaleFactor ?? -_solver_scip.infinite, scipMaxvalue * scipConstraint.ScaleFactor ?? _solver_scip.infinite);
                if (rc != SCIP_RETCODE.SCIP_OKAY) throw new Exception("scip.SCIPcreateConsBasicNonlinear failed");

                // The expression handle is released once the constraint has been built from it.
                rc = NativeMethods.SCIPreleaseExpr(_solver_scip.model, ref consExpr);

                rc = NativeMethods.SCIPaddCons(_solver_scip.model, cons);
                if (rc != SCIP_RETCODE.SCIP_OKAY) throw new Exception("scip.SCIPaddCons failed");
                scipConstraint.NonLinear = true;
                scipConstraint.Cons = cons;
            }
            // Rows are numbered from 1 in creation order. SetVariableBound renumbers them when it
            // deletes a bound row.
            scipConstraint.Row = ++_solver_scip.NRows;

            // Adds the upper end as its own linear row. For 2x in [4, 10] the first row is 2x - 4t
            // >= 0 and this one is 2x - 10t <= 0. Quadratic terms are not carried into this row.
            if (st_minimum != null && st_maximum != null && transformForObjectiveDenominator && _solver_scip._objectiveDenominatorVariable != null && st_maximum.Coefficient != st_minimum.Coefficient)
            {
                // scip does not allow quadratic terms for ranges
                var varNumber = _solver_scip.Variables[_solver_scip._objectiveDenominatorVariable];
                dict_var_value[varNumber] = -st_maximum.Coefficient;

                nint cons2 = 0;
                // second constraint without quadratic expression for max
                vals = dict_var_value.Values.ToArray();
                // The right side here is 0, so the factor scales only the coefficients and no
                // bound is multiplied.
                scipConstraint.ScaleFactor2 = _solver_scip._scaleHelper.ScaleVector(0, scaleDown, vals);
                var rc = NativeMethods.SCIPcreateConsBasicLinear(_solver_scip.model, ref cons2, name + "_2", dict_var_value.Count,
                    dict_var_value.Keys.ToArray(),
                    vals,
                    -_solver_scip.infinite, 0);
                if (rc != SCIP_RETCODE.SCIP_OKAY) throw new Exception("scip.SCIPcreateConsBasicLinear failed");

                rc = NativeMethods.SCIPaddCons(_solver_scip.model, cons2);
                if (rc != SCIP_RETCODE.SCIP_OKAY) throw new Exception("scip.SCIPaddCons failed");
                scipConstraint.Row2 = ++_solver_scip.NRows;
                scipConstraint.Cons2 = cons2;
            }

            _solver_scip.solverConstraints.Add(scipConstraint);
            return scipConstraint;
        }

        /// <summary>
        /// Each column is created with bounds [0, infinity) and objective 0. The requested bounds
        /// are applied afterwards through SetVariableBound, whose ratio-objective rules decide
        /// between column bounds and a bound row.
        /// </summary>
        public void AddVariable(SolverVariable solverVariable)
        {
            _solver_scip.CheckHasModel();

            if (solverVariable.SemiContinuous)
            {
                // Rejected before any native call, so nothing is added to the model or to
                // Variables.
                throw new Exception("semi-continuous unknown by scip");
            }

            var minimum = solverVariable.Minimum;
            var maximum = solverVariable.Maximum;

            _solver_scip.SCIPfreeReoptSolve();

            var varname = Extensions.ToAnsi(solverVariable.Name);
            nint varNumber = 0;
            var rc = NativeMethods.SCIPcreateVarBasic(_solver_scip.model, ref varNumber, varname, 0.0, _solver_scip.infinite, 0.0, solverVariable.Integer ? SCIP_VARTYPE.SCIP_VARTYPE_INTEGER : SCIP_VARTYPE.SCIP_VARTYPE_CONTINUOUS);
            if (rc != SCIP_RETCODE.SCIP_OKAY) throw new Exception($"AddVariable.SCIPcreateVarBasic failed ({rc})");

            rc = NativeMethods.SCIPaddVar(_solver_scip.model, varNumber);
            if (rc != SCIP_RETCODE.SCIP_OKAY) throw new Exception($"AddVariable.SCIPaddVar failed ({rc})");

            _solver_scip.NColumns++;
            _solver_scip.Variables.Add(solverVariable, varNumber);

            // Clearing the recorded bounds defeats the unchanged-bounds early return in
            // SetVariableBound, so the original bounds really get applied.
            solverVariable.SetBound(null, null);
            SetVariableBound(solverVariable, minimum, maximum);
        }

        public void SetVariableBound(SolverVariable solverVariable, double? minimum, double? maximum)
        {
            // Returning when nothing changed also avoids deleting and re-creating an existing
            // bound row.
            if (minimum == solverVariable.Minimum && maximum == solverVariable.Maximum) return;
            if (!_solver_scip.HasModel()) throw new Exception("CreateModel must be called first");

            var var_number = _solver_scip.Variables[solverVariable];
            var rc = _solver_scip.SCIPfreeReoptSolve();

            // Bounds can go straight to the column when there is no ratio objective, for integer
            // variables, or when the variable is fixed at 0 and has no bound row yet. A zero bound
            // scales to zero under the transform. Any other bound must become a row that is
            // multiplied by t, and an earlier bound row is replaced there.
            if (_solver_scip._objectiveDenominatorVariable == null || solverVariable.Integer || (minimum.GetValueOrDefault() >= 0 && maximum == 0 && _solver_scip._variableBoundConstraint?.ContainsKey(var_number) != true))
            {
                rc = NativeMethods.SCIPchgVarLb(_solver_scip.model, var_number, minimum ?? 0);
                if (rc != SCIP_RETCODE.SCIP_OKAY) throw new Exception("scip.SCIPchgVarLb failed");
                rc = NativeMethods.SCIPchgVarUb(_solver_scip.model, var_number, maximum ?? _solver_scip.infinite);
                if (rc != SCIP_RETCODE.SCIP_OKAY) throw new Exception("scip.SCIPchgVarUb failed");
            }
            else
            {
                // The column keeps only its sign: a negative minimum opens it to minus infinity,
                // otherwise it stays at 0. The actual limits go into a bound row, because under
                // the rewrite they must scale with t.
                rc = NativeMethods.SCIPchgVarLb(_solver_scip.model, var_number, minimum.GetValueOrDefault() < 0 ? -_solver_scip.infinite : 0);
                if (rc != SCIP_RETCODE.SCIP_OKAY) throw new Exception("scip.SCIPchgVarLb failed");
                rc = NativeMethods.SCIPchgVarUb(_solver_scip.model, var_number, _solver_scip.infinite);
                if (rc != SCIP_RETCODE.SCIP_OKAY) throw new Exception("scip.SCIPchgVarUb failed");

                // A zero minimum is already enforced by the column and an infinite maximum needs
                // no row, so both become null. If both end up null, no new bound row is created.
                if (minimum == 0) minimum = null;
                if (maximum == _solver_scip.infinite || maximum == double.PositiveInfinity) maximum = null;
                if (_solver_scip._variableBoundConstraint != null)
                {
                    if (_solver_scip._variableBoundConstraint.TryGetValue(var_number, out SolverConstraint_scip cons))
                    {
                        // Cons2 is nonzero only when the old bound row was a two-row range, and
                        // then both rows are deleted.
                        foreach (var cons_number in new nint[] { cons.Cons2, cons.Cons })
                        {
                            if (cons_number != 0)
                            {
                                rc = NativeMethods.SCIPdelCons(_solver_scip.model, cons_number);
                                _solver_scip.NRows--;
                            }
                        }

                        if (_solver_scip.solverConstraints != null)
                        {
                            _solver_scip.solverConstraints.Remove(cons);
                            // Later rows shift down by the number of rows removed: if the deleted
                            // bound used rows 4 and 5, rows 6 and 7 become 4 and 5.
                            _solver_scip.solverConstraints.ForEach(x =>
                            {
                                var row = cons.Row2 != 0 ? cons.Row2 : cons.Row;
                                if (x.Row > row)
                                {
                                    var step = cons.Row2 != 0 ? 2 : 1;
                                    x.Row -= step;
                                    if (x.Row2 > row) x.Row2 -= step;
                                }
                            });
                        }

                        _solver_scip._variableBoundConstraint.Remove(var_number);
                    }
                }

                if (minimum != null || maximum != null)
                {
                    var name = solverVariable.Name + "_bound";
                    // The term goes through AddConstraint with the rewrite, giving x - min*t >= 0
                    // and/or x - max*t <= 0. A missing end becomes infinite there and is dropped.
                    var solverTerm = (minimum ?? -_solver_scip.infinite) <= solverVariable <= (maximum ?? _solver_scip.infinite);
                    var cons = (SolverConstraint_scip)AddConstraint(name, solverTerm);

                    SetVariableBoundConstraint(var_number, cons);
                }
            }
            // Records the normalized bounds, so in the bound-row branch a zero minimum is stored
            // as null.
            solverVariable.SetBound(minimum, maximum);
        }

        private void SetVariableBoundConstraint(nint var, SolverConstraint_scip row)
        {
            // Created on first use and keyed by SCIP variable handle, with one bound constraint
            // per variable.
            if (_solver_scip._variableBoundConstraint == null) _solver_scip._variableBoundConstraint = new Dictionary<nint, SolverConstraint_scip>();
            _solver_scip._variableBoundConstraint[var] = row;
        }

        public void AddVariables(IEnumerable<SolverVariable> solverVariables)
        {
            foreach (var v in solverVariables) AddVariable(v);
        }

        /// <summary>
        /// Creates t at most once. From then on, AddConstraint and SetVariableBound apply the ratio
        /// rewrite.
        /// </summary>
        public void SetObjectiveHasDenominator()
        {
            if (_solver_scip._objectiveDenominatorVariable == null)
            {
                _solver_scip._objectiveDenominatorVariable = new SolverVariable("objectiveDenominator");
                AddVariable(_solver_scip._objectiveDenominatorVariable);
            }
        }

        public void SetObjectiveDenominator(SolverTerm objective)
        {
            if (_objectiveDenominatorSet) throw new Exception("Solver_scip.SetObjectiveDenominator: Objective denominator already set");
            _objectiveDenominatorSet = true;

            var objdenvariable = _solver_scip._objectiveDenominatorVariable;
            // Cleared so the normalization row below is added exactly as written and not rewritten
            // against t.
            _solver_scip._objectiveDenominatorVariable = null;

            var solverterm = objective;
            _solver_scip._scaleObjectiveDenominator = 0;
            var n = 0;
            while (solverterm != null)
            {
                if (solverterm.Variable != null)
                {
                    var value = solverterm.Coefficient;
                    if (value != 0)
                    {
                        _solver_scip._scaleObjectiveDenominator += Math.Abs(value);
                        n++;
                    }
                }
                solverterm = solverterm.Next();
            }
            // The target is the mean absolute nonzero coefficient of the denominator: for 2a - 4b
            // it is 3, so the row becomes 2a - 4b = 3. With no nonzero coefficient the target is
            // 1. ObjectiveValue and the duals divide by this value again.
            if (n > 0)
                _solver_scip._scaleObjectiveDenominator /= n;
            if (_solver_scip._scaleObjectiveDenominator == 0) _solver_scip._scaleObjectiveDenominator = 1;
            AddConstraint("ObjectiveDenominator", _solver_scip._scaleObjectiveDenominator <= objective <= _solver_scip._scaleObjectiveDenominator);

            _solver_scip._objectiveDenominatorVariable = objdenvariable;

            // Creates t here if SetObjectiveHasDenominator was not called earlier.
            SetObjectiveHasDenominator();

            // Bounds applied before t existed sit on the columns, and re-applying them with
            // cleared records turns them into bound rows. A variable with minimum 0 and no maximum
            // needs nothing.
            foreach (var item in _solver_scip.Variables)
            {
                if (item.Key.Minimum.GetValueOrDefault() != 0 || item.Key.Maximum != null)
                {
                    var minimum = item.Key.Minimum;
                    var maximum = item.Key.Maximum;
                    item.Key.SetBound(null, null);
                    SetVariableBound(item.Key, minimum, maximum);
                }
            }
        }
    }
}
