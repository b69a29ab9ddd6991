/*
 * Holds a dry matter value and a total for an evaporation factor calculation node, and shows them
 * as one display line.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;

namespace Bestmix.Domain.Dtos.Multiblend.Nodes;

public struct CalculateEvaporationFactorNodeData : IHasDisplayValue
{
    /// <summary>
    /// Stays false in a default instance, so DisplayValue returns NONE instead of two zeros.
    /// </summary>
    private readonly bool _initialized;

    public CalculateEvaporationFactorNodeData(double dryMatterValue, double total)
    {
        DryMatterValue = dryMatterValue;
        Total = total;
        _initialized = true;
    }

    public double DryMatterValue { get; set; }

    public double Total { get; set; }

    public string DisplayValue
        => !_initialized
            ? "NONE"
            : $"{nameof(DryMatterValue)}: {FormatterHelper.Format(DryMatterValue, 4)}; {nameof(Total)}: {FormatterHelper.Format(Total, 4)}";
}
