/*
 * Carries ingredient ids as a list and allergen ids as a set, for calculating allergen rows.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing;

public class CalculateBatchProcessingIngredientAllergensRowsArg : CustomFunctionArgument
{
   public CalculateBatchProcessingIngredientAllergensRowsArg(List<int> ingredientIds, HashSet<int> allergenIds)
   {
      IngredientIds = ingredientIds;
      AllergenIds = allergenIds;
   }

   public List<int> IngredientIds { get; set; }
   public HashSet<int> AllergenIds { get; set; }
}
