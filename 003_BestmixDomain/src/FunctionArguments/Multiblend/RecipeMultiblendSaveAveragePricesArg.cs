/*
 * Carries average prices to save against one price list. Both properties have public setters, so
 * the list or the price list id can be replaced after construction.
 */
using System.Collections.Generic;

using Norrorel.Framework.Core;

using Bestmix.Domain.Dtos.Multiblend.Models;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendSaveAveragePricesArg : CustomFunctionArgument
{
    public RecipeMultiblendSaveAveragePricesArg(List<AveragePrices> prices, int priceListId)
    {
        AveragePrices = prices;
        PriceListId = priceListId;
    }

    public int PriceListId { get; set; }

    public List<AveragePrices> AveragePrices { get; set; }
}
