/*
 * Carries a list of changed cells, a field name and a translation key for changing material
 * composition values in a batch. It can also be marked as a replace through a flag.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.BatchProcessing;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing;

public class ChangeMaterialCompositionValueBatchProcessingArg : CustomFunctionArgument
{
   /// <summary>
   /// Leaving out isReplace gives false.
   /// </summary>
   public ChangeMaterialCompositionValueBatchProcessingArg(List<ChangeRecipeMaterialAmountDto> changedCells, string fieldName, string translatedEnumKey, bool isReplace = false)
   {
      ChangedCells = changedCells;
      FieldName = fieldName;
      TranslatedEnumKey = translatedEnumKey;
      IsReplace = isReplace;
   }
   
   /// <summary>
   /// A public field, and the list passed in is stored by reference.
   /// </summary>
   public List<ChangeRecipeMaterialAmountDto> ChangedCells;
   /// <summary>
   /// The private setter means only the constructor sets it.
   /// </summary>
   public string FieldName { get; private set; }
   public string TranslatedEnumKey { get; set; }
   public bool IsReplace { get; set; }
}
