
/*
 * Option flags for formula price calculation: margin, discount and the price-diff and
 * calculation-price exclusions default off, while the remaining options default on.
 */
namespace Bestmix.Business.Helpers.Formulas;

public class FormulaCalculatePricesParameters
{
    /// <summary>
    /// Has no initializer, so it stays null unless set.
    /// </summary>
    public double? Factor { get; set; }

    public bool ApplyMargin { get; set; } = false;

    public bool ExcludePriceDiffs { get; set; } = false;

    public bool ApplyDiscount { get; set; } = false;

    public bool UpdatePricesOnTop { get; set; } = true;

    public bool AvoidCalculationPrice { get; set; } = false;

    public bool ApplyAddedCost { get; set; } = true;

    public bool ApplyProductionCost { get; set; } = true;
}
