/*
 * Contract for composition display data: a read-only Visual amount, amount base name and two
 * flags.
 */
namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasFormulaCompositionDecoration
{
    double? VisualAmountOnType { get; }

    string? AmountBaseName { get; set; }

    bool IsPriceOverlay { get; set; }

    bool Not100Percent { get; set; }
}
