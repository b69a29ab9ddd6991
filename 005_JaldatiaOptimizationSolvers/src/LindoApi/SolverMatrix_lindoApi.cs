/*
 * Builds a linear model as row-major sparse lists. Each added constraint appends its start offset
 * to aiArows, its right-hand side, type letter and name, and then its coefficients with zero-based
 * column indices. Variables get one-based columns in Variables, while the per-column lists are
 * zero-based. A ranged constraint becomes an equality row plus a bounded slack column. After
 * SetObjectiveDenominator, later rows and continuous bounds are rewritten against a denominator
 * column, and rows added before it stay untransformed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Bestmix.Optimization.Solvers.LindoApi
{
	internal class SolverMatrix_lindoApi : ISolverMatrix
	{		
		private readonly string _caller;
		/// <summary>
		/// Running count of linear nonzeros. It always equals the next free index in adAcoef and
		/// aiAcols, so each row stores it in aiArows as its start offset.
		/// </summary>
		internal int NZ;
		internal StringBuilder szConTypes;
		internal StringBuilder szVarTypes;
		internal List<double> adB;
		internal List<bool> scaleDownRows;
		internal List<int> aiArows;
		/// <summary>
		/// One entry per row: the zero-based slack column of a ranged row, or -1. A transformed
		/// range adds a second -1 for its extra row.
		/// </summary>
		internal List<int> alSlackCol;
		internal List<double> adAcoef;
		internal List<int> aiAcols;
		internal List<string> variableNames;
		internal List<string> constraintNames;
		internal List<double> dC;
		internal List<double> dL;
		internal List<double> dU;
		/// <summary>
		/// The quadratic lists stay null until the first product term appears. From then on,
		/// aiQCArows holds, for each row, the index in adQCAcoef where that row's terms start.
		/// </summary>
		internal List<int> aiQCArows;
		internal List<double> adQCAcoef;
		internal List<int> aiQCAcols1;
		internal List<int> aiQCAcols2;
		internal int NSC;
		internal List<int> lSC;
		internal List<double> dLSC;
		internal List<double> dUSC;
		internal int NZQC;

		private double LS_INFINITY {	get; }
		internal bool mip {get; set;}
		public Dictionary<SolverVariable, int> Variables {	get; private set;}
		private Dictionary<SolverVariable, int> _variables { get; }
		internal int NColumnsLocal = 0;
		internal int NRowsLocal = 0;
		internal List<SolverConstraint_lindoApi> solverConstraints = null;
		/// <summary>
		/// One-based column of the denominator variable. A value of 0 means there is no ratio
		/// objective; any other value makes later rows and continuous bounds be rewritten against
		/// this column.
		/// </summary>
		internal int objectiveDenominatorVariableColumn = 0;
		internal SolverVariable objectiveDenominatorVariable = null;
		internal double scaleDenominator = 0;
		internal Dictionary<int, SolverConstraint_lindoApi> _variableBoundConstraint = null;

		public SolverMatrix_lindoApi(Solver_lindoApi solver_lindo)
		{
			LS_INFINITY = solver_lindo.LS_INFINITY;
			_caller = solver_lindo.Caller;
			_variables = solver_lindo.Variables;
			Initialize();
		}
		
		public void Initialize()
		{
			mip = false;
			NZ = 0;
			NColumnsLocal = 0;
			NRowsLocal = 0;
			szConTypes = new StringBuilder();
			szVarTypes = new StringBuilder();
			adB = new List<double>();
			scaleDownRows = new List<bool>();
			aiArows = new List<int>();
			alSlackCol = new List<int>();
			constraintNames = new List<string>();
			adAcoef = new List<double>();
			aiAcols = new List<int>();
			dC = new List<double>();
			dL = new List<double>();
			dU = new List<double>();
			variableNames = new List<string>();
			NZQC = 0;
			aiQCArows = null;
			adQCAcoef = null;
			aiQCAcols1 = null;
			aiQCAcols2 = null;
			InitSemiContData();
			Variables = new Dictionary<SolverVariable, int>();
			solverConstraints = new List<SolverConstraint_lindoApi>();
		}

		private void InitSemiContData()
		{
			if (NSC != 0 || lSC == null || dLSC == null || dUSC == null)
			{
				NSC = 0;
				lSC = new List<int>();
				dLSC = new List<double>();
				dUSC = new List<double>(); 
			}
		}
		
		private void AddVariable(SolverVariable solverVariable, string name, double? minimum, double? maximum, bool integer, bool semiContinuous)
		{
			NColumnsLocal++;
			if (objectiveDenominatorVariableColumn != 0 && !solverVariable.Integer && !solverVariable.SemiContinuous)
			{
				AddVariableAsConstraint(NColumnsLocal, solverVariable, name, minimum, maximum, integer, semiContinuous);
				// With a denominator, a continuous variable's real bounds live in a '_bound' row,
				// and the column keeps only its sign. Example: x in [-5, 10] gives rows x + 5t >=
				// 0 and x - 10t <= 0, and column bounds -LS_INFINITY to LS_INFINITY.
				minimum = minimum < 0 ? -LS_INFINITY : null;
				maximum = null;
			}
			// Semi-continuous bounds move to dLSC and dUSC, where a missing maximum means
			// LS_INFINITY. The column itself is left at 0 to LS_INFINITY.
			if (semiContinuous) {
				NSC ++;
				lSC.Add(NColumnsLocal -1);
				dLSC.Add(minimum.GetValueOrDefault());
				dUSC.Add(maximum ?? LS_INFINITY);
				minimum = maximum = null;
			}
			dL.Add(minimum.GetValueOrDefault());
			dU.Add(maximum ?? LS_INFINITY);
			dC.Add(0);
			szVarTypes.Append(integer ? "I" : "C");
			name = name.ToAnsi();
			variableNames.Add(name);
			mip |= integer | semiContinuous;
		}
		
		/// <summary>
		/// A minimum of 0 and an infinite maximum are the column defaults, so they are dropped. If
		/// nothing is left, no row is added; for example, [0, +inf) produces no '_bound' row.
		/// </summary>
		private void AddVariableAsConstraint(int column, SolverVariable solverVariable, string name, double? minimum, double? maximum, bool integer, bool semiContinuous)
		{
			if (minimum == 0)
				minimum = null;
			if (maximum == LS_INFINITY || maximum == double.PositiveInfinity)
				maximum = null;
			if (minimum != null || maximum != null)
			{
				string cname = name + "_bound";
				var solverConstraint = (SolverConstraint_lindoApi)AddConstraint(cname, ((minimum ?? -LS_INFINITY) <= solverVariable <= (maximum ?? LS_INFINITY)));
				SetVariableBoundConstraint(column, solverConstraint);
			}
		}
		
		private void SetVariableBoundConstraint(int column, SolverConstraint_lindoApi row)
		{
			if (_variableBoundConstraint == null)
				_variableBoundConstraint = new Dictionary<int, SolverConstraint_lindoApi>();
			_variableBoundConstraint[column] = row;
		}
		
		public void AddVariable(SolverVariable solverVariable)
		{
			// The column is recorded before the private overload increments NColumnsLocal, so it
			// equals the new one-based column. Dictionary.Add throws if the same variable is added
			// twice.
			Variables.Add(solverVariable, NColumnsLocal + 1);
			AddVariable(solverVariable, solverVariable.Name, solverVariable.Minimum, solverVariable.Maximum, solverVariable.Integer, solverVariable.SemiContinuous);
		}

		public void AddVariables(IEnumerable<SolverVariable> solverVariables)
		{
			foreach (SolverVariable solverVariable in solverVariables)
				AddVariable(solverVariable);
		}
		
		public void SetVariableBound(SolverVariable solverVariable, double? minimum, double? maximum)
		{
			if (objectiveDenominatorVariableColumn != 0)
				throw new Exception("SetVariableBound: Cannot change bound when there is an objective denominator");
			int column = Variables[solverVariable];
			dL[column - 1] = minimum.GetValueOrDefault();
			dU[column - 1] = maximum ?? LS_INFINITY;
			solverVariable.SetBound(minimum, maximum);
		}
		
		private void AddCoefficient(int column, double value)
		{
			NZ++;
			adAcoef.Add(value);
			aiAcols.Add(column - 1);
		}
		private void AddCoefficient2(int column1, int column2, double value)
		{
			NZQC++;
			if (adQCAcoef == null)
			{
				adQCAcoef = new List<double>();
				aiQCAcols1 = new List<int>();
				aiQCAcols2 = new List<int>();
				aiQCArows = new List<int>();
				// Back-fills a start offset of 0 for each earlier row, since those rows had no
				// quadratic terms. The current row is already in aiArows and gets its own entry at
				// the end of the private AddConstraint.
				for (int i = aiArows.Count - 1; i > 0; i--)
					aiQCArows.Add(0);
			}
			adQCAcoef.Add(value);
			aiQCAcols1.Add(column1 - 1);
			aiQCAcols2.Add(column2 - 1);
		}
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
            // Bounds at or beyond LS_INFINITY in magnitude count as absent, so -inf <= expr <= 5
            // becomes a plain 'L' row.
            var termGE = solverTerm.GE;
			if (termGE != null && termGE.Coefficient <= -LS_INFINITY)
				termGE = null;
            var termLE = solverTerm.LE;
			if (termLE != null && termLE.Coefficient >= LS_INFINITY)
				termLE = null;
			var solverConstraint = new SolverConstraint_lindoApi() {SlackColumn = -1};
			bool single = 
				!(transformForObjectiveDenominator && objectiveDenominatorVariableColumn != 0)
				&& termGE != null && termLE != null
				&& termLE.Coefficient != termGE.Coefficient;
			name = name.ToAnsi();
			AddConstraint(
				single || (transformForObjectiveDenominator && objectiveDenominatorVariableColumn != 0) ? 0 : termGE != null ? termGE.Coefficient : termLE.Coefficient,
				single ? "E" : termGE != null && termLE != null && termGE.Coefficient == termLE.Coefficient ? "E" : termGE != null ? "G" : "L",
				name,
				solverTerm,
				transformForObjectiveDenominator,
				transformForObjectiveDenominator ? ((termGE?.Coefficient ?? termLE?.Coefficient) ?? 0) : 0,
				scaleDown);
			solverConstraint.Row = NRowsLocal;
			int slackCol = -1;
			// Example: 2 <= x + y <= 5 gives the row x + y - s = 0, with slack s bounded to [2,
			// 5]. SlackColumn is the zero-based index of s, and s is not entered in Variables.
			if (single)
			{
				slackCol = solverConstraint.SlackColumn = NColumnsLocal;
				AddVariable(null, name, termGE.Coefficient, termLE.Coefficient, false, false);
				AddCoefficient(NColumnsLocal, -1);
			}
			alSlackCol.Add(slackCol);
			// A transformed range needs two rows: a G row built from the lower bound and this '_2'
			// L row built from the upper bound. Example: 2 <= x + y <= 5 gives x + y - 2t >= 0 and
			// x + y - 5t <= 0.
			if (transformForObjectiveDenominator && objectiveDenominatorVariableColumn != 0 && termGE != null && termLE != null && termLE.Coefficient != termGE.Coefficient)
			{
				AddConstraint(
					0,
					"L",
					name + "_2",
					solverTerm,
					transformForObjectiveDenominator,
					transformForObjectiveDenominator ? termLE.Coefficient : 0,
					scaleDown);
				solverConstraint.Row2 = NRowsLocal;
				alSlackCol.Add(-1);
			}
			solverConstraints.Add(solverConstraint);
			return solverConstraint;
		}

		/// <summary>
		/// A variable unknown to this matrix is taken from the solver's map and returned negated,
		/// so AddCoefficient stores it as -column - 1.
		/// </summary>
		private int GetColumn(SolverVariable solverVariable)
		{
			int column;
			if (!Variables.TryGetValue(solverVariable, out column))
				column = -_variables[solverVariable];
			return column;
		}
		
		private void AddConstraint(double rhs, string conType, string name, SolverTerm solverTerm, bool transformForObjectiveDenominator, double objectiveDenominatorVariableCoefficient, bool scaleDown)
		{
			int scol = NZQC;
			NRowsLocal++;
			aiArows.Add(NZ);
			adB.Add(rhs);
			scaleDownRows.Add(scaleDown);
			szConTypes.Append(conType);
			constraintNames.Add(name);

			Dictionary<int, int> temp = new Dictionary<int, int>();
			while (solverTerm != null)
			{
				if (solverTerm.Variable != null)
				{
					var coefficient = solverTerm.Coefficient;
					if (coefficient != 0)
					{
						if (transformForObjectiveDenominator && objectiveDenominatorVariableColumn != 0)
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
						if (solverTerm.Variable2 == null)
						{
							int index;
							int minterm2 = GetColumn(solverTerm.Variable);
							// Repeated linear terms are merged by column: x + 2x stores one entry
							// of 3, at the index remembered in temp.
							if (!temp.TryGetValue(minterm2, out index))
							{
								temp.Add(minterm2, NZ);
								AddCoefficient(minterm2, coefficient);
							}
							else
							{
								adAcoef[index] += coefficient;
							}
						}
						else
						{
							int column1 = GetColumn(solverTerm.Variable);
							int column2 = GetColumn(solverTerm.Variable2);
							AddCoefficient2(column1, column2, coefficient);
						}
					}
				}
				solverTerm = solverTerm.Next();
			}
			if (aiQCArows != null)
				aiQCArows.Add(scol);
			foreach (var item in temp.Values)
			{
				// Merged coefficients smaller in magnitude than SolverSettings.Small_matrix_value
				// are set to 0 but keep their slot, so NZ and the row offsets stay aligned.
				if (adAcoef[item] != 0 && Math.Abs(adAcoef[item]) < SolverSettings.Small_matrix_value)
					adAcoef[item] = 0;
			}
			// Every row added while a denominator exists gets a denominator entry, even an
			// untransformed row, whose coefficient is then 0. This entry is not merged with other
			// terms on the same column.
			if (objectiveDenominatorVariableColumn != 0)
				AddCoefficient(objectiveDenominatorVariableColumn, -objectiveDenominatorVariableCoefficient);
		}
		public void SetObjectiveHasDenominator()
		{
		}
		
		/// <summary>
		/// Sets the scale to the mean absolute nonzero coefficient and fixes the denominator to it
		/// with an equality row. It then adds the denominator column and moves existing bounds into
		/// rows. Example: 2x + 4y gives scale 3 and the row 2x + 4y = 3; a denominator with no
		/// terms gives scale 1.
		/// </summary>
		public void SetObjectiveDenominator(SolverTerm objective)
		{
			if (objectiveDenominatorVariableColumn != 0)
				throw new Exception(_caller + ".SetObjectiveDenominator: Objective denominator already set");
			var solverTerm = objective;
			scaleDenominator = 0;
			int termCount = 0;
			while (solverTerm != null)
			{
				if (solverTerm.Variable != null)
				{
					double coefficient = solverTerm.Coefficient;
					if (coefficient != 0)
					{
						scaleDenominator += Math.Abs(coefficient);
						termCount++;
					}
				}
				solverTerm = solverTerm.Next();
			}
			if (termCount > 0)
				scaleDenominator /= termCount;
			if (scaleDenominator == 0)
				scaleDenominator = 1;
			// This row is added while objectiveDenominatorVariableColumn is still 0, so it gets no
			// denominator entry.
			AddConstraint("ObjectiveDenominator", (scaleDenominator <= objective <= scaleDenominator));
			objectiveDenominatorVariable = new SolverVariable("objectiveDenominator");
			objectiveDenominatorVariableColumn = NColumnsLocal + 1;
			AddVariable(objectiveDenominatorVariable);
			// Variables with a nonzero minimum or any maximum get '_bound' rows, and their columns
			// are reset to [0, LS_INFINITY). The new denominator variable has neither, so it is
			// skipped.
			foreach (var declaredVariable in Variables)
			{
				if (declaredVariable.Key.Minimum.GetValueOrDefault() != 0 || declaredVariable.Key.Maximum != null)
				{
					int column = Variables[declaredVariable.Key];
					AddVariableAsConstraint(column, declaredVariable.Key, declaredVariable.Key.Name, declaredVariable.Key.Minimum, declaredVariable.Key.Maximum, declaredVariable.Key.Integer, declaredVariable.Key.SemiContinuous);
					dL[column - 1] = 0;
					dU[column - 1] = LS_INFINITY;
				}
			}
		}
	}
}
