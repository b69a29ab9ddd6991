/*
 * Argument for setting one ingredient parameter. The constructor turns the value into JSON text
 * with ToJson and keeps it as a string alongside its data type name.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class SetIngredientParameterValueBatchProcessingArg : CustomFunctionArgument
    {
        public SetIngredientParameterValueBatchProcessingArg(int ingredientId, int parameterId,
            object value, string dataTypeName)
        {
            this.IngredientId = ingredientId;
            this.ParameterId = parameterId;
            // The text is computed once here, so later changes to the passed object do not alter
            // JsonValue.
            this.JsonValue = value.ToJson();
            this.DataTypeName = dataTypeName;
        }
        
        public string DataTypeName { get; set; }
        public int IngredientId { get; set; }
        public int ParameterId { get; set; }
        public string JsonValue { get; set; }
    }
}
