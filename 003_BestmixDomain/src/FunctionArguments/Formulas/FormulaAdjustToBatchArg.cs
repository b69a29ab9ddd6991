/*
 * Carries the inputs for adjusting a formula to a batch: two flags for running the evaluation and
 * financial equations, the materials to adjust, an optional original visual batch weight and the
 * selected product id. The constructor stores each argument unchanged in a settable property,
 * keeping the material sequence by reference.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class FormulaAdjustToBatchArg : CustomFunctionArgument
	{
		public FormulaAdjustToBatchArg(
			bool automaticRunEvaluationEquation,
			bool automaticRunFinancialEquation,
			IEnumerable<NorrorelTypedId> materialsToAdjust,
			double? originalVisualBatchWeight,
			int selectedProductId)
		{
			AutomaticRunEvaluationEquation = automaticRunEvaluationEquation;
			AutomaticRunFinancialEquation = automaticRunFinancialEquation;
			MaterialsToAdjust = materialsToAdjust;
			OriginalVisualBatchWeight = originalVisualBatchWeight;
			SelectedProductId = selectedProductId;
		}

		public bool AutomaticRunEvaluationEquation { get; set; }

		public bool AutomaticRunFinancialEquation { get; set; }

		public IEnumerable<NorrorelTypedId> MaterialsToAdjust { get; set; }

		/// <summary>
		/// Nullable, so a caller can pass no original visual batch weight at all.
		/// </summary>
		public double? OriginalVisualBatchWeight { get; set; }

		public int SelectedProductId { get; set; }
	}
}
