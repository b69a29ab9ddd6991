/*
 * Works out which changed ingredient prices the current user may not save, returning the affected
 * ingredient ids. The constructor captures the permission set from the context, the changed price
 * records and the optional price list id. The base check covers rows with neither a customer nor a
 * site overlay id and splits them. Plain base prices are tested for update rights on the price
 * list, and customer-ingredient prices per CustomerId against the customer overlay domain type.
 * The customer and site checks filter rows by their overlay id and test update rights on that
 * customer or site.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Security;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.Helpers.Ingredients;

public class IngredientPricePermissions
{
    private readonly IBestmixSharedBusinessServices _businessServices;

    private readonly IPermissionSet _permissions;

    private readonly HashSet<ChangedPriceData> _changedPricesData;

    private readonly int? _ingredientPricelistId;

    public IngredientPricePermissions(IBestmixSharedBusinessServices businessServices,
        HashSet<ChangedPriceData> changedPricesData, int? ingredientPriceListId)
    {
        _businessServices = businessServices;
        _permissions = _businessServices.Context.Permissions;
        _changedPricesData = changedPricesData;
        _ingredientPricelistId = ingredientPriceListId;
    }

    public HashSet<int> GetNotAllowedIngredientIdsFromBase()
    {
        HashSet<int> notAllowedIngredientIds = new HashSet<int>();
        // The first list holds rows whose IsCustomerIngredient is false and the second the
        // customer-ingredient rows, all of them without a customer or site overlay.
        var (baseChangedPricesData, overlayChangedPricesData) = _changedPricesData
            .Where(x => x.IngredientPriceCustomerId == -1 && x.IngredientPriceSiteId == -1).Partition(x => x.IsCustomerIngredient is false);

        // Nothing changed means nothing is refused; base prices without a price list are not checked.
        if (baseChangedPricesData.Count == 0 && overlayChangedPricesData.Count == 0)
        {
            return notAllowedIngredientIds;
        }

        if (baseChangedPricesData.Count != 0 && _ingredientPricelistId.HasValue) // Base pricelist has changed, these are the ingredient prices that have changed, so we can just return the ids of these ingredients.
        {
            var pricelist = _businessServices.ListObjectCache.Get<ListIngredientPricelist>(_ingredientPricelistId!.Value); // If there are base prices that have changed, the price list id must be set.
            // The single price list is filtered for update rights; an empty result refuses every
            // base-changed ingredient.
            if (_permissions.FilterAllowedListObjects([pricelist], EntityPermission.Update).Any() is false)
            {
                notAllowedIngredientIds.AddRange(baseChangedPricesData.Select(x => x.MaterialTypedId.Id)
                    .ToList());
            }
        }

        if (overlayChangedPricesData.Count != 0) // customer overlay has changed, these are the customer prices that have changed
        {
            // These rows carry their customer in CustomerId, because IngredientPriceCustomerId is
            // -1 here by the filter above.
            HashSet<int> customerIds = overlayChangedPricesData.Select(x => x.CustomerId).ToHashSet();
            List<ListCustomer> customers = _businessServices.ListObjectCache.Get<ListCustomer>(customerIds);
            // Keeps only customers the user may update for the customer overlay domain type,
            // checked through the "CustomerId" security property.
            customers = _permissions.FilterForGivenDomainTypeSecurityProperty(customers, BestmixDomainType.IngredientPricelistCustomerOverlay, "CustomerId", EntityPermission.Update);
            HashSet<int> allowedCustomerIds = customers.Select(x => x.Id).ToHashSet();
            // The return only ends the lambda for that row, so every row is still checked.
            overlayChangedPricesData.ForEach(x =>
                {
                    if (allowedCustomerIds.Contains(x.CustomerId) is false)
                    {
                        notAllowedIngredientIds.Add(x.MaterialTypedId.Id);
                        return;
                    }
                });
        }

        return notAllowedIngredientIds;
    }

    public HashSet<int> GetNotAllowedIngredientIdsFromCustomers()
    {
        HashSet<int> notAllowedIngredientIds = new HashSet<int>();
    
        // A row with both a customer and a site overlay id is checked here and again in
        // GetNotAllowedIngredientIdsFromSites.
        var changedCustomerPrices = _changedPricesData
            .Where(x => x.IngredientPriceCustomerId != -1)
            .ToList();

        if (changedCustomerPrices.Any() is false)
        {
            return notAllowedIngredientIds;
        }

        // Distinct loads each customer once. For example, with rows for customers 4, 4 and 7 where
        // only 4 may be updated, only the ingredient ids of the rows for 7 are refused.
        var changedCustomerIds = changedCustomerPrices.Select(x => x.IngredientPriceCustomerId).Distinct().ToList();
        List<ListCustomer> customers = _businessServices.ListObjectCache.Get<ListCustomer>(changedCustomerIds);
        customers = _permissions.FilterForGivenDomainTypeSecurityProperty(customers, BestmixDomainType.IngredientPricelistCustomerOverlay, "CustomerId", EntityPermission.Update);
        HashSet<int> customerIdsWithUpdateRights = new HashSet<int>(customers.Select(x => x.Id));
        changedCustomerPrices.ForEach(x =>
        {
            if (customerIdsWithUpdateRights.Contains(x.IngredientPriceCustomerId) is false)
            {
                // The HashSet adds an ingredient once, even when several refused rows share it.
                notAllowedIngredientIds.Add(x.MaterialTypedId.Id);
            }
        });
        return notAllowedIngredientIds;
    }
    
    public HashSet<int> GetNotAllowedIngredientIdsFromSites()
    {
        HashSet<int> notAllowedIngredientIds = new HashSet<int>();
    
        var changedSitePrices = _changedPricesData
            .Where(x => x.IngredientPriceSiteId != -1)
            .ToList();

        if (changedSitePrices.Any() is false)
        {
            return notAllowedIngredientIds;
        }

        var changedSiteIds = changedSitePrices.Select(x => x.IngredientPriceSiteId).Distinct().ToList();
        List<ListSite> sites = _businessServices.ListObjectCache.Get<ListSite>(changedSiteIds);
        // Same check as for customers, but against the site overlay domain type and the "SiteId"
        // security property.
        sites = _permissions.FilterForGivenDomainTypeSecurityProperty(sites, BestmixDomainType.IngredientPricelistSiteOverlay, "SiteId", EntityPermission.Update);
        HashSet<int> siteIdsWithUpdateRights = new HashSet<int>(sites.Select(x => x.Id));
        changedSitePrices.ForEach(x =>
        {
            if (siteIdsWithUpdateRights.Contains(x.IngredientPriceSiteId) is false)
            {
                // Rows whose site is missing from the cache result are treated the same as sites
                // without update rights.
                notAllowedIngredientIds.Add(x.MaterialTypedId.Id);
            }
        });
        return notAllowedIngredientIds;
    }
}
