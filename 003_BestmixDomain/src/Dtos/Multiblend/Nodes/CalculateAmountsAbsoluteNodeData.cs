/*
 * Holds a dry matter value and a reference value for a calculation node, and renders them as one
 * display line.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;

namespace Bestmix.Domain.Dtos.Multiblend.Nodes;

public struct CalculateAmountsAbsoluteNodeData : IHasDisplayValue
{
    /// <summary>
    /// Stays false in a default instance, so DisplayValue shows NONE until the constructor has run.
    /// </summary>
    private readonly bool _initialized;

    public CalculateAmountsAbsoluteNodeData(double dryMatterValue, double referenceValue)
    {
        DryMatterValue = dryMatterValue;
        ReferenceValue = referenceValue;
        _initialized = true;
    }

    public double DryMatterValue { get; set; }

    public double ReferenceValue { get; set; }

    public string DisplayValue
        => !_initialized
            ? "NONE"
            : $"{nameof(DryMatterValue)}: {FormatterHelper.Format(DryMatterValue, 4)}; {nameof(ReferenceValue)}: {FormatterHelper.Format(ReferenceValue, 4)}";
}
