/*
 * Value-type record pairing a target recipe id with a framework recipe id, compared and hashed by
 * both.
 */
namespace Bestmix.Domain.Dtos
{
    public readonly record struct PushFrameworkRowKey(int TargetRecipeId, int FrameworkRecipeId)
    {
    }
}
