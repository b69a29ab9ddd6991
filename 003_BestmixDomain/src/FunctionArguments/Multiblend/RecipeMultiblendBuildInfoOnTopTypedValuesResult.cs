/*
 * Returns the built typed values together with four nullable price figures, all set by the
 * constructor into get-only properties. A null price stays null rather than being turned into
 * zero.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.ExtraInformationValues;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendBuildInfoOnTopTypedValuesResult : CustomFunctionArgument
{
    public RecipeMultiblendBuildInfoOnTopTypedValuesResult(
        List<ExtraInformationTypedValue> typedValues,
        double? lastTotalPrice,
        double? lastTotalPriceSingleblend,
        double? lastAveragePrice,
        double? lastAveragePriceSingleblend)
    {
        TypedValues = typedValues;
        LastTotalPrice = lastTotalPrice;
        LastTotalPriceSingleblend = lastTotalPriceSingleblend;
        LastAveragePrice = lastAveragePrice;
        LastAveragePriceSingleblend = lastAveragePriceSingleblend;
    }

    /// <summary>
    /// Holds the caller's list instance: the property is read-only, but the list itself can still
    /// be modified through it.
    /// </summary>
    public List<ExtraInformationTypedValue> TypedValues { get; }
    public double? LastTotalPrice { get; }
    public double? LastTotalPriceSingleblend { get; }
    public double? LastAveragePrice { get; }
    public double? LastAveragePriceSingleblend { get; }
}
