/*
 * Carries recipe ids and nutrient typed ids for calculating nutrient deviation rows. The
 * parameterless constructor leaves both sets null.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Nutrients;


namespace Bestmix.Domain.FunctionArguments.BatchProcessing;

public class CalculateBatchProcessingNutrientDeviationRowArg : CustomFunctionArgument
{
   public CalculateBatchProcessingNutrientDeviationRowArg()
   {
   }
   
   public CalculateBatchProcessingNutrientDeviationRowArg(HashSet<int> recipeIds, HashSet<NutrientTypedId> nutrientTypedIds)
   {
      RecipeIds = recipeIds;
      NutrientTypedIds = nutrientTypedIds;
   }

   public HashSet<int> RecipeIds { get; set; }
   public HashSet<NutrientTypedId> NutrientTypedIds { get; set; }
}
