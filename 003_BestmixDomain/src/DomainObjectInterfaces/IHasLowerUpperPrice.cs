/*
 * Contract for nullable lower and upper prices, each paired with a settable Visual counterpart.
 */
#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasLowerUpperPrice
    {
        double? LowerPrice { get; set; }

        double? UpperPrice { get; set; }

        double? VisualLowerPrice { get; set; }

        double? VisualUpperPrice { get; set; }
    }
}
