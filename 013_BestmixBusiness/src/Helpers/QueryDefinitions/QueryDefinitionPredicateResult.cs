/*
 * Holds the outcome of a filter predicate: whether it matched and, on a mismatch, the clauses that
 * were not met. Results combine through And and Or, which merge the failed clauses from whichever
 * sides are false.
 */
using Bestmix.Domain.Dtos.QueryDefinitions;

namespace Bestmix.Business.Helpers.QueryDefinitions;

public class QueryDefinitionPredicateResult
{
    /// <summary>
    /// One shared instance is returned for every match. Its NotCompliantClauses is null, so read
    /// that list only when Value is false.
    /// </summary>
    private static readonly QueryDefinitionPredicateResult TrueInstance = new(true, null);

    private QueryDefinitionPredicateResult(bool value, IReadOnlyCollection<IFilterClause> notCompliantClauses)
    {
        Value = value;
        NotCompliantClauses = notCompliantClauses;
    }

    public bool Value { get; }

    public IReadOnlyCollection<IFilterClause> NotCompliantClauses { get; }

    public static QueryDefinitionPredicateResult True() => TrueInstance; 

    public static QueryDefinitionPredicateResult False(IFilterClause filterClause) =>
        new(false, new[] { filterClause });

    public QueryDefinitionPredicateResult And(QueryDefinitionPredicateResult other) =>
        CreateNewResult(Value && other.Value, other);

    public QueryDefinitionPredicateResult Or(QueryDefinitionPredicateResult other) =>
        CreateNewResult(Value || other.Value, other);

    private QueryDefinitionPredicateResult CreateNewResult(bool newValue, QueryDefinitionPredicateResult other)
    {
        // A true combination drops all clauses. For example, False(a).And(False(b)) gives false
        // with [a, b], True().And(False(b)) gives [b], and False(a).Or(True()) gives the shared
        // true result.
        if (newValue) 
            return True();

        var notCompliantClauses = new List<IFilterClause>();

        if (!Value)
            notCompliantClauses.AddRange(NotCompliantClauses);

        if (!other.Value)
            notCompliantClauses.AddRange(other.NotCompliantClauses);

        return new QueryDefinitionPredicateResult(false, notCompliantClauses);
    }
}
