/*
 * Holds two get-only recipe id lists, main and included, which the constructor stores as passed
 * without null checks.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class RecipeVerifyRecipesHaveLinkedProductMasterArg : CustomFunctionArgument
	{
		public RecipeVerifyRecipesHaveLinkedProductMasterArg(List<int> mainRecipeIds, List<int> includedRecipeIds)
		{
			MainRecipeIds = mainRecipeIds;
			IncludedRecipeIds = includedRecipeIds;
		}

		public List<int> MainRecipeIds { get; }

		public List<int> IncludedRecipeIds { get; }
	}
}
