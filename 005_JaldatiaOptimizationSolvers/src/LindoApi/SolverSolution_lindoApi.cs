/*
 * Wraps a solved LINDO API model handle and exposes its results (status, objective, primal values,
 * reduced costs, duals and sensitivity ranges) converted back out of the solver's scaling. Each
 * family of results is fetched from the native library on first request, under its own lock with a
 * double-checked null test, and cached in arrays indexed by zero-based column or row. Values are
 * divided or multiplied by the solver's objective scale and row scale factors. When an objective
 * denominator column is set (non-zero), primal values and duals are further adjusted by that
 * column's value. LS_INFINITY marks an unbounded limit, which the accessors return as null.
 */
using System;

using lindoapi;

namespace Bestmix.Optimization.Solvers.LindoApi
{
    /// <summary>
    /// Solution view over the owning Solver_lindoApi; it reads that solver's handle, dimensions,
    /// scale factors and slack-column map rather than holding copies of the model data.
    /// </summary>
    internal class SolverSolution_lindoApi : SolverSolution
    {
        #region fields

        private readonly Solver_lindoApi solverlindo;
        /// <summary>
        /// -1 means no solution number has been selected yet; the parameterless LoadSolution maps
        /// it to 0 through Math.Max.
        /// </summary>
        private int _solutionNumber = -1;

        /// <summary>
        /// Native model handle taken from the solver at construction; every native call below
        /// passes it.
        /// </summary>
        private readonly nint model;
        private readonly double LS_INFINITY;
        /// <summary>
        /// Each cache has its own lock, so filling one family of results never waits on another.
        /// </summary>
        private readonly object _solutionLock = new();
        private readonly object _sensitivity_objLock = new();
        private readonly object _reducedCostsLock = new();
        private readonly object _boundRangesLock = new();
        private readonly object _dualSolutionLock = new();
        private readonly object _dualsFromTillLock = new();

        /// <summary>
        /// Primal values per column, indexed by one-based column minus one; null until first loaded
        /// and reset whenever another solution number is selected.
        /// </summary>
        private double[] variableValues = null;

        /// <summary>
        /// Objective coefficient ranges per column, already converted to absolute coefficient
        /// limits and divided by the objective scale.
        /// </summary>
        private double[] objFrom = null;
        private double[] objTill = null;
        private double[] objFromValue = null;

        /// <summary>
        /// Reduced costs and their bound ranges per column; slack columns of rows are included and
        /// addressed by their zero-based slack index.
        /// </summary>
        private double[] redCost = null;
        private double[] redCostFrom = null;
        private double[] redCostTill = null;

        /// <summary>
        /// Dual prices and their ranges per row, indexed by one-based row minus one.
        /// </summary>
        private double[] duals = null;
        private double[] dualsFrom = null;
        private double[] dualsTill = null;
        #endregion

        /// <summary>
        /// solver must be a Solver_lindoApi; otherwise the as-cast yields null and reading its
        /// handle throws a NullReferenceException.
        /// </summary>
        public SolverSolution_lindoApi(ISolver solver)
            : base(solver) {
            solverlindo = solver as Solver_lindoApi;
            model = solverlindo.handle;
            LS_INFINITY = solverlindo.LS_INFINITY;
            variableValues = null;
            objFrom = null;
            objTill = null;
            objFromValue = null;
            redCost = null;
            redCostFrom = null;
            redCostTill = null;
            duals = null;
            dualsFrom = null;
            dualsTill = null;
            _solutionNumber = -1;
        }

        /// <summary>
        /// Every per-variable and per-constraint accessor calls this first, so a solution kept
        /// after the model is cleared fails with a clear message instead of calling native code on
        /// a stale handle.
        /// </summary>
        private void CheckHasModel() {
            if (!Solver.HasModel()) {
                throw new Exception("Solution is not valid anymore. Probably ClearModel() was already called");
            }
        }

        #region override Solution methods

        /// <summary>
        /// Only the three optimal status codes map to Optimal; any other solver status, including a
        /// model not yet solved, is reported as Infeasible.
        /// </summary>
        public override SolverStatus Status {
            get {
                CheckHasModel();
                switch (solverlindo.solvestat) {
                    case lindoapi.NativeMethods.LS_STATUS_OPTIMAL:
                    case lindoapi.NativeMethods.LS_STATUS_BASIC_OPTIMAL:
                    case lindoapi.NativeMethods.LS_STATUS_LOCAL_OPTIMAL:
                        return SolverStatus.Optimal;
                    default:
                        return SolverStatus.Infeasible;
                }
            }
        }

        /// <summary>
        /// The info item queried depends on the mip flag. The raw value is divided by the objective
        /// numerator scale, e.g. 50 with scale 10 gives 5, and divided again by the denominator
        /// scale when a denominator column is set.
        /// </summary>
        public override double ObjectiveValue() {
            double ret = 0.0;

            int result;
            if (!solverlindo.mip)
                result = lindoapi.NativeMethods.LSgetInfo(model, 307, ref ret);
            else
                result = lindoapi.NativeMethods.LSgetInfo(model, 328, ref ret);

            // A non-zero native return code is an error and is raised with the solver's caller
            // name.
            if (result != 0)
                throw new Exception(string.Format("{0}: LSgetInfo failed (errorcode={1})!!!", solverlindo.Caller, result));

            ret /= solverlindo._scaleObjectiveNumerator;

            if (solverlindo._objectiveDenominatorVariableColumn != 0)
                ret /= solverlindo._scaleObjectiveDenominator;

            return ret;
        }

        /// <summary>
        /// Re-selects the current solution number, or solution 0 if none was loaded yet.
        /// </summary>
        public override void LoadSolution() {
            LoadSolution(Math.Max(_solutionNumber, 0));
        }

        /// <summary>
        /// Returns the native return code. A call for the already loaded number with cached values
        /// returns 0 without any native call. The cache is cleared before selecting, so a failed
        /// select leaves no cached values and leaves _solutionNumber unchanged, and the next call
        /// retries.
        /// </summary>
        public override int LoadSolution(int solutionNumber) {
            // The Solver_lindo subclass accepts only solution number 0.
            if (solverlindo is Solvers.Lindo.Solver_lindo && solutionNumber != 0)
                throw new Exception("Solver_lindo: LoadSolution not supported for a solutionNumber different from 0");

            if (solutionNumber != _solutionNumber || variableValues == null) {
                variableValues = null;
                var result = lindoapi.NativeMethods.SelectSolutionNumber(model, solutionNumber);
                if (result == 0) {
                    getSolution();
                    _solutionNumber = solutionNumber;
                }
                return result;
            }
            else {
                return variableValues != null ? 0 : -1;
            }
        }

        /// <summary>
        /// Fills variableValues once; a native failure throws and leaves the cache null so the next
        /// call retries.
        /// </summary>
        private void getSolution() {
            if (variableValues == null) {
                lock (_solutionLock) {
                    if (variableValues == null) {
                        var pPrimals = new double[solverlindo.NColumnsGlob];

                        int result;
                        if (!solverlindo.mip)
                            result = lindoapi.NativeMethods.LSgetPrimalSolution(model, pPrimals);
                        else
                            result = lindoapi.NativeMethods.LSgetMIPPrimalSolution(model, pPrimals);

                        if (result != 0)
                            throw new Exception(string.Format("{0}: LSgetPrimalSolution failed (errorcode={1})!!!", solverlindo.Caller, result));

                        variableValues = pPrimals;
                    }
                }
            }
        }

        /// <summary>
        /// Solver columns are one-based, which is why every array access below subtracts one.
        /// </summary>
        private int column(SolverVariable solverVariable) {
            return solverlindo.Variables[solverVariable];
        }


        /// <summary>
        /// When a denominator column exists, other variables are divided by its value, e.g. raw 6
        /// over denominator 2 gives 3, and a zero denominator yields 0. The denominator column
        /// itself is returned raw, which also ends the recursion through ObjectiveDenominatorValue.
        /// </summary>
        public override double VariableValue(SolverVariable solverVariable) {
            CheckHasModel();
            getSolution();
            int column = this.column(solverVariable);
            double value = variableValues[column - 1];
            if (column != solverlindo._objectiveDenominatorVariableColumn) {
                var objectiveDenominatorValue = ObjectiveDenominatorValue();
                if (objectiveDenominatorValue != null) {
                    if (objectiveDenominatorValue == 0.0)
                        return 0.0;

                    return value / objectiveDenominatorValue.Value;
                }
            }

            return value;
        }

        /// <summary>
        /// Column 0 means no denominator variable, and then no adjustment applies.
        /// </summary>
        private double? ObjectiveDenominatorValue() {
            if (solverlindo._objectiveDenominatorVariableColumn == 0) {
                return null;
            }
            return VariableValue(solverlindo._objectiveDenominatorVariable);
        }

        #region sensitivity_obj
        /// <summary>
        /// Eagerly fills all five sensitivity caches; the accessors would otherwise fill them
        /// lazily one at a time.
        /// </summary>
        public override void LoadSensitivity() {
            get_sensitivity_obj();
            getReducedCosts();
            getBoundRanges();
            getDualSolution();
            getDualsFromTill();
        }

        /// <summary>
        /// The native ranges are used as a decrease and an increase around each objective
        /// coefficient. E.g. coefficient 4, from 1, till 3, scale 2 gives objFrom (4-1)/2 = 1.5 and
        /// objTill (4+3)/2 = 3.5.
        /// </summary>
        private void get_sensitivity_obj() {
            if (objFrom == null) {
                lock (_sensitivity_objLock) {
                    if (objFrom == null) {
                        var numVars = solverlindo.NColumnsGlob;

                        var pObjFrom = new double[numVars];
                        var pObjTill = new double[numVars];

                        int rangesResult = lindoapi.NativeMethods.LSgetObjectiveRanges(model, pObjFrom, pObjTill);
                        if (rangesResult != 0) {
                            // No ranges available: report both limits as unbounded (null).
                            Array.Fill(pObjFrom, -LS_INFINITY);
                            Array.Fill(pObjTill, LS_INFINITY);
                        }

                        int pNumVars = 0;
                        double pObjConst = 0.0;
                        // Only the objective coefficients are requested from LSgetLPData; its
                        // return code is not checked.
                        double[] pC = new double[solverlindo.NColumnsGlob];

                        lindoapi.NativeMethods.LSgetLPData(model, ref pNumVars, ref pObjConst, pC, null, null, null, null, null, null, null, null);

                        for (int i = 0; i < numVars; ++i) {
                            // A lower range equal to either infinity is left as is and later
                            // reported as null by VariableLower.
                            if (pObjFrom[i] != -LS_INFINITY && pObjFrom[i] != LS_INFINITY)
                                pObjFrom[i] = (pC[i] - pObjFrom[i]) / solverlindo._scaleObjectiveNumerator;
                            if (pObjTill[i] != LS_INFINITY)
                                pObjTill[i] = (pC[i] + pObjTill[i]) / solverlindo._scaleObjectiveNumerator;
                        }

                        objFrom = pObjFrom;
                        objTill = pObjTill;
                    }
                }
            }
        }

        /// <summary>
        /// The lower limit is null when it holds either infinity marker.
        /// </summary>
        public override double? VariableLower(SolverVariable solverVariable) {
            CheckHasModel();
            get_sensitivity_obj();
            return objFrom[column(solverVariable) - 1] == -LS_INFINITY || objFrom[column(solverVariable) - 1] == LS_INFINITY ? null : objFrom[column(solverVariable) - 1];
        }

        public override double? VariableUpper(SolverVariable solverVariable) {
            CheckHasModel();
            get_sensitivity_obj();
            return objTill[column(solverVariable) - 1] == LS_INFINITY ? null : objTill[column(solverVariable) - 1];
        }
        #endregion

        /// <summary>
        /// Only reported without a denominator column and for variables whose value is within 1e-5
        /// of zero; otherwise null.
        /// </summary>
        public override double? VariableFromValue(SolverVariable solverVariable) {
            CheckHasModel();

            if (solverlindo._objectiveDenominatorVariableColumn != 0)
                return null;

            getBoundRanges();
            if (Math.Abs(VariableValue(solverVariable)) < 1e-5)
                return objFromValue[column(solverVariable) - 1] == -LS_INFINITY || objFromValue[column(solverVariable) - 1] == LS_INFINITY ? null : objFromValue[column(solverVariable) - 1];
            else
                return null;
        }

        #region boundRanges
        /// <summary>
        /// Basic columns (basis status &gt;= 0) get reduced cost 0; nonbasic ones are divided by
        /// the objective scale. Then each row's slack column, when the row has one (index &gt;= 0)
        /// and it is nonbasic, is multiplied by the row's scale factor. E.g. 6 with scale 2 becomes
        /// 3, then with row factor 4 becomes 12.
        /// </summary>
        private void getReducedCosts() {
            if (redCost == null) {
                lock (_reducedCostsLock) {
                    if (redCost == null) {
                        var NColumns = solverlindo.NColumnsGlob;

                        var pdReduced = new double[NColumns];

                        var pnBasis = new int[NColumns];

                        if (!solverlindo.mip) {
                            lindoapi.NativeMethods.LSgetReducedCosts(model, pdReduced);
                            lindoapi.NativeMethods.LSgetBasis(model, pnBasis, null);
                        }
                        else {
                            lindoapi.NativeMethods.LSgetMIPReducedCosts(model, pdReduced);
                            lindoapi.NativeMethods.LSgetMIPBasis(model, pnBasis, null);
                        }

                        for (int i = 0; i < NColumns; ++i) {
                            if (pnBasis[i] >= 0)
                                pdReduced[i] = 0.0;
                            else
                                pdReduced[i] /= solverlindo._scaleObjectiveNumerator;
                        }

                        //uit SolverModel_lindo overgenomen
                        //Unscalen van rows voor slackColumns
                        var NRows = solverlindo.NRowsGlob;
                        for (int i = 0; i < NRows; ++i) {
                            // alSlackColGlob holds a zero-based column index per row, or a
                            // negative value when the row has no slack column.
                            var value = solverlindo.alSlackColGlob[i];
                            if ((value >= 0) && (pnBasis[value] < 0))
                                pdReduced[value] *= solverlindo.rowScaleFactor[i];
                        }

                        redCost = pdReduced;
                    }
                }
            }
        }

        /// <summary>
        /// A variable whose bound is modelled as a constraint reports that constraint's dual
        /// instead. A reduced cost of exactly 0 is returned as null.
        /// </summary>
        public override double? VariableDual(SolverVariable solverVariable) {
            CheckHasModel();
            var column = this.column(solverVariable);
            if (solverlindo._variableBoundConstraint != null && solverlindo._variableBoundConstraint.ContainsKey(column))
                return ConstraintDual(solverlindo._variableBoundConstraint[column]);

            getReducedCosts();
            return redCost[column - 1] == 0.0 ? null : redCost[column - 1];
        }

        /// <summary>
        /// Native bound ranges are offsets around the current value, e.g. value 5, lower 2, upper 3
        /// gives [3, 8]. Columns with zero reduced cost are fully unbounded. A lower offset of
        /// +LS_INFINITY becomes -LS_INFINITY. Slack columns are then divided by their row's scale
        /// factor.
        /// </summary>
        private void getBoundRanges() {
            if (redCostFrom == null) {
                lock (_boundRangesLock) {
                    if (redCostFrom == null) {
                        var numCols = solverlindo.NColumnsGlob;
                        var bndRangesLo = new double[numCols];
                        var bndRangesHi = new double[numCols];

                        int boundRangesResult = lindoapi.NativeMethods.LSgetBoundRanges(model, bndRangesLo, bndRangesHi);
                        if (boundRangesResult != 0) {
                            // No ranges available: report both limits as unbounded (null).
                            Array.Fill(bndRangesLo, -LS_INFINITY);
                            Array.Fill(bndRangesHi, LS_INFINITY);
                        }

                        // Both primal values and reduced costs must be loaded first, because the
                        // loop below reads variableValues and redCost.
                        getSolution();
                        getReducedCosts();

                        for (int i = 0; i < numCols; ++i) {
                            if (redCost[i] == 0.0) {
                                bndRangesLo[i] = -LS_INFINITY;
                                bndRangesHi[i] = LS_INFINITY;
                                continue;
                            }

                            if (bndRangesLo[i] == LS_INFINITY)
                                bndRangesLo[i] = -LS_INFINITY;
                            else if (bndRangesLo[i] != -LS_INFINITY)
                                bndRangesLo[i] = variableValues[i] - bndRangesLo[i];

                            if (bndRangesHi[i] != LS_INFINITY)
                                bndRangesHi[i] = variableValues[i] + bndRangesHi[i];
                        }
                        //uit SolverModel_lindo overgenomen
                        //Unscalen van rows voor slackColumns
                        var numRows = solverlindo.NRowsGlob;
                        for (int i = 0; i < numRows; ++i) {
                            var slackColumn = solverlindo.alSlackColGlob[i];
                            if (slackColumn >= 0) {
                                if (bndRangesLo[slackColumn] != -LS_INFINITY)
                                    bndRangesLo[slackColumn] /= solverlindo.rowScaleFactor[i];
                                if (bndRangesHi[slackColumn] != LS_INFINITY)
                                    bndRangesHi[slackColumn] /= solverlindo.rowScaleFactor[i];
                            }
                        }

                        redCostFrom = bndRangesLo;
                        redCostTill = bndRangesHi;
                        // objFromValue refers to the same array as redCostTill, so
                        // VariableFromValue reads the upper bound-range values.
                        objFromValue = bndRangesHi;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null with a denominator column or when the lower limit is unbounded.
        /// </summary>
        public override double? VariableDualFrom(SolverVariable solverVariable) {
            CheckHasModel();

            if (solverlindo._objectiveDenominatorVariableColumn != 0)
                return null;
            getBoundRanges();
            return redCostFrom[column(solverVariable) - 1] == -LS_INFINITY ? null : redCostFrom[column(solverVariable) - 1];
        }

        /// <summary>
        /// Returns null with a denominator column or when the upper limit is unbounded.
        /// </summary>
        public override double? VariableDualTill(SolverVariable solverVariable) {
            CheckHasModel();
            if (solverlindo._objectiveDenominatorVariableColumn != 0)
                return null;
            getBoundRanges();
            return redCostTill[column(solverVariable) - 1] == LS_INFINITY ? null : redCostTill[column(solverVariable) - 1];
        }
        #endregion



        #region dualSol

        /// <summary>
        /// Basic rows get dual 0; nonbasic duals are multiplied by the row scale over the objective
        /// scale. E.g. dual 3, row factor 4, scale 2 gives 6.
        /// </summary>
        private void getDualSolution() {
            if (duals == null) {
                lock (_dualSolutionLock) {
                    if (duals == null) {
                        int NRows = solverlindo.NRowsGlob;
                        var pDuals = new double[NRows];
                        var pnBasis = new int[NRows];

                        if (!solverlindo.mip) {
                            lindoapi.NativeMethods.LSgetDualSolution(model, pDuals);
                            lindoapi.NativeMethods.LSgetBasis(model, null, pnBasis);
                        }
                        else {
                            lindoapi.NativeMethods.LSgetMIPDualSolution(model, pDuals);
                            lindoapi.NativeMethods.LSgetMIPBasis(model, null, pnBasis);
                        }
                        //omgekeerd voor rows
                        for (int i = 0; i < NRows; ++i) {
                            if (pnBasis[i] >= 0)
                                pDuals[i] = 0.0;
                            else
                                pDuals[i] *= (solverlindo.rowScaleFactor[i] / solverlindo._scaleObjectiveNumerator);
                        }

                        duals = pDuals;
                    }
                }
            }
        }

        /// <summary>
        /// Row2, when non-zero, is a second row for the same constraint and is consulted only when
        /// the first row's dual is exactly 0. A remaining 0 becomes null. With a denominator column
        /// the dual is multiplied by the denominator value over the denominator scale.
        /// </summary>
        public override double? ConstraintDual(SolverConstraint solverConstraint) {
            CheckHasModel();
            getDualSolution();
            var constraint = solverConstraint as SolverConstraint_lindoApi;

            double? ret = duals[constraint.Row - 1];
            if (ret == 0.0 && constraint.Row2 != 0)
                ret = duals[constraint.Row2 - 1];

            if (ret == 0.0)
                ret = null;
            if (ret != null) {
                var objectiveDenominatorValue = ObjectiveDenominatorValue();
                if (objectiveDenominatorValue != null)
                    ret *= objectiveDenominatorValue.Value / solverlindo._scaleObjectiveDenominator;
            }

            return ret;
        }

        /// <summary>
        /// Converts constraint ranges into absolute limits, (rhs - slack ∓ range) divided by the
        /// row scale factor. E.g. rhs 10, slack 2, from 3, till 4, factor 2 gives from 2.5 and till
        /// 6. Rows with zero dual are fully unbounded. For MIP no ranges are fetched, so both
        /// limits become (rhs - slack) / factor.
        /// </summary>
        private void getDualsFromTill() {
            if (dualsFrom == null) {
                lock (_dualsFromTillLock) {
                    if (dualsFrom == null) {
                        var NRows = solverlindo.NRowsGlob;
                        var pdSlackTill = new double[NRows];
                        var pdSlackFrom = new double[NRows];
                        var pdSlack = new double[NRows];
                        var pdRhs = new double[NRows];
                        if (!solverlindo.mip) {
                            lindoapi.NativeMethods.LSgetSlacks(model, pdSlack);
                            lindoapi.NativeMethods.LSgetConstraintRanges(model, pdSlackFrom, pdSlackTill);
                        }
                        else {
                            lindoapi.NativeMethods.LSgetMIPSlacks(model, pdSlack);
                        }

                        //rightHandSide is al correct unscaled.
                        int numrows = 0;
                        double objconstant = 0.0;
                        lindoapi.NativeMethods.LSgetLPData(model, ref numrows, ref objconstant, null, pdRhs, null, null, null, null, null, null, null);
                        // Duals must be loaded before the loop, because it reads duals[i].
                        getDualSolution();
                        for (int i = 0; i < NRows; ++i) {
                            if (duals[i] == 0.0) {
                                pdSlackFrom[i] = -LS_INFINITY;
                                pdSlackTill[i] = LS_INFINITY;
                                continue;
                            }

                            if (pdSlackFrom[i] == LS_INFINITY)
                                pdSlackFrom[i] = -LS_INFINITY;
                            else if (pdSlackFrom[i] != -LS_INFINITY)
                                pdSlackFrom[i] = (pdRhs[i] - pdSlack[i] - pdSlackFrom[i]) / solverlindo.rowScaleFactor[i]; //ook scalen

                            if (pdSlackTill[i] != LS_INFINITY)
                                pdSlackTill[i] = (pdRhs[i] - pdSlack[i] + pdSlackTill[i]) / solverlindo.rowScaleFactor[i]; //ook scalen

                        }

                        dualsFrom = pdSlackFrom;
                        dualsTill = pdSlackTill;
                    }
                }
            }
        }

        /// <summary>
        /// A constraint with a slack column takes its range from that column's bound ranges
        /// (zero-based index); otherwise it uses the row's dual range. An unbounded limit is null.
        /// </summary>
        public override double? ConstraintDualFrom(SolverConstraint solverConstraint) {
            CheckHasModel();
            if (solverlindo._objectiveDenominatorVariableColumn != 0)
                return null;
            var constraint = solverConstraint as SolverConstraint_lindoApi;
            double? ret;
            if (constraint.SlackColumn >= 0) {
                getBoundRanges();
                ret = redCostFrom[constraint.SlackColumn];
            }
            else {
                getDualsFromTill();
                ret = dualsFrom[constraint.Row - 1];
            }
            return ret == -LS_INFINITY ? null : ret;
        }

        /// <summary>
        /// Mirrors ConstraintDualFrom for the upper limit, with +LS_INFINITY returned as null.
        /// </summary>
        public override double? ConstraintDualTill(SolverConstraint solverConstraint) {
            CheckHasModel();
            if (solverlindo._objectiveDenominatorVariableColumn != 0)
                return null;
            var constraint = solverConstraint as SolverConstraint_lindoApi;
            double? ret;
            if (constraint.SlackColumn >= 0) {
                getBoundRanges();
                ret = redCostTill[constraint.SlackColumn];
            }
            else {
                getDualsFromTill();
                ret = dualsTill[constraint.Row - 1];
            }
            return ret == LS_INFINITY ? null : ret;
        }

        #endregion


        /// <summary>
        /// Checks HasModel directly rather than through CheckHasModel, so a cleared model gives a
        /// message instead of an exception.
        /// </summary>
        public override string ToString() {
            if (!Solver.HasModel())
                return "Solution is not valid anymore. Probably ClearModel() was already called";
            else if (Status == SolverStatus.Infeasible)
                return "Infeasible";
            else
                return string.Format("Feasible. Objective value = {0}", ObjectiveValue());
        }

        #endregion
    }
}
