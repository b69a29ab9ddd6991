/*
 * Argument for changing one composition field across many recipe materials: the list of materials,
 * the field name, the new value as an untyped object and a translated enum key. Field name and
 * value are fixed after construction, while the list and key can be reassigned.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class SetCompositionValueChangeCompositionBatchProcessingArg : CustomFunctionArgument
    {
        public SetCompositionValueChangeCompositionBatchProcessingArg(List<RecipeMaterialWithFrameworkValueOverwritten> recipeMaterialsWithFrameworkValueOverwritten, string fieldName, object newValue, string translatedEnumKey)
        {
            RecipeMaterialsWithFrameworkValueOverwritten = recipeMaterialsWithFrameworkValueOverwritten;
            FieldName = fieldName;
            NewValue = newValue;
            TranslatedEnumKey = translatedEnumKey;
        }

        public List<RecipeMaterialWithFrameworkValueOverwritten> RecipeMaterialsWithFrameworkValueOverwritten { get; set; }
        public string FieldName { get; private set; }
        public object NewValue { get; private set; }
        public string TranslatedEnumKey { get; set; }
    }
}
