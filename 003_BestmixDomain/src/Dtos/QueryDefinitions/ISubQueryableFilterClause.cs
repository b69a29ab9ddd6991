/*
 * Filter clause whose entities come from a query type and an optional query definition id.
 */
using System.Collections.Generic;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;

namespace Bestmix.Domain.Dtos.QueryDefinitions;

public interface ISubQueryableFilterClause : IFilterClause, IMetaModelObject
{
    EntitiesSelectedQueryType QueryType { get; set; }
    int? QueryDefinitionId { get; set; }

    /// <summary>
    /// Lets callers supply the resolved list of entity ids.
    /// </summary>
    void SetEntityIds(List<int> ids);
}
