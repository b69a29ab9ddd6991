namespace Bestmix.Domain.Dtos.QueryDefinitions;

/// <summary>
/// Filter clause comparing a numeric value of a material in a product composition.
/// </summary>
public interface INumericProductCompositionFilterClause : IProductCompositionFilterClause, INumericFilterClause
{
}
