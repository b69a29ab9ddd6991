/*
 * Holds the factor, evaporation factor and optional overlay price for an unmix node, all fixed at
 * construction.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;

namespace Bestmix.Domain.Dtos.Multiblend.Nodes;

public struct UnmixNodeData : IHasDisplayValue
{
    private readonly bool _initialized;

    /// <summary>
    /// This is the only way to set the values, since all three properties are get-only.
    /// </summary>
    public UnmixNodeData(double? factor, double evaporationFactor, double? overlayPrice)
    {
        Factor = factor;
        EvaporationFactor = evaporationFactor;
        OverlayPrice = overlayPrice;
        _initialized = true;
    }


    public double? Factor { get; }

    public double EvaporationFactor { get; }

    public double? OverlayPrice { get; }

    /// <summary>
    /// OverlayPrice is not shown, and a default instance displays NONE.
    /// </summary>
    public string DisplayValue
        => !_initialized
            ? "NONE"
            : $"{nameof(Factor)}: {FormatterHelper.Format(Factor, 4)}; {nameof(EvaporationFactor)}: {FormatterHelper.Format(EvaporationFactor, 4)}";
}
