/*
 * Carries the source and target main formula ids for copying a cluster into an existing formula,
 * and optionally the target formula object.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class FormulaCopyClusterToExistingArg : CustomFunctionArgument
	{
		public FormulaCopyClusterToExistingArg()
		{
		}

		/// <summary>
		/// This overload leaves TargetFormula null, so code reading it must handle a missing target
		/// formula.
		/// </summary>
		public FormulaCopyClusterToExistingArg(
			int sourceMainFormulaId,
			int targetMainFormulaId)
		{
			SourceMainFormulaId = sourceMainFormulaId;
			TargetMainFormulaId = targetMainFormulaId;
		}

		/// <summary>
		/// This overload also stores the target formula, by reference.
		/// </summary>
		public FormulaCopyClusterToExistingArg(
			int sourceMainFormulaId,
			Recipe targetFormula,
			int targetMainFormulaId)
		{
			SourceMainFormulaId = sourceMainFormulaId;
			TargetFormula = targetFormula;
			TargetMainFormulaId = targetMainFormulaId;
		}

		public Recipe TargetFormula { get; set; }

		public int SourceMainFormulaId { get; set; }
		public int TargetMainFormulaId { get; set; }
	}
}
