/*
 * Holds consolidated absolute amounts (total, dry matter and reference) with matching percentages
 * that stay null until a later step sets them.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;

namespace Bestmix.Domain.Dtos.Multiblend.Nodes;

public struct VisualConsolidatedAmounts : IHasDisplayValue
{
    private readonly bool _initialized;

    /// <summary>
    /// All three absolutes are required and non-nullable, and the percentages cannot be given here.
    /// </summary>
    public VisualConsolidatedAmounts(double visualAmountAbsolute, double visualAmountAbsoluteDM, double visualAmountAbsoluteRef)
    {
        VisualAmountAbsolute = visualAmountAbsolute;
        VisualAmountAbsoluteDM = visualAmountAbsoluteDM;
        VisualAmountAbsoluteRef = visualAmountAbsoluteRef;

        VisualAmountPercentage = null;
        VisualAmountPercentageDM = null;
        VisualAmountPercentageRef = null;

        _initialized = true;
    }

    public double VisualAmountAbsolute { get; set; }

    public double VisualAmountAbsoluteDM { get; set; }

    public double VisualAmountAbsoluteRef { get; set; }

    public double? VisualAmountPercentage { get; set; }

    public double? VisualAmountPercentageDM { get; set; }

    public double? VisualAmountPercentageRef { get; set; }

    /// <summary>
    /// Shows the total absolute and its percentage even while the percentage is still null. A
    /// default instance shows NONE.
    /// </summary>
    public string DisplayValue
        => !_initialized
            ? "NONE"
            : $"{nameof(VisualAmountAbsolute)}: {FormatterHelper.Format(VisualAmountAbsolute, 2)}; {nameof(VisualAmountPercentage)}: {FormatterHelper.Format(VisualAmountPercentage, 2)}";
}
