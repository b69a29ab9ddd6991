/*
 * Carries product ids and parameter ids, both as sets, for calculating product parameter rows.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing;

public class CalculateBatchProcessingProductParameterRowsArg : CustomFunctionArgument
{
   public CalculateBatchProcessingProductParameterRowsArg(HashSet<int> productIds, HashSet<int> parameterIds)
   {
      ProductIds = productIds;
      ParameterIds = parameterIds;
   }

   public HashSet<int> ProductIds { get; set; }
   public HashSet<int> ParameterIds { get; set; }
}
