/*
 * Selects material price lists and sites whose site overlay prices are read.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
namespace Bestmix.Domain.FunctionArguments.MaterialPriceList;

public class GetMaterialPriceListSiteOverlayPricesDataArg : CustomFunctionArgument
{
    public List<int> MaterialPriceListIds { get; set; }
    public List<int> SiteIds { get; set; }
}
