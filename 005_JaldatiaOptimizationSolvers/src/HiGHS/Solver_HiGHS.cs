/*
 * Solver_HiGHS wraps a native HiGHS model handle behind ISolver. CreateModel destroys any earlier
 * handle, creates a new one, sets default options and resets the column and row bookkeeping that
 * SolverMatrix_HiGHS and SolverSolution_HiGHS use through the internal members. Row coefficients
 * and bounds are stored multiplied by a per-row factor from rowScaleFactor, and objective costs by
 * _scaleObjectiveNumerator. Solve first calls UnFixModel, so a model left fixed by FixModel is run
 * with its integer and semi-continuous types restored. ClearModel releases the handle, and both
 * Dispose and the finalizer call it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using static Bestmix.Optimization.Solvers.HiGHS.HiGHS;

#nullable enable
namespace Bestmix.Optimization.Solvers.HiGHS
{
    public class Solver_HiGHS : ISolver, IDisposable
    {
        /// <summary>
        /// Native HiGHS handle. IntPtr.Zero means no model exists, which is the only thing HasModel
        /// tests.
        /// </summary>
        internal IntPtr model { get; private set; }
        internal int NColumns { get; set; }
        internal int NRows { get; set; }
        /// <summary>
        /// The value HiGHS treats as unbounded, read after each model creation. Missing bounds are
        /// replaced by it or by its negative.
        /// </summary>
        internal double infinite = 0;
        /// <summary>
        /// -1 means there is no objective denominator. Any other value makes Solve check the
        /// denominator's value and makes both SetObjective(variable) and SetConstraintRange refuse
        /// to run.
        /// </summary>
        internal int ObjectiveDenominatorVariableColumn = -1;
        internal SolverVariable? _objectiveDenominatorVariable = null;
        internal double _scaleObjectiveDenominator = 0;

        /// <summary>
        /// Null until Solve runs; ToString uses it to tell "not yet solved" from a solved model.
        /// </summary>
        internal kHighsModelStatus? solvestat { get; private set; }

        /// <summary>
        /// Maps each variable to its column index. GetConstraintRow inverts this map to turn column
        /// indices back into variables.
        /// </summary>
        internal Dictionary<SolverVariable, int>? Variables { get; private set; }
        internal List<SolverConstraint_HiGHS>? solverConstraints;
        internal Dictionary<int, SolverConstraint_HiGHS>? _variableBoundConstraint = null;
        internal ScaleHelper? _scaleHelper;
        /// <summary>
        /// 0 means no objective scale has been chosen yet. The first SetObjective call fixes the
        /// scale, and later calls reuse it.
        /// </summary>
        internal double _scaleObjectiveNumerator = 0;
        /// <summary>
        /// Indexed by row number. Each entry is the factor that row's coefficients and bounds were
        /// multiplied by in the native model.
        /// </summary>
        internal List<double>? rowScaleFactor;
        private SolverSettings? _solverSettings;
        internal bool mip { get; set; }
        /// <summary>
        /// True after FixModel has turned integer and semi-continuous columns into fixed continuous
        /// ones, until UnFixModel reverses this.
        /// </summary>
        private bool _fixed;

        public void CreateModel()
        {
            CreateModel(null);
        }

        public void CreateModel(SolverSettings? solverSettings)
        {
            CreateModel(0, solverSettings);
        }

        /// <summary>
        /// Null settings are replaced by a default SolverSettings instance. ClearModel runs first
        /// so that a previous native model is destroyed before its handle is overwritten.
        /// </summary>
        private void CreateModel(int version, SolverSettings? solverSettings)
        {
            _solverSettings = solverSettings == null ? new SolverSettings() : solverSettings;
            ClearModel();

            model = HiGHS.NativeMethods.Highs_create();
            if (model == IntPtr.Zero)
                throw new Exception("Solver_HiGHS.CreateModel: Highs_create failed!!!");

            Variables = new Dictionary<SolverVariable, int>();
            NColumns = 0;
            NRows = 0;
            mip = false;

            solvestat = null;

            // https://github.com/ERGO-Code/HiGHS/blob/master/docs/src/options/definitions.md
            kHighsStatus rc13 = HiGHS.NativeMethods.Highs_setBoolOptionValue(model, "log_to_console", 0);
            // Presolve starts off. Solve can only switch it off again, so turning it on requires
            // SetParameters. The 1E-8 gap can be overridden by SetMIPGap.
            rc13 = HiGHS.NativeMethods.Highs_setStringOptionValue(model, "presolve", "off");

            rc13 = HiGHS.NativeMethods.Highs_setDoubleOptionValue(model, "mip_feasibility_tolerance", 1E-7);
            rc13 = HiGHS.NativeMethods.Highs_setDoubleOptionValue(model, "mip_rel_gap", 1E-8);

            infinite = HiGHS.NativeMethods.Highs_getInfinity(model);
            solverConstraints = new List<SolverConstraint_HiGHS>();
            // The scale helper is rebuilt per model from the PreScale setting. SetParameters can
            // then adjust its bias and minimum RHS.
            _scaleHelper = new ScaleHelper(_solverSettings.PreScale);
            _scaleObjectiveNumerator = 0;
            rowScaleFactor = new List<double>();
            _fixed = false;
        }

        /// <summary>
        /// Returns 0 without doing anything when no model exists or the text is blank. Returns 1
        /// when any option line is rejected by HiGHS.
        /// </summary>
        public int SetParameters(string parameters)
        {
            HiGHS.kHighsStatus rc13 = HiGHS.kHighsStatus.kHighsStatusOk;
            int rc = 0;
            if (HasModel() && !String.IsNullOrWhiteSpace(parameters))
            {
                parameters = parameters.Replace("\r", "");
                // Commas and semicolons, with the spaces around them, become line breaks, so
                // "time_limit = 10; presolve=on" ends up as two lines after the "=" replacement
                // below.
                parameters = Regex.Replace(parameters, " *[,;] *", "\n");
                parameters = Regex.Replace(parameters, "{%(.*)%}", "$1");
                parameters = parameters.Replace("=", " ");
                string[] lines = parameters.Split('\n');
                foreach (string line in lines)
                {
                    // Group 1 is the name and group 2 is the rest of the line. A line whose first
                    // non-space character is "#" fails to match and is skipped as a comment.
                    Match match = Regex.Match(line, "^ *([^# ]+) +(.+)");
                    if (match.Success)
                    {
                        // The scale bias and minimum RHS keys are matched case-insensitively and
                        // go to the scale helper. They are never passed to HiGHS.
                        if (String.Equals(match.Groups[1].Value, ScaleHelper.ScaleFactorBias, StringComparison.InvariantCultureIgnoreCase))
                            _scaleHelper.SetScaleFactorBias(match.Groups[2].Value);
                        else if (String.Equals(match.Groups[1].Value, ScaleHelper.MinScaledRHS, StringComparison.InvariantCultureIgnoreCase))
                            _scaleHelper.SetMinRHS(match.Groups[2].Value);
                        else
                        {
                            // An unknown option name gives a status other than Ok. That status
                            // reaches the check below and sets the result to 1.
                            rc13 = HiGHS.NativeMethods.Highs_getOptionType(model, match.Groups[1].Value, out HiGHS.kHighsOptionType type);
                            if (rc13 == HiGHS.kHighsStatus.kHighsStatusOk)
                            {
                                switch (type)
                                {
                                    case HiGHS.kHighsOptionType.kHighsOptionTypeBool:
                                        // Bool options are parsed as integers, so a value such as
                                        // "true" fails TryParse and is skipped without flagging an
                                        // error.
                                        if (Int32.TryParse(match.Groups[2].Value.Trim(), out int b))
                                            rc13 = HiGHS.NativeMethods.Highs_setBoolOptionValue(model, match.Groups[1].Value, b);
                                        break;

                                    case HiGHS.kHighsOptionType.kHighsOptionTypeInt:
                                        if (Int32.TryParse(match.Groups[2].Value.Trim(), out int i))
                                            rc13 = HiGHS.NativeMethods.Highs_setIntOptionValue(model, match.Groups[1].Value, i);
                                        break;

                                    case HiGHS.kHighsOptionType.kHighsOptionTypeDouble:
                                        if (Double.TryParse(match.Groups[2].Value.Trim(), System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out double d))
                                            rc13 = HiGHS.NativeMethods.Highs_setDoubleOptionValue(model, match.Groups[1].Value, d);
                                        break;

                                    case HiGHS.kHighsOptionType.kHighsOptionTypeString:
                                        rc13 = HiGHS.NativeMethods.Highs_setStringOptionValue(model, match.Groups[1].Value, match.Groups[2].Value.Trim());
                                        break;
                                }
                            }
                            // Any status other than zero, warnings included, marks the whole call
                            // as failed. The remaining lines are still processed.
                            if (rc13 != 0)
                                rc = 1;
                        }
                    }
                }
            }

            return rc;
        }

        public string GetVersionInfo()
        {
            int major = HiGHS.NativeMethods.Highs_versionMajor();
            int minor = HiGHS.NativeMethods.Highs_versionMinor();
            int patch = HiGHS.NativeMethods.Highs_versionPatch();
            return $"HiGHS {major}.{minor}.{patch}";
        }

        /// <summary>
        /// Only pool search mode 0 is accepted, and it changes nothing; -1 is returned.
        /// </summary>
        public int SetSolutions(int poolSearchMode, int count)
        {
            if (poolSearchMode != 0)
                throw new Exception("Solver_HiGHS: SetSolutions not supported for a poolSearchMode different from 0");
            return -1;
        }

        /// <summary>
        /// Overrides the mip_rel_gap of 1E-8 that CreateModel sets.
        /// </summary>
        public void SetMIPGap(double value)
        {
            HiGHS.kHighsStatus rc13 = HiGHS.kHighsStatus.kHighsStatusOk;
            rc13 = HiGHS.NativeMethods.Highs_setDoubleOptionValue(model, "mip_rel_gap", value);
        }

        public int SetVariablesDifferentSolutions(List<SolverVariable> variables)
        {
            return -1;
        }

        public ISolverMatrix CreateMatrix()
        {
            return new SolverMatrix_HiGHS(this);
        }

        /// <summary>
        /// After the handle is destroyed, model becomes IntPtr.Zero, so a second call does not
        /// destroy it again. Scaling state is reset by the next CreateModel rather than here.
        /// </summary>
        public void ClearModel()
        {
            if (HasModel())
            {
                HiGHS.NativeMethods.Highs_destroy(model);
                model = IntPtr.Zero;
            }

            Variables = null;
            solverConstraints = null;
            _variableBoundConstraint = null;
            _objectiveDenominatorVariable = null;
            ObjectiveDenominatorVariableColumn = -1;

            solvestat = null;
        }

        ~Solver_HiGHS()
        {
            ClearModel();
        }

        public void Dispose()
        {
            ClearModel();
        }

        /// <summary>
        /// When this returns true, nullable analysis treats model, solverConstraints and Variables
        /// as non-null. CreateModel assigns all three together.
        /// </summary>
        [MemberNotNullWhen(true, nameof(model), nameof(solverConstraints), nameof(Variables))]
        public bool HasModel()
        {
            return (model != IntPtr.Zero);
        }

        public bool HasNewPercentage()
        {
            return true;
        }

        internal void CheckHasModel()
        {
            if (!HasModel())
                throw new Exception("Solver_HiGHS.CheckHasModel: CreateModel must be called first");
        }

        /// <summary>
        /// Returns the row's coefficients divided by the row factor. For example, a stored 50 in a
        /// row with factor 10 is returned as 5.
        /// </summary>
        public Dictionary<SolverVariable, double> GetConstraintRow(SolverConstraint solverConstraint)
        {
            CheckHasModel();

            Dictionary<SolverVariable, double>? SolverVariable_Values = new Dictionary<SolverVariable, double>();

            int row = solverConstraint.Row;
            int numrow = 0;
            int numnz = 0;
            // The first call passes null arrays only to learn the nonzero count. The second call
            // fills arrays sized from that count.
            kHighsStatus rc13 = HiGHS.NativeMethods.Highs_getRowsByRange(model, row, row, ref numrow, null, null, ref numnz, null, null, null);
            int[] indexSet = new int[1];
            int[] cind = new int[numnz];
            double[] cmat = new double[numnz];
            rc13 = HiGHS.NativeMethods.Highs_getRowsByRange(model, row, row, ref numrow, null, null, ref numnz, indexSet, cind, cmat);

            double factor = rowScaleFactor[solverConstraint.Row];

            Dictionary<int, SolverVariable> Columns = Variables.ToDictionary(x => x.Value, x => x.Key);

            for (int j = 0; j < numnz; j++)
                SolverVariable_Values.Add(Columns[cind[j]], cmat[j] / factor);

            return SolverVariable_Values;
        }

        /// <summary>
        /// The inverse of GetConstraintRow: a value of 5 in a row with factor 10 is stored as 50.
        /// </summary>
        public void SetConstraintValue(SolverConstraint solverConstraint, SolverVariable solverVariable, double value)
        {
            double factor = rowScaleFactor[solverConstraint.Row];

            kHighsStatus rc13 = HiGHS.NativeMethods.Highs_changeCoeff(model, solverConstraint.Row, Variables[solverVariable], value * factor);
        }

        /// <summary>
        /// Replaces the whole cost vector. Columns not mentioned in the term list get cost 0, and
        /// repeated terms for one variable are summed.
        /// </summary>
        public void SetObjective(string name, ObjectiveKind objectiveKind, SolverTerm objective)
        {
            CheckHasModel();

            if (_scaleObjectiveNumerator == 0)
            {
                List<double> values = new List<double>();

                for (SolverTerm? oper = objective; oper != null; oper = oper.Next())
                {
                    if (oper.Variable != null && oper.Coefficient != 0.0)
                        values.Add(oper.Coefficient);
                }

                // The scale is derived once from the nonzero coefficients. Later calls keep it so
                // that costs set at different times share one scale.
                _scaleObjectiveNumerator = _scaleHelper.ScaleFactor(null, true, values.ToArray());

            }

            double[] dvalues = new double[NColumns];

            for (; objective != null; objective = objective.Next())
            {
                if (objective.Variable != null)
                {
                    double coefficient = objective.Coefficient;
                    if (coefficient != 0.0)
                        dvalues[Variables[objective.Variable]] += coefficient * _scaleObjectiveNumerator;
                }
            }

            kHighsStatus rc13 = HiGHS.NativeMethods.Highs_changeColsCostByRange(model, 0, NColumns - 1, dvalues);

            if (rc13 == HiGHS.kHighsStatus.kHighsStatusError)
                throw new Exception($"Solver_HiGHS.SetObjective: Solver_HiGHS.Highs_changeColsCostByRange failed ({rc13})");

            if (objectiveKind == ObjectiveKind.Minimize)
                rc13 = HiGHS.NativeMethods.Highs_changeObjectiveSense(model, HiGHS.kHighsObjSense.kHighsObjSenseMinimize);
            else
                rc13 = HiGHS.NativeMethods.Highs_changeObjectiveSense(model, HiGHS.kHighsObjSense.kHighsObjSenseMaximize);
        }


        public bool SolveGOP { get; set; }

        /// <summary>
        /// Always throws; row functions cannot be expressed in this model.
        /// </summary>
        public void SetRowFunction(TypeRowFunction rowFunction, params int[] rows)
        {
            throw new NotSupportedException("SetRowFunction not supported by HiGHS");
        }

        public void CommitMatrix(ISolverMatrix solverMatrix)
        {
        }

        /// <summary>
        /// TimeLimit is in milliseconds and -1 leaves the limit unchanged; for example, 30000
        /// becomes a HiGHS time_limit of 30 seconds.
        /// </summary>
        public SolverSolution Solve(SolverOptions solverOptions)
        {
            CheckHasModel();

            SolverSolution_HiGHS results = new SolverSolution_HiGHS(this);

            kHighsStatus rc13;
            if (solverOptions.TimeLimit != -1)
                rc13 = HiGHS.NativeMethods.Highs_setDoubleOptionValue(model, "time_limit", solverOptions.TimeLimit / 1000.0d);
            if (!solverOptions.Presolve)
                rc13 = HiGHS.NativeMethods.Highs_setStringOptionValue(model, "presolve", "off");

            if (SolveGOP)
                throw new Exception("Solver_HiGHS.Solve: No global NLP solver");
            else
            {
                // Restores integer and semi-continuous column types and bounds that FixModel may
                // have replaced with fixed values.
                UnFixModel();
                rc13 = HiGHS.NativeMethods.Highs_run(model);
            }

            // An error status from the run is reported as a solve error without asking HiGHS for
            // the model status.
            solvestat = rc13 == kHighsStatus.kHighsStatusError ? kHighsModelStatus.kHighsModelStatusSolveError : HiGHS.NativeMethods.Highs_getModelStatus(model);

            //Objective Denominator Variable can solve as zero
            if (ObjectiveDenominatorVariableColumn != -1 && solvestat == kHighsModelStatus.kHighsModelStatusOptimal)
            {
                double variableValue = results.VariableValue(_objectiveDenominatorVariable);
                // A denominator value below 1e-20 turns an optimal result into infeasible, because
                // the fractional objective would divide by roughly zero.
                if (variableValue < 1e-20)
                    solvestat = kHighsModelStatus.kHighsModelStatusInfeasible;
            }
            return results;
        }

        public void SetVariableBound(SolverVariable solverVariable, double? minimum, double? maximum)
        {
            // Wraps the single bound in a list so that it takes the same path as the batch method.
            SetVariablesBound(new List<SolverVariableBound>() { new SolverVariableBound(solverVariable, minimum, maximum) });
        }

        public void SetVariablesBound(List<SolverVariableBound> variableBounds)
        {
            CheckHasModel();

            SolverMatrix_HiGHS matrix = new SolverMatrix_HiGHS(this);
            variableBounds.ForEach(x => matrix.SetVariableBound(x.SolverVariable, x.Minimum, x.Maximum));
        }

        /// <summary>
        /// A null bound becomes unbounded: the scaled value stays null and falls back to ±infinite.
        /// For example, minimum 2 and maximum null with factor 10 give row bounds of 20 and
        /// infinite.
        /// </summary>
        public void SetConstraintRange(SolverConstraint solverConstraint, double? minimum, double? maximum)
        {
            CheckHasModel();

            if (_objectiveDenominatorVariable != null)
                throw new Exception("SetConstraintRange: Cannot change constraint ranges when there is an objective denominator");

            int row = solverConstraint.Row;
            double factor = rowScaleFactor[row];
            kHighsStatus rc13 = HiGHS.NativeMethods.Highs_changeRowBounds(model, row, minimum * factor ?? -infinite, maximum * factor ?? infinite);

            if (rc13 == HiGHS.kHighsStatus.kHighsStatusError)
                throw new Exception($"Solver_HiGHS.SetConstraintRange: Solver_HiGHS.Highs_changeRowBounds failed ({rc13})");
        }

        /// <summary>
        /// Sets the cost of one column without touching the others. If no objective scale exists
        /// yet it is fixed at 1.0, so a later full SetObjective also uses 1.0. An objective of 3 is
        /// therefore stored as 3.
        /// </summary>
        public void SetObjective(SolverVariable solverVariable, double objective)
        {
            CheckHasModel();

            if (ObjectiveDenominatorVariableColumn != -1)
                throw new Exception("SetObjective: Cannot change bound when there is an objective denominator");

            int column = Variables[solverVariable];

            if (_scaleObjectiveNumerator == 0)
                _scaleObjectiveNumerator = 1.0;

            double[] values = new double[] { objective * _scaleObjectiveNumerator };
            kHighsStatus rc13 = HiGHS.NativeMethods.Highs_changeColsCostByRange(model, column, column, values);

            if (rc13 == HiGHS.kHighsStatus.kHighsStatusError)
                throw new Exception($"Solver_HiGHS.SetObjective: Solver_HiGHS.Highs_changeColsCostByRange failed ({rc13})");
        }

        /// <summary>
        /// A bare file name has an empty directory part and creates nothing. Any failure is
        /// rethrown with the directory path attached.
        /// </summary>
        private void CreateLogFolder(string fileName)
        {
            string path = "";
            try
            {
                path = Path.GetDirectoryName(fileName);
                Debug.Assert(path != null, "path != null for filename:" + fileName);
                if (!string.IsNullOrEmpty(path))
                    Directory.CreateDirectory(path);
            }
            catch (Exception e)
            {
                // Wraps any failure with the path for diagnosis.
                throw new Exception("Solver_HiGHS.CreateLogFolder: Unable to create logging folder (" + path + ")", e);
            }
        }

        /// <summary>
        /// Does nothing when MPSFilename is blank. Exceptions are swallowed, so a failed write does
        /// not reach the caller. The model is unfixed first, so the written file carries the
        /// integer and semi-continuous column types.
        /// </summary>
        public void LogMPS()
        {
            CheckHasModel();

            string filename = _solverSettings.MPSFilename;
            if (!String.IsNullOrWhiteSpace(filename))
            {
                try
                {
                    UnFixModel();
                    CreateLogFolder(filename);
                    HiGHS.kHighsStatus rc13 = HiGHS.NativeMethods.Highs_writeModel(model, filename);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Same steps as LogMPS, but writes to LpFilename.
        /// </summary>
        public void Loglp()
        {
            CheckHasModel();

            string filename = _solverSettings.LpFilename;
            if (!String.IsNullOrWhiteSpace(filename))
            {
                try
                {
                    UnFixModel();
                    CreateLogFolder(filename);
                    HiGHS.kHighsStatus rc13 = HiGHS.NativeMethods.Highs_writeModel(model, filename);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// variableValues is indexed by column. Each integer or semi-continuous column becomes
        /// continuous and is fixed at its value. For example, an integer at 3 gets bounds [3,3]. A
        /// continuous semi-continuous column whose value is at least its minimum minus 1E-06 keeps
        /// [min, max] instead, so min 5 and value 7 give [5,20] for max 20, while value 0 gives
        /// [0,0]. The first failing status ends the loop and is returned. Calling again does
        /// nothing until UnFixModel runs.
        /// </summary>
        internal kHighsStatus FixModel(double[] variableValues)
        {
            HiGHS.kHighsStatus rc = HiGHS.kHighsStatus.kHighsStatusOk;
            if (!_fixed)
            {
                foreach (KeyValuePair<SolverVariable, int> variable in Variables)
                {
                    if (variable.Key.Integer || variable.Key.SemiContinuous)
                    {
                        rc = HiGHS.NativeMethods.Highs_changeColIntegrality(model, variable.Value, HiGHS.kHighsVarType.kHighsVarTypeContinuous);
                        if (rc == HiGHS.kHighsStatus.kHighsStatusOk)
                        {
                            if (variable.Key.SemiContinuous && !variable.Key.Integer && variableValues[variable.Value] - (variable.Key.Minimum ?? 0) >= -1E-06)
                                rc = HiGHS.NativeMethods.Highs_changeColBounds(model, variable.Value, variable.Key.Minimum ?? 0, variable.Key.Maximum ?? infinite);
                            else
                                rc = HiGHS.NativeMethods.Highs_changeColBounds(model, variable.Value, variableValues[variable.Value], variableValues[variable.Value]);
                        }

                        if (rc != HiGHS.kHighsStatus.kHighsStatusOk)
                        {
                            break;
                        }
                    }
                }
                _fixed = true;
            }
            return rc;
        }

        private HiGHS.kHighsStatus UnFixModel()
        {
            HiGHS.kHighsStatus rc = HiGHS.kHighsStatus.kHighsStatusOk;
            if (_fixed)
            {
                foreach (KeyValuePair<SolverVariable, int> variable in Variables)
                {
                    // Both flags give SemiInteger, Integer alone gives Integer, and SemiContinuous
                    // alone gives SemiContinuous. Purely continuous columns are left alone.
                    HiGHS.kHighsVarType type = HiGHS.kHighsVarType.kHighsVarTypeContinuous;
                    if (variable.Key.Integer)
                    {
                        type = HiGHS.kHighsVarType.kHighsVarTypeInteger;
                        if (variable.Key.SemiContinuous)
                            type = HiGHS.kHighsVarType.kHighsVarTypeSemiInteger;
                    }
                    else if (variable.Key.SemiContinuous)
                    {
                        type = HiGHS.kHighsVarType.kHighsVarTypeSemiContinuous;
                    }
                    if (type != HiGHS.kHighsVarType.kHighsVarTypeContinuous)
                    {
                        rc = HiGHS.NativeMethods.Highs_changeColIntegrality(model, variable.Value, type);
                        if (rc == HiGHS.kHighsStatus.kHighsStatusOk)
                            rc = HiGHS.NativeMethods.Highs_changeColBounds(model, variable.Value, variable.Key.Minimum ?? 0, variable.Key.Maximum ?? infinite);
                    }
                }
                _fixed = false;
            }
            return rc;
        }

        /// <summary>
        /// Reports one of three states: no model, created but not solved, or the last solve status.
        /// </summary>
        public override string ToString()
        {
            if (!HasModel())
                return "Model not yet created";
            else if (solvestat == null)
            {
                return "Not yet solved";
            }
            else
                return $"Solved ({solvestat.ToString()})";
        }
    }
}
