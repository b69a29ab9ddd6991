/*
 * Holds the outcome of an info-on-top calculation: a mutable InfoOnTopResults record of totals,
 * averages, units and display strings, plus four read-only nullable last-price values. The
 * parameterless constructor starts with an empty record and leaves the last prices null. The full
 * constructor takes the record and the prices from the caller. Only TopValues has a setter, so the
 * record can be replaced or filled in after construction.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendCalculateInfoOnTopResult : CustomFunctionArgument
{
    /// <summary>
    /// Allocates TopValues so callers can assign its fields directly without a null check; every
    /// field of the new record starts as null.
    /// </summary>
    public RecipeMultiblendCalculateInfoOnTopResult()
    {
        TopValues = new InfoOnTopResults();
    }
    
    public RecipeMultiblendCalculateInfoOnTopResult(
        InfoOnTopResults infoOnTopResults,
        double? lastTotalPrice,
        double? lastTotalPriceSingleblend,
        double? lastAveragePrice,
        double? lastAveragePriceSingleblend)
    {
        TopValues = infoOnTopResults;
        LastTotalPrice = lastTotalPrice;
        LastTotalPriceSingleblend = lastTotalPriceSingleblend;
        LastAveragePrice = lastAveragePrice;
        LastAveragePriceSingleblend = lastAveragePriceSingleblend;
    }

    /// <summary>
    /// Settable, unlike the last-price properties, so it can be replaced after construction. The
    /// full constructor accepts null here, in which case TopValues is null.
    /// </summary>
    public InfoOnTopResults TopValues { get; set; }
    public double? LastTotalPrice { get; }
    public double? LastTotalPriceSingleblend { get; }
    public double? LastAveragePrice { get; }
    public double? LastAveragePriceSingleblend { get; }

    /// <summary>
    /// Every member is a nullable auto-property with a public setter, so figures that were never
    /// set read as null rather than zero.
    /// </summary>
    public class InfoOnTopResults
    {
        public int? TotalForecastUnitId { get; set; }
        
        public int? PriceUnitId { get; set; }
        
        public double? TotalVisualForecast { get; set; }
        
        public double? TotalVisualForecastFilter { get; set; }
        
        public double? TotalPrice { get; set; }
        
        public double? TotalPriceSingleblend { get; set; }
        
        public double? TotalPriceFilter { get; set; }
        
        public double? TotalPriceSingleblendFilter { get; set; }
        
        public double? AveragePrice { get; set; }
        
        public double? AveragePriceSingleblend { get; set; }
        
        public double? AveragePriceFilter { get; set; }
        
        public double? AveragePriceSingleblendFilter { get; set; }
        
        public string? ForecastList { get; set; }
        
        public string? OptimizationStatus { get; set; }
        
        public string? AveragePriceUnitDesc { get; set; }
        
        /// <summary>
        /// The difference members in this group are strings, whereas the production difference
        /// members further down are doubles.
        /// </summary>
        public string? TotalPriceDifference { get; set; }
        
        public string? TotalPriceSingleblendDifference { get; set; }
        
        public string? AveragePriceDifference { get; set; }
        
        public string? AveragePriceSingleblendDifference { get; set; }
        
        public double? TotalPriceProduction { get; set; }
        
        public double? TotalPriceDiffProduction { get; set; }
        
        public double? AveragePriceProduction { get; set; }
        
        public double? AveragePriceDiffProduction { get; set; }
        
        public double? TotalPriceProductionFilter { get; set; }
        
        public double? TotalPriceDiffProductionFilter { get; set; }
        
        public double? AveragePriceProductionFilter { get; set; }
        
        public double? AveragePriceDiffProductionFilter { get; set; }
    }
}
