/*
 * Options for an optimize run: two required flags for automatic evaluation and financial equation
 * runs, plus optional flags and a lock group id. When omitted, the optional flags default to false
 * and the id to null. All properties are get-only.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.FormulaProjects
{
	public class FormulaProjectOptimizeArg : CustomFunctionArgument
	{
		public FormulaProjectOptimizeArg(bool automaticRunEvaluationEquation, bool automaticRunFinancialEquation, bool alwaysSetPreviousSolution = false, bool alwaysSavePreviousSolution = false, int? entityLockGroupId = null)
		{
			EntityLockGroupId = entityLockGroupId;
			AutomaticRunEvaluationEquation = automaticRunEvaluationEquation;
			AutomaticRunFinancialEquation = automaticRunFinancialEquation;
			AlwaysSetPreviousSolution = alwaysSetPreviousSolution;
			AlwaysSavePreviousSolution = alwaysSavePreviousSolution;
		}

		/// <summary>
		/// Null when the caller passed no lock group to the constructor.
		/// </summary>
		public int? EntityLockGroupId { get; }
		public bool AutomaticRunEvaluationEquation { get; }

		public bool AutomaticRunFinancialEquation { get; }

		public bool AlwaysSetPreviousSolution { get; }

		public bool AlwaysSavePreviousSolution { get; }
	}
}
