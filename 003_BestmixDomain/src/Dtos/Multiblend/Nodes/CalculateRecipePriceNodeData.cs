/*
 * Holds one price for a recipe price node. A default instance displays NONE, and a constructed one
 * displays the price.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;

namespace Bestmix.Domain.Dtos.Multiblend.Nodes;

public struct CalculateRecipePriceNodeData : IHasDisplayValue
{
    private readonly bool _initialized;

    public CalculateRecipePriceNodeData(double visualPrice)
    {
        VisualPrice = visualPrice;
        _initialized = true;
    }

    /// <summary>
    /// Settable after construction, and DisplayValue always reflects the current value.
    /// </summary>
    public double VisualPrice { get; set; }

    public string DisplayValue
        => !_initialized
            ? "NONE"
            : $"VisualPrice: {FormatterHelper.Format(VisualPrice, 4)}";
}
