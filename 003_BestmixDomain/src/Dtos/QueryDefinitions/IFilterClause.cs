namespace Bestmix.Domain.Dtos.QueryDefinitions;

/// <summary>
/// One filter condition of a filter group.
/// </summary>
public interface IFilterClause
{
}
