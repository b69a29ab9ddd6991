/*
 * Carries the material typed ids for a batch calculation that removes composition rows. The list
 * is stored as passed.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing;

public class CalculateBatchProcessingCalculateRemoveCompositionRowsArg : CustomFunctionArgument
{
   public CalculateBatchProcessingCalculateRemoveCompositionRowsArg(List<NorrorelTypedId> materialTypedIds)
   {
      MaterialTypedIds = materialTypedIds;
   }

   public List<NorrorelTypedId> MaterialTypedIds { get; set; }
}
