/*
 * Carries a list of recipe ids, each paired with a parameter value, so one call can cover several
 * recipes. The list given to the primary constructor only seeds a settable property, which can be
 * replaced later.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;

public class FormulaDataSetParameterValueArg(
	List<(int recipeId, ParameterValue ingredientParameterValue)> recipeIdsAndParameterValues)
	: CustomFunctionArgument
{
	public List<(int recipeId, ParameterValue ingredientParameterValue)> RecipeIdsAndParameterValues { get; set; } = recipeIdsAndParameterValues;
}
