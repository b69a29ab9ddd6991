/*
 * Holds the optional overrides used when a formula dimension is applied: a formula id, a
 * parameter-values flag and a dimension id, plus two flags. The parameterless constructor leaves
 * every override null and both flags false. Those are the same values the other constructor gives
 * the last two flags when a caller omits them.
 */
using Norrorel.Framework.Core;


namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class FormulaApplyFormulaDimensionArg : CustomFunctionArgument
	{
		public FormulaApplyFormulaDimensionArg(int? overrideFormulaId, bool? overrideParametersValues, int? overrideDimensionId, bool shouldOnlyTakeOverrideDimensionId = false, bool ignorePermissionCheckOnDimension = false)
		{
			OverrideFormulaId = overrideFormulaId;
			OverrideParametersValues = overrideParametersValues;
			OverrideDimensionId = overrideDimensionId;
			ShouldOnlyTakeOverrideDimensionId = shouldOnlyTakeOverrideDimensionId;
			IgnorePermissionCheckOnDimension = ignorePermissionCheckOnDimension;
		}

		public FormulaApplyFormulaDimensionArg() { }

		public int? OverrideFormulaId { get; set; }
		public bool? OverrideParametersValues { get; set; }
		public int? OverrideDimensionId { get; set; }
		public bool ShouldOnlyTakeOverrideDimensionId { get; set; }
		public bool IgnorePermissionCheckOnDimension { get; set; }
	}
}
