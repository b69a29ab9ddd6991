/*
 * Base for filter clauses that pick a set of entity ids of one domain type.
 */
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Dtos.QueryDefinitions
{
    public abstract class MultiSelectEntityReferenceFilterClause : IEntityReferenceFilterClause
    {
        public int EntityReferenceFilterClauseId { get; set; }

        public abstract IEnumerable<int> GetEntityIds();

        public abstract string GetDomainTypeName();


        public virtual bool ProcessFilterInTempSelectionTable()
        {
            // Count() enumerates every id; 21 or more ids returns true, exactly 20 returns false.
            return GetEntityIds().Count() > 20;
        }
    }
}
