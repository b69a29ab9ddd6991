/*
 * Holds a node's visual main percentage and absolute amount, with the parent's evaporation factor
 * and its own, all fixed at construction. The dry matter, reference and external sum values start
 * as null and are filled later through setters. DisplayValue shows only the two main amounts, or
 * NONE for a default instance.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;

namespace Bestmix.Domain.Dtos.Multiblend.Nodes;

public struct VisualAmountsMainNodeData : IHasDisplayValue, IVisualAmountsMainForNode
{
    private readonly bool _initialized;

    public VisualAmountsMainNodeData(double? visualAmountPercentageMain, double? visualAmountAbsoluteMain,
        double evaporationFactorParent, double evaporationFactor)
    {
        VisualAmountPercentageMain = visualAmountPercentageMain;
        VisualAmountAbsoluteMain = visualAmountAbsoluteMain;
        EvaporationFactorParent = evaporationFactorParent;
        EvaporationFactor = evaporationFactor;

        // Derived values start as null, which keeps a not-yet-computed value apart from a computed
        // zero.
        VisualAmountAbsoluteDMMain = null;
        VisualAmountAbsoluteRefMain = null;
        VisualAmountPercentageDMMain = null;
        VisualAmountPercentageRefMain = null;
        VisualAmountPercentageExternalSum = null;

        _initialized = true;
    }


    public double? VisualAmountPercentageMain { get; }

    public double? VisualAmountAbsoluteMain { get; }

    /// <summary>
    /// These are mutable members of a struct, so a change made to a copy does not reach the
    /// original.
    /// </summary>
    public double? VisualAmountAbsoluteDMMain { get; set; }

    public double? VisualAmountAbsoluteRefMain { get; set; }

    public double? VisualAmountPercentageDMMain { get; set; }

    public double? VisualAmountPercentageRefMain { get; set; }

    public double? VisualAmountPercentageExternalSum { get; set; }

    public double EvaporationFactorParent { get; }

    public double EvaporationFactor { get; }


    public string DisplayValue
        => !_initialized
            ? "NONE"
            : $"{nameof(VisualAmountPercentageMain)}: {FormatterHelper.Format(VisualAmountPercentageMain, 2)}; {nameof(VisualAmountAbsoluteMain)}: {FormatterHelper.Format(VisualAmountAbsoluteMain, 2)}";
}
