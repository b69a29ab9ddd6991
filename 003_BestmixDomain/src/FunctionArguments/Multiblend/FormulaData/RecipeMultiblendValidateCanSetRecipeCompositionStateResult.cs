/*
 * Returns the typed ids of the recipes allowed to take the requested composition state. Because it
 * is a HashSet, each id appears at most once and membership checks are quick.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;

public class RecipeMultiblendValidateCanSetRecipeCompositionStateResult : CustomFunctionArgument
{
	public RecipeMultiblendValidateCanSetRecipeCompositionStateResult(HashSet<NorrorelTypedId> allowedRecipesTypedIds)
	{
		AllowedRecipesTypedIds = allowedRecipesTypedIds;
	}
	
	public HashSet<NorrorelTypedId> AllowedRecipesTypedIds { get; }
}
