/*
 * Filter clause that resolves to entity ids of the domain type it names.
 */
using System.Collections.Generic;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.QueryDefinitions;

public interface IEntityReferenceFilterClause : IFilterClause, IMetaModelObject
{
    IEnumerable<int> GetEntityIds();
    string GetDomainTypeName();
}
