/*
 * Carries the last total price and last average price, each kept for multiblend and for
 * singleblend, plus flags and a decimal count for the multiblend info-on-top calculation. Every
 * property is get-only, so the object cannot change after construction.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class MultiblendCalculateInfoOnTopData : CustomFunctionArgument
    {
        public MultiblendCalculateInfoOnTopData(double? lastTotalPrice, double? lastTotalPriceSingleblend, double? lastAveragePrice, 
            double? lastAveragePriceSingleblend, bool updateOptimizeResults, int numberOfDecimals,
            bool compareWithProduction)
        {
            LastTotalPrice = lastTotalPrice;
            LastTotalPriceSingleblend = lastTotalPriceSingleblend;
            LastAveragePrice = lastAveragePrice;
            LastAveragePriceSingleblend = lastAveragePriceSingleblend;
            UpdateOptimizeResults = updateOptimizeResults;
            NumberOfDecimals = numberOfDecimals;
            CompareWithProduction = compareWithProduction;
        }

        /// <summary>
        /// Each of the four price values is nullable, so null can be passed for any of them.
        /// </summary>
        public double? LastTotalPrice { get; }
        public double? LastTotalPriceSingleblend { get; }
        public double? LastAveragePrice { get; }
        public double? LastAveragePriceSingleblend { get; }
        public bool UpdateOptimizeResults { get; }
        /// <summary>
        /// Stored as given; the constructor does not check its range.
        /// </summary>
        public int NumberOfDecimals { get;}
        public bool CompareWithProduction { get; }
    }
}
