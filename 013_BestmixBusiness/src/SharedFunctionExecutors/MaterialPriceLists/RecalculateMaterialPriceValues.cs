/*
 * Recomputes the displayed values of a material price list's price values. The list object for
 * this list's MaterialPriceListId is cached first, and then HasMaterialPricesHelper sets the
 * visual values for the entity and all of its MaterialPriceValues.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers.HasMaterialPrices;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.SharedFunctionExecutors.MaterialPriceLists;

[ExecutesSharedFunction(nameof(RecalculateMaterialPriceValues))]
public class RecalculateMaterialPriceValues : BestmixSharedFunctionExecutor<MaterialPriceList>
{
  public override async Task<FunctionResponse> Execute(FunctionArgument args)
  {
    int? materialTypedId = args.Int;

    // Awaited in full before the helper is created, so the caching finishes before any visual
    // value is set.
    await BusinessServices.ListObjectCache.CacheListObjects<ListMaterialPriceList>([Entity.MaterialPriceListId]);
    HasMaterialPricesHelper materialPricesHelper = new HasMaterialPricesHelper(BusinessServices);
    await materialPricesHelper.SetVisualValues(Entity, Entity.MaterialPriceValues);

    return FunctionResponse.Ok();
  }
}
