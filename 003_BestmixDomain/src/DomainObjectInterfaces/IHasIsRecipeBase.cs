/*
 * Contract for a read-only flag that says whether the object is a recipe base.
 */
#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasIsRecipeBase
{
    bool IsRecipeBase { get; }
}
