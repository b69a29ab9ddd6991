/*
 * Translates solver-neutral constraints and variables into rows and columns of a native HiGHS
 * model. With each native call it keeps the owning solver's column map, row and column counters,
 * per-row scale factors and constraint list in step. AddVariable creates a column and routes its
 * bounds through SetVariableBound, which either sets column bounds or, once the objective is a
 * ratio, writes them as a separate bound row tracked per column. With a ratio objective,
 * AddConstraint rewrites each row against the denominator column, moving the negated right-hand
 * side onto that column with a bound of zero, and a range becomes two rows.
 * SetObjectiveDenominator adds the normalizing row and then re-applies non-default bounds so they
 * move into bound rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Bestmix.Optimization.Solvers.HiGHS.HiGHS;

namespace Bestmix.Optimization.Solvers.HiGHS
{
    class SolverMatrix_HiGHS : ISolverMatrix
    {
        public SolverMatrix_HiGHS(Solver_HiGHS solver_HiGHS)
        {
            _solver_HiGHS = solver_HiGHS;
        }

        /// <summary>
        /// Owner of the native model handle and all shared bookkeeping; this class keeps no model
        /// state of its own apart from the flag below.
        /// </summary>
        private readonly Solver_HiGHS _solver_HiGHS;

        /// <summary>
        /// Guards SetObjectiveDenominator so the normalizing row is added at most once.
        /// </summary>
        private bool _objectiveDenominatorSet = false;

        /// <summary>
        /// Defaults: rows are rewritten for a ratio objective and scaled down.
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
            _solver_HiGHS.CheckHasModel();

            // A side at or beyond the solver's infinity counts as absent, so -infinite <= x is
            // treated as having no lower side.
            SolverTerm ge = solverTerm.GE;
            if (ge != null && ge.Coefficient <= -_solver_HiGHS.infinite)
                ge = null;
            SolverTerm le = solverTerm.LE;
            if (le != null && le.Coefficient >= _solver_HiGHS.infinite)
                le = null;

            // Maps column index to summed coefficient, so repeated variables merge; for example,
            // 2x + 3x - y gives {x: 5, y: -1}.
            Dictionary<int, double> coefficients = new();

            // Walks the term chain through Next(); terms with no variable add nothing to the
            // coefficients.
            while (solverTerm != null)
            {
                if (solverTerm.Variable2 != null)
                    throw new ArgumentException("Quadratic constraints not supported by HiGHS");
                else if (solverTerm.Variable != null)
                {
                    double coefficient = solverTerm.Coefficient;

                    if (coefficient != 0)
                    {
                        // Integer and semi-continuous variables are refused once the ratio rewrite
                        // is active.
                        if (transformForObjectiveDenominator && _solver_HiGHS._objectiveDenominatorVariable != null && _solver_HiGHS.ObjectiveDenominatorVariableColumn != -1)
                        {
                            if (solverTerm.Variable.Integer)
                                throw new Exception("Variable cannot be integer if objective is a ratio");
                            if (solverTerm.Variable.SemiContinuous)
                                throw new Exception("Variable cannot be semi-continuous if objective is a ratio");
                        }

                        // Indexer lookup, so the variable must already have been added through
                        // AddVariable.
                        int column = _solver_HiGHS.Variables[solverTerm.Variable];

                        double existing = 0;
                        coefficients.TryGetValue(column, out existing);
                        coefficients[column] = existing + coefficient;
                    }
                }

                solverTerm = solverTerm.Next();
            }

            // The right-hand side moves onto the denominator column, preferring the lower side;
            // for example, x + y >= 5 gets coefficients {x: 1, y: 1, t: -5}.
            if (transformForObjectiveDenominator && _solver_HiGHS._objectiveDenominatorVariable != null)
            {
                int column = _solver_HiGHS.Variables[_solver_HiGHS._objectiveDenominatorVariable];
                coefficients[column] = -(ge?.Coefficient ?? le?.Coefficient ?? 0.0);
            }

            SolverConstraint_HiGHS solverConstraint_HiGHS = new();

            // Copying with ToList allows removal while iterating. Near-zero entries are dropped,
            // including a denominator coefficient produced by a zero right-hand side.
            foreach (KeyValuePair<int, double> kvp in coefficients.ToList())
                if (Math.Abs(kvp.Value) < SolverSettings.Small_matrix_value)
                    coefficients.Remove(kvp.Key);

            // The bound value is 0 under the ratio rewrite; otherwise it is the lower side if
            // present, else the upper side.
            double f = (transformForObjectiveDenominator && _solver_HiGHS.ObjectiveDenominatorVariableColumn != -1) ? 0 : (ge != null) ? ge.Coefficient : (le != null) ? le.Coefficient : 0.0;
            double? lower = null;
            double? upper = null;
            // An equality under the ratio rewrite becomes a single row fixed at 0.
            if (transformForObjectiveDenominator && _solver_HiGHS.ObjectiveDenominatorVariableColumn != -1 && le != null && ge != null && le.Coefficient == ge.Coefficient)
            {
                upper = f;
                lower = upper;
            }
            else if (ge != null)
            {
                lower = f;
            }
            else if (le != null)
            {
                upper = f;
            }

            // Without the rewrite, a range keeps both sides in one row, so 1 <= x <= 4 gives [1,
            // 4]; with the rewrite, the upper side goes to a second row below.
            if (ge != null && le != null)
                if (!transformForObjectiveDenominator || _solver_HiGHS.ObjectiveDenominatorVariableColumn == -1)
                    upper = le.Coefficient;

            name = Extensions.ToAnsi(name);

            // Keys and Values of an unmodified Dictionary enumerate in matching order, so
            // coeffs[i] belongs to the i-th key passed to Highs_addRow.
            double[] coeffs = coefficients.Values.ToArray();
            // The factor is stored per row in rowScaleFactor, in the order rows are added, and
            // multiplies both bounds in the next call.
            double scaleFactor = _solver_HiGHS._scaleHelper.ScaleVector(lower ?? upper, scaleDown, coeffs);
            _solver_HiGHS.rowScaleFactor.Add(scaleFactor);

            // A null bound stays null through the multiplication and becomes the solver's
            // infinity, so a one-sided row is open on the other side.
            kHighsStatus kHighsStatus = HiGHS.NativeMethods.Highs_addRow(_solver_HiGHS.model, (lower * scaleFactor) ?? -_solver_HiGHS.infinite, (upper * scaleFactor) ?? _solver_HiGHS.infinite, coefficients.Count, coefficients.Keys.ToArray(), coeffs);
            if (kHighsStatus == kHighsStatus.kHighsStatusError)
                throw new Exception($"HiGHS.Highs_addRow failed ({kHighsStatus})");

            kHighsStatus = HiGHS.NativeMethods.Highs_passRowName(_solver_HiGHS.model, _solver_HiGHS.NRows, name);

            // NRows is the next free row index; Row records it before the increment.
            solverConstraint_HiGHS.Row = _solver_HiGHS.NRows++;
            solverConstraint_HiGHS.ScaleFactor = scaleFactor;

            // A true range under the ratio rewrite needs a second row, since the first row carries
            // only the lower side.
            if (transformForObjectiveDenominator && _solver_HiGHS.ObjectiveDenominatorVariableColumn != -1 && ge != null && le != null && le.Coefficient != ge.Coefficient)
            {
                // The lower side's term is replaced by the upper side's, so 2 <= x + y <= 4 yields
                // x + y - 2t >= 0 and then x + y - 4t <= 0.
                coefficients[_solver_HiGHS.ObjectiveDenominatorVariableColumn] = -le.Coefficient;

                coeffs = coefficients.Values.ToArray();
                // No reference bound is passed because this row's bound is 0.
                scaleFactor = _solver_HiGHS._scaleHelper.ScaleVector(null, scaleDown, coeffs);
                _solver_HiGHS.rowScaleFactor.Add(scaleFactor);

                // The bounds are (-infinite, 0] and are not multiplied by the scale factor, since
                // zero stays zero.
                kHighsStatus = HiGHS.NativeMethods.Highs_addRow(_solver_HiGHS.model, -_solver_HiGHS.infinite, 0, coefficients.Count, coefficients.Keys.ToArray(), coeffs);
                if (kHighsStatus == kHighsStatus.kHighsStatusError)
                    throw new Exception($"HiGHS.Highs_addRow failed ({kHighsStatus})");

                kHighsStatus = HiGHS.NativeMethods.Highs_passRowName(_solver_HiGHS.model, _solver_HiGHS.NRows, name + "_2");

                // Row2 is always the row right after Row, which the deletion and renumbering in
                // SetVariableBound rely on.
                solverConstraint_HiGHS.Row2 = _solver_HiGHS.NRows++;
                solverConstraint_HiGHS.ScaleFactor2 = scaleFactor;
            }

            // Registered so that later row deletions can renumber it.
            _solver_HiGHS.solverConstraints.Add(solverConstraint_HiGHS);

            return solverConstraint_HiGHS;
        }

        public void AddVariable(SolverVariable solverVariable)
        {
            bool mip = true;
            _solver_HiGHS.CheckHasModel();
            double[] tmparray2 = new double[1];
            int[] tmparray = new int[1];

            // The new column has cost 0, bounds [0, infinite] and a nonzero count of 0, so the
            // arrays carry no entries.
            kHighsStatus kHighsStatus = HiGHS.NativeMethods.Highs_addCol(_solver_HiGHS.model, 0, 0, _solver_HiGHS.infinite, 0, tmparray, tmparray2);
            if (kHighsStatus == kHighsStatus.kHighsStatusError)
                throw new Exception($"HiGHS.add_column failed ({kHighsStatus})");

            // The column index is NColumns before the increment at the end, so the name, bounds
            // and integrality below all address this column.
            _solver_HiGHS.Variables.Add(solverVariable, _solver_HiGHS.NColumns);

            string encoded = Extensions.ToAnsi(solverVariable.Name);
            kHighsStatus = HiGHS.NativeMethods.Highs_passColName(_solver_HiGHS.model, _solver_HiGHS.NColumns, encoded);

            var minimum = solverVariable.Minimum;
            var maximum = solverVariable.Maximum;

            // Clearing the stored bounds makes SetVariableBound see a change and pass the
            // requested bounds on. If both are null it still returns early, and the column keeps
            // [0, infinite].
            solverVariable.SetBound(null, null);
            SetVariableBound(solverVariable, minimum, maximum);

            // Integer plus semi-continuous maps to semi-integer; any non-continuous type sets the
            // solver's mip flag.
            kHighsVarType kHighsVarType = kHighsVarType.kHighsVarTypeContinuous;
            if (solverVariable.Integer)
            {
                _solver_HiGHS.mip = mip;
                kHighsVarType = kHighsVarType.kHighsVarTypeInteger;
                if (solverVariable.SemiContinuous)
                {
                    kHighsVarType = kHighsVarType.kHighsVarTypeSemiInteger;
                }
            }
            else if (solverVariable.SemiContinuous)
            {
                _solver_HiGHS.mip = mip;
                kHighsVarType = kHighsVarType.kHighsVarTypeSemiContinuous;
            }

            if (kHighsVarType != kHighsVarType.kHighsVarTypeContinuous)
            {
                kHighsStatus = HiGHS.NativeMethods.Highs_changeColIntegrality(_solver_HiGHS.model, _solver_HiGHS.NColumns, kHighsVarType);

                if (kHighsStatus == kHighsStatus.kHighsStatusError)
                    throw new Exception($"HiGHS.Highs_changeColIntegrality failed ({kHighsStatus})");
            }

            _solver_HiGHS.NColumns++;
        }

        /// <summary>
        /// A null minimum means 0 at the column and a null maximum means infinite.
        /// </summary>
        public void SetVariableBound(SolverVariable solverVariable, double? minimum, double? maximum)
        {
            int column;

            // Unchanged bounds are a no-op, which is why callers clear the stored bounds before
            // re-applying them.
            if (minimum == solverVariable.Minimum && maximum == solverVariable.Maximum)
                return;

            if (!_solver_HiGHS.HasModel())
                throw new Exception("CreateModel must be called first");

            column = _solver_HiGHS.Variables[solverVariable];

            // The column bounds are applied directly when there is no ratio, when the variable is
            // integer, or when the bounds are fixed at zero and the variable has no bound row yet.
            if (_solver_HiGHS.ObjectiveDenominatorVariableColumn == -1 || solverVariable.Integer || (minimum.GetValueOrDefault() >= 0.0 && maximum == 0.0 && _solver_HiGHS._variableBoundConstraint?.ContainsKey(column) != true))
            {
                    // Fixing at zero needs no denominator term, because the bound row would read x
                    // - 0t <= 0 anyway.
                    kHighsStatus kHighsStatus = HiGHS.NativeMethods.Highs_changeColBounds(_solver_HiGHS.model, column, minimum.GetValueOrDefault(), maximum ?? _solver_HiGHS.infinite);
                    if (kHighsStatus == kHighsStatus.kHighsStatusError)
                        throw new Exception($"HiGHS.Highs_changeColBounds failed ({kHighsStatus})");
            }
            else
            {
                // The column is kept non-negative unless the minimum is negative, and the real
                // bounds go into a row that is scaled by the denominator.
                kHighsStatus i3 = HiGHS.NativeMethods.Highs_changeColBounds(_solver_HiGHS.model, column, minimum.GetValueOrDefault() < 0 ? -_solver_HiGHS.infinite : 0, _solver_HiGHS.infinite);
                if (i3 == kHighsStatus.kHighsStatusError)
                    throw new Exception($"HiGHS.Highs_changeColBounds failed ({i3})");

                // Defaults are normalized to null: a minimum of 0 is already enforced by the
                // column, and an infinite maximum needs no row.
                if (minimum == 0) minimum = null;
                if (maximum == _solver_HiGHS.infinite || maximum == double.PositiveInfinity) maximum = null;

                if (_solver_HiGHS._variableBoundConstraint != null)
                {
                    // Any previous bound row for this column is removed before a new one is added.
                    if (_solver_HiGHS._variableBoundConstraint.TryGetValue(column, out SolverConstraint_HiGHS row))
                    {
                        // Row2 is deleted before Row, so removing the higher index first leaves
                        // the lower one valid; -1 entries are skipped.
                        int[] rows = new int[] { row.Row2, row.Row };
                        foreach (int r in rows)
                            if (r >= 0)
                            {
                                kHighsStatus i2 = HiGHS.NativeMethods.Highs_deleteRowsByRange(_solver_HiGHS.model, r, r);
                                _solver_HiGHS.NRows--;
                            }

                        if (_solver_HiGHS.solverConstraints != null)
                        {
                            _solver_HiGHS.solverConstraints.Remove(row);
                            // Constraints above the deleted rows shift down by the number removed;
                            // deleting rows 3 and 4 moves a constraint at row 7 to 5 and its Row2
                            // from 8 to 6.
                            _solver_HiGHS.solverConstraints.ForEach(x =>
                            {
                                int i1 = row.Row2 != -1 ? row.Row2 : row.Row;
                                if (x.Row > i1)
                                {
                                    int i4 = row.Row2 != -1 ? 2 : 1;
                                    x.Row -= i4;
                                    if (x.Row2 > i1)
                                        x.Row2 -= i4;
                                }
                            });
                        }

                        _solver_HiGHS._variableBoundConstraint.Remove(column);
                    }
                }

                // Under the ratio rewrite, AddConstraint turns min <= x <= max into x - min·t >= 0
                // and x - max·t <= 0. With only a maximum, the infinite lower side is dropped and
                // a single row results.
                if (minimum != null || maximum != null)
                {
                    string name = solverVariable.Name + "_bound";
                    var constraint = (SolverConstraint_HiGHS)AddConstraint(name, (SolverTerm)(minimum ?? -_solver_HiGHS.infinite) <= (SolverTerm)solverVariable <= (SolverTerm)(maximum ?? _solver_HiGHS.infinite));
                    SetVariableBoundConstraint(column, constraint);
                }
            }

            // Stores the normalized bounds, so after the ratio branch a minimum of 0 reads back as
            // null.
            solverVariable.SetBound(minimum, maximum);
        }

        /// <summary>
        /// Creates the column-to-bound-row map lazily; a later call for the same column replaces
        /// the entry.
        /// </summary>
        private void SetVariableBoundConstraint(int column, SolverConstraint_HiGHS row)
        {
            if (_solver_HiGHS._variableBoundConstraint == null)
                _solver_HiGHS._variableBoundConstraint = new Dictionary<int, SolverConstraint_HiGHS>();

            _solver_HiGHS._variableBoundConstraint[column] = row;
        }

        public void AddVariables(IEnumerable<SolverVariable> solverVariables)
        {
            foreach (SolverVariable solverVariable in solverVariables)
                AddVariable(solverVariable);
        }

        /// <summary>
        /// Creates the denominator column only while none is registered. The column index is set
        /// before AddVariable so that it equals the index AddVariable assigns.
        /// </summary>
        public void SetObjectiveHasDenominator()
        {
            if (_solver_HiGHS.ObjectiveDenominatorVariableColumn == -1)
            {
                _solver_HiGHS._objectiveDenominatorVariable = new SolverVariable("objectiveDenominator");
                _solver_HiGHS.ObjectiveDenominatorVariableColumn = _solver_HiGHS.NColumns;
                AddVariable(_solver_HiGHS._objectiveDenominatorVariable);
            }
        }

        public void SetObjectiveDenominator(SolverTerm objective)
        {
            if (_objectiveDenominatorSet)
                throw new Exception("Solver_HiGHS.SetObjectiveDenominator: Objective denominator already set");
            _objectiveDenominatorSet = true;

            // The ratio state is cleared around the next AddConstraint so the normalizing row is
            // added as written, not rewritten against the denominator column.
            SolverVariable solverVariable = _solver_HiGHS._objectiveDenominatorVariable;
            int objectiveDenominatorVariableColumn = _solver_HiGHS.ObjectiveDenominatorVariableColumn;

            _solver_HiGHS._objectiveDenominatorVariable = null;
            _solver_HiGHS.ObjectiveDenominatorVariableColumn = -1;

            SolverTerm solverTerm = objective;

            // The scale is the mean absolute nonzero coefficient; 2x - 4y gives (2 + 4) / 2 = 3,
            // so the row reads 3 <= 2x - 4y <= 3. With no nonzero terms it falls back to 1.
            _solver_HiGHS._scaleObjectiveDenominator = 0.0;
            int count = 0;

            while (solverTerm != null)
            {
                if (solverTerm.Variable != null)
                {
                    double coefficient = solverTerm.Coefficient;

                    if (coefficient != 0)
                    {
                        _solver_HiGHS._scaleObjectiveDenominator += Math.Abs(coefficient);
                        count++;
                    }
                }

                solverTerm = solverTerm.Next();
            }

            if (count > 0)
                _solver_HiGHS._scaleObjectiveDenominator /= count;

            if (_solver_HiGHS._scaleObjectiveDenominator == 0.0)
                _solver_HiGHS._scaleObjectiveDenominator = 1.0;

            AddConstraint("ObjectiveDenominator", (SolverTerm)_solver_HiGHS._scaleObjectiveDenominator <= objective <= (SolverTerm)_solver_HiGHS._scaleObjectiveDenominator);

            _solver_HiGHS._objectiveDenominatorVariable = solverVariable;
            _solver_HiGHS.ObjectiveDenominatorVariableColumn = objectiveDenominatorVariableColumn;

            // Creates the denominator column here only if none existed before this call.
            SetObjectiveHasDenominator();

            // Each variable with a nonzero minimum or any maximum is re-applied. Clearing its
            // stored bounds defeats the no-change early return, so the bounds pass through
            // SetVariableBound again under the ratio rewrite.
            foreach (KeyValuePair<SolverVariable, int> kvp in _solver_HiGHS.Variables)
                if (kvp.Key.Minimum.GetValueOrDefault() != 0 || kvp.Key.Maximum != null)
                {
                    double? min = kvp.Key.Minimum;
                    double? max = kvp.Key.Maximum;
                    kvp.Key.SetBound(null, null);
                    SetVariableBound(kvp.Key, min, max);
                }
        }
    }
}
