/*
 * Carries the materials whose site overlay prices changed and are to be saved.
 */
using Bestmix.Domain.Dtos.MaterialPriceLists;
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.MaterialPriceList;
public class SaveMaterialPriceListSiteOverlayPricesDataArg : CustomFunctionArgument
{
    public List<MaterialPriceListSiteOverlays> ChangedMaterials { get; set; }
}
