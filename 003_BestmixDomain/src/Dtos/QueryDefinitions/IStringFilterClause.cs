/*
 * Filter clause comparing a string through a named operator.
 */
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.QueryDefinitions;

public interface IStringFilterClause : IFilterClause, IMetaModelObject
{
    string OperatorName { get; set; }
    string Value { get; set; }
}
