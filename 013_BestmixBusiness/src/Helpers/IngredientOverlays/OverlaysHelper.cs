/*
 * Fills ingredient overlay descriptions for a customer and works out which sites take part in an
 * overlay calculation. The async overload drops entries whose IngredientId is int.MinValue and
 * fetches the customer's ingredient-id-to-description map through an API function only when
 * something needs filling. It then hands the map to the synchronous overload, which clears or
 * assigns the descriptions. DetermineSitesForOverlayCalculation uses the cached site hierarchy to
 * map each requested site below the entity's site to its set of ancestors.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos;

namespace Bestmix.Business.Helpers.IngredientOverlays;

public class OverlaysHelper
{
    private readonly ISharedBusinessServices _businessServices;

    public OverlaysHelper(ISharedBusinessServices businessServices)
    {
        _businessServices = businessServices;
    }

    public async Task SetIngredientOverlayDescriptionsForCustomer(int customerId, IEnumerable<IHasIngredientOverlayDescription> hasOverlayDescriptions)
    {
        // Materialised with ToList so that Any() and the later pass enumerate the same filtered
        // entries instead of re-running the source query.
        hasOverlayDescriptions = hasOverlayDescriptions.Where(x => x.IngredientId != int.MinValue).ToList();
        Dictionary<int, string> overlaydescriptions = null;
        
        // A customer id of -1 or an empty list skips the API call. The map then stays null, which
        // the next call treats as an instruction to clear every description.
        if (customerId != -1 && hasOverlayDescriptions.Any())
        {
            overlaydescriptions = await GetIngredientOverlayDescriptionsForCustomer(customerId);
        }
        SetIngredientOverlayDescriptionsForCustomer(customerId, hasOverlayDescriptions, overlaydescriptions);
    }

    public void SetIngredientOverlayDescriptionsForCustomer(int customerId, IEnumerable<IHasIngredientOverlayDescription> hasOverlayDescriptions, Dictionary<int, string> overlaydescriptions)
    {
        // Filtered again because this overload is public and can be called directly with an
        // unfiltered list.
        hasOverlayDescriptions = hasOverlayDescriptions.Where(x => x.IngredientId != int.MinValue).ToList();

        if (customerId == -1 || overlaydescriptions == null)
        {
            foreach (IHasIngredientOverlayDescription entity in hasOverlayDescriptions)
            {
                entity.IngredientOverlayDescription = null;
            }

            return;
        }

        // An empty map leaves existing descriptions as they are, whereas a null map clears them.
        if (overlaydescriptions.Any())
        {
            foreach (IHasIngredientOverlayDescription entity in hasOverlayDescriptions)
            {
                entity.IngredientOverlayDescription = overlaydescriptions.GetValueForKey(entity.IngredientId);
            }
        }
    }

    public async Task<Dictionary<int, string>> GetIngredientOverlayDescriptionsForCustomer(int customerId)
    {
        Dictionary<int, string> dicOverlayDescription = null;
        if (customerId != -1)
        {
            // The API result's JSON is deserialised into a map keyed by ingredient id; for
            // customer id -1 no call is made and null is returned.
            var result = await _businessServices.ExecuteFunction(ApiFunction.GetIngredientOverlayDescriptionsForCustomer, new Ingredient(), new FunctionArgument().WithInt(customerId));
            dicOverlayDescription = result.Result.Json.FromJson<Dictionary<int, string>>();
        }
        return dicOverlayDescription;
    }

    public async Task<SitesForOverlayCalculation> DetermineSitesForOverlayCalculation(IEnumerable<int> siteIds, int entitySiteId, bool addOwn)
    {
        IEnumerable<Site> allSites = await _businessServices.DomainObjectCache.Cache<Site>(false);
        Hierarchy<Site> siteHierarchy = new(allSites);
        
        // Only runs when at least one site id other than -1 is given; otherwise an empty result is
        // returned.
        if (siteIds != null && siteIds.Any(x => x != -1))
        {
            // Only requested ids that are descendants of the entity's site survive the join, in
            // reversed child order. For example, children [2,3,4] reversed to [4,3,2], joined with
            // requested [2,4,9], give [4,2], and 9 is dropped.
            var children = siteHierarchy.GetChildren(entitySiteId, int.MaxValue);
            children.Reverse();
            siteIds = children.Join(siteIds, childSiteId => childSiteId, siteId => siteId, (childSiteId, siteId) => siteId);

            HashSet<int> allParents = new HashSet<int>();
            
            Dictionary<int, HashSet<int>> parentsByEntitySite = new Dictionary<int, HashSet<int>>(); // HashSet because of dublicate inserting of parents

            foreach (int siteId in siteIds)
            {
                // A site id repeated in the input is processed only once.
                if (!parentsByEntitySite.ContainsKey(siteId))
                {
                    var parents = siteHierarchy.GetParents(siteId, int.MaxValue);
                    var parentsHashSet = new HashSet<int>(parents);

                    allParents.AddRange(parents);
                    
                    // With addOwn the site itself counts among its own ancestors, both in its
                    // per-site set and in the combined set.
                    if (addOwn)
                    {
                        allParents.Add(siteId);
                        parentsHashSet.Add(siteId);
                    }
                    parentsByEntitySite.Add(siteId, parentsHashSet);
                }
            }
            
            // Sites that should be updated if they are without overlay prices
            var withoutOverlayPriceSiteIds = allParents.SkipWhile(x => x != entitySiteId).Skip(1).ToList();
            
            // The second set holds the entries of allParents enumerated after entitySiteId; if
            // entitySiteId is not among them, the set is empty.
            return new SitesForOverlayCalculation(parentsByEntitySite, new HashSet<int>(withoutOverlayPriceSiteIds));
        }

        return new SitesForOverlayCalculation();
    }
}
