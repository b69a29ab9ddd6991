/*
 * Turns a filter group tree into a predicate that reports whether an object matches and which
 * clauses it failed. ToPredicate handles the top group, CreatePredicate sends each entry either to
 * a nested group or to a single clause, and AndPredicate and OrPredicate fold the entries into one
 * combined predicate. The caller-supplied evaluateClause decides each single clause.
 */
using Bestmix.Domain.Dtos.QueryDefinitions;

namespace Bestmix.Business.Helpers.QueryDefinitions.PredicateMappers;

public static class FilterGroupToPredicateMapper
{
    public static QueryDefinitionPredicate<T> ToPredicate<T>(this IFilterGroup filterGroup,
        Func<T, IFilterClause, bool> evaluateClause)
    {
        // An empty top-level group matches everything, but an empty nested group throws in
        // CreateGroupPredicate.
        if (!filterGroup.FiltersToUse.Any())
            return _ => QueryDefinitionPredicateResult.True();

        // With one entry the operator name is ignored, because folding a single entry returns that
        // entry's own predicate. These lambdas read FiltersToUse on every call, so the combined
        // predicate is rebuilt on each evaluation.
        if (filterGroup.FiltersToUse.Count == 1)
            return o => AndPredicate<T>(filterGroup.FiltersToUse, evaluateClause)(o);

        return filterGroup.FilterLogicalOperatorName switch
        {
            "And" => o =>
                AndPredicate<T>(filterGroup.FiltersToUse, evaluateClause)(o),
            "Or" => o =>
                OrPredicate<T>(filterGroup.FiltersToUse, evaluateClause)(o),
            _ => throw new ArgumentException()
        };
    }

    private static QueryDefinitionPredicate<T> CreatePredicate<T>(object filterGroupOrClause, Func<T, IFilterClause, bool> evaluateClause) =>
        filterGroupOrClause switch
        {
            IFilterGroup fg => CreateGroupPredicate<T>(fg, evaluateClause),
            IFilterClause c => o => evaluateClause(o, c)
                ? QueryDefinitionPredicateResult.True()
                : QueryDefinitionPredicateResult.False(c),
            _ => throw new ArgumentOutOfRangeException()
        };

    private static QueryDefinitionPredicate<T> CreateGroupPredicate<T>(IFilterGroup filterGroup,
        Func<T, IFilterClause, bool> evaluateClause)
    {
        if (!filterGroup.FiltersToUse.Any())
            throw new ArgumentException();

        if (filterGroup.FiltersToUse.Count == 1)
            return AndPredicate<T>(filterGroup.FiltersToUse, evaluateClause);

        return filterGroup.FilterLogicalOperatorName switch
        {
            "And" => AndPredicate<T>(filterGroup.FiltersToUse, evaluateClause),
            "Or" => OrPredicate<T>(filterGroup.FiltersToUse, evaluateClause),
            _ => throw new ArgumentException()
        };
    }

    /// <summary>
    /// The fold starts from null and uses the first entry's predicate unchanged, so entries A, B, C
    /// yield o =&gt; A(o).And(B(o)).And(C(o)). Every entry is evaluated, so all failing clauses are
    /// collected. Empty input would return null, and the callers rule that out.
    /// </summary>
    private static QueryDefinitionPredicate<T> AndPredicate<T>(IEnumerable<object> filters,
        Func<T, IFilterClause, bool> evaluateClause) =>
        filters.Aggregate((QueryDefinitionPredicate<T>)null,
            (current, filter) =>
            {
                var predicate = CreatePredicate<T>(filter, evaluateClause);

                return current is null ? predicate : o => current(o).And(predicate(o));
            });

    private static QueryDefinitionPredicate<T> OrPredicate<T>(IEnumerable<object> filters,
        Func<T, IFilterClause, bool> evaluateClause) =>
        filters.Aggregate((QueryDefinitionPredicate<T>)null,
            (current, filter) =>
            {
                var predicate = CreatePredicate<T>(filter, evaluateClause);

                return current is null ? predicate : o => current(o).Or(predicate(o));
            });
}
