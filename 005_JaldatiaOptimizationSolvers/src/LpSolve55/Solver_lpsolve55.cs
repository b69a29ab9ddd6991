/*
 * Wraps an lp_solve model held through a native handle. CreateModel allocates the model; the
 * setup, solve and logging methods call CheckHasModel and throw until then; ClearModel, run by
 * Dispose and by the finalizer, frees it. Variables maps each variable to its one-based lp_solve
 * column, and the matrix objects built by CreateMatrix and SetVariablesBound receive this
 * instance. After Solve, solvestat holds the status that ToString reports, and a ratio objective
 * whose denominator ends near zero is reported as infeasible.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using lpsolve;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace Bestmix.Optimization.Solvers.LpSolve55
{
	public class Solver_lpsolve55 : ISolver, IDisposable
	{
		#region Properties
		internal IntPtr model {get; private set;}
		internal int NColumns {get; set;}
		internal int NRows {get; set;}
		internal lpsolve_return? solvestat {get; private set;}
			
		/// <summary>
		/// The value lp_solve treats as infinity for this model, read once in CreateModel.
		/// </summary>
		internal double infinite;
		#endregion
		
		#region Variables and Constraints
		internal Dictionary<SolverVariable, int> Variables {get; private set;}
		
		/// <summary>
		/// Nonzero when the objective is a ratio. It then blocks objective and range changes and
		/// enables the near-zero check in Solve.
		/// </summary>
		internal int ObjectiveDenominatorVariableColumn = 0;
		internal SolverVariable _objectiveDenominatorVariable = null;
		internal double _scaleObjectiveDenominator = 0;
		internal Dictionary<int, SolverConstraint_lpsolve55> _variableBoundConstraint = null;
		
		internal List<SolverConstraint_lpsolve55> solverConstraints;
		#endregion
		#region Model
		private SolverSettings _solverSettings;
		
		public void CreateModel()
		{
			CreateModel(null);
		}
		public void CreateModel(SolverSettings solverSettings)
		{
			CreateModel(0, solverSettings);
		}
		/// <summary>
		/// Frees any previous native model, then starts from an empty 0 x 0 model. A null settings
		/// object is replaced by defaults, so the log methods can read file names from it.
		/// </summary>
		private void CreateModel(int version, SolverSettings solverSettings)
		{
			_solverSettings = solverSettings ?? new SolverSettings();
			ClearModel();
			model = NativeMethods.make_lp(0, 0);
			if (model == IntPtr.Zero)
				throw new Exception("Solver_lpsolve55.CreateModel: make_lp failed!!!");
			Variables = new Dictionary<SolverVariable, int>();
			NColumns = 0;
			NRows = 0;
			solvestat = null;
			
			infinite = NativeMethods.get_infinite(model);
			NativeMethods.set_verbose(model, 2);
			solverConstraints = new();
		}
		
		public int SetParameters(string parameters)
		{
			int error = 0;
			if (!string.IsNullOrWhiteSpace(parameters))
			{
				// Turns free text into the ini layout read_params reads: leading spaces are
				// removed, commas and semicolons become line breaks, and a {%...%} wrapper is
				// stripped. Example: ' a=1; b=2' becomes 'a=1' and 'b=2' on separate lines under
				// [Default].
				parameters = Regex.Replace(parameters, "^ *", "");
				parameters = Regex.Replace(parameters, " *, *", "\r\n");
				parameters = Regex.Replace(parameters, " *; *", "\r\n");
				parameters = Regex.Replace(parameters, "{%(.*)%}", "$1");
				var fn = System.IO.Path.GetTempPath() + System.Guid.NewGuid().ToString() + ".par";
				System.IO.File.WriteAllText(fn, "[Default]\r\n" + parameters);
				// The result of read_params is returned unchanged. The temporary file is deleted
				// afterwards, and a failed delete is ignored.
				error = NativeMethods.read_params(model, fn, "");
				try
				{
					System.IO.File.Delete(fn);
				}
				catch {}
			}
			return error;
		}
		public string GetVersionInfo()
		{
			var major = 0;
			var minor = 0;
			var release = 0;
			var build = 0;
			NativeMethods.lp_solve_version(ref major, ref minor, ref release, ref build);
			return $"Lpsolve {major}.{minor}.{release}.{build}";
		}
		
		#region Solutions
		
		public int SetSolutions(int poolSearchMode, int count)
		{
			// Only pool search mode 0 is accepted, and even then the method returns -1.
			if (poolSearchMode != 0)
				throw new Exception("Solver_lpsolve55: SetSolutions not supported for a poolSearchMode different from 0");

			return -1;
		}
		public void SetMIPGap(double value)
		{
			// The 0 argument makes lp_solve treat the gap as relative rather than absolute.
			NativeMethods.set_mip_gap(model, 0, value);
		}
		
		public int SetVariablesDifferentSolutions(List<SolverVariable> variables)
		{
			return -1;
		}
		#endregion
		
		public ISolverMatrix CreateMatrix()
		{
			return new SolverMatrix_lpsolve55(this);
		}
		
		public void ClearModel()
		{
			// Zeroing the handle after delete_lp means later calls, such as the finalizer running
			// after Dispose, skip the native delete.
			if (HasModel())
			{
				NativeMethods.delete_lp(model);
				model = IntPtr.Zero;
			}
			Variables = null;
			solverConstraints = null;
			_variableBoundConstraint = null;
			_objectiveDenominatorVariable = null;
			ObjectiveDenominatorVariableColumn = 0;
			solvestat = null;
		}
		~Solver_lpsolve55()
		{
			ClearModel();
		}
		public void Dispose()
		{
			ClearModel();
		}
		public bool HasModel()
		{
			return model != IntPtr.Zero;
		}
		public bool HasNewPercentage()
		{
			return true;
		}
		internal void CheckHasModel()
		{
			if (!HasModel())
				throw new Exception("Solver_lpsolve55.CheckHasModel: CreateModel must be called first");
		}
		#endregion
		
		#region Setup and Solve
		
		#region Objective
		public void SetObjective(string name, ObjectiveKind objectiveKind, SolverTerm objective)
		{
			CheckHasModel();
			// Slot 0 is unused, and index c holds the coefficient of one-based column c. Repeated
			// variables are summed, and a variable missing from Variables throws.
			var terms = new double[1 + NColumns];
			for (; objective != null; objective = objective.Next())
			{
				if (objective.Variable != null)
				{
					var coefficient = objective.Coefficient;
					if (coefficient != 0)
						terms[Variables[objective.Variable]] += coefficient;
				}
			}
			if (NativeMethods.set_obj_fn(model, terms) == 0)
				throw new Exception("Solver_lpsolve55.SetObjective: lpsolve55.set_obj_fn failed");
			
			// Any kind other than Minimize maximizes.
			if (objectiveKind == ObjectiveKind.Minimize)
				NativeMethods.set_minim(model);
			else
				NativeMethods.set_maxim(model);
		}
		
		public bool SolveGOP { get; set;}
		
		public void SetRowFunction(TypeRowFunction rowFunction, params int[] rows)
		{
			throw new NotSupportedException("SetRowFunction not supported by lp_solve");
		}
		
		#endregion Objective
		
		public void CommitMatrix(ISolverMatrix solverMatrix)
		{
		}
		
		public SolverSolution Solve(SolverOptions solverOptions)
		{
			CheckHasModel();
			var solverSolution = new SolverSolution_lpsolve55(this);
			// TimeLimit is in milliseconds and -1 means no limit. Integer division truncates, so
			// 2500 becomes a 2-second timeout and values below 1000 become 0.
			if (solverOptions.TimeLimit != -1)
				NativeMethods.set_timeout(model, solverOptions.TimeLimit / 1000);
			if (SolveGOP) // Global
				throw new Exception ($"Solver_lpsolve55.Solve: No global NLP solver");
			solvestat = NativeMethods.solve(model);
			// For a ratio objective, an OPTIMAL, PRESOLVED or SUBOPTIMAL status with a denominator
			// value below 1E-20 is replaced by INFEASIBLE.
			if (ObjectiveDenominatorVariableColumn != 0 && (solvestat == lpsolve_return.OPTIMAL || solvestat == lpsolve_return.PRESOLVED || solvestat == lpsolve_return.SUBOPTIMAL))
			{
				double denominatorValue = solverSolution.VariableValue(_objectiveDenominatorVariable);
				if (denominatorValue < 1E-20)
					solvestat = lpsolve_return.INFEASIBLE;
			}
			return solverSolution;
		}

	#region SolverConstraint
	
		public void SetVariableBound(SolverVariable solverVariable, double? minimum, double? maximum)
		{
			SetVariablesBound(new List<SolverVariableBound>(){new SolverVariableBound(solverVariable, minimum, maximum)});
		}
		public void SetVariablesBound(List<SolverVariableBound> variableBounds)
		{
			CheckHasModel();
			// Each call builds a new matrix over this solver, which applies the bounds one at a
			// time.
			var solverMatrix = new SolverMatrix_lpsolve55(this);
			variableBounds.ForEach(x => solverMatrix.SetVariableBound(x.SolverVariable, x.Minimum, x.Maximum));
		}
		
		public void SetConstraintRange(SolverConstraint solverConstraint, double? minimum, double? maximum)
		{
			CheckHasModel();
			if (_objectiveDenominatorVariable != null)
				throw new Exception("SetConstraintRange: Cannot change constraint ranges when there is an objective denominator");
			int row = solverConstraint.Row;
			
			// Row types: no bounds gives FR, only a maximum gives LE with that rhs, equal bounds
			// give EQ, and otherwise GE with the minimum as rhs. Example: 2..5 gives GE with rhs
			// 2, followed by a range of 3.
			var constraintType =
				minimum == null
				? maximum == null ? lpsolve_constr_types.FR : lpsolve_constr_types.LE
				: maximum == minimum ? lpsolve_constr_types.EQ : lpsolve_constr_types.GE;
      
			if (NativeMethods.set_constr_type(model, row, constraintType) == 0)
					throw new Exception("Solver_lpsolve55.SetConstraintRange: lpsolve55.set_constr_type failed");
			if (constraintType != lpsolve_constr_types.FR)
			{
				if (NativeMethods.set_rh(model, row, minimum ?? maximum.GetValueOrDefault()) == 0) // EQ or LE or GE (equal to minimum if exists)
					throw new Exception("Solver_lpsolve55.SetConstraintRange: lpsolve55.set_rh failed");
				if (constraintType != lpsolve_constr_types.EQ && minimum.HasValue && maximum.HasValue) // GE or LE and the second value exists
				{
					if (NativeMethods.set_rh_range(model, row, maximum.Value - minimum.Value) == 0)
						throw new Exception("Solver_lpsolve55.SetConstraintRange: lpsolve55.set_rh_range failed");
				}
			}
		}
		
		public Dictionary<SolverVariable, double> GetConstraintRow(SolverConstraint solverConstraint)
		{
			CheckHasModel();
			var constraints = new Dictionary<SolverVariable, double>();
			
			int columns = NativeMethods.get_Ncolumns(model);
			double[] row = new double[columns];
			int[] colno = new int[columns];
			// get_rowex fills values and column numbers for the nonzeros only and returns their
			// count, so arrays sized to the column count are enough.
			int nonzeroColumns = NativeMethods.get_rowex(model, solverConstraint.Row, row, colno);

			// Inverts Variables so each returned column maps back to its variable. A column with
			// no entry in Variables makes the indexer throw.
			Dictionary<int, SolverVariable> columnsVariables = Variables.ToDictionary(x => x.Value, x => x.Key);

			for (int i = 0; i < nonzeroColumns; i++)
				constraints.Add(columnsVariables[colno[i]], row[i]);

			return constraints;
		}
		
		public void SetConstraintValue(SolverConstraint solverConstraint, SolverVariable solverVariable, double value)
		{
			// Writes one coefficient in place, at the constraint's row and the variable's column.
			lpsolve.NativeMethods.set_mat(
				model,
				solverConstraint.Row,
				Variables[solverVariable],
				value);
		}
		#endregion SolverConstraint
		
		#region SolverVariable
		public void SetObjective(SolverVariable solverVariable, double objective)
		{
			CheckHasModel();
			if (ObjectiveDenominatorVariableColumn != 0)
				throw new Exception("SetObjective: Cannot change bound when there is an objective denominator");
			int col = Variables[solverVariable];
			if (NativeMethods.set_obj(model, col, objective) == 0)
				throw new Exception("Solver_lpsolve55.SetObjective: lpsolve55.set_obj failed");
		}
		
		#endregion SolverVariable
		
		#endregion Setup and Solve
		
		#region Log information
		
		/// <summary>
		/// Creates the parent folder of a log file name and rethrows failures with that folder in
		/// the message. LogMPS and Loglp discard any exception it raises.
		/// </summary>
		private void CreateLogFolder(string fileName)
		{
			var f = "";
			try {
				f = System.IO.Path.GetDirectoryName(fileName);
				Debug.Assert(f != null, "path != null for filename:" + fileName);
				if (!string.IsNullOrEmpty(f))
					System.IO.Directory.CreateDirectory(f);
			}
			catch (Exception ex)
			{
				throw new Exception("Solver_lpsolve55.CreateLogFolder: Unable to create logging folder (" + f + ")", ex);
			}
		}
		public void LogMPS()
		{
			CheckHasModel();
			// Nothing is written when no MPS file name is configured.
			var name = _solverSettings.MPSFilename;
			if (!string.IsNullOrWhiteSpace(name))
			{
				try {
                	CreateLogFolder(name);
					NativeMethods.write_mps(model, name);
				} catch {}
			}
		}
		public void Loglp()
		{
			CheckHasModel();
			var name = _solverSettings.LpFilename;
			if (!string.IsNullOrWhiteSpace(name))
			{
				try {
                	CreateLogFolder(name);
					lpsolve.NativeMethods.write_lp(model, name);
				} catch {}
			}
		}
		#endregion
		
		public override string ToString()
		{
			if (!HasModel())
				return "Model not yet created";				
			// Reports, in order of checking, that no model exists, that none has been solved, or
			// the last solve status.
			if (!solvestat.HasValue)
				return "Not yet solved";
			return $"Solved ({solvestat.ToString()})";
		}
	}
}
