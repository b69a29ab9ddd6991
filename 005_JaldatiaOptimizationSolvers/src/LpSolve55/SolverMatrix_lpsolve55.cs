/*
 * Builds an lp_solve model row by row and column by column, keeping the wrapper's NRows, NColumns,
 * variable-to-column map and constraint list in step with the native model. Constraints and bounds
 * both go through AddConstraint, which also rewrites rows for a ratio objective: once a
 * denominator column t exists, each bound b in a row becomes a term -b on t with right-hand side
 * 0. SetObjectiveDenominator adds the denominator row untransformed, creates t, then re-applies
 * variable bounds so continuous bounds become rows scaled by t. When a bound row is deleted, the
 * row numbers of later constraints are shifted down.
 */
using System;
using System.Collections.Generic;

namespace Bestmix.Optimization.Solvers.LpSolve55
{
    internal class SolverMatrix_lpsolve55 : ISolverMatrix
    {
        readonly Solver_lpsolve55 _solver_lpsolve55;

        public SolverMatrix_lpsolve55(Solver_lpsolve55 solver_lpsolve55)
        {
            _solver_lpsolve55 = solver_lpsolve55;
        }

        /// <summary>
        /// These overloads default transformForObjectiveDenominator and scaleDown to true.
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
        /// Adds one row, or two when a ratio objective splits a range with differing ends, and
        /// returns the constraint holding their row numbers. The term chain gives the coefficients;
        /// its GE and LE values are the lower and upper bounds, e.g. 2 &lt;= x + y &lt;= 5 gives
        /// lower 2 and upper 5.
        /// </summary>
        public SolverConstraint AddConstraint(string name, SolverTerm solverTerm, bool transformForObjectiveDenominator, bool scaleDown)
        {
            _solver_lpsolve55.CheckHasModel();
            // leq holds the lower bound and lge the upper; a bound at or beyond the infinite value
            // is dropped as absent.
            var leq = solverTerm.GE;
            if (leq != null && leq.Coefficient <= -_solver_lpsolve55.infinite)
                leq = null;
            var lge = solverTerm.LE;
            if (lge != null && lge.Coefficient >= _solver_lpsolve55.infinite)
                lge = null;
            // Dense row for add_constraint: index 0 stays zero and columns are numbered from 1, so
            // the array has NColumns + 1 entries.
            var pcoef = new double[1 + _solver_lpsolve55.NColumns];
            SolverConstraint_lpsolve55 sc = new SolverConstraint_lpsolve55();
            // Walks the linked term list; += sums repeated terms on one variable, e.g. 2x + 3x
            // puts 5 in x's column.
            for (; solverTerm != null; solverTerm = (SolverTerm)solverTerm.Next())
            {
                if (solverTerm.Variable2 != null)
                {
                    throw new ArgumentException("Quadratic constraints not supported by lp_solve");
                }
                if (solverTerm.Variable != null)
                {
                    var coefficient = solverTerm.Coefficient;
                    if (coefficient != 0.0)
                    {
                        // Under a ratio objective the columns hold scaled values, so integer and
                        // semi-continuous variables are refused in rewritten rows.
                        if (transformForObjectiveDenominator && _solver_lpsolve55.ObjectiveDenominatorVariableColumn != 0)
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
                        pcoef[_solver_lpsolve55.Variables[solverTerm.Variable]] += coefficient;
                    }
                }
            }
            // Ratio rewrite: a.x >= b becomes a.x - b*t >= 0, so the first row carries the lower
            // bound if present, else the upper. E.g. x + y >= 2 gives coefficient -2 on t and
            // right-hand side 0.
            if (transformForObjectiveDenominator && _solver_lpsolve55.ObjectiveDenominatorVariableColumn != 0)
                pcoef[_solver_lpsolve55.ObjectiveDenominatorVariableColumn] = -(leq != null ? leq.Coefficient : lge != null ? lge.Coefficient : 0.0);
            // Entries smaller in magnitude than Small_matrix_value are zeroed before they reach
            // lp_solve.
            for (int i = 1; i <= _solver_lpsolve55.NColumns; i++)
                if (Math.Abs(pcoef[i]) < SolverSettings.Small_matrix_value)
                    pcoef[i] = 0.0;
            lpsolve.lpsolve_constr_types lpSolveConstraintType;
            // A rewritten row with equal ends becomes one equality row, since one coefficient on t
            // serves both ends.
            if (transformForObjectiveDenominator && _solver_lpsolve55.ObjectiveDenominatorVariableColumn != 0
                && lge != null && leq != null
                && lge.Coefficient == leq.Coefficient)
            {
                lpSolveConstraintType = lpsolve.lpsolve_constr_types.EQ;
            }
            else
            {
                // Otherwise the row type follows which ends exist: none gives a free row, only an
                // upper gives LE, and a lower gives GE, with any upper end added below as a range.
                if (leq == null)
                    if (lge == null)
                        lpSolveConstraintType = lpsolve.lpsolve_constr_types.FR;
                    else
                        lpSolveConstraintType = lpsolve.lpsolve_constr_types.LE;
                else
                    lpSolveConstraintType = lpsolve.lpsolve_constr_types.GE;
            }
            // The right-hand side is 0 for rewritten rows, else the lower bound, then the upper
            // bound, then 0. A zero return from lp_solve means failure.
            if (lpsolve.NativeMethods.add_constraint(_solver_lpsolve55.model, pcoef, lpSolveConstraintType, transformForObjectiveDenominator && _solver_lpsolve55.ObjectiveDenominatorVariableColumn != 0 ? 0 : leq != null ? leq.Coefficient : lge != null ? lge.Coefficient : 0.0) == 0)
                throw new Exception("lpsolve55.add_constraint failed");
            // NRows mirrors the native row count, so the new row's number is the incremented
            // count.
            sc.Row = ++_solver_lpsolve55.NRows;
            // The name is converted with ToAnsi before set_row_name; a second row reuses it with
            // the suffix _2.
            name = name.ToAnsi();
            lpsolve.NativeMethods.set_row_name(_solver_lpsolve55.model, _solver_lpsolve55.NRows, name);

            if (leq != null && lge != null)
            {
                // Without the rewrite both ends fit one GE row plus a range of width upper minus
                // lower, e.g. 2 <= x + y <= 5 gives right-hand side 2 and range 3.
                if (!transformForObjectiveDenominator || _solver_lpsolve55.ObjectiveDenominatorVariableColumn == 0)
                {
                    if (lpsolve.NativeMethods.set_rh_range(_solver_lpsolve55.model, _solver_lpsolve55.NRows, lge.Coefficient - leq.Coefficient) == 0)
                        throw new Exception("lpsolve55.set_rh_range failed");
                }
                else
                {
                    // With the rewrite, differing ends need a second LE row with -upper on t; its
                    // number goes in Row2. Equal ends were already made an EQ row.
                    if (lge.Coefficient != leq.Coefficient)
                    {
                        pcoef[_solver_lpsolve55.ObjectiveDenominatorVariableColumn] = -lge.Coefficient;
                        if (lpsolve.NativeMethods.add_constraint(_solver_lpsolve55.model, pcoef, lpsolve.lpsolve_constr_types.LE, 0.0) == 0)
                            throw new Exception("lpsolve55.add_constraint failed");
                        sc.Row2 = ++_solver_lpsolve55.NRows;
                        lpsolve.NativeMethods.set_row_name(_solver_lpsolve55.model, _solver_lpsolve55.NRows, name + "_2");
                    }
                }
            }

            // Every row added here is recorded so SetVariableBound can renumber it after
            // deletions.
            _solver_lpsolve55.solverConstraints.Add(sc);
            return sc;
        }

        /// <summary>
        /// Appends an empty column, maps the variable to its 1-based column number, names the
        /// column, then applies bounds and the integer or semi-continuous flag.
        /// </summary>
        public void AddVariable(SolverVariable solverVariable)
        {
            _solver_lpsolve55.CheckHasModel();
            var column = new double[1];
            var rowno = new int[1];
            if (lpsolve.NativeMethods.add_columnex(_solver_lpsolve55.model, 0, column, rowno) == 0)
                throw new Exception("lpsolve55.add_column failed");

            _solver_lpsolve55.Variables.Add(solverVariable, ++_solver_lpsolve55.NColumns);
            var name = solverVariable.Name.ToAnsi();
            lpsolve.NativeMethods.set_col_name(_solver_lpsolve55.model, _solver_lpsolve55.NColumns, name);

            var min = solverVariable.Minimum;
            var max = solverVariable.Maximum;
            // The stored bounds are cleared first so SetVariableBound's no-change check does not
            // skip them.
            solverVariable.SetBound(null, null);
            SetVariableBound(solverVariable, min, max);

            if (solverVariable.Integer)
            {
                if (lpsolve.NativeMethods.set_int(_solver_lpsolve55.model, _solver_lpsolve55.NColumns, 1) == 0)
                    throw new Exception("lpsolve55.set_int failed");
            }

            if (solverVariable.SemiContinuous)
            {
                if (lpsolve.NativeMethods.set_semicont(_solver_lpsolve55.model, _solver_lpsolve55.NColumns, 1) == 0)
                    throw new Exception("lpsolve55.set_semicont failed");
            }
        }

        /// <summary>
        /// Sets bounds as column bounds or, under a ratio objective, as a bound row, then stores
        /// the values, with 0 and infinite ends turned to null in the row case. Returns at once
        /// when both ends equal the stored ones.
        /// </summary>
        public void SetVariableBound(SolverVariable solverVariable, double? minimum, double? maximum)
        {
            if (minimum == solverVariable.Minimum && maximum == solverVariable.Maximum)
                return;
            if (!_solver_lpsolve55.HasModel())
                throw new Exception("CreateModel must be called first");
            int column = _solver_lpsolve55.Variables[solverVariable];
            // Under a ratio objective, continuous variable bounds have to scale with the
            // denominator, so they become constraint rows instead of column bounds; a fixed-zero
            // upper bound can still be set directly while the variable has no bound row yet.
            if (_solver_lpsolve55.ObjectiveDenominatorVariableColumn == 0 || solverVariable.Integer || (minimum.GetValueOrDefault() >= 0 && maximum == 0 && _solver_lpsolve55._variableBoundConstraint?.ContainsKey(column) != true))
            {
                if (lpsolve.NativeMethods.set_lowbo(_solver_lpsolve55.model, column, minimum.GetValueOrDefault()) == 0)
                    throw new Exception("lpsolve55.set_lowbo failed");
                if (lpsolve.NativeMethods.set_upbo(_solver_lpsolve55.model, column, maximum ?? _solver_lpsolve55.infinite) == 0)
                    throw new Exception("lpsolve55.set_upbo failed");
            }
            else
            {
                // The column keeps only a sign limit, lower 0 or minus infinite if the minimum is
                // negative; the real ends go into a row rewritten to min*t <= x <= max*t.
                if (lpsolve.NativeMethods.set_bounds(_solver_lpsolve55.model, column, minimum.GetValueOrDefault() < 0 ? -_solver_lpsolve55.infinite : 0.0, _solver_lpsolve55.infinite) == 0)
                    throw new Exception("lpsolve55.set_bounds failed");
                // A zero minimum is already enforced by the column's lower bound and an infinite
                // maximum needs no row, so both become null.
                if (minimum == 0) minimum = null;
                if (maximum == _solver_lpsolve55.infinite || maximum == double.PositiveInfinity) maximum = null;
                // delete existing variable bound constraint
                if (_solver_lpsolve55._variableBoundConstraint != null)
                {
                    SolverConstraint_lpsolve55 bounds;
                    if (_solver_lpsolve55._variableBoundConstraint.TryGetValue(column, out bounds))
                    {
                        // Row2 is deleted before Row: it is the higher number, so removing it
                        // first leaves Row's number valid.
                        foreach (var r in new int[] { bounds.Row2, bounds.Row })
                        {
                            if (r > 0)
                            {
                                lpsolve.NativeMethods.del_constraint(_solver_lpsolve55.model, r);
                                _solver_lpsolve55.NRows--;
                            }
                        }
                        if (_solver_lpsolve55.solverConstraints != null)
                        {
                            _solver_lpsolve55.solverConstraints.Remove(bounds);
                            // Constraints after the deleted rows move down by the number removed,
                            // e.g. deleting bound rows 5 and 6 moves a row at 8 to 6 and its Row2
                            // at 9 to 7.
                            _solver_lpsolve55.solverConstraints.ForEach(x =>
                            {
                                var r = bounds.Row2 != 0 ? bounds.Row2 : bounds.Row;
                                if (x.Row > r)
                                {
                                    var i = bounds.Row2 != 0 ? 2 : 1;
                                    x.Row -= i;
                                    if (x.Row2 > r)
                                        x.Row2 -= i;
                                }
                            });
                        }
                        _solver_lpsolve55._variableBoundConstraint.Remove(column);
                    }
                }
                // A new bound row is added only if an end remains; it is appended last, so no
                // other row needs renumbering.
                if (minimum != null || maximum != null)
                {
                    var c = AddConstraint(solverVariable.Name + "_bound",
                        (minimum ?? -_solver_lpsolve55.infinite) <= (SolverTerm)solverVariable <= (maximum ?? _solver_lpsolve55.infinite));
                    SetVariableBoundConstraint(column, (SolverConstraint_lpsolve55)c);
                }
            }
            solverVariable.SetBound(minimum, maximum);
        }

        /// <summary>
        /// Records the bound row for a column, replacing any earlier one, and creates the map on
        /// first use.
        /// </summary>
        void SetVariableBoundConstraint(int column, SolverConstraint_lpsolve55 row)
        {
            if (_solver_lpsolve55._variableBoundConstraint == null)
                _solver_lpsolve55._variableBoundConstraint = new Dictionary<int, SolverConstraint_lpsolve55>();
            _solver_lpsolve55._variableBoundConstraint[column] = row;
        }

        public void AddVariables(IEnumerable<SolverVariable> solverVariables)
        {
            foreach (var sv in solverVariables)
                AddVariable(sv);
        }

        /// <summary>
        /// Creates the denominator variable once. Its column is set to NColumns + 1 before
        /// AddVariable, which assigns it exactly that column.
        /// </summary>
        public void SetObjectiveHasDenominator()
        {
            if (_solver_lpsolve55.ObjectiveDenominatorVariableColumn == 0)
            {
                _solver_lpsolve55._objectiveDenominatorVariable = new SolverVariable("objectiveDenominator");
                _solver_lpsolve55.ObjectiveDenominatorVariableColumn = _solver_lpsolve55.NColumns + 1;
                AddVariable(_solver_lpsolve55._objectiveDenominatorVariable);
            }
        }

        private bool _objectiveDenominatorSet = false;
        /// <summary>
        /// Fixes the ratio objective's denominator and may be called only once. The row is pinned
        /// to the average absolute non-zero coefficient, e.g. 2x - 4y gives 3 and the row 3 &lt;=
        /// 2x - 4y &lt;= 3; with no non-zero terms the scale is 1.
        /// </summary>
        public void SetObjectiveDenominator(SolverTerm objective)
        {
            if (_objectiveDenominatorSet)
                throw new Exception("Solver_lpsolve55.SetObjectiveDenominator: Objective denominator already set");
            _objectiveDenominatorSet = true;
            var _objectiveDenominatorVariable = _solver_lpsolve55._objectiveDenominatorVariable;
            var objectiveDenominatorVariableColumn = _solver_lpsolve55.ObjectiveDenominatorVariableColumn;
            // Ratio state is cleared so AddConstraint adds the denominator row untransformed, and
            // is restored afterwards.
            _solver_lpsolve55._objectiveDenominatorVariable = null;
            _solver_lpsolve55.ObjectiveDenominatorVariableColumn = 0;
            var s = objective;
            _solver_lpsolve55._scaleObjectiveDenominator = 0.0;
            int count = 0;
            for (; s != null; s = (SolverTerm)s.Next())
            {
                if (s.Variable != null)
                {
                    var coefficient = s.Coefficient;
                    if (coefficient != 0.0)
                    {
                        _solver_lpsolve55._scaleObjectiveDenominator += Math.Abs(coefficient);
                        count++;
                    }
                }
            }
            if (count > 0)
                _solver_lpsolve55._scaleObjectiveDenominator /= count;
            if (_solver_lpsolve55._scaleObjectiveDenominator == 0.0)
                _solver_lpsolve55._scaleObjectiveDenominator = 1.0;
            AddConstraint("ObjectiveDenominator", _solver_lpsolve55._scaleObjectiveDenominator <= objective <= _solver_lpsolve55._scaleObjectiveDenominator);
            _solver_lpsolve55._objectiveDenominatorVariable = _objectiveDenominatorVariable;
            _solver_lpsolve55.ObjectiveDenominatorVariableColumn = objectiveDenominatorVariableColumn;
            // Creates the denominator column if none was set up before.
            SetObjectiveHasDenominator();
            // Re-applies each bound with a non-zero minimum or any maximum so continuous bounds
            // move into rows scaled by t; clearing the stored bound first defeats the no-change
            // check.
            foreach (var kvp in _solver_lpsolve55.Variables)
            {
                if (kvp.Key.Minimum.GetValueOrDefault() != 0 || kvp.Key.Maximum != null)
                {
                    double? minimum = kvp.Key.Minimum;
                    double? maximum = kvp.Key.Maximum;
                    kvp.Key.SetBound(null, null);
                    SetVariableBound(kvp.Key, minimum, maximum);
                }
            }
        }
    }
}
