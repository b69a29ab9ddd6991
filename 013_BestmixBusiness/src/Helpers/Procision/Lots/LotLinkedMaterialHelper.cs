/*
 * Links a lot to a product master and its active product version. With no master id, the lot's
 * master is cleared and an empty list is returned; otherwise the products linked to the master are
 * fetched through the shared function executor. If one of them is marked active, the lot takes the
 * master id, the master's site and that product's id as linked material. If none is, master and
 * site are cleared and the linked material is reset.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Business.Helpers.Procision.Lots
{
    public class LotLinkedMaterialHelper
    {
        private readonly IBestmixSharedBusinessServices _sharedBusinessServices;

        public LotLinkedMaterialHelper(IBestmixSharedBusinessServices sharedBusinessServices)
        {
            _sharedBusinessServices = sharedBusinessServices;
        }

        public async Task<List<ListProduct>> SetProductMasterAndReturnLinkedProducts(Lot lot, int? productMasterId)
        {
            if (!productMasterId.HasValue)
            {
                var result1 = new List<ListProduct>();
                lot.ProductMasterId = null;
                return result1;
            }

            var response = await _sharedBusinessServices.ExecuteFunction(ApiFunction.GetProductsLinkedToMaster, new Product(), new FunctionArgument().WithInt(productMasterId), null);
            var products = response.Result.Json.FromJson<List<ListProduct>>();
            // SingleOrDefault throws if more than one linked product is marked active.
            var versionIdToSet = products.SingleOrDefault(p => p.ActiveVersion)?.Id;
            if (versionIdToSet == null)
            {
                lot.ProductMasterId = lot.SiteId = null;
                SetProductVersion(lot, null);
                return products;
            }

            lot.ProductMasterId = productMasterId;
            var productMaster = _sharedBusinessServices.ListObjectCache.Get<ListProductMaster>(productMasterId.Value);
            lot.SiteId = productMaster.SiteId;
            SetProductVersion(lot, versionIdToSet);
            return products;
        }

        public void SetProductVersion(Lot lot, int? productVersionId)
        {
            // A null version is stored as 0.
            lot.LinkedMaterialId = productVersionId ?? 0;
        }
    }
}
