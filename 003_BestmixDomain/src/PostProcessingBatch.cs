/*
 * Holds one batch of recipe ids together with its main recipes, orphaned included recipes, and the
 * map from each orphaned recipe to its main recipe. The batch's root count is computed from these
 * at construction.
 */
using System.Collections.Generic;
using System.Linq;
using Bestmix.Domain.Dtos.Multiblend;

namespace Bestmix.Domain
{
	public class PostProcessingBatch
	{
		public PostProcessingBatch(
			int index,
			List<int> recipeIds,
			HashSet<int> mainRecipeIds,
			HashSet<int> orphanedIncludedRecipeIds,
			Dictionary<int, int> mainRecipeIdByOrphanedIncludedRecipeId,
			List<RecipeIdWithDefaultConstraintType> recipeIdsWithDefaultConstraintType)
		{
			Index = index;
			RecipeIds = recipeIds;
			MainRecipeIds = mainRecipeIds;
			OrphanedIncludedRecipeIds = orphanedIncludedRecipeIds;
			MainRecipeIdByOrphanedIncludedRecipeId = mainRecipeIdByOrphanedIncludedRecipeId;
			RecipeIdsWithDefaultConstraintType = recipeIdsWithDefaultConstraintType;
			// Counts recipes that appear in either set once; e.g. main {1,2} and orphaned {2,3}
			// give 3. The value is fixed here, so later changes to the stored sets do not update
			// it.
			BatchRootSize = MainRecipeIds.Concat(OrphanedIncludedRecipeIds).Distinct().Count();
		}

		public int Index { get; }
		public List<int> RecipeIds { get; }
		public HashSet<int> MainRecipeIds { get; }
		public HashSet<int> OrphanedIncludedRecipeIds { get; }
		public Dictionary<int, int> MainRecipeIdByOrphanedIncludedRecipeId { get; }
		public List<RecipeIdWithDefaultConstraintType> RecipeIdsWithDefaultConstraintType { get; }
		public int BatchRootSize { get; }
	}
}
