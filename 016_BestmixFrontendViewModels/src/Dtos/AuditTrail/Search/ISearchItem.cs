/*
 * Contravariant contract that initializes a search item from a row of type T.
 */
namespace Bestmix.Frontend.ViewModels.Dtos.AuditTrail.Search;

public interface ISearchItem<in T>
{
    void Initialize(T row);
}
