/*
 * A plain holder of nullable doubles for one value. It covers the value on product, per serving
 * with and without dilutor, and per day, plus the matching product amounts and Ri percentages. Any
 * value left unassigned stays null.
 */
namespace Bestmix.Domain.Dtos.Formulas;

public class ServingValues
{
    public double? OnProductValue { get; set; }
    public double? ServingOnProductValue { get; set; }
    public double? PerServingValue { get; set; }
    public double? PerServingWithoutDilutorValue { get; set; }
    public double? PerDayValue { get; set; }

    public double? ServingOnProductProductValue { get; set; }
    public double? PerServingProductValue { get; set; }
    public double? PerDayProductValue { get; set; }

    public double? Ri { get; set; }
    public double? OnProductPercentageRi { get; set; }
    public double? PerServingPercentageRi { get; set; }
    public double? PerServingWithoutDilutorPercentageRi { get; set; }
    public double? ServingOnProductPercentageRi { get; set; }
    public double? PerDayPercentageRi { get; set; }
}
