/*
 * Returns a visual value with three flags saying whether it came from material info, production
 * parameters or a loading sheet. The flags are separate booleans, so nothing here prevents
 * several, or none, being true.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos;

namespace Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;

public class RecipeMultiblendGetSourceForProductionMinimumOrStepValueResult : CustomFunctionArgument
{
	public RecipeMultiblendGetSourceForProductionMinimumOrStepValueResult(
		double? visualValue,
		bool fromMaterialInfo,
		bool fromProductionParameters,
		bool fromLoadingSheet)
	{
		VisualValue = visualValue;
		FromMaterialInfo = fromMaterialInfo;
		FromProductionParameters = fromProductionParameters;
		FromLoadingSheet = fromLoadingSheet;
	}

	/// <summary>
	/// This is the only settable property, so the value can be changed after construction while the
	/// source flags stay fixed.
	/// </summary>
	public double? VisualValue { get; set; }
	public bool FromMaterialInfo { get; }
	public bool FromProductionParameters { get; }
	public bool FromLoadingSheet { get; }
}
