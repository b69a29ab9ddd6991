/*
 * Base for parameter filters that compare a numeric value, leaving the operator name and the value
 * for subclasses to implement.
 */
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Shared
{
    public abstract class NumericParameterFilterClause : ParameterFilterClause, INumericFilterClause
    {
        public abstract string OperatorName { get; set; }
        public abstract double Value { get; set; }
    }
}
