namespace Bestmix.Domain.Dtos.QueryDefinitions;

/// <summary>
/// Filter clause on the materials of a ration composition.
/// </summary>
public interface IRationCompositionFilterClause : IEntityReferenceFilterClause
{
}
