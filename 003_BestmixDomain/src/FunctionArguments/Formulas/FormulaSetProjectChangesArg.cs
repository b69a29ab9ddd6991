/*
 * Bundles parameter values, analysis values, nutrient constraints, ingredient overlays and a flag
 * to clear sensitivity data into one argument for applying project changes to a formula.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class FormulaSetProjectChangesArg : CustomFunctionArgument
	{
		public ParameterValueCollection ParameterValues { get; }

		public AnalysisValueCollection Analysis { get; }

		public NutrientConstraintCollection NutrientConstraints { get; }

		public EntityIngredientOverlaysCollection IngredientOverlays { get; }

		public bool ClearSensitivity { get; }

		/// <summary>
		/// Every property is get-only and set only here, and no argument is checked, so null
		/// collections pass through unchanged.
		/// </summary>
		public FormulaSetProjectChangesArg(ParameterValueCollection parameterValues, AnalysisValueCollection analysis, NutrientConstraintCollection nutrientConstraints, EntityIngredientOverlaysCollection ingredientOverlays, bool clearSensitivity)
		{
			ParameterValues = parameterValues;
			Analysis = analysis;
			NutrientConstraints = nutrientConstraints;
			IngredientOverlays = ingredientOverlays;
			ClearSensitivity = clearSensitivity;
		}
	}
}
