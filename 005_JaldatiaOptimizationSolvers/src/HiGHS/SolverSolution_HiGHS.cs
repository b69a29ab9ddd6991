/*
 * Reads a finished HiGHS solve back through the native API and turns it into SolverSolution
 * answers: status, objective value, variable values, duals and ranging data. Raw arrays are
 * fetched lazily on first use and cached in fields, with one lock guarding the value and dual
 * arrays and another guarding the ranging arrays. Values are mapped back from the scaled model the
 * solver built, using the objective numerator scale, the row scale factors and, for fractional
 * objectives, the denominator variable. Each public query calls CheckHasModel first, so all of
 * them throw once the owning solver no longer has a model.
 */
using Bestmix.Optimization;
using static Bestmix.Optimization.Solvers.HiGHS.HiGHS;
using System;
using static Bestmix.Optimization.Solvers.HiGHS.HiGHS.NativeMethods;

#nullable enable
namespace Bestmix.Optimization.Solvers.HiGHS
{
    internal class SolverSolution_HiGHS : SolverSolution
    {
        private readonly Solver_HiGHS solverHiGHS;
        private readonly IntPtr model;
        /// <summary>
        /// Infinity value reported by HiGHS for this model; the sensitivity getters use it and its
        /// negation as the marker for "no bound" and turn it into null.
        /// </summary>
        private double infinite;
        /// <summary>
        /// Cached result arrays, where null means not fetched yet. variableValues is the flag
        /// getSolution tests, and objFrom is the one get_sensitivity tests.
        /// </summary>
        private double[]? variableValues = null;
        private double[]? objFrom = null;
        private double[]? objTill = null;
        private double[]? objFromValue = null;
        private double[]? colDuals = null;
        private double[]? rowDuals = null;
        private double[]? colDualsFrom = null;
        private double[]? colDualsTill = null;
        private double[]? rowDualsFrom = null;
        private double[]? rowDualsTill = null;
        private readonly object _solutionLock = new object();
        private readonly object _sensitivity_Lock = new object();

        /// <summary>
        /// Reads the model handle and the HiGHS infinity once, so later queries work from these
        /// copies.
        /// </summary>
        public SolverSolution_HiGHS(ISolver solver) : base(solver)
        {
            solverHiGHS = solver as Solver_HiGHS;
            model = solverHiGHS.model;
            infinite = HiGHS.NativeMethods.Highs_getInfinity(model);
        }

        private void CheckHasModel()
        {
            // Guards every query, since the cached arrays and the native handle belong to the
            // solver's current model.
            if(!Solver.HasModel()) throw new Exception("Solution is not valid anymore. Probably ClearModel() was already called");
        }

        public override SolverStatus Status
        {
            get
            {
                CheckHasModel();

                // Only HiGHS's optimal model status maps to Optimal; every other status is
                // reported as Infeasible.
                switch(solverHiGHS.solvestat.Value)
                {
                    case kHighsModelStatus.kHighsModelStatusOptimal : return SolverStatus.Optimal;
                    default:
                        return SolverStatus.Infeasible;
                }
            }
        }

        public override double ObjectiveValue()
        {
            CheckHasModel();

            // Undoes objective scaling. Example: HiGHS reports 200, numerator scale 10, and a
            // denominator column exists with denominator scale 4, giving 200 / 10 / 4 = 5.
            var objValue = HiGHS.NativeMethods.Highs_getObjectiveValue(model);
            objValue /= solverHiGHS._scaleObjectiveNumerator;
            if (solverHiGHS.ObjectiveDenominatorVariableColumn != -1)
                objValue /= solverHiGHS._scaleObjectiveDenominator;
            return objValue;
        }

        /// <summary>
        /// Maps a variable to its HiGHS column index through the solver's Variables lookup.
        /// </summary>
        private int column(SolverVariable solverVariable) => solverHiGHS.Variables[solverVariable];

        public override void LoadSolution()
        {
            getSolution();
        }

        public override int LoadSolution(int solutionNumber)
        {
            // Only solution number 0 exists here; any other number throws instead of returning a
            // different solution.
            if(solutionNumber != 0)
                throw new Exception("Solver_HiGHS: LoadSolution not supported for a solutionNumber different from 0");
            getSolution();
            return 0;
        }

        private void getSolution()
        {
            // Cheap unlocked check; getSolution0 repeats it inside the lock so concurrent callers
            // fetch the arrays once.
            if (variableValues == null)
                lock (_solutionLock)
                    getSolution0();
        }

        private void getSolution0()
        {
            if (variableValues == null)
            {
                 var colValues = new double[solverHiGHS.NColumns];
                // For a MIP no dual arrays are requested, which leaves colDuals and rowDuals null;
                // calculateMipSensitivity fills them later on demand.
                var colDuals0 = solverHiGHS.mip ? null : new double[solverHiGHS.NColumns];
                var rowDuals0 = solverHiGHS.mip ? null : new double[solverHiGHS.NRows];
                var status = Highs_getSolution(model, colValues, colDuals0, null, rowDuals0);
                if (status == kHighsStatus.kHighsStatusError)
                    throw new Exception($"Solver_HiGHS: Highs_getSolution failed (errorcode={status})!!!");

                // Duals are unscaled before they are stored in fields, so the cached arrays only
                // ever hold user-unit values.
                UnscaleDuals(colDuals0, rowDuals0);

                variableValues = colValues;
                colDuals = colDuals0;
                rowDuals = rowDuals0;
            }
        }

        /// <summary>
        /// Converts duals from the scaled model back to user units, in place. Column duals are
        /// divided by the objective numerator scale, and row duals are also multiplied by their
        /// row's scale factor. Example: raw row dual 5, row factor 2, numerator 10 gives 5 * 2 / 10
        /// = 1. Null arrays, as in the MIP case, are left alone.
        /// </summary>
        private void UnscaleDuals(double[]? colDuals0, double[]? rowDuals0)
        {
            if (colDuals0 != null)
            {
                for (int i = 0; i < solverHiGHS.NColumns; i++)
                    colDuals0[i] /= (solverHiGHS._scaleObjectiveNumerator);
            }

            if (rowDuals0 != null)
            {
                // Scale duals for rows per _rowScaleFactor
                for (int i = 0; i < solverHiGHS.NRows; i++)
                {
                    rowDuals0[i] *= (solverHiGHS.rowScaleFactor[i]) / solverHiGHS._scaleObjectiveNumerator;
                }
            }
        }

        /// <summary>
        /// Produces duals for a MIP, where HiGHS gives none directly. It ensures the primal values
        /// are loaded, passes them to solverHiGHS.FixModel, seeds Highs_setSolution with them,
        /// re-runs HiGHS and reads the column and row duals of that run. For an LP, getSolution0
        /// already filled both arrays and nothing happens.
        /// </summary>
        private void calculateMipSensitivity()
        {
            if (colDuals == null || rowDuals == null)
            {
                lock (_solutionLock)
                {
                    getSolution0();
                    if (colDuals == null || rowDuals == null)
                    {
                        var colDuals0 = new double[solverHiGHS.NColumns];
                        var rowDuals0 = new double[solverHiGHS.NRows];
                        // rowDuals0 serves as the buffer for the third array of Highs_getSolution.
                        // If that call fails, no row array is passed to Highs_setSolution. The
                        // buffer is overwritten by the duals read after the re-run.
                        double[]? dual_value = rowDuals0;
                        var status = Highs_getSolution(model, null, null, dual_value, null);
                        if (status != kHighsStatus.kHighsStatusOk)
                            dual_value = null;

                        status = solverHiGHS.FixModel(variableValues);
                        if (status == kHighsStatus.kHighsStatusOk)
                        {
                            status = Highs_setSolution(model, variableValues, dual_value, null, null);
                            status = Highs_run(model);
                        }
                        if (status == kHighsStatus.kHighsStatusOk)
                            status = Highs_getSolution(model, null, colDuals0, null, rowDuals0);

                        // If fixing, running or reading fails, both arrays are zeroed;
                        // VariableDual and ConstraintDual report a zero dual as null, so a failure
                        // shows up as a missing dual rather than an exception.
                        if (status == kHighsStatus.kHighsStatusOk)
                            UnscaleDuals(colDuals0, rowDuals0);
                        else
                        {
                            Array.Clear(colDuals0);
                            Array.Clear(rowDuals0);
                        }

                        // The arrays are stored even after a failure, so the re-solve is attempted
                        // only once.
                        colDuals = colDuals0;
                        rowDuals = rowDuals0;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the column value divided by the denominator variable's value when the objective
        /// is fractional, e.g. raw 6 with denominator value 3 gives 2. A denominator of 0 returns 0
        /// instead of dividing, and the denominator column itself is returned raw.
        /// </summary>
        public override double VariableValue(SolverVariable solverVariable)
        {
            CheckHasModel();

            getSolution();
            var col = column(solverVariable);
            var value_= variableValues[col];
            if (col != solverHiGHS.ObjectiveDenominatorVariableColumn)
            {
                var denom = ObjectiveDenominatorValue();
                if (denom != null)
                {
                    if (denom.Value == 0)
                        return 0;
                    value_ /= denom.Value;
                }
            }
            return value_;
        }

        /// <summary>
        /// Returns null when no denominator column is set (-1). Otherwise it calls VariableValue
        /// for the denominator variable, relying on that variable's column matching
        /// ObjectiveDenominatorVariableColumn so that VariableValue skips the division and does not
        /// call back here.
        /// </summary>
        private double? ObjectiveDenominatorValue()
        {
            if (solverHiGHS.ObjectiveDenominatorVariableColumn == -1)
                return null;
            else
                return VariableValue(solverHiGHS._objectiveDenominatorVariable);
        }

        public override void LoadSensitivity()
        {
            get_sensitivity();
        }

        /// <summary>
        /// Fetches ranging data once under its own lock. For an LP, Highs_getRanging fills the
        /// objective cost ranges and the column and row dual ranges. For a MIP, or when ranging
        /// fails, every entry is set to an infinity sentinel so the range getters return null.
        /// </summary>
        private void get_sensitivity()
        {
            if (objFrom == null)
                lock (_sensitivity_Lock)
                    if (objFrom == null)
                    {
                        var objTill0 = new double[solverHiGHS.NColumns];
                        var objFrom0 = new double[solverHiGHS.NColumns];
                        var objFromValue0 = new double[solverHiGHS.NColumns];
                        var colDualsFrom0 = new double[solverHiGHS.NColumns];
                        var rowDualsFrom0 = new double[solverHiGHS.NRows];
                        var rowDualsTill0 = new double[solverHiGHS.NRows];
                        kHighsStatus highsStatus;
                        if (!solverHiGHS.mip)
                            highsStatus = Highs_getRanging(model, objTill0, null, null, null, objFrom0, null, null, null, objFromValue0, null, null, null, colDualsFrom0, null, null, null, rowDualsFrom0, null, null, null, rowDualsTill0, null, null, null);
                        else
                            highsStatus = kHighsStatus.kHighsStatusError;

                        if (highsStatus == kHighsStatus.kHighsStatusError)
                        {
                            for (int i = 0; i < solverHiGHS.NColumns; i++)
                            {
                                objTill0[i] = infinite;
                                objFrom0[i] = -infinite;
                                objFromValue0[i] = infinite;
                                colDualsFrom0[i] = -infinite;
                            }
                            for (int i = 0; i < solverHiGHS.NRows; i++)
                            {
                                rowDualsFrom0[i] = infinite;
                                rowDualsTill0[i] = -infinite;
                            }
                        }
                        else
                        {
                            // Scale duals for objective rows
                            for (int i = 0; i < solverHiGHS.NColumns; i++)
                            {
                                // Infinite ends stay as they are so they still match the sentinel;
                                // finite cost bounds are divided by the numerator scale, so 30
                                // with scale 10 becomes 3.
                                if (objFrom0[i] != -infinite && objFrom0[i] != infinite)
                                    objFrom0[i] /= solverHiGHS._scaleObjectiveNumerator;

                                if (objTill0[i] != infinite)
                                    objTill0[i] /= solverHiGHS._scaleObjectiveNumerator;
                            }

                            // Scale duals for rows per _rowScaleFactor
                            for (int i = 0; i < solverHiGHS.NRows; i++)
                            {
                                // Row ranges are divided by the row's scale factor only, with no
                                // numerator adjustment.
                                rowDualsFrom0[i] /= (solverHiGHS.rowScaleFactor[i]);
                                rowDualsTill0[i] /= (solverHiGHS.rowScaleFactor[i]);
                            }
                        }

                        objFrom = objFrom0;
                        objTill = objTill0;
                        objFromValue = objFromValue0;
                        colDualsFrom = colDualsFrom0;
                        colDualsTill = objFromValue0;
                        rowDualsFrom = rowDualsTill0;
                        rowDualsTill = rowDualsFrom0;
                    }
        }

        public override double? VariableLower(SolverVariable solverVariable)
        {
            CheckHasModel();

            get_sensitivity();
            // The -infinity sentinel means the cost can fall without limit, and it is reported as
            // null.
            return (objFrom[column(solverVariable)]) is var x && x != -infinite ? x : null;
        }

        public override double? VariableUpper(SolverVariable solverVariable)
        {
            CheckHasModel();

            get_sensitivity();
            return (objTill[column(solverVariable)]) is var x && x != infinite ? x : null;
        }

        public override double? VariableFromValue(SolverVariable solverVariable)
        {
            CheckHasModel();

            // Ranging is skipped entirely for fractional objectives, which return null.
            if (solverHiGHS.ObjectiveDenominatorVariableColumn != -1)
                return null; // Avoid "Assert failure" from HiGHS

            get_sensitivity();
            // Only a variable at about zero (absolute value below 1e-5) gets a from-value. Any
            // other variable gets the -infinity sentinel and so returns null, and an infinite
            // stored value also becomes null.
            return (Math.Abs(VariableValue(solverVariable)) < 1e-5 ? objFromValue[column(solverVariable)] : -infinite) is var x && x != -infinite && x != infinite ? x : null;
        }

        public override double? VariableDual(SolverVariable solverVariable)
        {
            CheckHasModel();

            var col = column(solverVariable);
            SolverConstraint_HiGHS col0;
            // A variable whose bound is modelled as a separate constraint reports that
            // constraint's dual instead of its column dual.
            if(solverHiGHS._variableBoundConstraint != null && solverHiGHS._variableBoundConstraint.TryGetValue(col, out col0))
                return ConstraintDual(col0);

            getSolution();
            calculateMipSensitivity();
            // A zero dual or a missing array comes back as null.
            return (colDuals != null ? colDuals[col] : (double?)null) is var x && x != 0 ? x : null;
        }

        public override double? VariableDualFrom(SolverVariable solverVariable)
        {
            CheckHasModel();

            if (solverHiGHS.ObjectiveDenominatorVariableColumn != -1)
                return null; // Avoid "Assert failure" from HiGHS

            get_sensitivity();
            return (colDualsFrom[column(solverVariable)]) is var x && x != -infinite ? x : null;
        }

        public override double? VariableDualTill(SolverVariable solverVariable)
        {
            CheckHasModel();

            if (solverHiGHS.ObjectiveDenominatorVariableColumn != -1)
                return null; // Avoid "Assert failure" from HiGHS

            get_sensitivity();
            return (colDualsTill[column(solverVariable)]) is var x && x != infinite ? x : null;
        }

        public override double? ConstraintDual(SolverConstraint solverConstraint)
        {
            CheckHasModel();

            getSolution();
            calculateMipSensitivity();

            var hiGHSsolverConstraint = solverConstraint as SolverConstraint_HiGHS;
            // A constraint may span two HiGHS rows, and Row2 is -1 when it does not. The second
            // row's dual is used only when the first row's dual is exactly zero.
            var dual = (rowDuals != null ? rowDuals[hiGHSsolverConstraint.Row] : (double?)null);
            if (rowDuals != null && dual == 0 && hiGHSsolverConstraint.Row2 != -1)
                dual = rowDuals[hiGHSsolverConstraint.Row2];
            if (dual == 0)
                dual = null;
            if (dual != null)
            {
                // With a fractional objective the dual is multiplied by the denominator value over
                // the denominator scale, so dual 2 with value 6 and scale 3 gives 4.
                var objectiveDenominatorValue = ObjectiveDenominatorValue();
                if (objectiveDenominatorValue != null)
                    dual *= objectiveDenominatorValue / solverHiGHS._scaleObjectiveDenominator;
            }
            return dual;
        }

        public override double? ConstraintDualFrom(SolverConstraint solverConstraint)
        {
            CheckHasModel();

            // Returns null for fractional objectives and for constraints whose dual magnitude is
            // below 1e-6. Calling ConstraintDual here can trigger the MIP re-solve.
            if (solverHiGHS.ObjectiveDenominatorVariableColumn != -1 || Math.Abs(ConstraintDual(solverConstraint) ?? 0) < 1e-6)
                return null; // Avoid "Assert failure" from HiGHS

            get_sensitivity();
            var hiGHSsolverConstraint = solverConstraint as SolverConstraint_HiGHS;
            // If the first row holds the -infinity sentinel, Row2 is used when present; a sentinel
            // on that row also gives null.
            double? dual = rowDualsFrom[hiGHSsolverConstraint.Row];
            if (dual == -infinite) dual = null;
            if (dual == null && hiGHSsolverConstraint.Row2 != -1) dual = rowDualsFrom[hiGHSsolverConstraint.Row2];

            return dual != -infinite ? dual : null;
        }

        public override double? ConstraintDualTill(SolverConstraint solverConstraint)
        {
            CheckHasModel();

            if (solverHiGHS.ObjectiveDenominatorVariableColumn != -1 || Math.Abs(ConstraintDual(solverConstraint) ?? 0) < 1e-6)
                return null; // Avoid "Assert failure" from HiGHS

            get_sensitivity();
            var hiGHSsolverConstraint = solverConstraint as SolverConstraint_HiGHS;
            // Mirrors ConstraintDualFrom, using the +infinity sentinel.
            double? dual = rowDualsTill[hiGHSsolverConstraint.Row];
            if (dual == infinite) dual = null;
            if (dual == null && hiGHSsolverConstraint.Row2 != -1) dual = rowDualsTill[hiGHSsolverConstraint.Row2];

            return dual != infinite ? dual : null;
        }

        public override string ToString()
        {
            // Checks the model before reading Status, which would otherwise throw. Any non-optimal
            // status is printed as Infeasible.
            if (!Solver.HasModel()) return "Solution is not valid anymore. Probably ClearModel() was already called";
            if (Status == SolverStatus.Infeasible) return "Infeasible";
            return $"Feasible. Objective value = {ObjectiveValue()}";
        }
    }
}
