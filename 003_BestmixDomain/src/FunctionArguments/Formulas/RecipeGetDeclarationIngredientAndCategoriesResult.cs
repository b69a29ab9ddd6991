/*
 * Returns declaration ingredients and categories, each grouped in a dictionary keyed by
 * declaration set id. The constructor stores both dictionaries, and the setters let callers
 * replace them.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class RecipeGetDeclarationIngredientAndCategoriesResult : CustomFunctionArgument
	{
		public RecipeGetDeclarationIngredientAndCategoriesResult(Dictionary<int, List<DeclarationIngredient>> declarationIngredientsByDeclarationSetId, Dictionary<int, List<DeclarationCategory>> declarationCategoriesByDeclarationSetId)
		{
			DeclarationIngredientsByDeclarationSetId = declarationIngredientsByDeclarationSetId;
			DeclarationCategoriesByDeclarationSetId = declarationCategoriesByDeclarationSetId;
		}

		/// <summary>
		/// Keys are declaration set ids. Reading a missing key through the indexer throws
		/// KeyNotFoundException, so use TryGetValue when a set may have no entries.
		/// </summary>
		public Dictionary<int, List<DeclarationIngredient>> DeclarationIngredientsByDeclarationSetId { get; set; }

		public Dictionary<int, List<DeclarationCategory>> DeclarationCategoriesByDeclarationSetId { get; set; }
	}
}
