namespace Bestmix.Domain.Dtos.QueryDefinitions;

/// <summary>
/// Filter clause on the materials of a recipe composition.
/// </summary>
public interface IRecipeCompositionFilterClause : IEntityReferenceFilterClause
{
}
