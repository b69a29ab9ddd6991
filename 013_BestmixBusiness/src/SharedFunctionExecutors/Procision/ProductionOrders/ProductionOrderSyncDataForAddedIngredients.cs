/*
 * Makes sure the client-side formula cache holds every ingredient named in the arguments. Ids
 * already cached are skipped. If any are missing, one API call fetches them together with customer
 * overlays, site overlays and the customer-to-site mapping for overlay values, and each result set
 * is merged into the cache. When nothing is missing no call is made. The cache lives in shared
 * state passed in-process, so this only runs in a client context.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Ingredients;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.SharedFunctions;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;

[ExecutesSharedFunction(nameof(SharedFunction.ProductionOrderSyncDataForAddedIngredients))]
public class ProductionOrderSyncDataForAddedIngredients : BestmixSharedFunctionExecutor<ProductionOrder>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, $"{nameof(IProcisionSharedState)} needs to remain client side and {nameof(args.PassThroughObject)} is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(SharedFunction.ProductionOrderSyncDataForAddedIngredients)} requires {nameof(IProcisionSharedState)}");

        IProcisionSharedState sharedState = (IProcisionSharedState)args.PassThroughObject;

        ProductionOrderSyncDataForAddedIngredientsArg arguments = args.Json.FromJson<ProductionOrderSyncDataForAddedIngredientsArg>();
        Ensure.NotNull(arguments, $"{nameof(SharedFunction.ProductionOrderSyncDataForAddedIngredients)} requires {nameof(ProductionOrderSyncDataForAddedIngredientsArg)}.");

        // Only ids without an entry in IngredientsById are requested; an empty argument list, or
        // one that is fully cached, leaves this list empty and skips the fetch.
        var missingIngredientIds = arguments.IngredientIds.Where(id => !sharedState.ProcisionFormulaCache.IngredientsById.ContainsKey(id)).ToList();

        if (missingIngredientIds.Any())
        {
            // The customer part of the key is -1 when the order has no product master; the site
            // always comes from the order.
            ProductionOrderFetchDataForAddedIngredientsArg sendArguments = new ProductionOrderFetchDataForAddedIngredientsArg(new CustomerWithSiteKey(Entity.ProductMaster?.CustomerId ?? -1, Entity.SiteId), missingIngredientIds);
            FunctionResponse functionResponse = await ExecuteFunction(ApiFunction.ProductionOrderFetchDataForAddedIngredients, sendArguments);
            FetchDataForAddedIngredientsResult fetchDataForAddedIngredientsResult = functionResponse.Result.Json.FromJson<FetchDataForAddedIngredientsResult>();
            
            // Fetched ingredients overwrite any cached entry with the same id through the indexer.
            fetchDataForAddedIngredientsResult.IngredientRowModels
                .Select(row => row.ToDomainObject())
                .ForEach(ingredient => sharedState.ProcisionFormulaCache.IngredientsById[ingredient.Id] = ingredient);

            // Customer overlays are merged per customer. The inner dictionary is created if the
            // customer is new, and an overlay is added only when that ingredient has none yet, so
            // overlays already in the cache are never replaced.
            foreach (KeyValuePair<int, Dictionary<int, IngredientOverlayRowModel>> outerKv in fetchDataForAddedIngredientsResult.FormulaCacheRowModel.CustomerOverlayByCustomerId)
            {
                int customerId = outerKv.Key;
                Dictionary<int, IngredientOverlayRowModel> customerOverlayRowModels = outerKv.Value;
                var customerOverlayByIngredientId = sharedState.ProcisionFormulaCache.CustomerOverlayByCustomerId.GetOrAddValueForKey(customerId, () => new Dictionary<int, IngredientCustomerOverlay>());
                foreach (KeyValuePair<int, IngredientOverlayRowModel> kv in customerOverlayRowModels)
                {
                    int ingredientId = kv.Key;
                    if (!customerOverlayByIngredientId.ContainsKey(ingredientId))
                    {
                        IngredientCustomerOverlay ingredientCustomerOverlay = kv.Value.ToDomainObject<IngredientCustomerOverlay>();
                        customerOverlayByIngredientId.Add(ingredientId, ingredientCustomerOverlay);
                    }
                }
            }

            // Site overlays follow the same add-only merge, keyed by site id instead of customer
            // id.
            foreach (KeyValuePair<int, Dictionary<int, IngredientOverlayRowModel>> outerKv in fetchDataForAddedIngredientsResult.FormulaCacheRowModel.SiteOverlayBySiteId)
            {
                int siteId = outerKv.Key;
                Dictionary<int, IngredientOverlayRowModel> siteOverlayRowModels = outerKv.Value;
                var siteOverlayByIngredientId = sharedState.ProcisionFormulaCache.SiteOverlayBySiteId.GetOrAddValueForKey(siteId, () => new Dictionary<int, IngredientSiteOverlay>());
                foreach (KeyValuePair<int, IngredientOverlayRowModel> kv in siteOverlayRowModels)
                {
                    int ingredientId = kv.Key;
                    if (!siteOverlayByIngredientId.ContainsKey(ingredientId))
                    {
                        IngredientSiteOverlay ingredientCustomerOverlay = kv.Value.ToDomainObject<IngredientSiteOverlay>();
                        siteOverlayByIngredientId.Add(ingredientId, ingredientCustomerOverlay);
                    }
                }
            }

            // Unlike the overlays, the customer-to-site mapping overwrites existing entries, so
            // the fetched site wins for each customer it names.
            foreach (KeyValuePair<int, int> kv in fetchDataForAddedIngredientsResult.FormulaCacheRowModel.SiteIdForOverlayValuesByCustomerId)
            {
                int customerId = kv.Key;
                int siteId = kv.Value;
                sharedState.ProcisionFormulaCache.SiteIdForOverlayValuesByCustomerId[customerId] = siteId;
            }
        }

        return FunctionResponse.Ok();
    }
}
