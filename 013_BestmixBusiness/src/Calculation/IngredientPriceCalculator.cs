using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Ingredients;

namespace Bestmix.Business.Calculation
{
    public class IngredientPriceCalculator
    {
        public IngredientPriceCalculator()
        {

        }

        public List<PriceListCalculationResult> CollectPriceListCalculationResults(List<PriceListCalculationData> calculationData
            , Dictionary<int, IngredientPricelist> cachedPriceListsById
            , List<PriceData> removedPrices)
        {
            var calculatedPriceLists = new List<PriceListCalculationResult>();

            //per priceList 
            foreach (PriceListCalculationData data in calculationData)
            {
                // The cached price list is cloned so overlays applied later change only this
                // result, never the shared cache; a price list missing from the cache is skipped
                // without a result.
                var priceList = cachedPriceListsById.GetValueForKey(data.PriceListId)?.Clone();
                if (priceList == null)
                    continue;

                if (data.IngredientIds == null)
                    throw new NorrorelException(NorrorelExceptionCode.ApiFunction, "IngredientIds should not be null here");

                // Only removals on the price list itself (no customer, no site) drop ingredients
                // here; site and customer removals are handled per overlay in ApplyOverlay.
                var ingredientIdsToRemove = removedPrices
                    .Where(x => x.IngredientPricelistId == data.PriceListId &&
                                x.IngredientPriceCustomerId == -1 &&
                                x.IngredientPriceSiteId == -1)
                    .Select(x => x.IngredientId);

                //select ingredientIds and their values 
                List<int> ingredientIds = data.IngredientIds.Where(x => !ingredientIdsToRemove.Contains(x)).ToList();
                IngredientPriceValueCollection ingredientPriceValues = new IngredientPriceValueCollection();

                // The join keeps the order of ingredientIds and drops ids without a price value; a
                // duplicate id in the price list yields one entry per match.
                ingredientPriceValues.AddRange(ingredientIds
                    .Join(priceList.IngredientPriceValues, ingredientId => ingredientId,
                        ingredientPriceValue => ingredientPriceValue.IngredientId,
                        (ingredientId, ingredientPriceValue) => ingredientPriceValue));


                //set ingredientvalues in ingredientpricelist
                priceList.IngredientPriceValues = ingredientPriceValues;

                // IngredientIds keeps the full requested set, including removed ids, so overlays
                // can still add values for them.
                calculatedPriceLists.Add(new PriceListCalculationResult
                {
                    PriceList = priceList,
                    CustomerId = data.CustomerId,
                    SiteId = data.SiteId,
                    IngredientIds = data.IngredientIds
                });
            }

            return calculatedPriceLists;
        }

        /// <summary>
        /// Fills the caller's collections in place: groups results by site and by customer, where
        /// -1 means none, and gathers every site in each site's parent chain plus the customer ids.
        /// </summary>
        public void CollectPriceListsBySiteAndCustomer(List<PriceListCalculationResult> calculatedPriceLists
            , List<IGrouping<int, PriceListWithIngredientIds>> groupBySite
            , ISet<int> necessarySiteIds
            , HierarchyHelper hierarchyHelper
            , List<IGrouping<int, PriceListWithIngredientIds>> groupByCustomer
            , ISet<int> necessaryCustomerIds)
        {
            //collect all relevant priceLists for the sites
            groupBySite.AddRange(calculatedPriceLists.Where(x => x.SiteId != -1).GroupBy(x => x.SiteId, x =>
                new PriceListWithIngredientIds { PriceList = x.PriceList, IngredientIds = x.IngredientIds }));

            //and their parents
            necessarySiteIds.AddRange(groupBySite.Select(x => x.Key).SelectMany(x => hierarchyHelper.GetParentsWithoutBase(x, true, true)));

            //collect all relevant priceLists for the customers
            groupByCustomer.AddRange(calculatedPriceLists.Where(x => x.CustomerId != -1).GroupBy(x => x.CustomerId,
                x => new PriceListWithIngredientIds { PriceList = x.PriceList, IngredientIds = x.IngredientIds }));

            necessaryCustomerIds.AddRange(groupByCustomer.Select(x => x.Key).ToList());
        }

        /// <summary>
        /// Mutates the cloned price lists held in the groups; a result with both a site and a
        /// customer receives the site overlays first and then the customer overlay.
        /// </summary>
        public void UpdateIngredientPrices(bool useFixedCosts, 
            List<IGrouping<int, PriceListWithIngredientIds>> groupBySite, 
            Dictionary<int, Dictionary<int, IngredientPricelistSiteOverlay>> siteOverlaysBySiteAndPriceListId,
            HierarchyHelper hierarchyHelper,
            List<IGrouping<int, PriceListWithIngredientIds>> groupByCustomer, 
            Dictionary<int, Dictionary<int, IngredientPricelistCustomerOverlay>> customerOverlaysByCustomerAndPriceListId,
            List<PriceData> removedPrices)
        {
            //first apply overlays for sites and their parents
            foreach (IGrouping<int, PriceListWithIngredientIds> priceListsBySite in groupBySite)
            {
                //sites and their parents
                int siteId = priceListsBySite.Key;
                // Overlays are applied in the order this list returns, so a later site in the
                // chain overwrites a value set by an earlier one.
                List<int> siteHierarchy = hierarchyHelper.GetParentsWithoutBase(siteId, true, true);

                //applyOverlay through cloned priceLists
                foreach (PriceListWithIngredientIds priceList in priceListsBySite)
                {
                    foreach (int priceListSiteId in siteHierarchy)
                    {
                        var siteOverlay = siteOverlaysBySiteAndPriceListId.GetValueForKey(priceListSiteId)
                            ?.GetValueForKey(priceList.PriceList.Id);
                        if (siteOverlay == null)
                            continue;

                        // Fixed costs come only from the overlay of the site itself, not from its
                        // parents.
                        bool baseSite = useFixedCosts && priceListSiteId == siteId;
                        ApplyOverlay(priceList.PriceList, siteOverlay, priceList.IngredientIds, removedPrices, baseSite);
                    }
                }
            }

            //second apply overlays for customers and their parents
            //it is important that all overlays for site and parents are applied before any overlays for customers and parents
            foreach (IGrouping<int, PriceListWithIngredientIds> priceListsByCustomer in groupByCustomer)
            {
                int customerId = priceListsByCustomer.Key;

                //applyOverlay through cloned priceLists
                foreach (PriceListWithIngredientIds priceList in priceListsByCustomer)
                {
                    var customerOverlay = customerOverlaysByCustomerAndPriceListId.GetValueForKey(customerId)
                        ?.GetValueForKey(priceList.PriceList.Id);
                    if (customerOverlay == null)
                        continue;

                    ApplyOverlay(priceList.PriceList, customerOverlay, priceList.IngredientIds, removedPrices);
                }
            }
        }

        /// <summary>
        /// Merges one overlay into the price list for the given ingredients; prices removed at this
        /// overlay's exact customer and site are not written as overlay values.
        /// </summary>
        private void ApplyOverlay(IngredientPricelist priceList, IngredientPricelistOverlay overlay,
            ISet<int> ingredientIds, List<PriceData> removedPrices, bool useFixedCosts = false)
        {
            // An empty ingredient set leaves the price list unchanged.
            if (!ingredientIds.Any())
                return;

            //get list of removed prices
            var removedIngredientIds = new HashSet<int>(
                removedPrices
                    .Where(x => x.IngredientPricelistId == priceList.Id &&
                                x.IngredientPriceCustomerId == overlay.CustomerId &&
                                x.IngredientPriceSiteId == overlay.SiteId)
                .Select(x => x.IngredientId));

            //retrieve overlay for selected ingredientIds and create dictionary for original prices
            var ingredientIdsList = ingredientIds.ToList();
            // Built before any additions, so an ingredient added in this call is not in the
            // lookup; ToDictionary throws on a duplicate ingredient id in the price list.
            var originalIngredientPrices =
                priceList.IngredientPriceValues.ToDictionary(x => x.IngredientId, x => x);
            var ingredientOverlays = overlay.IngredientPriceValues.Cast<IngredientPriceValue>();

            // Get the overlays for the specific ingredientIds and check if any exist
            if (!ingredientIdsList.Any())
                return;

            ingredientOverlays = from ingredientId in ingredientIdsList
                join ingredientPriceValue in ingredientOverlays on ingredientId equals
                    ingredientPriceValue.IngredientId
                select ingredientPriceValue;

            //loop through overlays
            foreach (IngredientPriceValue ingredientPriceValueOverlay in ingredientOverlays)
            {
                var removedValue = removedIngredientIds.Contains(ingredientPriceValueOverlay.IngredientId);

                //set ingredientvalues in priceList
                //when not found in ingredientvalues of pricelist, add existing values from the overlay for the first time
                if (!originalIngredientPrices.TryGetValue(ingredientPriceValueOverlay.IngredientId,
                        out var originalIngredientPriceValue))
                {
                    // An ingredient missing from the price list starts as a clone of the overlay
                    // value so the overlay object itself is never changed.
                    priceList.IngredientPriceValues.Add(originalIngredientPriceValue = ingredientPriceValueOverlay.Clone());

                    //regardless if the prices have been deleted in the former overlay
                    //set them back to the original price if there was a value in the original
                    //this prevents that a removed overlay is persitent in the dynamic blob-values
                    if (removedValue)
                        originalIngredientPriceValue.Value = null;

                    // Without fixed costs the cloned entry must not carry the overlay's fixed cost
                    // into the price.
                    if (!useFixedCosts)
                        originalIngredientPriceValue.FixedCostValue = null;
                }

                //also set the orignal value back to null if there was a value in the overlay that was deleted in a former overlay  
                //if not, cache has been deleted already, overwrite original price to not have side effects swapping sites/custommers.
                if (!removedValue)
                {
                    // always overwrite original price 
                    if (ingredientPriceValueOverlay.Value != null)
                    {
                        // A null overlay value keeps the price inherited from the list or an
                        // earlier overlay.
                        originalIngredientPriceValue.Value = ingredientPriceValueOverlay.Value;
                    }
                }

                //always set these values  
                if (useFixedCosts)
                {
                    // Fixed cost is added on top of the price, e.g. price 10 and fixed cost 2 give
                    // 12; with no price it becomes 2.
                    originalIngredientPriceValue.FixedCostValue = ingredientPriceValueOverlay.FixedCostValue;

                    if (originalIngredientPriceValue.FixedCostValue != null)
                        originalIngredientPriceValue.Value = (originalIngredientPriceValue.Value ?? 0) +
                                                             originalIngredientPriceValue.FixedCostValue;
                }

                //only set visual value mode if there was a value in the original
                if (!removedValue &&
                    ingredientPriceValueOverlay.Value != null)
                {
                    // VisualValue is assumed non-null here; it records which customer and site
                    // supplied the shown price.
                    originalIngredientPriceValue.VisualValue!.OverlayMode = PriceOverlayMode.OverlayValue;
                    originalIngredientPriceValue.VisualValue.CustomerId = overlay.CustomerId;
                    originalIngredientPriceValue.VisualValue.SiteId = overlay.SiteId;

                    //setting these variables only relevant when using fixedCosts
                    if (originalIngredientPriceValue.FixedCostValue != null && !useFixedCosts)
                        originalIngredientPriceValue.FixedCostValue = null;
                }
            }
        }

    }
}
