/*
 * Carries recipe ids and the source to read typed ids from, for finding the material ids used by
 * those recipes. Both have private setters, so they are fixed at construction.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Enums;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing;

public class DetermineMaterialTypedIdsFromRecipesArg : CustomFunctionArgument
{
   public DetermineMaterialTypedIdsFromRecipesArg(List<int> recipeIds, RecipeTypedIdsSource typedIdsSource)
   {
      RecipeIds = recipeIds;
      TypedIdsSource = typedIdsSource;
   }
   
   public List<int> RecipeIds { get; private set; }
   public RecipeTypedIdsSource TypedIdsSource { get; private set; }
}
