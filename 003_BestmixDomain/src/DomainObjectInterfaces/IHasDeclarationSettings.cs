/*
 * Contract for read-only access to ingredient-list settings and recipe declaration settings
 * together.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;

namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasDeclarationSettings
{
    ListIngredientsSettings ListIngredientsSettings { get; }

    RecipeDeclarationSettings RecipeDeclarationSettings { get; }
}
