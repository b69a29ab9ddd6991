using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;

namespace Bestmix.Business.Helpers.RationProjects;

/// <summary>
/// This class handles the removal of a <see cref="FormulaProjectMaterialPrice"/> when it is a customer ingredient price. It retrieves the prices for the site hierarchy using the <see cref="SiteHierarchyHelper"/> and
/// it searches for the overlay or general prices in the site hierarchy. After doing all these, it assigns the removed prices for all customers.
/// It only works with one ingredient. 
/// </summary>
public class RationProjectRemoveCustomerIngredientPriceHelper : RationProjectRemoveIngredientPriceBase
{
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="businessServices"> The repository provider object. </param>
    /// <param name="entity"> The <see cref="RationProject"/> object. </param>
    public RationProjectRemoveCustomerIngredientPriceHelper(IBestmixSharedBusinessServices businessServices, RationProject entity) : base(businessServices, entity) { }


    /// <inheritdoc />
    public override async Task RemoveIngredientPrice(int filterSiteId, FormulaProjectMaterial formulaProjectMaterial, FormulaProjectMaterialPrice removedPrice)
    {
        // Later steps read the ingredient, price converter and hierarchy helper from fields, so
        // these three assignments must happen before FindPrice.
        _ingredient = _businessServices.ListObjectCache.Get<ListIngredient>(formulaProjectMaterial.MaterialTypedId.Id);

        UnitConverterPrice unitConverterPrice = await UnitConverterFactory.BuildUnitPriceConverter(_businessServices);

        _priceConverter = unitConverterPrice;
        
        _hierarchyHelper = await GetHierarchyHelper();
        
        await FindPrice(filterSiteId, formulaProjectMaterial, removedPrice);

        // No replacement price was found, so the material and its parent and child sites are left
        // as they are.
        if (_priceData is null)
        {
            return;
        }
        
        // Parents and children are updated after the material because their fallback paths read
        // _priceData set by FindPrice.
        UpdateMaterial(filterSiteId, formulaProjectMaterial);

        UpdateParentSites(filterSiteId, formulaProjectMaterial, removedPrice);

        UpdateChildSites(filterSiteId, formulaProjectMaterial, removedPrice);
    }


    /// <summary>
    /// Find the price based on prices of the hierarchy, or the default one. 
    /// </summary>
    private async Task FindPrice(int filterSiteId, FormulaProjectMaterial formulaProjectMaterial, FormulaProjectMaterialPrice removedPrice)
    {
        //if the removed price is not for a customer, it means it is a generic price that is used on project level, and there is no need for this helper.
        if (removedPrice.IsPriceDefault)
        {
            return;
        }

        //if the material is for multiple customers, we also need the prices for general (-1) customer.
        //the list that contains the parent site id will contain also the base site (that has the Id -1), so when it is count is 1, only the base site available. In this case, we can use directly to -1 for this step.
        int filterSiteIdForHierarchy = formulaProjectMaterial.CustomerId != -1 ? -1 : filterSiteId;

        // The list always ends with the base site -1, so a count of 1 means no real site exists
        // above it.
        List<int> currentWithParentSiteIdList = _hierarchyHelper.GetParents(filterSiteIdForHierarchy, true, true);
        //if one site available (base site), directly go for the defaults.
        if (currentWithParentSiteIdList.Count == 1)
        {
            GetDefaultPrice(formulaProjectMaterial, removedPrice);
        }
        else
        {
            // Overlays must be cached before the site search, which reads _overlayPricesBySiteId.
            await CacheOverlayValues(filterSiteIdForHierarchy);

            //if we didn't find prices in the customer, go and check for the site level hierarchy prices.
            GetPriceFromSiteOverlays(formulaProjectMaterial, removedPrice, currentWithParentSiteIdList);

            //if we didn't find site level price, we need to cache and look for the general prices
            if (_priceData is not null)
            {
                return;
            }

            // General values are loaded only when no overlay price matched, so the cost is paid
            // only on this fallback.
            await CacheGeneralValue();

            GetGeneralPrice(formulaProjectMaterial, removedPrice, filterSiteId);

            //if we didn't find a customer or site level price, we need to install the defaults
            if (_priceData is not null)
            {
                return;
            }

            GetDefaultPrice(formulaProjectMaterial, removedPrice);
        }
    }


    /// <summary>
    /// Search up the hierarchy for a price for the current customer.
    /// </summary>
    private void GetPriceFromSiteOverlays(FormulaProjectMaterial formulaProjectMaterial, FormulaProjectMaterialPrice removedPrice, List<int> currentWithParentSiteIdList)
    {
        // The last entry is passed on as the site to compare with the overlay's SiteId when
        // deciding whether to take its fixed cost.
        int parentCustomerId = currentWithParentSiteIdList.Last();

        // Built from the list, the stack pops the last entry first, so the search runs from that
        // end of the list toward its front.
        Stack<int> sitesForCalc = new Stack<int>(currentWithParentSiteIdList);

        // Nothing to search when no overlays are cached or only the base site -1 is left.
        if (!_overlayPricesBySiteId.Any() || !sitesForCalc.Any() || sitesForCalc.Count == 1 && sitesForCalc.First() == -1)
        {
            return;
        }

        int currentSiteId;

        do
        {
            NewValueResult result = new NewValueResult();

            currentSiteId = sitesForCalc.Pop();

            // A site whose price is already in the removal list for this customer is skipped, so
            // the removed price is never chosen again.
            if (!IsPriceAlreadyRemoved(formulaProjectMaterial, currentSiteId, removedPrice.IngredientPriceCustomerId, result) && _overlayPricesBySiteId.TryGetValue(currentSiteId, out IngredientPricelistSiteOverlay overlayPrice) &&
                GetResultAfterCustomerOverlay(overlayPrice, parentCustomerId, result))
            {
                _priceData = CreatePriceData(currentSiteId, true, false, false);

                // The found site is checked again against the removal list under the new price's
                // own site and customer ids before it is applied.
                if (!IsPriceAlreadyRemoved(formulaProjectMaterial, _priceData.IngredientPriceSiteId, _priceData.IngredientPriceCustomerId, result))
                {
                    SetChangedPrice(_priceData, result);
                    // Clearing the stack ends the loop at the first usable site.
                    sitesForCalc.Clear();
                }
            }
        } while (currentSiteId != -1 && sitesForCalc.Any());
    }


    /// <summary>
    /// Search for a customer overlay for the price until base level reached.
    /// </summary>
    private static bool GetResultAfterCustomerOverlay(IngredientPricelistSiteOverlay overlayPrice, int currentSiteId, NewValueResult result)
    {
        // Only the first price value of an overlay is used.
        result.NewPrice = overlayPrice.IngredientPriceValues.First().Value;
        // Fixed cost is taken only when the overlay belongs to the compared site; otherwise any
        // earlier value is kept.
        result.NewFixedCost = currentSiteId == overlayPrice.SiteId ? overlayPrice.IngredientPriceValues.First().FixedCostValue : result.NewFixedCost;
        result.IsPersistedPrice = true;

        return result.NewPrice.HasValue;
    }


    /// <summary>
    /// Search for a general price (general overlay, general site price, market price), and assign the prices.
    /// </summary>
    private void GetGeneralPrice(FormulaProjectMaterial formulaProjectMaterial, FormulaProjectMaterialPrice removedPrice, int filterSiteId)
    {
        //don't remove general/default prices for project-material-customer itself
        
        if (formulaProjectMaterial.RemovedPrices.TryGetValue(-1, out var removedPricesForCustomerId) && removedPricesForCustomerId.TryGetValue(removedPrice.IngredientPriceCustomerId, out var removedPriceForCustomerId) && removedPriceForCustomerId.IsPriceGeneral)
        {
            return;
        }

        NewValueResult result = new NewValueResult();
        result.NewPrice = _ingredientPriceValue?.Value;
        result.IsPersistedPrice = true;

        GetFixedCostAfterCustomerOverlay(filterSiteId, result);

        // Only a changed price is applied; with no general value and no fixed cost the search
        // falls through to defaults.
        if (result.IsNewPrice)
        {
            _priceData = CreatePriceData(-1, false, true, false);

            //don't set changes if the price is already in removal list.
            if (IsPriceAlreadyRemoved(formulaProjectMaterial, _priceData.IngredientPriceSiteId, _priceData.IngredientPriceCustomerId, result))
            {
                return;
            }

            SetChangedPrice(_priceData, result);
        }
    }


    /// <summary>
    /// Check whether the fixed price is overlayed at customer level and set the fixed cost value
    /// </summary>
    private void GetFixedCostAfterCustomerOverlay(int filterSiteId, NewValueResult result)
    {
        if (_overlayPricesBySiteId.TryGetValue(filterSiteId, out IngredientPricelistSiteOverlay overlay))
        {                                                               
            result.NewFixedCost = overlay.IngredientPriceValues.First().FixedCostValue;
        }
    }


    /// <summary>
    /// Update the site level prices, after the material is updated with the removed price.
    /// </summary>
    private void UpdateParentSites(int filterSiteId, FormulaProjectMaterial formulaProjectMaterial, FormulaProjectMaterialPrice removedPrice)
    {
        List<int> currentWithParentSiteIdList = _hierarchyHelper.GetParents(filterSiteId, true, true);

        //remove the $filter site id
        Stack<int> parentsAndNode = new Stack<int>(currentWithParentSiteIdList);

        // The top of the stack is the filter site itself, already handled by UpdateMaterial, so
        // only its parents remain.
        parentsAndNode.Pop();

        if (!parentsAndNode.Any())
        {
            return;
        }

        //remove the $filter site id
        Dictionary<int, FormulaProjectMaterialPrice> priceDictionary = formulaProjectMaterial.Prices.Where(x => x.Key != filterSiteId).ToDictionary(x => x.Key, x => x.Value);

        do
        {
            NewValueResult result = new NewValueResult();

            int currentSiteId = parentsAndNode.Pop();

            // Only parents that took their price from the same source site as the removed price
            // need a new one.
            if (priceDictionary.TryGetValue(currentSiteId, out FormulaProjectMaterialPrice existingParentPriceData) && existingParentPriceData.IngredientPriceSiteId == removedPrice.IngredientPriceSiteId)
            {
                UpdateParentPriceAfterCustomerOverlay(formulaProjectMaterial, existingParentPriceData, currentSiteId, result);

                SetChangedPrice(existingParentPriceData, result);
            }
        } while (parentsAndNode.Any());
    }


    /// <summary>
    /// Search for the site overlay level in the siteId hierarchy.
    /// </summary>
    private void UpdateParentPriceAfterCustomerOverlay(FormulaProjectMaterial formulaProjectMaterial, FormulaProjectMaterialPrice existingParentPriceData, int parentSiteId, NewValueResult result)
    {
        // Parent ids are tried in descending order, and the first overlay not in the removal list
        // wins.
        foreach (int currentParentSiteId in _hierarchyHelper.GetParentsWithoutBase(parentSiteId, true, true).OrderDescending())
        {
            //price
            if (_overlayPricesBySiteId.TryGetValue(currentParentSiteId, out IngredientPricelistSiteOverlay overlay))
            {
                result.NewPrice = overlay.IngredientPriceValues.First().Value;
                // A fixed cost found at a nearer site is kept; later overlays only fill it when
                // still null.
                result.NewFixedCost = result.NewFixedCost ?? overlay.IngredientPriceValues.First().FixedCostValue;
            }

            if (result.NewPrice is not null && !IsPriceAlreadyRemoved(formulaProjectMaterial, currentParentSiteId, -1, result))
            {
                existingParentPriceData.IngredientPriceSiteId = currentParentSiteId;
                existingParentPriceData.IngredientPriceCustomerId = -1;

                return;
            }
        }
        
        result.NewPrice ??= _ingredientPriceValue?.Value;
        // With no overlay or general price, the setting's price is used, except when a fixed cost
        // exists, or when the no-price action is IngredientNotAvailable and material availability
        // is applied; then the price stays null.
        result.NewPrice ??= _priceData.FixedCostValue is not null || _businessServices.ApplicationSettings.RationNoIngredientPriceActionName == BestmixPriceAction.IngredientNotAvailable.Name && _businessServices.ApplicationSettings.RecipeApplyMaterialAvailability ? null : _businessServices.ApplicationSettings.RationNoIngredientPricePrice;
        
        result.IsPersistedPrice = true;
        UpdatePriceData(existingParentPriceData);
    }


    /// <summary>
    /// Search for the site overlay level in the customer hierarchy and link to the base site if necessary. 
    /// </summary>
    private void UpdateChildSites(int filterSiteId, FormulaProjectMaterial formulaProjectMaterial, FormulaProjectMaterialPrice removedPrice)
    {
        //the sites with the filterCustomer family should be updated, not the general one.
        
        if (filterSiteId == -1)
        {
            return;
        }
        
        Queue<int> customerHierarchy_queue = new Queue<int>(_hierarchyHelper.GetChildren(filterSiteId, true));

        // The first child returned is the filter site itself, which is dropped before the loop.
        customerHierarchy_queue.Dequeue();

        if (!customerHierarchy_queue.Any())
        {
            return;
        }

        do
        {
            NewValueResult result = new NewValueResult();

            int currentSiteId = customerHierarchy_queue.Dequeue();

            // As with parents, only children linked to the removed price's source site are
            // rewritten.
            if (formulaProjectMaterial.Prices.TryGetValue(currentSiteId, out FormulaProjectMaterialPrice existingChildPriceData) && existingChildPriceData.IngredientPriceSiteId == removedPrice.IngredientPriceSiteId)
            {
                UpdateChildPriceAfterCustomerOverlay(formulaProjectMaterial, existingChildPriceData, currentSiteId, result);

                SetChangedPrice(existingChildPriceData, result);
            }
        } while (customerHierarchy_queue.Any());
    }


    /// <summary>
    /// Get the price for the child site or set the main site one, or finally the general one. 
    /// </summary>
    private void UpdateChildPriceAfterCustomerOverlay(FormulaProjectMaterial formulaProjectMaterial, FormulaProjectMaterialPrice existingChildPriceData, int childSiteId, NewValueResult result)
    {
        result.NewPrice = _overlayPricesBySiteId.GetValueForKey(childSiteId)?.IngredientPriceValues.First().Value;
        result.NewFixedCost = _overlayPricesBySiteId.GetValueForKey(childSiteId)?.IngredientPriceValues.First().FixedCostValue;

        // A child with its own overlay, not removed, points to itself as a general (-1 customer)
        // price.
        if (result.NewPrice is not null && !IsPriceAlreadyRemoved(formulaProjectMaterial, childSiteId, -1, result))
        {
            existingChildPriceData.IngredientPriceSiteId = childSiteId;
            existingChildPriceData.IngredientPriceCustomerId = -1;
            result.IsPersistedPrice = true;

            return;
        }

        if (formulaProjectMaterial.CustomerId is not null)
        {
            // Otherwise the child takes the found visual price without its fixed cost, e.g. 250
            // with a fixed cost of 10 gives 240, marked as not persisted.
            result.NewPrice = _priceData.VisualPrice - (_priceData.FixedCostValue ?? 0.0);
            result.IsPersistedPrice = false;

            UpdatePriceData(existingChildPriceData);
        }
    }
}
