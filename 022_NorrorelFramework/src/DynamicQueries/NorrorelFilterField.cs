/*
 * Holds one condition of a NorrorelFilter: the property path and type, the operator, the values as
 * strings, the And/Or that joins it to the field before, and how many parentheses it opens or
 * closes. A field missing a needed value is flagged, and NorrorelFilter reports the flag.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Exceptions;

namespace Norrorel.Framework.DynamicQueries
{
    public sealed class NorrorelFilterField
    {
        public NorrorelBooleanOperator AndOr { get; set; }
        public string FieldName { get; set; }
        public System.Type FieldType { get; set; }
        public NorrorelFilterOperator Operation { get; set; }
        public bool IsDynamicFilterValueRequired { get; set; }
        public List<string> Values { get; set; }
        public int DynamicFilterValuesCount { get; set; }

        public NorrorelFilterFieldParenthesisMode ParenthesisMode { get; set; }
        public int ParenthesisCounter { get; set; }
        public void SetParenthesisMode(NorrorelFilterFieldParenthesisMode mode)
        {
            // Each call adds one to the counter and keeps only the latest mode. Opening an already
            // opened field renders "((", and None resets the counter to 0. A new field passes
            // through here once, so None gives 0 and Open or Close gives 1.
            ParenthesisCounter++;
            ParenthesisMode = mode;
            if (mode == NorrorelFilterFieldParenthesisMode.None)
            {
                ParenthesisCounter = 0;
            }
        }

        public NorrorelFilterField()
        {

        }
        public NorrorelFilterField(NorrorelBooleanOperator andOr, string fieldName, System.Type fieldType, NorrorelFilterOperator operation, List<string> values, NorrorelFilterFieldParenthesisMode parenthesisMode = NorrorelFilterFieldParenthesisMode.None)
        {
            // Ensure.That checks for the In operation and for a null-free list, so
            // AddFilterOrFields sends nulls as a separate IsNull field.
            Ensure.That(operation == NorrorelFilterOperator.In, "Only the IN operation works on lists");
            Ensure.That(!values.Contains(null), "List of values should not contain null - use NorrorelFilter.AddFilterOrFields to handle it");
            AndOr = andOr;
            FieldType = fieldType;
            Operation = operation;
            Values = values;
            SetParenthesisMode(parenthesisMode);
            FieldName = fieldName;
            // Counts null entries among the values. Any null marks the field as needing a dynamic
            // value.
            DynamicFilterValuesCount = values.Count(val => val == null);
            if (DynamicFilterValuesCount > 0)
            {
                IsDynamicFilterValueRequired = true;
            }
        }
        public NorrorelFilterField(NorrorelBooleanOperator andOr, string fieldName, System.Type fieldType, NorrorelFilterOperator operation, string value, NorrorelFilterFieldParenthesisMode parenthesisMode = NorrorelFilterFieldParenthesisMode.None)
        {
            AndOr = andOr;
            FieldType = fieldType;
            Operation = operation;
            Values = new List<string> { value };
            SetParenthesisMode(parenthesisMode);
            FieldName = fieldName;
            // A null value needs a dynamic value unless the operator is IsNull or IsNotNull, which
            // take no value. For example, Equals with null sets DynamicFilterValuesCount to 1.
            if (value == null && Operation != NorrorelFilterOperator.IsNull && Operation != NorrorelFilterOperator.IsNotNull)
            {
                DynamicFilterValuesCount = 1;
                IsDynamicFilterValueRequired = true;
            }
        }
    }
}
