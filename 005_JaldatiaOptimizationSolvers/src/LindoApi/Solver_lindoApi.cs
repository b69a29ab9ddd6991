/*
 * Wraps a native LINDO API model behind the ISolver interface, with derived classes supplying the
 * version and the parameter handling. CreateModel opens the native handle. Matrices built
 * separately are then appended through CommitMatrix, which pre-scales each row, shifts local row
 * and column numbers past those already committed, and records per-row scale factors and slack
 * columns. Objective terms and semicontinuous data are buffered and only pushed to the native
 * model by FlushAll, which Solve, the log writers and SetVariablesDifferentSolutions call first.
 * Later edits to bounds, ranges and coefficients multiply caller values by the stored row scale so
 * they match the scaled model.
 */
using System.Text;

namespace Bestmix.Optimization.Solvers.LindoApi;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

using lindoapi;

using static lindoapi.NativeMethods;

/// <summary>
/// LINDOApi solver
/// </summary>
public abstract class Solver_lindoApi : ISolver, IDisposable
{
    #region Globals for better memory usage
    /// <summary>
    /// Pending semicontinuous columns (global 0-based indices) with their lower and upper bounds.
    /// NSCGlob counts the entries, and the lists grow in CommitMatrix until LoadSemiContData sends
    /// them.
    /// </summary>
    private int NSCGlob;
    private List<int> lSCGlob;
    private List<double> dLSCGlob;
    private List<double> dUSCGlob;
    /// <summary>
    /// Pending objective terms: 0-based columns and summed coefficients, filled by SetObjective and
    /// sent, then cleared, by FlushAll.
    /// </summary>
    private int NCGlob;
    private List<int> lCGlob;
    private List<double> dCGlob;
    #endregion

    #region Collections synced in CommitMatrix and in constraints
    /// <summary>
    /// One entry per committed row, in commit order: the 0-based slack column for that row, or a
    /// negative value when the row has none. SetConstraintRange reads and updates it by Row - 1.
    /// </summary>
    internal List<int> alSlackColGlob;
    internal ScaleHelper _scaleHelper;
    /// <summary>
    /// Factor each committed row was multiplied by in ScaleMatrix, indexed by Row - 1, and 1 when
    /// scaling is off. Later edits to a row multiply by it and reads divide by it.
    /// </summary>
    internal List<double> rowScaleFactor;
    #endregion

    #region NLP
    /// <summary>
    /// Callback counters reset by SetRowFunction; they only feed the debug trace in Funcalc.
    /// </summary>
    private int nNLPCallBack;
    private int nNLPCallBackUnique;
    /// <summary>
    /// Held in fields so the managed delegates stay referenced while the native library may call
    /// them; ClearModel drops them.
    /// </summary>
    private TypeRowFunction _rowFunction;
    private typFuncalc _funcalc;
    #endregion

    private SolverSettings _solverSettings;

    /// <summary>
    /// Factor applied to the objective coefficients at the last FlushAll that had pending terms;
    /// SetObjective for a single variable reuses it.
    /// </summary>
    internal double _scaleObjectiveNumerator = 1;
    /// <summary>
    /// Set by CommitMatrix from the one matrix that carries an objective denominator. A nonzero
    /// column blocks bound, range and objective edits and makes Solve check the denominator value.
    /// </summary>
    internal SolverVariable _objectiveDenominatorVariable = null;
    internal int _objectiveDenominatorVariableColumn = 0;
    internal double _scaleObjectiveDenominator = 0;
    /// <summary>
    /// Bound constraints gathered from all committed matrices under the matrices' own keys; a key
    /// repeated across matrices makes Dictionary.Add throw.
    /// </summary>
    internal Dictionary<int, SolverConstraint_lindoApi> _variableBoundConstraint = null;
    /// <summary>
    /// Serializes CommitMatrix, which reads and advances the shared row and column counts and the
    /// global lists.
    /// </summary>
    private readonly object _commitMatrixLock = new object();

    /// <summary>
    /// Gets derived class identifier
    /// </summary>
    internal abstract string Caller { get; }

    /// <summary>
    /// Sets solver parameters from string
    /// </summary>
    /// <param name="parameters">parameters</param>
    /// <returns>Error code if failed</returns>
    public abstract int SetParameters(string parameters);

    public abstract void CreateModel();

    public abstract void CreateModel(SolverSettings solverSettings);

    #region Lindo dll Properties
    /// <summary>
    /// Gets our lindo model handle.
    /// </summary>
    internal IntPtr handle { get; private set; }

    /// <summary>
    /// Status from the last Solve, possibly overridden to infeasible when the objective denominator
    /// is near zero.
    /// </summary>
    internal int solvestat { get; private set; }

    /// <summary>
    /// Gets the number of rows in this model.
    /// </summary>
    internal int NRowsGlob { get; private set; }

    /// <summary>
    /// Gets the number of columns in this model.
    /// </summary>
    internal int NColumnsGlob { get; private set; }

    /// <summary>
    /// Gets Positive infinity value
    /// </summary>
    internal double LS_INFINITY { get; private set; }

    /// <summary>
    /// True once any committed matrix is flagged mip; Solve then uses the MIP solver unless
    /// SolveGOP is set.
    /// </summary>
    internal bool mip { get; private set; }

    /// <summary>
    /// Maps each committed variable to its 1-based global column; native calls use the value minus
    /// one.
    /// </summary>
    internal Dictionary<SolverVariable, int> Variables { get; private set; }
    #endregion
    #region Api functions CreateModel

    /// <summary>
    /// Starts a fresh native model and resets the per-model counters and buffers. A license key is
    /// required, and each native step that fails throws with the caller name and error code, so
    /// later steps are not reached. The order initialize, create environment, create model is
    /// undone in reverse by ClearModel.
    /// </summary>
    internal void CreateModel(int version, SolverSettings solverSettings)
    {
        _solverSettings = solverSettings ?? new SolverSettings();
        _scaleHelper = new ScaleHelper(_solverSettings.PreScale);

        var licenseKey = _solverSettings.LicenseKey;

        var env = 0;

        if (licenseKey == null)
        {
            throw new Exception("LicenseKey not set");
        }

        handle = LSInitializeTS(version, licenseKey, null);
        if (handle == IntPtr.Zero)
        {
            throw new Exception(Caller + ".CreateModel: LSInitializeTS failed!!!");
        }

        var errorcode = LScreateEnvTS(handle, ref env, licenseKey);
        if (errorcode != 0)
        {
            throw new Exception($"{Caller}.CreateModel: LScreateEnvTS failed (errorcode={errorcode})!!!");
        }

        errorcode = LScreateModelTS(handle, ref errorcode);
        if (errorcode != 0)
        {
            throw new Exception($"{Caller}.CreateModel: LScreateModelTS failed (errorcode={errorcode})!!!");
        }

        // Cached so bound code can compare against and pass the library's own infinity value.
        LS_INFINITY = LS_INFINITYTS(handle);

        Variables = [];

        this.NColumnsGlob = 0;
        this.NRowsGlob = 0;
        mip = false;
        rowScaleFactor = new List<double>();

        _scaleObjectiveNumerator = 1;

        // InitObj always starts new lists, while InitSemiContData keeps lists that are already
        // present and empty.
        this.InitSemiContData();
        this.InitObj();

        alSlackColGlob = [];

    }

    #endregion

    /// <summary>
    /// Normalizes free-form parameter text to one setting per line, pulls out the scale factor bias
    /// setting for ScaleHelper, and lets the native library read the rest from a file. Returns the
    /// native result, or 0 when the text is blank and nothing is read. Example: " A=1 , B=2; C=3"
    /// becomes "A=1\r\nB=2\r\nC=3".
    /// </summary>
    internal int SetParameters(string parameters, string parameterFileName)
    {
        var ret = 0;

        if (!string.IsNullOrWhiteSpace(parameters))
        {
            parameters = Regex.Replace(parameters, "^ *", "");
            parameters = Regex.Replace(parameters, " *, *", "\r\n");
            parameters = Regex.Replace(parameters, " *; *", "\r\n");

            // Unwraps text written inside {% and %} markers, keeping only what lies between them.
            parameters = Regex.Replace(parameters, "{%(.*)%}", "$1");
            // Group 1 captures an optional leading '#', which marks the setting as switched off;
            // group 2 is the value after any spaces or equals signs. Case is ignored.
            var match = Regex.Match(parameters, "(#?) *" + ScaleHelper.ScaleFactorBias + "[ =]+([^ \n\r\t]+)", RegexOptions.IgnoreCase);
            if (match.Success)
            {
                if (match.Groups[1].Value != "#")
                {
                    this._scaleHelper.SetScaleFactorBias(match.Groups[2].Value);
                }

                // The setting is removed whether or not it was applied, so the native reader never
                // sees it; every occurrence is removed, though only the first was read.
                parameters = Regex.Replace(parameters, "(#?) *" + ScaleHelper.ScaleFactorBias + "[ =]+([^ \n\r\t]+)", "");
            }

            // The native reader takes a file name, hence the round trip through disk; the
            // following delete is best effort and its failure is ignored.
            File.WriteAllText(parameterFileName, parameters);
            ret = LSreadModelParameter(handle, parameterFileName);
            try
            {
                File.Delete(parameterFileName);
            }
            catch
            {
                // Best effort
            }
        }

        return ret;
    }

    /// <summary>
    /// GetVersionInfo
    /// </summary>
    /// <returns>Collected version info string (or null if none available)</returns>
    public string GetVersionInfo()
    {
        var szVersion = new StringBuilder(256);
        var szBuildDate = new StringBuilder(256);

        string versionInfo = null;

        // Returns null without a model, so no native call is made on a zero handle.
        if (this.HasModel())
        {
            var ret = LSgetVersionInfoTS(handle, szVersion, szBuildDate);
            versionInfo = szVersion.ToString();
            // The "Lindo " prefix is added unless the reported version already begins with one
            // specific other solver name, compared case-insensitively.
            if (!versionInfo.StartsWith("gurobi", StringComparison.InvariantCultureIgnoreCase))
            {
                versionInfo = "Lindo " + versionInfo;
            }
        }

        return versionInfo;
    }

    #region

    /// <summary>
    /// Sets the number of different solutions to be stored
    /// </summary>
    /// <param name="poolSearchMode">pool search mode (0 = heuristic, 1 = exhaustive)</param>
    /// <param name="count">maximum number of solutions to be stored</param>
    /// <returns>errorcode</returns>
    public int SetSolutions(int poolSearchMode, int count)
    {
        this.CheckHasModel();
        // CheckHasModel throws first, so the native call never receives a zero handle.
        return NativeMethods.SetSolutions(this.handle, poolSearchMode, count);
    }
    #endregion
    #region Solver

    #region Api functions
    #region Api functions SetMIPGap
    /// <summary>
    /// Sets relative MIP gap that will cause the search for optimality to stop if the gap is reached.
    /// </summary>
    /// <param name="value">gap value</param>
    public void SetMIPGap(double value)
    {
        this.CheckHasModel();
        // The value goes to the native relative optimality tolerance for MIP.
        var ret = LSsetModelDouParameter(handle, (int)LS_DPARAM_MIP.LS_DPARAM_MIP_RELOPTTOL, value);
    }
    #endregion
    #region Api functions SetVariablesDifferentSolutions

    /// <summary>
    /// Sets the variables in the list as important for different solutions
    /// </summary>
    /// <param name="variables">variables</param>
    /// <returns>Nonzero on error</returns>
    public int SetVariablesDifferentSolutions(List<SolverVariable> variables)
    {
        CheckHasModel();
        // Pending objective and semicontinuous data are sent before the columns are registered.
        this.FlushAll();

        // Variables holds 1-based columns, so subtracting one gives native indices; a variable
        // never committed makes the lookup throw.
        var columns = variables.Select(x => Variables[x] - 1).ToArray();
        var ret = NativeMethods.SetVariablesDifferentSolutions(handle, columns.Length, columns);

        return ret;
    }

    #endregion
    #region Api functions CreateMatrix
    /// <summary>
    /// Creates a new matrix for building the solver model.
    /// </summary> 
    /// <returns>A new solver matrix</returns>
    public ISolverMatrix CreateMatrix()
    {
        // The matrix collects rows and columns locally; nothing reaches the native model until it
        // is passed to CommitMatrix.
        return new SolverMatrix_lindoApi(this);
    }
    #endregion
    #endregion
    #region Standard functions initdata
    private void InitSemiContData()
    {
        // Resets only when the buffers are not already empty: a nonzero count or any missing list.
        // After LoadSemiContData has sent data the count is nonzero, so FlushAll gets fresh lists
        // here.
        if ((this.NSCGlob == 0 && this.lSCGlob != null && this.dLSCGlob != null && this.dUSCGlob != null) == false)
        {
            this.NSCGlob = 0;
            lSCGlob = new List<int>();
            dLSCGlob = new List<double>();
            dUSCGlob = new List<double>();
        }
    }

    private void InitObj()
    {
        this.NCGlob = 0;
        lCGlob = new List<int>();
        dCGlob = new List<double>();
    }
    #endregion
    #region Standard functions clearmodel
    /// <summary>
    /// Clears the model
    /// </summary>
    public void ClearModel()
    {
        // Without a handle nothing happens, so a second call, as when Dispose is later followed by
        // the finalizer, does nothing.
        if (this.HasModel())
        {
            if (_funcalc != null)
            {
                _funcalc = null;
            }

            if (_rowFunction != null)
            {
                _rowFunction = null;
            }

            // Teardown runs model, environment, then termination, the reverse of CreateModel;
            // zeroing the handle makes HasModel false afterwards.
            LSdeleteModelTS(handle);
            LSdeleteEnvTS(handle);
            LSTerminateTS(handle);
            handle = IntPtr.Zero;
        }
    }

    /// <summary>
    /// Finalizer.
    /// </summary>
    ~Solver_lindoApi()
    {
        this.ClearModel();
    }

    #endregion
    #region IDisposable Members

    /// <summary>
    /// Disposer
    /// </summary>
    public void Dispose()
    {
        this.ClearModel();
    }

    #endregion
    #region HasModel
    /// <summary>
    /// Returns true if the solver model has been created
    /// </summary>
    /// <returns>true if the solver model has been created, otherwise false</returns>
    public bool HasModel()
    {
        return !(this.handle == IntPtr.Zero);
    }
    #endregion
    #region HasNewPercentage

    /// <summary>
    /// Nop
    /// </summary>
    /// <returns>false</returns>
    public bool HasNewPercentage()
    {
        return false;
    }

    #endregion
    #region CheckHasModel
    /// <summary>
    /// Guard for entry points that need a native model; throws when CreateModel has not run or
    /// ClearModel has already released the handle.
    /// </summary>
    private void CheckHasModel()
    {
        if (!this.HasModel())
        {
            throw new Exception(Caller + ".CheckHasModel: CreateModel must be called first");
        }
    }
    #endregion
    #region Objective
    /// <summary>
    /// Buffers the objective rather than sending it: walks the term list through Next, skips terms
    /// without a variable, and merges repeated variables within this call by summing their
    /// coefficients. Example: 2x + 3y + 1x gives columns [x, y] with coefficients [3, 3]. Terms
    /// from separate calls are appended, not merged. Only the sense is set natively now; the
    /// coefficients go out in FlushAll.
    /// </summary>
    public void SetObjective(string name, ObjectiveKind objectiveKind, SolverTerm objective = null)
    {
        this.CheckHasModel();

        // Keys are 1-based model columns, values are positions in the pending lists.
        var mlToNlMap = new Dictionary<int, int>();
        while (objective != null)
        {
            if (objective.Variable != null)
            {
                var coeff = (double)objective.Coefficient;
                var lVar = this.Variables[objective.Variable];
                if (!mlToNlMap.ContainsKey(lVar))
                {
                    mlToNlMap.Add(lVar, this.NCGlob);
                    this.NCGlob += 1;
                    this.lCGlob.Add(lVar - 1);
                    this.dCGlob.Add(coeff);
                }
                else
                {
                    this.dCGlob[mlToNlMap[lVar]] += coeff;
                }
            }

            objective = objective.Next();
        }

        // Sense 1 minimizes and -1 maximizes; any kind other than Minimize is treated as maximize.
        var ret = LSsetModelIntParameter(handle, (int)LSunitob.LS_IINFO_OBJSENSE, (objectiveKind == ObjectiveKind.Minimize ? 1 : -1));
    }
    #endregion
    #region SolveGOP
    /// <summary>
    /// Gets or sets a value indicating whether to use SolveGOP (used for running NLP problems).
    /// </summary>
    public bool SolveGOP { get; set; }
    #endregion
    #region CommitMatrix
    /// <summary>
    /// Appends one locally built matrix to the native model. Order matters: the local arrays are
    /// copied, scaled while their column indices are still local, shifted by the current global
    /// counts, and sent as new variables and then constraints. Finally the bookkeeping (slack
    /// columns, semicontinuous data, constraint rows, variable columns, denominator and bound
    /// constraints) is offset by the same counts before the counts themselves grow.
    /// </summary>
    public void CommitMatrix(ISolverMatrix solverMatrix)
    {
        this.CheckHasModel();

        lock (_commitMatrixLock)
        {
            var matrix = (SolverMatrix_lindoApi)solverMatrix;

            var adAcoef = matrix.adAcoef.ToArray();
            var adB = matrix.adB.ToArray();
            var scaleDownRows = matrix.scaleDownRows.ToArray();
            var aiAcols = matrix.aiAcols.ToArray();
            // Closing entry so aiArows becomes a row-start array with NRowsLocal + 1 entries; row
            // r spans aiArows[r] up to aiArows[r + 1].
            matrix.aiArows.Add(matrix.NZ);
            var aiArows = matrix.aiArows.ToArray();
            var dL = matrix.dL.ToArray();
            var dU = matrix.dU.ToArray();

            var lSC = matrix.lSC.ToArray();
            var dLSC = matrix.dLSC.ToArray();
            var dUSC = matrix.dUSC.ToArray();

            // Quadratic data is optional; when present it gets the same closing entry as the
            // linear rows.
            if (matrix.aiQCArows != null)
            {
                matrix.aiQCArows.Add(matrix.NZQC);
            }

            int[] aiQCArows = matrix.aiQCArows == null ? null : matrix.aiQCArows.ToArray();
            double[] adQCAcoef = matrix.aiQCArows == null ? null : matrix.adQCAcoef.ToArray();
            int[] aiQCAcols1 = matrix.aiQCArows == null ? null : matrix.aiQCAcols1.ToArray();
            int[] aiQCAcols2 = matrix.aiQCArows == null ? null : matrix.aiQCAcols2.ToArray();

            var alSlackCol = matrix.alSlackCol;
            // Scaling runs before the column shift below because it compares column indices with
            // the local slack columns and indexes the local bound arrays.
            this.ScaleMatrix(
                _solverSettings.PreScale,
                matrix.NRowsLocal,
                matrix.NColumnsLocal,
                matrix.NSC,
                aiArows,
                aiAcols,
                adAcoef,
                scaleDownRows,
                adB,
                dL,
                dU,
                lSC,
                dLSC,
                dUSC,
                alSlackCol,
                aiQCArows,
                adQCAcoef);

            // With columns already committed, local indices move past them and negative indices
            // are decoded as references to existing global columns: -(g + 2) becomes g, while -1
            // stays -1. Example with NColumnsGlob = 5: local 2 becomes 7 and -3 becomes 1. When
            // nothing is committed yet the arrays are sent unchanged.
            if (NColumnsGlob != 0)
            {
                for (var i = matrix.NZ - 1; i >= 0; i--)
                {
                    var col = aiAcols[i];
                    if (col < 0)
                    {
                        aiAcols[i] = -(col + 1) - 1;
                    }
                    else
                    {
                        aiAcols[i] += this.NColumnsGlob;
                    }
                }

                // Both column lists of each quadratic term get the same decoding and shift.
                for (var i = matrix.NZQC - 1; i >= 0; i--)
                {
                    var col = aiQCAcols1[i];
                    if (col < 0)
                    {
                        aiQCAcols1[i] = -(col + 1) - 1;
                    }
                    else
                    {
                        aiQCAcols1[i] += this.NColumnsGlob;
                    }

                    col = aiQCAcols2[i];
                    if (col < 0)
                    {
                        aiQCAcols2[i] = -(col + 1) - 1;
                    }
                    else
                    {
                        aiQCAcols2[i] += this.NColumnsGlob;
                    }
                }
            }

            if (matrix.NColumnsLocal != 0)
            {
                // New columns go in with their types, names, objective coefficients and bounds; a
                // nonzero return throws with the native error text.
                var ret = LSaddVariables(handle, matrix.NColumnsLocal, matrix.szVarTypes.ToString(), matrix.variableNames.ToArray(), null, null, adAcoef, null, matrix.dC.ToArray(), dL, dU);
                if (ret != 0)
                {
                    this.ThrowLindoError(Caller + ".CommitMatrix: LSaddVariables failed!!!", ret);
                }
            }

            if (matrix.NRowsLocal != 0)
            {
                // Rows are added after the columns so their shifted column indices refer to
                // columns that now exist.
                var ret = LSaddConstraintsExt(handle, matrix.NRowsLocal, matrix.szConTypes.ToString(), matrix.constraintNames.ToArray(), adB, aiArows, adAcoef, aiAcols, aiQCArows, adQCAcoef, aiQCAcols1, aiQCAcols2);
                if (ret != 0)
                {
                    this.ThrowLindoError(Caller + ".CommitMatrix: LSaddConstraintsExt failed!!!", ret);
                }
            }

            // Slack columns shift like other local columns; negative markers for rows without a
            // slack keep their value.
            alSlackColGlob.AddRange(alSlackCol.Select(x => (x >= 0 ? this.NColumnsGlob : 0) + x));

            if (matrix.NSC != 0)
            {
                // Semicontinuous data is only buffered here, with global indices; LoadSemiContData
                // sends it later.
                lSCGlob.AddRange(lSC.Select(x => this.NColumnsGlob + x));
                dLSCGlob.AddRange(dLSC);
                dUSCGlob.AddRange(dUSC);

                NSCGlob += matrix.NSC;
            }

            // Once any matrix is mixed-integer, the whole model stays flagged.
            mip |= matrix.mip;

            // Constraint objects carry 1-based local rows and are shifted to global rows. A Row2
            // of zero means no second row and stays zero, and negative slack columns are left
            // alone.
            if (NColumnsGlob != 0 || NRowsGlob != 0)
            {
                foreach (var constraint in matrix.solverConstraints)
                {
                    constraint.Row += NRowsGlob;
                    if (constraint.Row2 != 0)
                    {
                        constraint.Row2 += NRowsGlob;
                    }

                    if (constraint.SlackColumn >= 0)
                    {
                        constraint.SlackColumn += NColumnsGlob;
                    }
                }
            }

            foreach (var variable in matrix.Variables)
            {
                // Matrix values are 1-based local columns, so adding the current count keeps them
                // 1-based globally; a variable already present makes Dictionary.Add throw.
                Variables.Add(variable.Key, NColumnsGlob + variable.Value);
            }

            // At most one denominator is allowed per model: a second one throws, and once one has
            // been committed any later commit, with or without a denominator, throws as well.
            if (matrix.objectiveDenominatorVariable != null)
            {
                if (this._objectiveDenominatorVariable != null)
                {
                    throw new Exception(Caller + ".CommitMatrix: Can only have an objective denominator for a single matrix");
                }

                this._objectiveDenominatorVariable = matrix.objectiveDenominatorVariable;
                this._objectiveDenominatorVariableColumn = NColumnsGlob + matrix.objectiveDenominatorVariableColumn;
                this._scaleObjectiveDenominator = matrix.scaleDenominator;
            }
            else if (this._objectiveDenominatorVariable != null)
            {
                throw new Exception(Caller + ".CommitMatrix: Can only have an objective denominator for a single matrix");
            }

            if (matrix._variableBoundConstraint != null)
            {
                if (_variableBoundConstraint == null)
                {
                    _variableBoundConstraint = [];
                }

                foreach (var pair in matrix._variableBoundConstraint)
                {
                    _variableBoundConstraint.Add(pair.Key, pair.Value);
                }
            }


            // Counts grow last because every offset above must use the values from before this
            // matrix.
            NColumnsGlob += matrix.NColumnsLocal;
            NRowsGlob += matrix.NRowsLocal;
        }
    }

    /// <summary>
    /// Pre-scales the rows of one matrix in place and appends one factor per row to rowScaleFactor,
    /// computed by ScaleHelper.ScaleVector from the right-hand side and the row's coefficients
    /// other than the slack entry. A row scaled by s has its coefficients, quadratic terms and
    /// right-hand side multiplied by s, while the slack coefficient is kept and the slack's bounds
    /// are scaled instead. Example: x + 2y - t = 4 with t in [0, 10] and s = 0.5 becomes 0.5x + y -
    /// t = 2 with t in [0, 5].
    /// </summary>
    private void ScaleMatrix(bool doScale, int nRows, int nColumns, int nSC, int[] aiArows, int[] aiAcols, double[] adAcoef, bool[] scaleDownRows, double[] adB, double[] dL, double[] dU, int[] lSC, double[] dLSC, double[] dUSC, List<int> alSlackCol, int[] aiQCArows, double[] adQCAcoef)
    {
        //scale the rows
        double scaleFactor;
        for (int row = 0; row < nRows; row++)
        {
            if (!doScale)
            {
                scaleFactor = 1;
            }
            else
            {
                List<double> coefficients = [];

                // Only linear entries whose column differs from this row's slack column count
                // toward the factor.
                for (int col = aiArows[row]; col < aiArows[row + 1]; col++)
                {
                    if (alSlackCol[row] != aiAcols[col])
                    {
                        coefficients.Add(adAcoef[col]);
                    }
                }

                if (aiQCArows != null)
                {
                    for (int col = aiQCArows[row]; col < aiQCArows[row + 1]; col++)
                    {
                        coefficients.Add(adQCAcoef[col]);
                    }
                }

                scaleFactor = _scaleHelper.ScaleVector(adB[row], scaleDownRows[row], coefficients.ToArray());
            }

            // Appended in row order, so with commits in sequence the list index equals the global
            // row number minus one.
            rowScaleFactor.Add(scaleFactor);

            if (scaleFactor != 1)
            {
                for (int col = aiArows[row]; col < aiArows[row + 1]; col++)
                {
                    int acol = aiAcols[col];
                    if (alSlackCol[row] != acol)
                    {
                        adAcoef[col] *= scaleFactor;
                    }
                    else
                    {
                        // The bound arrays cover only this matrix's columns, so a slack index at
                        // or above nColumns keeps its bounds unscaled.
                        if (acol < nColumns)
                        {
                            dL[acol] *= scaleFactor;
                            // Infinite upper bounds stay infinite instead of being multiplied.
                            if (dU[acol] < LS_INFINITY)
                            {
                                dU[acol] *= scaleFactor;
                            }

                            // If the slack column is also semicontinuous, its first matching
                            // semicontinuous bounds are scaled the same way.
                            for (int sctt = 0; sctt < nSC; sctt++)
                            {
                                if (lSC[sctt] == acol)
                                {
                                    dLSC[sctt] *= scaleFactor;
                                    if (dUSC[sctt] < LS_INFINITY)
                                    {
                                        dUSC[sctt] *= scaleFactor;
                                    }

                                    break;
                                }
                            }
                        }
                    }
                }

                if (aiQCArows != null)
                {
                    for (int col = aiQCArows[row]; col < aiQCArows[row + 1]; col++)
                    {
                        adQCAcoef[col] *= scaleFactor;
                    }
                }

                adB[row] *= scaleFactor;
            }
        }
    }

    /// <summary>
    /// Loads semi continous data
    /// </summary>
    private void LoadSemiContData()
    {
        // Sends all buffered semicontinuous columns in one call; with none buffered nothing is
        // sent, and a failure throws with the native message.
        if (NSCGlob != 0)
        {
            var ret = LSloadSemiContData(handle, NSCGlob, lSCGlob.ToArray(), dLSCGlob.ToArray(), dUSCGlob.ToArray());
            if (ret != 0)
            {
                this.ThrowLindoError(Caller + ".LoadSemiContData: LSloadSemiContData failed!!!", ret);
            }
        }
    }
    #endregion
    #region NLP

    /// <summary>
    /// Native callback for nonlinear rows: copies the current point, one value per global column,
    /// out of native memory, counts the call, and delegates to the function given to
    /// SetRowFunction, whose status code goes back to the library. Calls with nJDiff below the
    /// column count are also counted as unique. The row value is written back through dFuncVal.
    /// </summary>
    private int Funcalc(IntPtr nModel, IntPtr userData, int nRow, IntPtr adX, System.Int32 nJDiff, System.Double dXJBase, ref System.Double dFuncVal, IntPtr pReserved)
    {
        var adXLocal = new double[NColumnsGlob];
        Marshal.Copy(adX, adXLocal, 0, NColumnsGlob);

        nNLPCallBack += 1;
        if (nJDiff < this.NColumnsGlob)
        {
            nNLPCallBackUnique += 1;
        }

        var ret = _rowFunction(nRow, NColumnsGlob, nJDiff, adXLocal, ref dFuncVal);

        Debug.WriteLine("nNLPCallBack={0}, nNLPCallBackUnique={1}, nRow={2}, nJDiff={3}, NColumns={4}, dFuncVal={5}", nNLPCallBack, nNLPCallBackUnique, nRow, nJDiff, NColumnsGlob, dFuncVal);

        return ret;
    }

    /// <summary>
    /// Registers a managed function for nonlinear rows. Every listed row is entered once per
    /// column, and an entry of -1 instead adds every column to the separate column set passed to
    /// LSloadNLPData. Example: rows (3, 5, -1) with 2 columns gives nz = 2, column starts [0, 2,
    /// 4], counts [2, 2], row indices [3, 5, 3, 5] plus one spare slot, and column set [0, 1].
    /// Sizes come from NColumnsGlob, so columns must be committed first.
    /// </summary>
    public void SetRowFunction(TypeRowFunction rowFunction, params int[] rows)
    {
        var nz = rows.Count();
        // -1 is a flag, not a row, so it is not counted among the per-column entries.
        var includeCol = rows.Any(x => x == -1);
        if (includeCol)
        {
            nz--;
        }

        int[] colSet;
        if (includeCol)
        {
            colSet = new int[this.NColumnsGlob];
            for (var i = 0; i < this.NColumnsGlob; i++)
            {
                colSet[i] = i;
            }
        }
        else
        {
            colSet = new int[0];
        }

        var aiArows = new int[this.NColumnsGlob + 1];
        var arow = 0;
        for (int i = 0; i <= this.NColumnsGlob; i++, arow += nz)
        {
            aiArows[i] = arow;
        }

        var askCount = new int[this.NColumnsGlob];
        for (int i = 0; i < this.NColumnsGlob; i++)
        {
            askCount[i] = nz;
        }

        var askIndex = new int[nz * this.NColumnsGlob + 1];
        arow = 0;
        for (int i = 0; i < this.NColumnsGlob; i++)
        {
            foreach (var row in rows)
            {
                if (row != -1)
                {
                    askIndex[arow++] = row;
                }
            }
        }

        var ret = LSloadNLPData(handle, aiArows, askCount, null, askIndex, colSet.Length, colSet, null);
        if (ret != 0)
        {
            this.ThrowLindoError(Caller + ": LSloadNLPData failed!!!", ret);
        }

        // Stored before LSsetFuncalc so the delegate instances stay referenced for as long as the
        // library may call them.
        _rowFunction = rowFunction;
        _funcalc = Funcalc;

        nNLPCallBack = nNLPCallBackUnique = 0;
        ret = LSsetFuncalc(this.handle, _funcalc, null);
        if (ret != 0)
        {
            this.ThrowLindoError(Caller + ": LSsetFuncalc failed!!!", ret);
        }

        // Feasibility tolerance is set to 0.1 whenever a row function is registered.
        ret = LSsetModelDouParameter(handle, (int)LS_DPARAM_SOLVER.LS_DPARAM_SOLVER_FEASTOL, 0.1);
    }
    #endregion

    /// <summary>
    /// Pushes buffered data to the native model: semicontinuous data first, then the objective.
    /// Objective coefficients are scaled in place by ScaleHelper with no right-hand side, and the
    /// factor is kept in _scaleObjectiveNumerator for later single-coefficient edits; with no
    /// pending terms the previous factor stays. Buffers are cleared afterwards, so an immediate
    /// second call sends nothing new.
    /// </summary>
    private void FlushAll()
    {
        this.LoadSemiContData();
        this.InitSemiContData();

        if (this.NCGlob != 0)
        {
            var coef = dCGlob.ToArray();
            _scaleObjectiveNumerator = _scaleHelper.ScaleVector(null, true, coef, NCGlob);

            var ret = LSmodifyObjective(handle, NCGlob, lCGlob.ToArray(), coef);
            if (ret != 0)
            {
                this.ThrowLindoError(Caller + ".Solve: LSmodifyObjective failed!!!", ret);
            }

            this.InitObj();
        }
    }

    /// <summary>
    /// Flushes buffers, applies an optional time limit, runs one solver and records its status.
    /// SolveGOP takes precedence; otherwise models not flagged mip use primal simplex and the rest
    /// the MIP solver. Any nonzero native return throws.
    /// </summary>
    public SolverSolution Solve(SolverOptions solverOptions)
    {
        this.CheckHasModel();

        this.FlushAll();

        var solution = new SolverSolution_lindoApi(this);

        // TimeLimit is in milliseconds, with -1 meaning none; it goes out as whole seconds to one
        // parameter and as fractional seconds to another, so 2500 becomes 2 and 2.5.
        if (solverOptions.TimeLimit != -1)
        {
            _ = LSsetModelIntParameter(handle, (int)LSunitob.LS_IINFO_TIME_LIMIT_SECONDS, solverOptions.TimeLimit / 1000);
            _ = LSsetModelDouParameter(handle, (int)LSunitob.LS_DINFO_TIME_LIMIT, solverOptions.TimeLimit / 1000.0);
        }

        var pnStatus = 0;

        int ret;
        if (this.SolveGOP)
        {
            ret = LSsolveGOP(handle, ref pnStatus);
            if (ret != 0)
            {
                this.ThrowLindoError(Caller + ".Solve: LSsolveGOP failed", ret);
            }
        }
        else
        {
            if (!this.mip)
            {
                ret = LSoptimize(handle, (int)TypeAlgorithm.LS_METHOD_PSIMPLEX, ref pnStatus);
                if (ret != 0)
                {
                    this.ThrowLindoError(Caller + ".Solve: LSoptimize failed", ret);
                }
            }
            else
            {
                ret = LSsolveMIP(this.handle, ref pnStatus);
                if (ret != 0)
                {
                    this.ThrowLindoError(Caller + ".Solve: LSsolveMIP failed", ret);
                }
            }
        }

        this.solvestat = pnStatus;

        // With an objective denominator, an optimal, feasible or locally optimal status is
        // reported as infeasible when the denominator variable's value is below 1E-20, including
        // zero and negative values.
        if (_objectiveDenominatorVariableColumn != 0 && 
            ((this.solvestat == (int)LS_STATUS.LS_STATUS_OPTIMAL ||
              this.solvestat == (int)LS_STATUS.LS_STATUS_FEASIBLE) ||
             this.solvestat == (int)LS_STATUS.LS_STATUS_LOCAL_OPTIMAL))
        {
            var objDen = solution.VariableValue(_objectiveDenominatorVariable);
            if (objDen < 1E-20)
            {
                this.solvestat = (int)LS_STATUS.LS_STATUS_INFEASIBLE;
            }
        }

        return solution;
    }

    public void SetVariableBound(SolverVariable solverVariable, double? minimum, double? maximum)
    {
        // Shorthand wrapping one bound in a list.
        this.SetVariablesBound([new SolverVariableBound(solverVariable, minimum, maximum)]);
    }

    /// <summary>
    /// Sets variables bounds
    /// </summary>
    /// <param name="variableBounds">list of variable bounds</param>
    public void SetVariablesBound(List<SolverVariableBound> variableBounds)
    {
        // Edits are rejected while a denominator exists. Unknown variables map to column -1,
        // because GetValueOrDefault gives 0, and the private overload skips them.
        CheckHasModel();
        if (_objectiveDenominatorVariableColumn != 0)
        {
            throw new Exception($"SetVariablesBound: Cannot change bound when there is an objective denominator");
        }

        SetVariablesBound(variableBounds.Select(x => (x, Variables.GetValueOrDefault(x.SolverVariable) - 1)).ToArray());
    }

    /// <summary>
    /// Records the bounds on the variable objects first, then sends those with a column to the
    /// native model. A missing minimum becomes 0 and a missing maximum becomes LS_INFINITY. Upper
    /// bounds are sent only if the lower bound call returned zero; neither return code is thrown.
    /// </summary>
    private void SetVariablesBound((SolverVariableBound, int)[] variableBounds)
    {
        foreach (var pair in variableBounds.Where(x => x.Item1.SolverVariable != null))
        {
            pair.Item1.SolverVariable.SetBound(pair.Item1.Minimum, pair.Item1.Maximum);
        }

        variableBounds = variableBounds.Where(x => x.Item2 >= 0).ToArray();

        if (variableBounds.Any())
        {
            var columns = variableBounds.Select(x => x.Item2).ToArray();
            var minimums = variableBounds.Select(x => x.Item1.Minimum.GetValueOrDefault()).ToArray();
            var maximums = variableBounds.Select(x => x.Item1.Maximum ?? LS_INFINITY).ToArray();

            var ret = LSmodifyLowerBounds(handle, columns.Length, columns, minimums);
            if (ret == 0)
            {
                ret = LSmodifyUpperBounds(handle, columns.Length, columns, maximums);
            }
        }
    }

    /// <summary>
    /// Sets the constraint type, minimum and/or maximum for a certain constraint.
    /// </summary>
    /// <param name="solverConstraint">constraint</param>
    /// <param name="minimum">minimum value</param>
    /// <param name="maximum">maximum value</param>
    public void SetConstraintRange(SolverConstraint solverConstraint, double? minimum, double? maximum)
    {
        // Changes one constraint's range in the row's scaled units. A true range (both limits,
        // different values) on a row without a slack first gets a new slack column; rows with a
        // slack take the range as that slack's bounds, others as a row type and right-hand side.
        this.CheckHasModel();
        if (_objectiveDenominatorVariableColumn != 0)
        {
            throw new Exception($"SetConstraintRange: Cannot change constraint ranges when there is an objective denominator");
        }

        var row = solverConstraint.Row;
        // Row is 1-based; caller limits are multiplied by this factor to match the scaled row.
        var scaleFactor = this.rowScaleFactor[row - 1];

        var slackColumn = alSlackColGlob[row - 1];
        // Turning the row into sum(a x) - s = 0 lets the range live entirely in the bounds of s.
        // Example: a range of 2 to 8 with factor 0.5 ends as s in [1, 4].
        if (slackColumn == -1 && minimum.HasValue && maximum.HasValue && minimum != maximum)
        {
            // Constraint needs a slack variable so that we can use variable bounds to model constraint
            var constraint = (SolverConstraint_lindoApi)solverConstraint;
            // The new column is appended at the current column count, so its 0-based index equals
            // NColumnsGlob before CommitMatrix grows it; it is named after the constraint.
            slackColumn = constraint.SlackColumn = this.NColumnsGlob;

            // Create silly new slack variable
            var szName = new StringBuilder(4096);
            var ret = LSgetConstraintNamei(handle, row - 1, szName);

            var matrix = new SolverMatrix_lindoApi(this);
            var variable = new SolverVariable(szName.ToString());
            matrix.AddVariable(variable);
            // Going through CommitMatrix keeps counts, Variables and alSlackColGlob consistent; a
            // matrix without rows adds no row scale factors.
            this.CommitMatrix(matrix);

            var arows = new int[] { row - 1 };

            // Modify constraint parameters
            ret = LSmodifyAij(handle, row - 1, slackColumn, -1);
            if (ret != 0)
            {
                throw new Exception($"SetConstraintRange: LSmodifyAij failed (ret={ret})");
            }

            ret = LSmodifyConstraintType(handle, 1, arows, "E");
            if (ret != 0)
            {
                throw new Exception($"SetConstraintRange: LSmodifyConstraintType failed (ret={ret})");
            }

            ret = LSmodifyRHS(handle, 1, arows, [0]);
            if (ret != 0)
            {
                throw new Exception($"SetConstraintRange: LSmodifyRHS failed (ret={ret})");
            }

            // Recorded so later calls on this row take the slack-bound path directly.
            alSlackColGlob[row - 1] = slackColumn;
        }

        if (slackColumn != -1)
        {
            // Missing limits become infinite in the matching direction; the null variable means
            // only native column bounds change.
            this.SetVariablesBound(
                new[]
            {
                (new SolverVariableBound(null, minimum == null ? (-LS_INFINITY) : (minimum * scaleFactor), maximum == null ? LS_INFINITY : (maximum * scaleFactor)), slackColumn)
            });
        }
        else
        {
            var arows = new int[] { row - 1 };

            // Type is E when both limits are equal, G with only a minimum, L with only a maximum
            // and N with neither. Example: only a maximum of 10 with factor 0.5 gives type L and
            // right-hand side 5.
            var ret = LSmodifyConstraintType(this.handle, 1, arows, (minimum != null || maximum != null) ? (minimum == maximum ? "E" : (minimum != null ? "G" : "L")) : "N");
            if (ret != 0)
            {
                throw new Exception($"SetConstraintRange: LSmodifyConstraintType failed (ret={ret})");
            }

            // A row made free keeps its previous right-hand side.
            if (minimum != null || maximum != null)
            {
                ret = LSmodifyRHS(this.handle, 1, arows, [(minimum ?? maximum.Value) * scaleFactor]);
                if (ret != 0)
                {
                    throw new Exception($"SetConstraintRange: LSmodifyRHS failed (ret={ret})");
                }
            }
        }
    }

    /// <summary>
    /// Reads a row's linear coefficients back in two native calls, first for the count and then for
    /// the data, and divides each by the row's scale factor so callers see unscaled values. The
    /// constant term is not returned, and a row with no entries gives an empty dictionary.
    /// </summary>
    public Dictionary<SolverVariable, double> GetConstraintRow(SolverConstraint solverConstraint)
    {
        double constantTerm = 0;
        int nz = 0;
        this.CheckHasModel();
        var row = new Dictionary<SolverVariable, double>();

        var ret = LSgetLPConstraintDatai(this.handle, solverConstraint.Row - 1, null, ref constantTerm, ref nz, null, null);
        if (nz > 0)
        {
            int[] acols = new int[nz];
            double[] vals = new double[nz];
            ret = LSgetLPConstraintDatai(this.handle, solverConstraint.Row - 1, null, ref constantTerm, ref nz, acols, vals);

            var scaleFactor = this.rowScaleFactor[solverConstraint.Row - 1];
            // Reverse map from 0-based column to variable, rebuilt on every call.
            var dict = this.Variables.ToDictionary(x => x.Value - 1, x => x.Key);
            for (var i = 0; i < nz; i++)
            {
                row.Add(dict[acols[i]], vals[i] / scaleFactor);
            }
        }

        return row;
    }

    public void SetConstraintValue(SolverConstraint solverConstraint, SolverVariable solverVariable, double value)
    {
        // The new coefficient is scaled like the rest of its row; no model check is made here.
        var scaleFactor = this.rowScaleFactor[solverConstraint.Row - 1];
        _ = LSmodifyAij(this.handle, solverConstraint.Row - 1, Variables[solverVariable] - 1, value * scaleFactor);
    }

    public void SetObjective(SolverVariable solverVariable, double objective)
    {
        CheckHasModel();
        if (_objectiveDenominatorVariableColumn != 0)
        {
            throw new Exception($"SetObjective: Cannot change bound when there is an objective denominator");
        }

        // The variable must be committed. The value is multiplied by the factor from the last
        // FlushAll so it matches the other scaled coefficients; a zero factor leaves it unscaled.
        var column = this.Variables[solverVariable];
        var acols = new int[] { column - 1 };
        if (_scaleObjectiveNumerator != 0)
        {
            objective *= _scaleObjectiveNumerator;
        }

        double[] coef = [objective];
        var ret = LSmodifyObjective(handle, 1, acols, coef);
        if (ret != 0)
        {
            this.ThrowLindoError(Caller + ".Solve: LSmodifyObjective failed!!!", ret);
        }
    }



    /// <summary>
    /// Creates the directory part of a log file name when there is one; any failure is rethrown
    /// with the path and the original exception.
    /// </summary>
    private void CreateLogFolder(string fileName)
    {
        var path = "";
        try
        {
            path = Path.GetDirectoryName(fileName);
            Debug.Assert(path != null, "path != null for filename:" + fileName);
            if (!string.IsNullOrEmpty(path))
                Directory.CreateDirectory(path);
        }
        catch (Exception ex)
        {
            throw new Exception(Caller + ".CreateLogFolder: Unable to create logging folder (" + path + ")", ex);
        }
    }

    /// <summary>
    /// Writes the model to a mps file
    /// </summary>
    public void LogMPS()
    {
        // Flushing first puts pending objective and semicontinuous data into the written file.
        // Nothing is written without a configured name, and write errors are swallowed.
        this.CheckHasModel();
        this.FlushAll();

        var mpsFilename = _solverSettings.MPSFilename;
        if (!string.IsNullOrWhiteSpace(mpsFilename))
        {
            try
            {
                this.CreateLogFolder(mpsFilename);
                var ret = LSwriteMPSFile(handle, mpsFilename, (int)TypeMPS.LS_MPS);
            }
            catch
            {
                // Best effort
            }
        }
    }

    /// <summary>
    /// Writes the model to a LP file
    /// </summary>
    public void Loglp()
    {
        // Same flow as LogMPS, writing LINDO format to LpFilename.
        this.CheckHasModel();
        this.FlushAll();

        var lpFilename = _solverSettings.LpFilename;
        if (!string.IsNullOrWhiteSpace(lpFilename))
        {
            try
            {
                this.CreateLogFolder(lpFilename);
                var ret = LSwriteLINDOFile(handle, lpFilename);
            }
            catch
            {
                // Best effort
            }
        }
    }

    /// <summary>
    /// Adds the native error text for the code when a handle exists, then throws; it never returns
    /// normally.
    /// </summary>
    private void ThrowLindoError(string message, int errorcode)
    {
        var builder = new StringBuilder(256);

        if (this.handle != IntPtr.Zero)
        {
            _ = LSgetErrorMessage(this.handle, errorcode, builder);
        }

        throw new Exception(string.Format("{0} (errorcode={1} - {2})!", message, errorcode, builder));
    }
    #endregion
}
