/*
 * Carries the material ids, an optional ingredient id, and a translation key for calculating
 * consolidated composition change rows. All three are stored as passed.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing;

public class CalculateBatchProcessingChangeConsolidatedCompositionPerRecipeRowArg : CustomFunctionArgument
{
   public CalculateBatchProcessingChangeConsolidatedCompositionPerRecipeRowArg(List<NorrorelTypedId> materialTypedIds, int? useConstraintsOfIngredientId, string translatedEnumKey)
   {
      MaterialTypedIds = materialTypedIds;
      UseConstraintsOfIngredientId = useConstraintsOfIngredientId;
      TranslatedEnumKey = translatedEnumKey;
   }
   
   public List<NorrorelTypedId> MaterialTypedIds { get; set; }
   public int? UseConstraintsOfIngredientId { get; set; }
   public string TranslatedEnumKey { get; set; }
}
