/*
 * Holds one requested change: a recipe id, a material typed id and a nullable new value. All three
 * are public fields.
 */
using Norrorel.Framework.Core;


namespace Bestmix.Domain.FunctionArguments.BatchProcessing;

public class ChangeRecipeMaterialAmountDto
{
   public ChangeRecipeMaterialAmountDto(int recipeId, NorrorelTypedId materialTypeId, double? newValue)
   {
      RecipeId = recipeId;
      MaterialTypedId = materialTypeId;
      NewValue = newValue;
   }

   public int RecipeId;
   public NorrorelTypedId MaterialTypedId;
   /// <summary>
   /// Nullable, so a change can carry no value at all.
   /// </summary>
   public double? NewValue;
}
