namespace Bestmix.Domain.Dtos.QueryDefinitions;

/// <summary>
/// Filter clause on the materials of a product composition.
/// </summary>
public interface IProductCompositionFilterClause : IEntityReferenceFilterClause
{
}
