/*
 * Filter clause comparing a number through a named operator.
 */
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.QueryDefinitions;

public interface INumericFilterClause : IFilterClause, IMetaModelObject
{
    string OperatorName { get; set; }
    double Value { get; set; }
}
