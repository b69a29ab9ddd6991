/*
 * Entity-reference clause with an optional parameter id.
 */
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.QueryDefinitions;

public interface IParameterFilterClause : IEntityReferenceFilterClause
{
    int? ParameterId { get; set; }
}
