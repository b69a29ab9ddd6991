using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using static Bestmix.Optimization.Solvers.scip.scip;

namespace Bestmix.Optimization.Solvers.scip;

/// <summary>
/// Implements the SCIP solver interface
/// </summary>
public class Solver_scip : ISolver, IDisposable
{
	/*
	 * model - pointer to SCIP
	 * ncols - #columns
	 * nrows - #rows
	 * infinite - system infinite number
	 * solvestat - last Solver_scip solve status
	 * SolverConstraint:
	 *  cons - pointer to SCIPcons used for linear constraints
	 *  cons2 - second pointer to SCIPcons
	 * sol - last solution
	 * variables - created variables
	 */

	internal nint model;
	internal int NColumns { get; set; }
	internal int NRows { get; set; }
	internal double infinite;
	internal List<SolverConstraint_scip> solverConstraints;
	internal SCIP_STATUS? solvestat { get; private set; }
	internal nint sol { get; private set; }
	internal Dictionary<SolverVariable, nint> Variables { get; private set; }
	internal SolverVariable _objectiveDenominatorVariable = null;
	internal double _scaleObjectiveDenominator = 0;
	private bool _freedReoptSolve;
	private bool _solved;
	internal ScaleHelper _scaleHelper;
	internal double _scaleObjectiveNumerator;
	internal Dictionary<nint, SolverConstraint_scip> _variableBoundConstraint = null;
	private SolverSettings _solverSettings;

	/// <summary>
	/// Create the SCIP model
	/// </summary>
	public void CreateModel() => CreateModel(null);

	/// <summary>
	/// Create the SCIP model
	/// </summary>
	/// <param name="solverSettings">Settings for controlling solver</param>
	public void CreateModel(SolverSettings solverSettings) => CreateModel(0, solverSettings);

	/// <summary>
	/// Create the SCIP model
	/// </summary>
	/// <param name="version">Version of SCIP to use</param>
	/// <param name="solverSettings">Settings for controlling solver</param>
	private void CreateModel(int version, SolverSettings solverSettings)
	{
		_solverSettings = solverSettings ?? new SolverSettings();
		ClearModel();
		model = nint.Zero;
		// No transformed problem exists yet, so the first model edit must not try to free one.
		_freedReoptSolve = true;
		_solved = false;

		// Both a nonzero return code and a null pointer count as failure. Later code relies on a
		// zero model meaning "no model".
		SCIP_RETCODE retcode = NativeMethods.SCIPcreate(ref model);
		if ((retcode != SCIP_RETCODE.SCIP_OKAY) || (model == nint.Zero))
			throw new Exception($"Solver_scip.CreateModel: SCIPcreate failed ({retcode})");

		// Include default plugins
		retcode = NativeMethods.SCIPincludeDefaultPlugins(model);
		if (!(retcode == SCIP_RETCODE.SCIP_OKAY))
			throw new Exception($"Solver_scip.CreateModel: SCIPincludeDefaultPlugins failed ({retcode})");

		// Create a problem instance
		retcode = NativeMethods.SCIPcreateProbBasic(model, "scip");
		if (!(retcode == SCIP_RETCODE.SCIP_OKAY))
			throw new Exception($"Solver_scip.CreateModel: SCIPcreateProbBasic failed ({retcode})");

		// Default gap is 0.0001
		retcode = NativeMethods.SCIPsetRealParam(model, "limits/gap", 1e-4);

		Variables = new Dictionary<SolverVariable, nint>();
		NColumns = 0;
		NRows = 0;
		solvestat = null;
		sol = nint.Zero;
		// This value is used for the open side of a constraint range when a bound is null.
		infinite = NativeMethods.SCIPinfinity(model);
		solverConstraints = new List<SolverConstraint_scip>();
		// The scale helper is created from the settings, so PreScale must be set before
		// CreateModel.
		_scaleHelper = new ScaleHelper(_solverSettings.PreScale);
		_scaleObjectiveNumerator = 0;
	}

	/// <summary>
	/// Set SCIP parameters using string
	/// </summary>
	/// <param name="parameters">comma separated list of numeric parameters</param>
	/// <returns>0 if parameters are all legal else non-zero</returns>
	public int SetParameters(string parameters)
	{
		SCIP_RETCODE retcode = SCIP_RETCODE.SCIP_OKAY;
		int err = 0;
		// With no model, or with blank input, nothing is applied and 0 is returned.
		if (HasModel() && !string.IsNullOrWhiteSpace(parameters))
		{
			// Convert from CSV format
			parameters = parameters.Replace("\r", "");
			// Commas or semicolons, with the spaces around them, become line breaks. For example,
			// "a=1, b=2" ends up as the lines "a 1" and "b 2".
			parameters = Regex.Replace(parameters, " *[,;] *", "\n");
			// Wrapping "{%...%}" markers are removed and only their inner text is kept.
			parameters = Regex.Replace(parameters, @"{%(.*)%}", "$1");
			parameters = parameters.Replace("=", " ");
			string[] lines = parameters.Split('\n');
			foreach (string s in lines)
			{
				// The name may not contain '#' or spaces, so a line starting with '#' does not
				// match and is ignored as a comment.
				Match m = Regex.Match(s, "^ *([^# ]+) +(.+)");
				if (m.Success)
				{
					// These two names are handled by the scale helper and are never passed to
					// SCIP.
					if (string.Equals(m.Groups[1].Value, ScaleHelper.ScaleFactorBias, StringComparison.InvariantCultureIgnoreCase))
						_scaleHelper.SetScaleFactorBias(m.Groups[2].Value);
					else
					if (string.Equals(m.Groups[1].Value, ScaleHelper.MinScaledRHS, StringComparison.InvariantCultureIgnoreCase))
						_scaleHelper.SetMinRHS(m.Groups[2].Value);
					else
					{

						// Try double, int then bool
						if (double.TryParse(m.Groups[2].Value.Trim(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double d))
							retcode = NativeMethods.SCIPsetRealParam(model, m.Groups[1].Value, d);
						else
							retcode = SCIP_RETCODE.SCIP_PARAMETERWRONGTYPE;
						if (retcode == SCIP_RETCODE.SCIP_PARAMETERWRONGTYPE)
						{
							if (int.TryParse(m.Groups[2].Value.Trim(), out int i))
								retcode = NativeMethods.SCIPsetIntParam(model, m.Groups[1].Value, i);
							else
								retcode = SCIP_RETCODE.SCIP_PARAMETERWRONGTYPE;
						}
						// Boolean parameters are reached only after both the real and int setters
						// report the wrong type. "true" and "false" map to 1 and 0.
						if (retcode == SCIP_RETCODE.SCIP_PARAMETERWRONGTYPE)
						{
							// Accept 'false'/'true'
							string s1 = m.Groups[2].Value.Trim();
							if (string.Equals(s1, "false", StringComparison.InvariantCultureIgnoreCase))
								s1 = "0";
							else if (string.Equals(s1, "true", StringComparison.InvariantCultureIgnoreCase))
								s1 = "1";
							if (int.TryParse(s1, out int i))
								retcode = NativeMethods.SCIPsetBoolParam(model, m.Groups[1].Value, i);
							else
								retcode = SCIP_RETCODE.SCIP_PARAMETERWRONGTYPE;
						}
						// Any failed line sets the error flag, but the remaining lines are still
						// applied.
						if (retcode != SCIP_RETCODE.SCIP_OKAY)
							err = 1;
					}
				}
			}
		}
		return err;
	}

	/// <summary>
	/// Returns version information for parameters file and the loaded solver
	/// </summary>
	/// <returns>Version information</returns>
	public string GetVersionInfo()
	{
		int v1 = NativeMethods.SCIPmajorVersion();
		int v2 = NativeMethods.SCIPminorVersion();
		int v3 = NativeMethods.SCIPtechVersion();
		return $"scip {v1}.{v2}.{v3}";
	}

	/// <summary>
	/// Set mode for retrieving solutions
	/// </summary>
	/// <param name="poolSearchMode">0 = return best solution</param>
	/// <param name="count">Number of solutions for pool search</param>
	/// <returns>0 = OK, otherwise error</returns>
	public int SetSolutions(int poolSearchMode, int count)
	{
		if (poolSearchMode != 0)
		{
			// Pool search sets the solution limit and turns on solution collection. Mode 0 is not
			// supported and returns -1.
			SCIP_RETCODE retcode = NativeMethods.SCIPsetIntParam(model, "limits/maxsol", count);
			retcode = NativeMethods.SCIPsetBoolParam(model, "constraints/countsols/collect", 1);
			return (int)(retcode == SCIP_RETCODE.SCIP_OKAY ? SCIP_RETCODE.SCIP_ERROR : retcode);
		}
		else
			return -1; // Not implemented
	}
	/// <summary>
	/// Set the relative MIP gap
	/// </summary>
	/// <param name="value">The gap to use</param>
	public void SetMIPGap(double value)
	{
		SCIP_RETCODE retcode = NativeMethods.SCIPsetRealParam(model, "limits/gap", value);
	}

	/// <summary>
	/// Set a list of variables which need different solutions
	/// </summary>
	/// <param name="variables">Variables which must have different values</param>
	/// <returns></returns>
	public int SetVariablesDifferentSolutions(List<SolverVariable> variables)
	{
		return -1; // Not implemented
	}

	/// <summary>
	/// Creates a SolverMatrix object which is used to define SolverVariable and SolverConstraint objects
	/// </summary>
	/// <returns>A SolverMatrix object</returns>
	public ISolverMatrix CreateMatrix()
	{
		return new SolverMatrix_scip(this);
	}

	/// <summary>
	/// Frees all memory related to this model. Note the contents are destroyed without
	/// freeing individual SolverVariable and SolverConstraints, etc.
	/// </summary>
	public void ClearModel()
	{
		if (HasModel())
		{
			// Free constraints
			SCIP_RETCODE retcode;
			if (solverConstraints != null)
			{
				foreach (SolverConstraint_scip solverConstraint in solverConstraints)
				{
					// Handles are compared as unsigned so that any nonzero pointer is released and
					// a zero handle is skipped.
					if ((nuint)solverConstraint.Cons > 0)
						NativeMethods.SCIPreleaseCons(model, ref solverConstraint.Cons);
					if ((nuint)solverConstraint.Cons2 > 0)
						NativeMethods.SCIPreleaseCons(model, ref solverConstraint.Cons2);
				}
			}
			// Free variables
			if (Variables != null)
			{
				foreach (nint m in Variables.Values)
				{
					// A copy is needed because the foreach variable cannot be passed by ref.
					nint m1 = m;
					retcode = NativeMethods.SCIPreleaseVar(model, ref m1);
				}
			}
			// Freeing goes through a local copy. The field is then zeroed so HasModel reports
			// false.
			nint p = model;
			retcode = NativeMethods.SCIPfree(ref p);
			model = nint.Zero;
		}
		// Managed state is reset even when no model exists, so ClearModel can be called
		// repeatedly, including from both Dispose and the finaliser.
		Variables = null;
		solverConstraints = null;
		_variableBoundConstraint = null;
		_objectiveDenominatorVariable = null;
		sol = nint.Zero;
		solvestat = null;
		_freedReoptSolve = true;
		_solved = false;
	}

	/// <summary>
	/// Finalises the Solver_scip instance and free all associated memory
	/// </summary>
	~Solver_scip()
	{
		// The finaliser frees native memory if Dispose was never called.
		ClearModel();
	}

	/// <summary>
	/// The dispose method for the Solver_scip instance and free all associated memory
	/// </summary>
	public void Dispose()
	{
		ClearModel();
	}

	/// <summary>
	/// Determines if CreateModel has been called
	/// </summary>
	/// <returns></returns>
	public bool HasModel()
	{
		return !(model == nint.Zero);
	}

	/// <summary>
	/// Only relevant for models which return intermediate results
	/// </summary>
	/// <returns>True if a new percentage value is available</returns>
	public bool HasNewPercentage()
	{
		return false;
	}

	/// <summary>
	/// Test whether CreateModel has been called and if not throw exception
	/// </summary>
	internal void CheckHasModel()
	{
		if (!HasModel())
			throw new Exception("Solver_scip.CheckHasModel: CreateModel must be called first");
	}

	/// <summary>
	/// Get the row coefficients for a SolverConstraint instance
	/// </summary>
	/// <param name="solverConstraint"></param>
	/// <returns>Dictionary of SolverVariable and corresponding coefficients</returns>
	public Dictionary<SolverVariable, double> GetConstraintRow(SolverConstraint solverConstraint)
	{
		CheckHasModel();
		Dictionary<SolverVariable, double> result = new Dictionary<SolverVariable, double>();
		int row = solverConstraint.Row;

		// Only works for linear constraints
		SolverConstraint_scip solverConstraint_scip = solverConstraint as SolverConstraint_scip;
		// The 'as' cast gives null for a constraint that is not SolverConstraint_scip, so the next
		// line would throw a NullReferenceException.
		double scaleFactor = solverConstraint_scip.ScaleFactor;
		nint[] vars = NativeMethods.SCIPgetVarsLinear(model, solverConstraint_scip.Cons);
		double[] vals = NativeMethods.SCIPgetValsLinear(model, solverConstraint_scip.Cons);
		int nvars = vals.Length;
		// This is a reverse map from native pointer to SolverVariable, built fresh on each call. A
		// pointer in the constraint that is not in Variables throws KeyNotFoundException.
		var lookup = Variables.ToDictionary(x => x.Value, x => x.Key);
		for (int i = 0; i < nvars; i++)
			result.Add(lookup[vars[i]], vals[i] / scaleFactor);
		return result;
	}

	/// <summary>
	/// Sets the value of a specified constraint-variable cell in the LP problem matrix
	/// </summary>
	/// <param name="solverConstraint">The SolverConstraint to be changed</param>
	/// <param name="solverVariable">The SolverVariable to be changed</param>
	/// <param name="value">The value of the coefficient for the variable-constraint</param>
	public void SetConstraintValue(SolverConstraint solverConstraint, SolverVariable solverVariable, double value)
	{
		SolverConstraint_scip solverConstraint_scip = solverConstraint as SolverConstraint_scip;
		double scaleFactor = solverConstraint_scip.ScaleFactor;
		// Any edit to a solved model must first drop the transformed problem, which the native
		// library needs before the original problem can be modified.
		SCIP_RETCODE retcode = SCIPfreeReoptSolve();
		// Stored coefficients carry the constraint's scale factor. For example, a value of 2 with
		// scale 3 is stored as 6, and GetConstraintRow divides it back.
		retcode = NativeMethods.SCIPchgCoefLinear(model, solverConstraint_scip.Cons, Variables[solverVariable], value * scaleFactor);
	}

	/// <summary>
	/// Sets the objective function for the linear program to the specified SolverTerm objects,
	/// specifies whether the problem is minimisation or maximisation,
	/// and specifies whether the terms are composed only of simple SolverVariable objects
	/// or whether the terms contain constants, variable coefficients, or other SolverVariable objects.
	/// </summary>
	/// <param name="name">The objective name</param>
	/// <param name="objectiveKind">Minimize or maximize</param>
	/// <param name="objective">One or more SolverTerm objects to be set as the objective function</param>
	public void SetObjective(string name, ObjectiveKind objectiveKind, SolverTerm objective)
	{
		CheckHasModel();
		SCIPfreeReoptSolve();
		// The objective scale is computed only on the first call, from the nonzero coefficients
		// that have a variable. Later calls reuse it so all objective terms share one factor.
		if (_scaleObjectiveNumerator == 0)
		{
			List<double> items = new List<double>();
			for (SolverTerm term = objective; term != null; term = term.Next())
			{
				if ((term.Variable != null) && (term.Coefficient != 0))
					items.Add(term.Coefficient);
			}
			_scaleObjectiveNumerator = _scaleHelper.ScaleFactor(null, true, items.ToArray());
		}

		// Go through single terms
		while (objective != null)
		{
			if (objective.Variable != null)
			{
				// Terms without a variable, such as constants, are skipped. Every term with a
				// variable must be in Variables, or the lookup throws.
				SCIP_RETCODE retcode = NativeMethods.SCIPchgVarObj(model, Variables[objective.Variable], objective.Coefficient * _scaleObjectiveNumerator);
				if (!(retcode == SCIP_RETCODE.SCIP_OKAY))
					throw new Exception($"Solver_scip.SetObjective: scip.SCIPchgVarObj failed ({retcode})");
			}

			// Do next term
			objective = objective.Next();
		}
		SCIP_RETCODE retcode2;
		if (objectiveKind == ObjectiveKind.Minimize)
			retcode2 = NativeMethods.SCIPsetObjsense(model, SCIP_OBJSENSE.SCIP_OBJSENSE_MINIMIZE);
		else
			retcode2 = NativeMethods.SCIPsetObjsense(model, SCIP_OBJSENSE.SCIP_OBJSENSE_MAXIMIZE);
	}

	/// <summary>
	/// Enable/disable the ability for the solver to detect a Global Optimum Position and end the solve
	/// </summary>
	public bool SolveGOP { get; set; }

	public void SetRowFunction(TypeRowFunction rowFunction, params int[] rows)
	{
		throw new NotSupportedException("SetRowFunction not supported by scip");
	}

	/// <summary>
	/// Sets a new internal matrix that encapsulates all constraints. Not implemented.
	/// </summary>
	/// <param name="solverMatrix">A matrix object of type SolverMatrix_scip</param>
	public void CommitMatrix(ISolverMatrix solverMatrix)
	{
		// Do nothing
	}

	/// <summary>
	/// Solve the linear program with the specified options. Must call CreateModel first at least once
	/// </summary>
	/// <param name="solverOptions">Options to use for the solve</param>
	/// <returns>A solution if it completes else throws an exception</returns>
	public SolverSolution Solve(SolverOptions solverOptions)
	{
		CheckHasModel();
		SolverSolution_scip solution = new SolverSolution_scip(this);
		// Solver console output is turned off on every solve.
		SCIP_RETCODE s = NativeMethods.SCIPsetIntParam(model, "display/verblevel", 0);
		// A time limit of -1 means no limit is set. Otherwise the value is divided by 1000 before
		// being passed as the time limit.
		if (solverOptions.TimeLimit != -1)
			s = NativeMethods.SCIPsetRealParam(model, "limits/time", solverOptions.TimeLimit / 1000);

		// When presolve is off, every presolver, presolving propagator and constraint-handler
		// presolve round is set to 0, along with restarts and propagation rounds. Settings made
		// here stay on the model for later solves.
		if (!solverOptions.Presolve)
		{
			// Disable presolving

			// presolving of the LP solver
			s = NativeMethods.SCIPsetBoolParam(model, "lp/presolving", 0);

			// presolving before copying to concurrent solvers
			s = NativeMethods.SCIPsetBoolParam(model, "concurrent/presolvebefore", 0);

			// maximal number of presolving rounds (-1: unlimited, 0: off)
			s = NativeMethods.SCIPsetIntParam(model, "presolving/maxrounds", 0);

			// maximal number of MILP presolving rounds (-1: unlimited)
			s = NativeMethods.SCIPsetIntParam(model, "presolving/milp/maxrounds", 0);

			// maximal number of presolving rounds the presolver participates in (or -1 for no limit)
			s = NativeMethods.SCIPsetIntParam(model, "presolving/trivial/maxrounds", 0);

			// presolver to convert integers with domain [0,1] to binaries (-1: unlimited)
			s = NativeMethods.SCIPsetIntParam(model, "presolving/inttobinary/maxrounds", 0);

			// presolver for detecting gate constraints and extracting them into AND constraints
			s = NativeMethods.SCIPsetIntParam(model, "presolving/gateextraction/maxrounds", 0);

			// presolver for converting linear constraints with only two nonzero coefficients in opposite direction into variable bounds (-1: no limit)
			s = NativeMethods.SCIPsetIntParam(model, "presolving/dualcomp/maxrounds", 0);

			// dominated column presolver (-1: no limit)
			s = NativeMethods.SCIPsetIntParam(model, "presolving/domcol/maxrounds", 0);

			// implied integer variable detection (-1: no limit)
			s = NativeMethods.SCIPsetIntParam(model, "presolving/implics/maxrounds", 0);

			// subtraction of pairs of rows to eliminate non-zeros (-1: no limit)
			s = NativeMethods.SCIPsetIntParam(model, "presolving/sparsify/maxrounds", 0);

			// sparsify constraint matrix using pairs of inequalities (-1: no limit)
			s = NativeMethods.SCIPsetIntParam(model, "presolving/dualsparsify/maxrounds", 0);

			// maximal number of presolving rounds the propagator participates in (-1: no limit)
			s = NativeMethods.SCIPsetIntParam(model, "propagating/dualfix/maxprerounds", 0);

			// maximal number of presolving rounds the propagator participates in (-1: no limit)
			s = NativeMethods.SCIPsetIntParam(model, "propagating/genvbounds/maxprerounds", 0);

			// maximal number of presolving rounds the propagator participates in (-1: no limit)
			s = NativeMethods.SCIPsetIntParam(model, "propagating/obbt/maxprerounds", 0);

			// maximal number of presolving rounds the propagator participates in (-1: no limit)
			s = NativeMethods.SCIPsetIntParam(model, "propagating/nlobbt/maxprerounds", 0);

			// maximal number of presolving rounds the propagator participates in (-1: no limit)
			s = NativeMethods.SCIPsetIntParam(model, "propagating/probing/maxprerounds", 0);

			// maximal number of presolving rounds the propagator participates in (-1: no limit)
			s = NativeMethods.SCIPsetIntParam(model, "propagating/pseudoobj/maxprerounds", 0);

			// maximal number of presolving rounds the propagator participates in (-1: no limit)
			s = NativeMethods.SCIPsetIntParam(model, "propagating/redcost/maxprerounds", 0);

			// maximal number of presolving rounds the propagator participates in (-1: no limit)
			s = NativeMethods.SCIPsetIntParam(model, "propagating/rootredcost/maxprerounds", 0);

			// maximal number of presolving rounds the propagator participates in (-1: no limit)
			s = NativeMethods.SCIPsetIntParam(model, "propagating/symmetry/maxprerounds", 0);

			// maximal number of presolving rounds the propagator participates in (-1: no limit)
			s = NativeMethods.SCIPsetIntParam(model, "propagating/vbounds/maxprerounds", 0);

			// maximal number of presolving rounds the constraint handler participates in (-1: no limit)
			s = NativeMethods.SCIPsetIntParam(model, "constraints/cardinality/maxprerounds", 0);

			// maximal number of presolving rounds the constraint handler participates in (-1: no limit)
			s = NativeMethods.SCIPsetIntParam(model, "constraints/SOS1/maxprerounds", 0);

			// maximal number of presolving rounds the constraint handler participates in (-1: no limit)
			s = NativeMethods.SCIPsetIntParam(model, "constraints/SOS2/maxprerounds", 0);

			// maximal number of presolving rounds the constraint handler participates in (-1: no limit)
			s = NativeMethods.SCIPsetIntParam(model, "constraints/varbound/maxprerounds", 0);

			// maximal number of presolving rounds the constraint handler participates in (-1: no limit)
			s = NativeMethods.SCIPsetIntParam(model, "constraints/knapsack/maxprerounds", 0);

			// maximal number of presolving rounds the constraint handler participates in (-1: no limit)
			s = NativeMethods.SCIPsetIntParam(model, "constraints/setppc/maxprerounds", 0);

			// maximal number of presolving rounds the constraint handler participates in (-1: no limit)
			s = NativeMethods.SCIPsetIntParam(model, "constraints/linking/maxprerounds", 0);

			// maximal number of presolving rounds the constraint handler participates in (-1: no limit)
			s = NativeMethods.SCIPsetIntParam(model, "constraints/or/maxprerounds", 0);

			// maximal number of presolving rounds the constraint handler participates in (-1: no limit)
			s = NativeMethods.SCIPsetIntParam(model, "constraints/and/maxprerounds", 0);

			// maximal number of presolving rounds the constraint handler participates in (-1: no limit)
			s = NativeMethods.SCIPsetIntParam(model, "constraints/xor/maxprerounds", 0);

			// maximal number of presolving rounds the constraint handler participates in (-1: no limit)
			s = NativeMethods.SCIPsetIntParam(model, "constraints/conjunction/maxprerounds", 0);

			// maximal number of presolving rounds the constraint handler participates in (-1: no limit)
			s = NativeMethods.SCIPsetIntParam(model, "constraints/disjunction/maxprerounds", 0);

			// maximal number of presolving rounds the constraint handler participates in (-1: no limit)
			s = NativeMethods.SCIPsetIntParam(model, "constraints/linear/maxprerounds", 0);

			// maximal number of presolving rounds the constraint handler participates in (-1: no limit)
			s = NativeMethods.SCIPsetIntParam(model, "constraints/orbisack/maxprerounds", 0);

			// maximal number of presolving rounds the constraint handler participates in (-1: no limit)
			s = NativeMethods.SCIPsetIntParam(model, "constraints/orbitope/maxprerounds", 0);

			// maximal number of presolving rounds the constraint handler participates in (-1: no limit)
			s = NativeMethods.SCIPsetIntParam(model, "constraints/symresack/maxprerounds", 0);

			// maximal number of presolving rounds the constraint handler participates in (-1: no limit)
			s = NativeMethods.SCIPsetIntParam(model, "constraints/logicor/maxprerounds", 0);

			// maximal number of presolving rounds the constraint handler participates in (-1: no limit)
			s = NativeMethods.SCIPsetIntParam(model, "constraints/bounddisjunction/maxprerounds", 0);

			// maximal number of presolving rounds the constraint handler participates in (-1: no limit)
			s = NativeMethods.SCIPsetIntParam(model, "constraints/cumulative/maxprerounds", 0);

			// maximal number of presolving rounds the constraint handler participates in (-1: no limit)
			s = NativeMethods.SCIPsetIntParam(model, "constraints/nonlinear/maxprerounds", 0);

			// maximal number of presolving rounds the constraint handler participates in (-1: no limit)
			s = NativeMethods.SCIPsetIntParam(model, "constraints/pseudoboolean/maxprerounds", 0);

			// maximal number of presolving rounds the constraint handler participates in (-1: no limit)
			s = NativeMethods.SCIPsetIntParam(model, "constraints/superindicator/maxprerounds", 0);

			// maximal number of presolving rounds the constraint handler participates in (-1: no limit)
			s = NativeMethods.SCIPsetIntParam(model, "constraints/indicator/maxprerounds", 0);

			// maximal number of presolving rounds the constraint handler participates in (-1: no limit)
			s = NativeMethods.SCIPsetIntParam(model, "constraints/components/maxprerounds", 0);

			// maximal number of restarts (-1: unlimited)
			s = NativeMethods.SCIPsetIntParam(model, "presolving/maxrestarts", 0);

			// maximal number of presolving rounds (-1: unlimited, 0: off)
			s = NativeMethods.SCIPsetIntParam(model, "presolving/maxrounds", 0);

			// maximal number of propagation rounds per node (-1: no limit)
			s = NativeMethods.SCIPsetIntParam(model, "propagating/maxrounds", 0);

			// maximal number of propagation rounds in the root node (-1: no limit)
			s = NativeMethods.SCIPsetIntParam(model, "propagating/maxroundsroot", 0);
		}

		// The return code of the solve is not checked. The outcome is read from the status
		// instead.
		s = NativeMethods.SCIPsolve(model);

		// Fix status
		solvestat = NativeMethods.SCIPgetStatus(model);
		// A time, gap or solution limit that ends with no stored solution is reported as
		// infeasible, so callers never read values from a solve that found nothing.
		if (((solvestat == SCIP_STATUS.SCIP_STATUS_TIMELIMIT) ||
			(solvestat == SCIP_STATUS.SCIP_STATUS_GAPLIMIT) ||
			(solvestat == SCIP_STATUS.SCIP_STATUS_SOLLIMIT)) && (NativeMethods.SCIPgetNSols(model) <= 0))
			solvestat = SCIP_STATUS.SCIP_STATUS_INFEASIBLE;

		// Try and detect infeasible by denominator being too small
		if ((_objectiveDenominatorVariable != null) && (solvestat == SCIP_STATUS.SCIP_STATUS_OPTIMAL ||
			solvestat == SCIP_STATUS.SCIP_STATUS_TIMELIMIT ||
			solvestat == SCIP_STATUS.SCIP_STATUS_GAPLIMIT ||
			solvestat == SCIP_STATUS.SCIP_STATUS_SOLLIMIT))
		{
			// With an objective denominator, a denominator value below 1e-20 means the ratio
			// cannot be formed, so an otherwise successful status is downgraded to infeasible.
			double d = solution.VariableValue(_objectiveDenominatorVariable);
			if (d < 1e-20)
				solvestat = SCIP_STATUS.SCIP_STATUS_INFEASIBLE;
		}

		// After a solve the model holds a transformed problem. Clearing this flag makes the next
		// model change call SCIPfreeReoptSolve first.
		_freedReoptSolve = false;
		_solved = true;
		return solution;
	}

	/// <summary>
	/// Free transformed problem
	/// </summary>
	/// <returns></returns>
	internal SCIP_RETCODE SCIPfreeReoptSolve()
	{
		SCIP_RETCODE retcode = SCIP_RETCODE.SCIP_OKAY;
		// This runs at most once per solve. The flag is set before the native calls, so a failing
		// call is not retried on the next change.
		if (!_freedReoptSolve)
		{
			_freedReoptSolve = true;
			// The transformed problem is freed first, then reoptimisation is disabled, and then
			// its data is freed. Every step runs, and only the last failing return code is
			// reported.
			SCIP_RETCODE retcode2 = NativeMethods.SCIPfreeTransform(model);
			if (retcode2 != SCIP_RETCODE.SCIP_OKAY)
				retcode = retcode2;
			retcode2 = NativeMethods.SCIPenableReoptimization(model, 0);
			if (retcode2 != SCIP_RETCODE.SCIP_OKAY)
				retcode = retcode2;
			retcode2 = NativeMethods.SCIPfreeReoptSolve(model);
			if (retcode2 != SCIP_RETCODE.SCIP_OKAY)
				retcode = retcode2;
		}
		return retcode;
	}

	/// <summary>
	/// Sets the minimum and maximum bounds on an individual variable. Note the minimum and maximum can
	/// be null in which case the variable is free (either up or down).
	/// </summary>
	/// <param name="solverVariable">The SolverVariable to be changed</param>
	/// <param name="minimum">The minimum value for the variable - or null if there is no lower bound</param>
	/// <param name="maximum">The maximum value for the variable - or null if there is no upper bound</param>
	public void SetVariableBound(SolverVariable solverVariable, double? minimum, double? maximum)
	{
		SetVariablesBound(new List<SolverVariableBound>() { new SolverVariableBound(solverVariable, minimum, maximum) });
	}

	/// <summary>
	/// Sets the minimum and maximum bounds on a list of variables. Note the minimum and maximum can
	/// be null in which case the variable is free (either up or down).
	/// </summary>
	/// <param name="variableBounds">The list of variable bounds</param>
	public void SetVariablesBound(List<SolverVariableBound> variableBounds)
	{
		CheckHasModel();
		// A temporary matrix is used only to apply each bound through its SetVariableBound.
		SolverMatrix_scip solverMatrix_scip = new SolverMatrix_scip(this);
		variableBounds.ForEach(x => solverMatrix_scip.SetVariableBound(x.SolverVariable, x.Minimum, x.Maximum));
	}

	/// <summary>
	/// Sets the minimum and maximum values of a constraint. For '=' constraints set both values the same.
	/// Note the minimum and maximum can be null in which case the constraint is free (either up or down).
	/// </summary>
	/// <param name="solverConstraint">The SolverConstraint to be changed</param>
	/// <param name="minimum">The minimum value for the constraint</param>
	/// <param name="maximum">The maximum value for the constraint</param>
	public void SetConstraintRange(SolverConstraint solverConstraint, double? minimum, double? maximum)
	{
		CheckHasModel();
		// Ranges are locked while an objective denominator exists.
		if (_objectiveDenominatorVariable != null)
			throw new Exception("SetConstraintRange: Cannot change constraint ranges when there is an objective denominator");

		// Find cons
		SolverConstraint_scip scons = solverConstraints.OfType<SolverConstraint_scip>().FirstOrDefault(x => x.Row == solverConstraint.Row);
		if (scons != null)
		{
			// Only linear constraints have ranges that can be changed here.
			if (scons.NonLinear)
				throw new Exception("SetConstraintRange: Cannot change constraint ranges of a non-linear constraint");

			SCIP_RETCODE retcode = SCIPfreeReoptSolve();
			double scale = scons.ScaleFactor;
			// A null bound stays null after multiplying, and '??' then turns it into SCIP's
			// infinity. For example, a minimum of 5 with scale 2 gives a left side of 10, and a
			// null minimum gives minus infinity.
			retcode = NativeMethods.SCIPchgLhsLinear(model, scons.Cons, minimum * scale ?? -infinite);
			if (retcode != SCIP_RETCODE.SCIP_OKAY)
				throw new Exception($"Solver_scip.SetConstraintRange: scip.SCIPchgLhsLinear failed ({retcode})");
			retcode = NativeMethods.SCIPchgRhsLinear(model, scons.Cons, maximum * scale ?? infinite);
			if (retcode != SCIP_RETCODE.SCIP_OKAY)
				throw new Exception($"Solver_scip.SetConstraintRange: scip.SCIPchgRhsLinear failed ({retcode})");
		}
		else
			throw new Exception("SetConstraintRange: Cannot find constraint");
	}

	/// <summary>
	/// Sets the objective value of a single variable.
	/// </summary>
	/// <param name="solverVariable">The solverVariable to be changed</param>
	/// <param name="objective">The value of the coefficient of the solverVariable in the objective.</param>
	public void SetObjective(SolverVariable solverVariable, double objective)
	{
		CheckHasModel();
		// Per-variable objective changes are refused while an objective denominator exists,
		// because the objective is then expressed through it.
		if (_objectiveDenominatorVariable != null)
			throw new Exception("SetObjective: Cannot change bound when there is an objective denominator");

		nint var = Variables[solverVariable];
		// If no objective scale exists yet, 1 is used, so coefficients set this way are stored
		// unscaled. The value is kept for later calls.
		if (_scaleObjectiveNumerator == 0)
			_scaleObjectiveNumerator = 1;
		SCIP_RETCODE retcode = SCIPfreeReoptSolve();
		retcode = NativeMethods.SCIPchgVarObj(model, var, objective * _scaleObjectiveNumerator);
		if (!(retcode == SCIP_RETCODE.SCIP_OKAY))
			throw new Exception($"Solver_scip.SetObjective: scip.SCIPchgVarObj failed ({retcode})");
	}

	/// <summary>
	/// Create folder for log file
	/// </summary>
	/// <param name="fileName">The filename</param>
	private void CreateLogFolder(string fileName)
	{
		string path = "";
		try
		{
			// A bare file name gives an empty directory, so no folder is created. Other errors
			// are wrapped here.
			path = Path.GetDirectoryName(fileName);
			Debug.Assert(path != null, "path != null for filename:" + fileName);
			if (!string.IsNullOrEmpty(path))
				Directory.CreateDirectory(path);
		}
		catch (Exception e)
		{
			throw new Exception("Solver_scip.CreateLogFolder: Unable to create logging folder (" + path + ")", e);
		}
	}
	/// <summary>
	/// Write the MPS file containing the linear program based on the MPS filename setting
	/// </summary>
	public void LogMPS()
	{
		CheckHasModel();
		string name = _solverSettings.MPSFilename;
		if (!string.IsNullOrWhiteSpace(name))
		{
			// File-writing errors, including a folder that cannot be created, are swallowed so
			// that logging never stops the caller.
			try
			{
				CreateLogFolder(name);
				SCIP_RETCODE retcode = NativeMethods.SCIPwriteOrigProblem(model, name, null, 0);
				// A transformed problem exists only after a solve and before the next model
				// change, so it is written only in that window.
				if (retcode == SCIP_RETCODE.SCIP_OKAY && _solved && !_freedReoptSolve)
				{
					// "Transformed" is inserted before the extension. For example, "model.mps"
					// becomes "modelTransformed.mps". A name without a dot gets no transformed
					// file.
					int i = name.LastIndexOf('.');
					if (i >= 0)
					{
						retcode = NativeMethods.SCIPwriteTransProblem(model, name.Substring(0, i) + "Transformed" + name.Substring(i), null, 0);
					}
				}
			}
			catch
			{
				// Do nothing
			}
		}
	}

	/// <summary>
	/// Write the LP file containing the linear program based on the LP filename setting
	/// </summary>
	public void Loglp()
	{
		CheckHasModel();
		string name = _solverSettings.LpFilename;
		if (!string.IsNullOrWhiteSpace(name))
		{
			try
			{
				CreateLogFolder(name);
				SCIP_RETCODE retcode = NativeMethods.SCIPwriteOrigProblem(model, name, null, 0);
				if (retcode == SCIP_RETCODE.SCIP_OKAY && _solved && !_freedReoptSolve)
				{
					int i = name.LastIndexOf('.');
					if (i >= 0)
					{
						retcode = NativeMethods.SCIPwriteTransProblem(model, name.Substring(0, i) + "Transformed" + name.Substring(i), null, 0);
					}
				}
			}
			catch
			{
				// Do nothing
			}
		}
	}

	/// <summary>
	/// Returns a string of this class instance
	/// </summary>
	/// <returns>A string representation of this instance</returns>
	public override string ToString()
	{
		if (!HasModel())
			return "Model not yet created";
		else
		if (!solvestat.HasValue)
			return "Not yet solved";
		else
			return string.Format("Solved ({0})", solvestat.ToString());
	}
}
