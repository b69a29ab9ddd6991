/*
 * Works out which ingredients in the formula's changed or removed prices the logged-in user may
 * not update. Prices are split into plain pricelist prices (customer overlay id and site overlay
 * id both -1), customer-ingredient prices, customer overlays (customer overlay id set) and site
 * overlays (site overlay id set). Each group is checked against its own permission: update rights
 * on the pricelist, or update rights on the customer or site through the overlay domain type's
 * security property. All offending ingredient ids go into one shared set, so duplicates collapse.
 * An empty set gives a plain Ok, otherwise Ok carries the ids as a list.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

/// <summary>
/// Test if prices exist in such a manner the logged in user lacks update rights for. If so, return list of ingedient ids for these prices.
/// </summary>
[ExecutesSharedFunction(nameof(ApiFunction.FormulaCheckIngredientPricesPermissions))]
public class FormulaCheckIngredientPricesPermissions : BestmixSharedFunctionExecutor<Formula>
{
	/// <summary>
	/// Works on the formula held in Entity; args is not read.
	/// </summary>
	public override Task<FunctionResponse> Execute(FunctionArgument args)
	{
		// --------------------------------------------------------------
		// If there is no ingredientprice there is no right to check...
		// --------------------------------------------------------------
		if (Entity.Prices.IsNullOrEmpty() || Entity.Prices.All(p => !p.HasChanges))
		{
			// Reached only when no price has changes, so removed prices alone can still require a
			// check. Example: two unchanged prices and an empty RemovedPrices return Ok with no
			// payload.
			if (Entity.RemovedPrices.IsNullOrEmpty())
			{
				return FunctionResponse.OkTask();
			}
		}

        // --------------------------------------
        // Init.
        // --------------------------------------
        var notAllowedIngredientIds = new HashSet<int>();

		// --------------------
		// All changed prices
		// --------------------
        var changedPrices        = Entity.Prices.Where(x => x.HasChanges).ToList();
        // Removed prices are taken whole, with no HasChanges filter, since a removal is itself a
        // change.
        var removedPrices        = Entity.RemovedPrices;
        // Both overlay ids at -1 marks a price that sits directly on a pricelist rather than on a
        // customer or site overlay.
        var allChangedPrices     = changedPrices.Where(x => x.IngredientPriceCustomerId == -1 && x.IngredientPriceSiteId == -1).ToList();
        var allRemovedPrices     = removedPrices.Where(x => x.IngredientPriceCustomerId == -1 && x.IngredientPriceSiteId == -1).ToList();
        // A customer ingredient that is on a customer-ingredient pricelist is checked like an
        // ordinary pricelist price. Only customer-ingredient prices not on such a pricelist are
        // routed to the customer check below.
        var changedIngredientPrices = allChangedPrices.Where(p => !p.IsCustomerIngredient || (p.IsCustomerIngredient && p.IsCustomerIngredientPricelist)).ToList();
        var removedIngredientPrices = allRemovedPrices.Where(p => !p.IsCustomerIngredient || (p.IsCustomerIngredient && p.IsCustomerIngredientPricelist)).ToList();
        var changedCustomerIngredientPrices = allChangedPrices.Where(p => p.IsCustomerIngredient && !p.IsCustomerIngredientPricelist).ToList();
        var removedCustomerIngredientPrices = allRemovedPrices.Where(p => p.IsCustomerIngredient && !p.IsCustomerIngredientPricelist).ToList();
        // Includes the pricelists of customer-ingredient prices too, since allChangedPrices holds
        // both kinds; Union drops repeated ids.
        var pricelistIds         = allChangedPrices.Select(x => x.IngredientPricelistId)
	        .Union(allRemovedPrices.Select(x => x.IngredientPricelistId)).ToList();

        var allPricelists        = BusinessServices.ListObjectCache.Get<ListIngredientPricelist>(pricelistIds);
        // Any pricelist id that does not come back from this filter counts as not allowed in the
        // loops below.
        var allowedPricelists    = Permissions.FilterAllowedListObjects(allPricelists, EntityPermission.Update);
        var allowedPricelistIds  = new HashSet<int>(allowedPricelists.Select(pl => pl.Id));

        changedIngredientPrices.ForEach(p =>
        {
	        // Example: a price for ingredient 42 on pricelist 7, while the user may update only
	        // pricelist 3, puts 42 in the set.
	        if (!allowedPricelistIds.Contains(p.IngredientPricelistId))
	        {
		        notAllowedIngredientIds.Add(p.IngredientId);
	        }
        });

        removedIngredientPrices.ForEach(p =>
        {
	        if (!allowedPricelistIds.Contains(p.IngredientPricelistId))
	        {
		        notAllowedIngredientIds.Add(p.IngredientId);
            }
		});

		// -----------------------
		// Customer prices
		// -----------------------

		if ((changedCustomerIngredientPrices.Any() || removedCustomerIngredientPrices.Any()))
		{
			// Distinct customer ids over changed and removed customer-ingredient prices, so each
			// customer is looked up once.
			var customerIds = changedCustomerIngredientPrices
				.Select(ovl => ovl.CustomerId)
				.Union(removedCustomerIngredientPrices.Select(ovl => ovl.CustomerId))
				.Distinct()
				.ToList();

			var listObjects = BusinessServices.ListObjectCache.Get<ListCustomer>(customerIds);
			// Customer-ingredient prices use the same customer-overlay security property as
			// overlays, requiring at least Update.
			listObjects = Permissions.FilterForGivenDomainTypeSecurityProperty(listObjects, BestmixDomainType.IngredientPricelistCustomerOverlay,
				"CustomerId", minimumRequiredPermission: EntityPermission.Update, specificVersionsToCheck: null);

			var customerIdsForCiWithUpdateRights = new HashSet<int>(listObjects.Select(c => c.Id));

			foreach (var bp in changedCustomerIngredientPrices.Where(bp => !customerIdsForCiWithUpdateRights.Contains(bp.CustomerId)).ToList())
				notAllowedIngredientIds.Add(bp.IngredientId);

			foreach (var bp in removedCustomerIngredientPrices.Where(bp => !customerIdsForCiWithUpdateRights.Contains(bp.CustomerId)).ToList())
				notAllowedIngredientIds.Add(bp.IngredientId);
		}

		// -----------------------
		// Customer overlays
		// -----------------------

		var changedOverlays = changedPrices.Where(x => x.IngredientPriceCustomerId != -1).ToList();
		// A price with both a customer and a site overlay id appears both here and in the site
		// lists, so it must pass both checks.
		var removedOverlays = removedPrices.Where(x => x.IngredientPriceCustomerId != -1).ToList();

		// These are site overlays, keyed by SiteId rather than CustomerId.
		var groups = changedPrices.Where(x => x.IngredientPriceSiteId != -1).ToList();
		var removedGroups = removedPrices.Where(x => x.IngredientPriceSiteId != -1).ToList();

		var customerIds1 = changedOverlays
			.Select(ovl => ovl.CustomerId)
			.Union(removedOverlays.Select(ovl => ovl.CustomerId))
			.Distinct()
			.ToList();
		// Runs even when there are no overlays; an empty id list simply yields no allowed
		// customers.
		var allCustomers         = BusinessServices.ListObjectCache.Get<ListCustomer>(customerIds1);
		var customersWithUpdateRights = Permissions.FilterForGivenDomainTypeSecurityProperty(allCustomers, BestmixDomainType.IngredientPricelistCustomerOverlay,
			"CustomerId", minimumRequiredPermission: EntityPermission.Update, specificVersionsToCheck: null);
		var customerIdsWithUpdateRights = new HashSet<int>(customersWithUpdateRights.Select(c => c.Id));

		var siteIds = groups
			.Select(ovl => ovl.SiteId)
			.Union(removedGroups.Select(ovl => ovl.SiteId))
			.Distinct()
			.ToList();
		var allSites         = BusinessServices.ListObjectCache.Get<ListSite>(siteIds);
		// Sites are checked against the site-overlay domain type through its SiteId property.
		var sitesWithUpdateRights = Permissions.FilterForGivenDomainTypeSecurityProperty(allSites, BestmixDomainType.IngredientPricelistSiteOverlay,
			"SiteId", minimumRequiredPermission: EntityPermission.Update, specificVersionsToCheck: null);
		var siteIdsWithUpdateRights = new HashSet<int>(sitesWithUpdateRights.Select(c => c.Id));

		changedOverlays.ForEach(ovl =>
		{
			if (!customerIdsWithUpdateRights.Contains(ovl.CustomerId))
			{
				notAllowedIngredientIds.Add(ovl.IngredientId);
			}
		});

		removedOverlays.ForEach(ovl =>
		{
			if (!customerIdsWithUpdateRights.Contains(ovl.CustomerId))
			{
				notAllowedIngredientIds.Add(ovl.IngredientId);
			}
		});

		groups.ForEach(ovl =>
		{
			if (!siteIdsWithUpdateRights.Contains(ovl.SiteId))
			{
				notAllowedIngredientIds.Add(ovl.IngredientId);
			}
		});

		removedGroups.ForEach(ovl =>
		{
			if (!siteIdsWithUpdateRights.Contains(ovl.SiteId))
			{
				notAllowedIngredientIds.Add(ovl.IngredientId);
			}
		});

        // -----------
        // Check
        // -----------
		if (!notAllowedIngredientIds.Any())
		{
			// No offending ingredient means Ok without a payload, which callers can tell apart
			// from a returned list.
			return FunctionResponse.OkTask();
		}

		// The ids are copied out of the set, so their order is not defined.
		return FunctionResponse.OkTask(new List<int>(notAllowedIngredientIds));
	}
}
