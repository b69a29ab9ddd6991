/*
 * Carries nutrient typed ids, an optional nutrient id, and a display flag for calculating nutrient
 * constraint rows. The parameterless constructor leaves the set null and the flag false. The
 * two-argument constructor chains to the three-argument one with ShowValuesOnEndProduct set to
 * false.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Nutrients;


namespace Bestmix.Domain.FunctionArguments.BatchProcessing;

public class CalculateBatchProcessingChangeNutrientConstrainsRowArg : CustomFunctionArgument
{
   public CalculateBatchProcessingChangeNutrientConstrainsRowArg()
   {
   }
   
   public CalculateBatchProcessingChangeNutrientConstrainsRowArg(HashSet<NutrientTypedId> nutrientTypedIds, int? useConstraintsOfNutrientId, bool showValuesOnEndProduct)
   {
      NutrientTypedIds = nutrientTypedIds;
      UseConstraintsOfNutrientId = useConstraintsOfNutrientId;
      ShowValuesOnEndProduct = showValuesOnEndProduct;
   }
   
   /// <summary>
   /// Delegates so that leaving out the flag gives the same state as passing false explicitly.
   /// </summary>
   public CalculateBatchProcessingChangeNutrientConstrainsRowArg(HashSet<NutrientTypedId> nutrientTypedIds, int? useConstraintsOfNutrientId) : this(nutrientTypedIds, useConstraintsOfNutrientId, false)
   {
   }

   public HashSet<NutrientTypedId> NutrientTypedIds { get; set; }
   public int? UseConstraintsOfNutrientId { get; set; }
   public bool ShowValuesOnEndProduct { get; set; }
}
