/*
 * Selects material price lists and customers whose customer overlay prices are read.
 */
#nullable disable
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.MaterialPriceList;

public class GetMaterialPriceListCustomerOverlayPricesDataArg : CustomFunctionArgument
{
    public List<int> MaterialPriceListIds { get; set; }
    public List<int> CustomerIds { get; set; }
}
