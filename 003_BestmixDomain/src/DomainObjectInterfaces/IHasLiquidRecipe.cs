/*
 * Contract for a read-only flag that marks a recipe as liquid.
 */
#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasLiquidRecipe
    {
        bool LiquidRecipe { get;}
    }
}
