/*
 * Walks a tree of filter groups recursively, where each group's FiltersToUse mixes clauses and
 * nested groups. The walk returns either every nested group or every clause of a requested type,
 * flattened into one list.
 */
using System.Collections.Generic;
using System.Linq;
using Bestmix.Domain.Dtos.QueryDefinitions;

namespace Bestmix.Domain.Helpers
{
    public static class FilterGroupHelper
    {
        public static List<IFilterGroup> GetDescendantFilterGroups(this IFilterGroup filterGroup)
        {
            // Direct child groups come first, followed by each child's own descendants in child
            // order. For children A and B the result is A, B, then A's subtree, then B's subtree.
            var children = filterGroup.FiltersToUse.Where(x => x is IFilterGroup).Cast<IFilterGroup>().ToList();
            var descendants = children.SelectMany(GetDescendantFilterGroups);
            return children.Concat(descendants).ToList();
        }

        public static List<T> GetFlattenedListOfFilterClauses<T>(this IFilterGroup filterGroup) where T : IFilterClause
        {
            // Clauses held directly by this group precede clauses from nested groups, which are
            // gathered depth-first in their listed order.
            var topLevelClauses = filterGroup.FiltersToUse.OfType<T>();
            var nestedClauses = filterGroup.FiltersToUse.OfType<IFilterGroup>().SelectMany(GetFlattenedListOfFilterClauses<T>);

            return topLevelClauses.Concat(nestedClauses).ToList();
        }

        /// <summary>
        /// Uses the same walk as the generic version, with the clause type fixed to
        /// entity-reference clauses.
        /// </summary>
        public static List<IEntityReferenceFilterClause> GetFlattenedListOfAllEntityReferenceFilterClauses(this IFilterGroup filterGroup)
        {
            var topLevelClauses = filterGroup.FiltersToUse.OfType<IEntityReferenceFilterClause>();
            var nestedClauses = filterGroup.FiltersToUse.OfType<IFilterGroup>().SelectMany(GetFlattenedListOfAllEntityReferenceFilterClauses);

            return topLevelClauses.Concat(nestedClauses).ToList();
        }
    }
}
