/*
 * Says where recipe typed ids are taken from: composition, material constraints or consolidated
 * composition.
 */
namespace Bestmix.Domain.Enums;

public enum RecipeTypedIdsSource
{
    FromComposition = 0,
    FromMaterialConstraints = 1,
    FromConsolidatedComposition = 2
}
