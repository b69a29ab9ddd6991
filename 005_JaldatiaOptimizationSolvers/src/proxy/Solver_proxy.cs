/*
 * Wraps an external solver program behind ISolver. The model is built in memory and written as an
 * LP-format text file, then an executable named in the parameters is run. Its standard output is
 * scanned with configured regular expressions for the objective value and the variable values.
 * CreateModel must run first, because the objective, bound and Solve calls check for it.
 * SetParameters supplies the program, its arguments and the two patterns, and the model calls fill
 * the shared Variables, solverConstraints and _objective state that WriteModel reads.
 * Constraint-level queries and edits throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace Bestmix.Optimization.Solvers.proxy
{
    public class Solver_proxy : ISolver, IDisposable
    {
        #region internal properties

        internal ObjectiveKind _objectiveKind;
        internal SolverTerm _objective;
        internal List<SolverConstraint_proxy> solverConstraints;
        internal ScaleHelper _scaleHelper;
        /// <summary>
        /// Zero means no objective scale factor has been chosen yet. The first objective call fixes
        /// it, and WriteModel multiplies every objective coefficient by it.
        /// </summary>
        internal double _scaleObjectiveNumerator;

        internal int NColumns { get; set; }

        internal int NRows { get; set; }

        internal bool solvestat { get; private set; }

        /// <summary>
        /// CreateModel and ClearModel reset this to IntPtr.Zero, and nothing here assigns another
        /// value.
        /// </summary>
        internal IntPtr sol { get; private set; }

        /// <summary>
        /// Maps each model variable to its column index, and Solve keys parsed values by that
        /// index. Null means there is no model, which is what HasModel tests.
        /// </summary>
        internal Dictionary<SolverVariable, int> Variables { get; private set; }

        #endregion internal properties

        private SolverSettings _solverSettings;

        #region methods.


        #region Model routines

        public void CreateModel() => CreateModel(null);

        public void CreateModel(SolverSettings solverSettings) => CreateModel(0, solverSettings);

        /// <summary>
        /// Resets the per-model state; the version argument is not read. The proxy fields set by
        /// SetParameters are separate and survive a new model.
        /// </summary>
        private void CreateModel(int version, SolverSettings solverSettings)
        {
            _solverSettings = solverSettings ?? new SolverSettings();
            Variables = new Dictionary<SolverVariable, int>();
            NColumns = 0;
            NRows = 0;
            sol = IntPtr.Zero;

            solverConstraints = new List<SolverConstraint_proxy>();
            _scaleHelper = new ScaleHelper(_solverSettings.PreScale);
            _scaleObjectiveNumerator = 0;
        }

        /// <summary>
        /// Parses "key value" settings. Example: "proxysolver=cbc, proxyarguments=model.lp solve"
        /// becomes the rows "proxysolver cbc" and "proxyarguments model.lp solve".
        /// </summary>
        public int SetParameters(string parameters)
        {
            if (!string.IsNullOrWhiteSpace(parameters))
            {
                parameters = parameters.Replace("\r", "");
                // Commas and semicolons, with any spaces around them, become row breaks, so a
                // value cannot contain either character.
                parameters = Regex.Replace(parameters, " *[,;] *", "\n");
                // Unwraps a {%...%} wrapper. Because "." does not cross the row breaks made above,
                // the greedy match runs from the first {% to the last %} within one row.
                parameters = Regex.Replace(parameters, "{%(.*)%}", "$1");
                // Every "=" becomes a space, including any inside a value, so "key=value" and "key
                // value" read the same.
                parameters = parameters.Replace("=", " ");
                var rows = parameters.Split('\n');
                foreach (var row in rows)
                {
                    // The key is the first run of characters without spaces or "#", and the value
                    // is everything after the following spaces. A row starting with "#" or holding
                    // only a key does not match and is skipped, and unrecognised keys are ignored.
                    var matches = Regex.Match(row, "^ *([^# ]+) +(.+)");
                    if (matches.Success)
                    {
                        if (string.Equals(matches.Groups[1].Value, ScaleHelper.ScaleFactorBias, StringComparison.InvariantCultureIgnoreCase))
                            _scaleHelper.SetScaleFactorBias(matches.Groups[2].Value);
                        else if (string.Equals(matches.Groups[1].Value, ScaleHelper.MinScaledRHS, StringComparison.InvariantCultureIgnoreCase))
                            _scaleHelper.SetMinRHS(matches.Groups[2].Value);
                        else if (string.Equals(matches.Groups[1].Value, "proxysolver", StringComparison.InvariantCultureIgnoreCase))
                            _proxySolver = (matches.Groups[2].Value);
                        else if (string.Equals(matches.Groups[1].Value, "proxyarguments", StringComparison.InvariantCultureIgnoreCase))
                            _proxyArguments = (matches.Groups[2].Value);
                        else if (string.Equals(matches.Groups[1].Value, "proxyobjective", StringComparison.InvariantCultureIgnoreCase))
                            _proxyObjective = (matches.Groups[2].Value);
                        else if (string.Equals(matches.Groups[1].Value, "proxyvariablevalue", StringComparison.InvariantCultureIgnoreCase))
                            _proxyVariableValue = (matches.Groups[2].Value);
                    }
                }
            }
            // Reports success even when no key matched.
            return 0;
        }

        public string GetVersionInfo()
        {
            return ($"proxy");
        }

        /// <summary>
        /// Solution-pool settings are accepted and have no effect here; SetMIPGap below likewise
        /// ignores its value.
        /// </summary>
        public int SetSolutions( int poolSearchMode, int count )
        {
            return 0;
        }

        public void SetMIPGap(double value)
        {
        }

        // Not implemented in Proxy Solver
        public int SetVariablesDifferentSolutions(List<SolverVariable> variables)
        {
            return -1;
        }

        public ISolverMatrix CreateMatrix()
        {
            return new SolverMatrix_proxy(this);
        }

        /// <summary>
        /// Drops the model so HasModel turns false. Settings, proxy fields and
        /// _scaleObjectiveNumerator keep their values until the next CreateModel.
        /// </summary>
        public void ClearModel()
        {
            _objective = null;
            Variables = null;
            solverConstraints = null;
            _objectiveDenominatorVariable = null;
            sol = IntPtr.Zero;
        }

        /// <summary>
        /// The finalizer and Dispose both just call ClearModel, which only nulls references, so
        /// running it more than once is harmless.
        /// </summary>
        ~Solver_proxy()
        {
            ClearModel();
        }

        public void Dispose()
        {
           ClearModel();
        }

        public bool HasModel()
        {
            return Variables != null;
        }

        public bool HasNewPercentage()
        {
            return false;
        }

        #endregion Model routines


        /// <summary>
        /// Throws a plain Exception before any state is touched when no model exists.
        /// </summary>
        internal void CheckHasModel()
        {
            if (!HasModel())
                throw new Exception("Solver_proxy.CheckHasModel: CreateModel must be called first");
        }

        #region ISolver GetConstraintRow


        public Dictionary<SolverVariable, double> GetConstraintRow(SolverConstraint solverConstraint)
        {
            throw new NotSupportedException ("GetConstraintRow not supported by proxy");
        }
        #endregion ISolver GetConstraintRow

        #region ISolver SetConstraintValue

        public void SetConstraintValue(SolverConstraint solverConstraint, SolverVariable solverVariable, double value)
        {
            throw new NotSupportedException("SetConstraintValue not supported by proxy");
        }

        #endregion ISolver SetConstraintValue

        /// <summary>
        /// The scale factor is computed only while _scaleObjectiveNumerator is still 0, from the
        /// nonzero coefficients of terms that carry a variable. Later calls keep that first factor
        /// even when the new objective's coefficients differ.
        /// </summary>
        public void SetObjective(string name, ObjectiveKind objectiveKind, SolverTerm objective)
        {
            CheckHasModel();
            if (_scaleObjectiveNumerator == 0)
            {
                List<double> coefficients = new List<double>();
                for (SolverTerm t = objective; t != null; t = t.Next())
                {
                    if (t.Variable != null && t.Coefficient != 0)
                        coefficients.Add(t.Coefficient);
                }
                _scaleObjectiveNumerator = _scaleHelper.ScaleFactor(null, true, coefficients.ToArray());
            }
            _objective = objective;
            _objectiveKind = objectiveKind;
        }

        public bool SolveGOP { get; set; }


        public void CommitMatrix(ISolverMatrix solverMatrix)
        {
            // Nothing to do now - all constraints are already lines of strings in the array
        }

        public void SetRowFunction(TypeRowFunction rowFunction, params int[] rows)
        {
            throw new NotSupportedException("SetRowFunction not supported by proxy");
        }

        private void DeleteModel(string fileName)
        {
            File.Delete(fileName);
        }

        /// <summary>
        /// Writes the LP text in a fixed section order: objective, Subject To, Bounds, then General
        /// and Semi only when non-empty, then End. It returns the path used so callers can find the
        /// file.
        /// </summary>
        private string WriteModel()
        {
            string fileName = _solverSettings.LpFilename;
            if (string.IsNullOrWhiteSpace(fileName))
            {
                // Create a temporary file
                string path = Path.GetTempPath();
                // With no LpFilename, a random name in the temp folder gets an .lp extension, such
                // as "abc12.xyz" becoming "abc12.lp".
                fileName = Path.Combine(path, Path.GetRandomFileName());
                fileName = Path.ChangeExtension(fileName, ".lp");
            }
            using (var fd = new StreamWriter(fileName))
            {
                fd.WriteLine("\\* LP file generated by proxy *\\");
                // Write the objective near the top
                fd.WriteLine();
                fd.WriteLine(_objectiveKind == ObjectiveKind.Minimize ? "Minimize" : "Maximize");
                string row = "";
                for (SolverTerm f = _objective; f != null; f = f.Next())
                {
                    if (f.Variable != null)
                    {
                        // Terms without a variable are skipped. Example: coefficient -2 on x with
                        // factor 10 writes " -20 x", and coefficient 3 writes " +30 x". Numbers
                        // are formatted in the invariant culture.
                        row += (FormattableString.Invariant($" {((f.Coefficient < 0) ? "" : "+")}{f.Coefficient * _scaleObjectiveNumerator} {f.Variable.Name}"));
                    }
                }
                fd.WriteLine(row);
                fd.WriteLine();
                fd.WriteLine("\\* Constraints *\\");
                fd.WriteLine("Subject To");

                // Constraint text comes prebuilt in each constraint's Line list, and blank entries
                // are dropped.
                foreach (var constraint in solverConstraints)
                {
                    foreach (var line in constraint.Line.Where(x => !string.IsNullOrWhiteSpace(x)))
                        fd.WriteLine(line);
                }

                fd.WriteLine();
                fd.WriteLine("\\* Variable bounds *\\");
                fd.WriteLine("Bounds");
                // Only variables with at least one bound get a line. Examples: min 5 and max 5
                // gives " x = 5", only max 10 gives " x <= 10", and only min 0 gives " x >= 0".
                foreach (var variable in Variables.Keys.Where(x => x.Minimum.HasValue || x.Maximum.HasValue))
                {
                    row = " " + variable.Name;
                    // This is also true when both bounds are null, but the filter above already
                    // excludes that case.
                    if (variable.Minimum == variable.Maximum)
                        row += (FormattableString.Invariant($" = {variable.Minimum}"));
                    else
                    {
                        if (variable.Maximum.HasValue)
                            row += (FormattableString.Invariant($" <= {variable.Maximum}"));
                        if (variable.Minimum.HasValue)
                        {
                            if (variable.Maximum.HasValue)
                                    row = (FormattableString.Invariant($" {variable.Minimum} <={row}"));
                            else
                                row += (FormattableString.Invariant($" >= {variable.Minimum}"));
                        }
                    }
                    fd.WriteLine(row);
                }

                string integerDefinitions = "";
                // Integer variables are joined with spaces into one line under "General".
                foreach (var variable in Variables.Keys.Where(x => x.Integer))
                    integerDefinitions += " " + variable.Name;
                if (!string.IsNullOrWhiteSpace(integerDefinitions))
                {
                    fd.WriteLine();
                    fd.WriteLine("\\* Integer definitions *\\");
                    fd.WriteLine("General");
                    fd.WriteLine(integerDefinitions);
                }

                var semiContinuousDefinitions = "";
                foreach (var variable in Variables.Keys.Where(x => x.SemiContinuous))
                    semiContinuousDefinitions += " " + variable.Name;
                if (!string.IsNullOrWhiteSpace(semiContinuousDefinitions))
                {
                    fd.WriteLine();
                    fd.WriteLine("\\* Semi-continious definitions *\\");
                    fd.WriteLine("Semi");
                    fd.WriteLine(semiContinuousDefinitions);
                }

                fd.WriteLine("End");
            }
            return fileName;
        }

        /// <summary>
        /// Returns a solution object on every call. solvestat is reset first, so it reflects only
        /// this run.
        /// </summary>
        public SolverSolution Solve(SolverOptions solverOptions)
        {
            CheckHasModel();
            solvestat = false;
            SolverSolution_proxy solverSolution = new SolverSolution_proxy(this);

            // Without a proxysolver setting nothing is run: the solution comes back with solvestat
            // false and no parsed values.
            if (_proxySolver != null)
            {
                // The written file's name is not added to the command line. proxyarguments
                // therefore has to name the model file, in practice the fixed LpFilename path,
                // since a temporary name cannot be known in advance.
                var modelFileName = WriteModel();

                var myExec = new Process();
                string result;
                string error;
                {
                    myExec.StartInfo.FileName = _proxySolver;
                    myExec.StartInfo.Arguments = _proxyArguments;
                    myExec.StartInfo.RedirectStandardOutput = true;
                    myExec.StartInfo.RedirectStandardError = true;
                    myExec.StartInfo.UseShellExecute = false;
                    myExec.StartInfo.CreateNoWindow = true;
                    myExec.Start();
                    // Standard error is drained asynchronously while standard output is read to
                    // the end, so neither pipe can fill up and stall the child process.
                    var errorTask = myExec.StandardError.ReadToEndAsync();
                    result = myExec.StandardOutput.ReadToEnd().Replace("\r","");
                    myExec.WaitForExit();
                    error = errorTask.Result;
                }

                // Carriage returns were already stripped, so splitting on "\n" gives one entry per
                // output line.
                var rows = result.Split("\n");
                if (!string.IsNullOrWhiteSpace(_proxyObjective))
                {
                    // Only the first output line matching the objective pattern is used, and its
                    // group 1 must capture the number.
                    var row = rows.FirstOrDefault(x => Regex.Match(x, _proxyObjective).Success);
                    if (row != null)
                    {
                        var match = Regex.Match(row, _proxyObjective);
                        if (match.Success)
                        {
                            // solvestat becomes true only when an objective value is parsed, so a
                            // solver run whose objective row is absent or not numeric reads as
                            // unsolved. Parsing uses the invariant culture.
                            if (Double.TryParse(match.Groups[1].Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out solverSolution._objectiveValue))
                                solvestat = true;
                        }
                    }
                }
                if (!string.IsNullOrWhiteSpace(_proxyVariableValue))
                {
                    solverSolution._variableValues = new Dictionary<int, double>();
                    // Each matching line must capture the variable name in group 1 and its value
                    // in group 2. Names are found by a linear search over Variables, unknown names
                    // are skipped, the first value seen for a variable wins, and an unparseable
                    // value is stored as 0. Example: pattern "^(\S+)\s+(\S+)$" on "x1 2.5" stores
                    // 2.5 under x1's column index.
                    var filteredRows = rows.Where(
                            x => Regex.Match(x, _proxyVariableValue).Success);
                    foreach (var row in filteredRows)
                    {
                        var match = Regex.Match(row, _proxyVariableValue);
                        var rowNr = Variables.FirstOrDefault(x => x.Key.Name == match.Groups[1].Value);
                        if (rowNr.Key != null && !solverSolution._variableValues.ContainsKey(rowNr.Value))
                        {
                            if (!Double.TryParse(match.Groups[2].Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var value))
                                value = 0;
                            solverSolution._variableValues.Add(rowNr.Value, value);
                        }
                    }
                }
            }
            return solverSolution;
        }

        public void SetVariableBound(
                SolverVariable solverVariable,
                double? minimum,
                double? maximum
            )
        {
            // A single bound goes through the list version so both share one path.
            SetVariablesBound(new List<SolverVariableBound>() {new SolverVariableBound(solverVariable, minimum, maximum)});

        }

        public void SetVariablesBound(List<SolverVariableBound> variableBounds)
        {
            CheckHasModel();
            SolverMatrix_proxy solverMatrix_proxy = new SolverMatrix_proxy(this);
            // A fresh SolverMatrix_proxy is created for each call, and the bounds are applied
            // through it in list order.
            variableBounds.ForEach(x => solverMatrix_proxy.SetVariableBound(x.SolverVariable, x.Minimum, x.Maximum));
        }

        public void SetConstraintRange(SolverConstraint solverConstraint, double? minimum, double? maximum)
        {
            throw new NotSupportedException("SetConstraintRange not supported by proxy");
        }

        public void SetObjective(SolverVariable solverVariable, double objectiveValue)
        {
            CheckHasModel();
            if (_objectiveDenominatorVariable != null)
                throw new Exception("SetObjective: Cannot change bound when there is an objective denominator");

            // The indexer throws KeyNotFoundException for a variable that is not in the model.
            var iCol = Variables[solverVariable];
            // Fixing the factor at 1 here means a later term-list SetObjective will not compute
            // another factor.
            if (_scaleObjectiveNumerator == 0)
                _scaleObjectiveNumerator = 1;

            int count = 0;
            // The first term for the variable takes the new coefficient and any further terms for
            // it are zeroed, so its total equals objectiveValue. Example: 2x + 3x with value 5
            // becomes 5x + 0x; with no such term, 5x is appended.
            for (var t = _objective; t != null; t = t.Next())
            {
                if (t.Variable == solverVariable)
                {
                    if (++count == 1)
                        t.SetConstant(objectiveValue);
                    else
                        t.SetConstant(0);
                }
            }
            if (count == 0)
                _objective += objectiveValue * solverVariable;
        }

        public void LogMPS()
        {
        }

        public void Loglp()
        {
            // The LP file is written only when LpFilename is set. A whitespace-only name passes
            // this test, and WriteModel then uses a temporary file instead.
            string fileName = _solverSettings.LpFilename;
            if (fileName != null) {
                var modelFileName = WriteModel();
            }
            
        }

        #region ISolver Implementation

        public override string ToString()
        {
            // The last branch runs only when solvestat is true, so it always reads "Solved
            // (True)".
            if (!HasModel())
                return "Model not yet created";
            else if (!solvestat)
                return "Not yet solved";
            else
                return $"Solved ({solvestat.ToString()})";
        }
        #endregion ISolver Implementation

        #endregion methods.

        #region data members.
        internal double infinite = 1e+30;

        /// <summary>
        /// While this is set, SetObjective for a single variable throws; ClearModel resets it to
        /// null.
        /// </summary>
        internal SolverVariable _objectiveDenominatorVariable = null;
        internal double  _scaleObjectiveDenominator = 0;

        /// <summary>
        /// These are filled by SetParameters, and a null _proxySolver makes Solve skip the external
        /// run. _proxyObjective and _proxyVariableValue are regular expressions tried against each
        /// output line.
        /// </summary>
        internal string _proxySolver = null;
        internal string _proxyArguments = null;
        internal string _proxyObjective = null;
        internal string _proxyVariableValue = null;

        #endregion data members.
    }
}
