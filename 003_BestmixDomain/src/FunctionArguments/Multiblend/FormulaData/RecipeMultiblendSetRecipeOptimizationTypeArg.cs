/*
 * Asks to set the optimization type, by name, on a list of main recipes, and records in
 * UserSetOptimizationType whether a user chose it. The JSON constructor leaves the list null and
 * the flag false until the setters run.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;

public class RecipeMultiblendSetRecipeOptimizationTypeArg : CustomFunctionArgument
{
	[JsonConstructor]
	public RecipeMultiblendSetRecipeOptimizationTypeArg()
	{
	}

	public RecipeMultiblendSetRecipeOptimizationTypeArg(
		List<NorrorelTypedId> mainRecipeTypedIds,
		string optimizationTypeName,
		bool userSetOptimizationType)
	{
		MainRecipeTypedIds = mainRecipeTypedIds;
		OptimizationTypeName = optimizationTypeName;
		UserSetOptimizationType = userSetOptimizationType;
	}
	public List<NorrorelTypedId> MainRecipeTypedIds { get; set; }
	public string OptimizationTypeName { get; set; }
	public bool UserSetOptimizationType { get; set; }
}
