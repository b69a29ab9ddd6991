/*
 * Carries only a translation key for calculating external constraint composition rows.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing;

public class CalculateBatchProcessingChangeExternalConstraintCompositionRowArg : CustomFunctionArgument
{
   public CalculateBatchProcessingChangeExternalConstraintCompositionRowArg(string translatedEnumKey)
   {
      TranslatedEnumKey = translatedEnumKey;
   }

   public string TranslatedEnumKey { get; set; }
}
