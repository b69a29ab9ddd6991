/*
 * Carries the inputs for calculating per-recipe composition change rows: an object index, material
 * ids, optional constraint settings, and two optional lookups. The last two constructor parameters
 * default to null, so callers that omit them leave those properties null. The object index is kept
 * in a private int and narrowed to a byte on both read and write.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Enums;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing;

public class CalculateBatchProcessingChangeCompositionPerRecipeRowArg : CustomFunctionArgument
{
   /// <summary>
   /// Backing store for ObjectIndex, holding the enum's value after a byte cast.
   /// </summary>
   private int _objectIndex;

   public CalculateBatchProcessingChangeCompositionPerRecipeRowArg(ConfigurationObjectIndex objectIndex, List<NorrorelTypedId> materialTypedIds, int? useConstraintsOfIngredientId, string defaultAbsoluteConstraintTypeName, string defaultPercentualConstraintTypeName, string translatedEnumKey, List<(NorrorelTypedId, Guid)> recipeTypedIdsWithFormulaMasterGuid = null, Dictionary<int, int> productMasterIdByActiveProductId = null)
   {
      ObjectIndex = objectIndex;
      MaterialTypedIds = materialTypedIds;
      RecipeTypedIdsWithFormulaMasterGuid = recipeTypedIdsWithFormulaMasterGuid;
      UseConstraintsOfIngredientId = useConstraintsOfIngredientId;
      DefaultAbsoluteConstraintTypeName = defaultAbsoluteConstraintTypeName;
      DefaultPercentualConstraintTypeName = defaultPercentualConstraintTypeName;
      TranslatedEnumKey = translatedEnumKey;
      ProductMasterIdByActiveProductId = productMasterIdByActiveProductId;
   }
   
   /// <summary>
   /// The setter casts the enum to byte before storing it, and the getter casts back through byte.
   /// Only the low eight bits survive, so an underlying value of 300 would read back as 44.
   /// </summary>
   public ConfigurationObjectIndex ObjectIndex { get => (ConfigurationObjectIndex)(byte)_objectIndex; set => _objectIndex = (byte)value; }
   public List<NorrorelTypedId> MaterialTypedIds { get; set; }
   public Dictionary<int, int> ProductMasterIdByActiveProductId { get; set; }

   /// <summary>
   /// Get-only, so it is fixed by the constructor and is null when that argument was omitted.
   /// </summary>
   public List<(NorrorelTypedId, Guid)> RecipeTypedIdsWithFormulaMasterGuid { get;  }
   /// <summary>
   /// A null value means no ingredient id was given.
   /// </summary>
   public int? UseConstraintsOfIngredientId { get; set; }
   public string DefaultAbsoluteConstraintTypeName { get; set; }
   public string DefaultPercentualConstraintTypeName { get; set; }
   public string TranslatedEnumKey { get; set; }
}
