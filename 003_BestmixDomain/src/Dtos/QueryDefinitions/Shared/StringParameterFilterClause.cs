/*
 * Base for parameter filters that compare a text value, with the operator name and the value
 * supplied by subclasses.
 */
namespace Bestmix.Domain.Dtos.QueryDefinitions.Shared
{
    public abstract class StringParameterFilterClause : ParameterFilterClause, IStringFilterClause
    {
        public abstract string OperatorName { get; set; }
        public abstract string Value { get; set; }
    }
}
