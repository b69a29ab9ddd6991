/*
 * Carries a list of per-product parameter values for a batch save. Each entry pairs a product id
 * with a parameter id and holds four values as strings.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing;

public class BatchProcessingProductsParameterValuesSaveDataArg : CustomFunctionArgument
{
   /// <summary>
   /// No initializer, so this is null until a caller assigns it.
   /// </summary>
   public List<ProductParameterValuesSaveData> ProcessedProductParameterData { get; set; }

   public class ProductParameterValuesSaveData
   {
      public int ProductId { get; set; }
      public int ParameterId { get; set; }
      public string PersistedValue { get; set; }
      public string TargetPersistedValue { get; set; }
      public string MinimumPersistedValue { get; set; }
      public string MaximumPersistedValue { get; set; }
      public bool IsFrameworkValueOverwritten { get; set; }
      /// <summary>
      /// Nullable, so an entry may have no command.
      /// </summary>
      public int? PushPullCommandId { get; set; }
   }
}
