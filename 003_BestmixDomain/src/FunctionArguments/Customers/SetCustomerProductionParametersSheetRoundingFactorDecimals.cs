/*
 * Carries one field edit on a customer production parameters sheet: the row's domain key, the
 * field name, the entered value as text, and the number of composition decimals.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Customers
{
    public class SetCustomerProductionParametersSheetRoundingFactorDecimals : CustomFunctionArgument
    {
        /// <summary>
        /// compositionDecimals defaults to 4 only when omitted. An explicit null is stored as null.
        /// </summary>
        public SetCustomerProductionParametersSheetRoundingFactorDecimals(string domainKey, string fieldName, string visualValue, int? compositionDecimals = 4)
        {
            DomainKey = domainKey;
            FieldName = fieldName;
            VisualValue = visualValue;
            CompostionDecimals = compositionDecimals;
        }

        public string DomainKey { get; set; }

        public string FieldName { get; set; }

        /// <summary>
        /// The value is kept as a string, so any parsing happens in the code that reads it.
        /// </summary>
        public string VisualValue { get; set; }

        public int? CompostionDecimals { get; set; }
    }
}
