/*
 * Removes a non-default ingredient price from a ration project material and finds a replacement
 * price, then carries the replacement to related sites. RemoveIngredientPrice loads the
 * ingredient, a unit price converter and the site hierarchy into shared fields. FindPrice then
 * searches in a fixed order: prices already held by ancestor sites, then site overlays, then the
 * general price at site id -1, then the default price. Each step stores its pick in _priceData,
 * and later steps run only while that field is still null. Once a replacement exists, the
 * material, its ancestor sites and its descendant sites that drew on the removed price's source
 * site are updated from _priceData.
 */
using Norrorel.Framework.SharedFunctions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.Helpers.RationProjects;
public class RationProjectRemoveIngredientPriceHelper : RationProjectRemoveIngredientPriceBase
{
    public RationProjectRemoveIngredientPriceHelper(IBestmixSharedBusinessServices businessServices,
        RationProject entity) : base(businessServices, entity)
    {
    }

    public override async Task RemoveIngredientPrice(int filterSiteId,
        FormulaProjectMaterial formulaProjectMaterial,
        FormulaProjectMaterialPrice removedPrice)
    {
        _ingredient =
            _businessServices.ListObjectCache.Get<ListIngredient>(formulaProjectMaterial.MaterialTypedId.Id);

        _priceConverter =
            await UnitConverterFactory.BuildUnitPriceConverter(_businessServices);

        // FindPrice and both update walks read _hierarchyHelper, so this setup must come first.
        _hierarchyHelper = await GetHierarchyHelper();

        await FindPrice(filterSiteId, formulaProjectMaterial, removedPrice);

        // When no replacement is found there is nothing to update. UpdateParentPrice and
        // UpdateChildPrice read _priceData.VisualPrice, so they depend on this guard.
        if (_priceData == null)
            return;

        UpdateMaterial(filterSiteId, formulaProjectMaterial);

        UpdateParentSites(filterSiteId, formulaProjectMaterial, removedPrice);

        UpdateChildSites(filterSiteId, formulaProjectMaterial, removedPrice);
    }

    private async Task FindPrice(int filterSiteId,
        FormulaProjectMaterial formulaProjectMaterial,
        FormulaProjectMaterialPrice removedPrice)
    {
        // A removed default price starts no search and leaves _priceData as it was.
        if (removedPrice.IsPriceDefault)
            return;

        var ingredientPriceSiteId = removedPrice.IngredientPriceSiteId;

        var currentWithParentSiteIdList = _hierarchyHelper.GetParents(ingredientPriceSiteId, true, true);

        // A single id means the price site has no ancestors to inherit from, so only the default
        // price is tried.
        if (currentWithParentSiteIdList.Count == 1)
        {
            GetDefaultPrice(formulaProjectMaterial, removedPrice);
        }
        else
        {
            GetPriceFromExisitingPriceData(formulaProjectMaterial, removedPrice, currentWithParentSiteIdList, filterSiteId);

            if (_priceData != null)
                return;

            // Overlay and general values are loaded only when the earlier step found nothing.
            await CacheOverlayValues(ingredientPriceSiteId);

            GetPriceFromSiteOverlays(formulaProjectMaterial, removedPrice, currentWithParentSiteIdList);

            if (_priceData != null)
                return;

            await CacheGeneralValue();
            GetGeneralPrice(formulaProjectMaterial, removedPrice, filterSiteId);

            if (_priceData != null)
                return;

            GetDefaultPrice(formulaProjectMaterial, removedPrice);
        }
    }

    private void GetPriceFromExisitingPriceData(FormulaProjectMaterial formulaProjectMaterial, FormulaProjectMaterialPrice removedPrice,
        List<int> currentWithParentSiteIdList, int filterSiteId)
    {
        // A stack built from a list puts the list's last element on top. The first Pop therefore
        // discards the last id, and later Pops walk the list from its end to its start. Pop throws
        // on an empty list, so GetParents must return at least one id.
        var parentsStack = new Stack<int>(currentWithParentSiteIdList);

        parentsStack.Pop();

        if (!parentsStack.Any())
            return;

        // Leaving out the edited site's own entry means it can never be picked as its own
        // replacement.
        var dictWithoutChangedMaterial = formulaProjectMaterial.Prices.Where(x => x.Key != filterSiteId).ToDictionary();

        do
        {
            var result = new NewValueResult();

            var nextSiteId = parentsStack.Pop();

            // A parent whose price has the same source site as the removed price carries that
            // price, so it is skipped. A price already removed for this customer at that site is
            // skipped too.
            if (!IsPriceAlreadyRemoved(formulaProjectMaterial, nextSiteId, removedPrice.IngredientPriceCustomerId,
                    result) &&
                dictWithoutChangedMaterial.TryGetValue(nextSiteId, out var existingParentPriceData) &&
                existingParentPriceData.IngredientPriceSiteId != removedPrice.IngredientPriceSiteId)
            {
                GetResultFromExisitngPriceData(removedPrice, existingParentPriceData, result);

                if (result.IsNewPrice)
                {
                    _priceData = CreatePriceData(existingParentPriceData.IngredientPriceSiteId,
                        existingParentPriceData.IsPriceOverlay,
                        existingParentPriceData.IsPriceGeneral,
                        existingParentPriceData.IsPriceDefault,
                        false);

                    SetChangedPrice(_priceData, result);

                    // Clearing the stack ends the loop, so the first match in stack order wins.
                    parentsStack.Clear();
                }
            }
        } while (parentsStack.Any());
    }

    private static void GetResultFromExisitngPriceData(FormulaProjectMaterialPrice removedPrice, FormulaProjectMaterialPrice existingParentPriceData,
        NewValueResult result)
    {
        // The stored visual price includes the fixed cost, so the fixed cost is taken back out.
        // For example, 12 and 2 give 10, 12 with no fixed cost gives 12, and 5 and 5 give null.
        result.NewPrice = existingParentPriceData.VisualPrice != existingParentPriceData.FixedCostValue
            ? existingParentPriceData.VisualPrice - existingParentPriceData.FixedCostValue.GetValueOrDefault()
            : null;

        result.NewFixedCost = removedPrice.FixedCostValue;
        result.IsPersistedPrice = false;
    }

    private void GetPriceFromSiteOverlays(FormulaProjectMaterial formulaProjectMaterial,
        FormulaProjectMaterialPrice removedPrice, List<int> currentWithParentSiteIdList)
    {
        var firstSiteId = currentWithParentSiteIdList.Last();

        var parentsStack = new Stack<int>(currentWithParentSiteIdList);

        parentsStack.Pop();

        // There is nothing to search when no overlays are cached, when no ancestors remain, or
        // when the only id left is -1, the id this class uses for the general price.
        if (!_overlayPricesBySiteId.Any() ||
            !parentsStack.Any() ||
            (parentsStack.Count == 1 && parentsStack.First() == -1))
            return;

        int nextSiteId;

        do
        {
            var result = new NewValueResult();

            nextSiteId = parentsStack.Pop();

            // The overlay becomes the replacement only if it exists for this ancestor and has a
            // non-null first value.
            if (!IsPriceAlreadyRemoved(formulaProjectMaterial, nextSiteId, removedPrice.IngredientPriceCustomerId,
                    result) &&
                _overlayPricesBySiteId.TryGetValue(nextSiteId, out var overlayPrice) &&
                GetResultFromSiteOverlays(removedPrice, overlayPrice, result))
            {
                _priceData = CreatePriceData(nextSiteId, true, false, false, false);

                if (IsPriceAlreadyRemoved(formulaProjectMaterial, _priceData.IngredientPriceSiteId,
                        _priceData.IngredientPriceCustomerId, result))
                    continue;

                SetChangedPrice(_priceData, result);

                parentsStack.Clear();
            }
        } while (nextSiteId != -1 && parentsStack.Any());
    }

    private static bool GetResultFromSiteOverlays(FormulaProjectMaterialPrice removedPrice, IngredientPricelistSiteOverlay overlayPrice, NewValueResult result)
    {
        // Only the first overlay value is used, and First throws when the overlay holds no values.
        result.NewPrice = overlayPrice.IngredientPriceValues.First().Value;
        
        result.NewFixedCost = removedPrice.FixedCostValue;

        result.IsPersistedPrice = true; 

        return result.NewPrice != null;
    }

    private void GetGeneralPrice(FormulaProjectMaterial formulaProjectMaterial,
        FormulaProjectMaterialPrice removedPrice, int filterSiteId)
    {
        // RemovedPrices is keyed by site id and then by customer id. If the general price at site
        // -1 was already removed for this customer, it is not offered again.
        if (formulaProjectMaterial.RemovedPrices.TryGetValue(-1, out var pricesByCustomerId) &&
            pricesByCustomerId.TryGetValue(removedPrice.IngredientPriceCustomerId, out var priceData) &&
            priceData.IsPriceGeneral)
            return;

        var result = new NewValueResult();

        // With no cached general value, NewPrice is null.
        result.NewPrice = _ingredientPriceValue?.Value;
        result.IsPersistedPrice = true;

        GetFixedCostFromGeneral(removedPrice, result);

        if (result.IsNewPrice)
        {
            _priceData = CreatePriceData(-1, false, true, false, false);

            if (IsPriceAlreadyRemoved(formulaProjectMaterial, _priceData.IngredientPriceSiteId,
                    _priceData.IngredientPriceCustomerId, result))
                return;

            SetChangedPrice(_priceData, result);
        }
    }

    /// <summary>
    /// The general price keeps the removed price's fixed cost unchanged.
    /// </summary>
    private static void GetFixedCostFromGeneral(FormulaProjectMaterialPrice removedPrice, NewValueResult result)
    {
        result.NewFixedCost = removedPrice.FixedCostValue;
    }

    /// <summary>
    /// Ancestors of the edited site whose price came from the removed price's source site get their
    /// price recomputed from _priceData. Despite its name, parentsQueue is a stack, so the last id
    /// is dropped and the rest are visited from the list's end to its start.
    /// </summary>
    private void UpdateParentSites(int filterSiteId,
        FormulaProjectMaterial formulaProjectMaterial, FormulaProjectMaterialPrice removedPrice)
    {
        var parentsQueue = new Stack<int>(_hierarchyHelper.GetParents(filterSiteId, true, true));

        parentsQueue.Pop();

        if (!parentsQueue.Any())
            return;

        var dictWithoutChangedMaterial = formulaProjectMaterial.Prices.Where(x => x.Key != filterSiteId).ToDictionary();

        do
        {
            var result = new NewValueResult();

            var nextSiteId = parentsQueue.Pop();

            if (dictWithoutChangedMaterial.TryGetValue(nextSiteId, out var nextPricelistData) &&
                nextPricelistData.IngredientPriceSiteId == removedPrice.IngredientPriceSiteId)
            {
                UpdateParentPrice(removedPrice, result, nextPricelistData);

                UpdatePriceData(nextPricelistData);

                SetChangedPrice(nextPricelistData, result);
            }
        } while (parentsQueue.Any());
    }

    private void UpdateParentPrice(FormulaProjectMaterialPrice removedPrice, NewValueResult result,
        FormulaProjectMaterialPrice existingParentPriceData)
    {
        // For example, a replacement VisualPrice of 15 and a removed fixed cost of 3 give a base
        // price of 12. The parent keeps its own fixed cost, and the new price is not marked as
        // persisted.
        result.NewPrice = _priceData.VisualPrice != removedPrice.FixedCostValue
            ? _priceData.VisualPrice - removedPrice.FixedCostValue.GetValueOrDefault()
            : null;

        result.NewFixedCost = existingParentPriceData.FixedCostValue;
        result.IsPersistedPrice = false;
    }

    private void UpdateChildSites(int filterSiteId,
        FormulaProjectMaterial formulaProjectMaterial, FormulaProjectMaterialPrice removedPrice)
    {
        // Dequeue throws on an empty sequence, so GetChildren must return at least one id. The
        // first id is dropped, and the rest are visited in the order returned. Unlike the parent
        // walk, this one looks children up in the full Prices dictionary.
        var childQueue = new Queue<int>(_hierarchyHelper.GetChildren(filterSiteId, true));

        childQueue.Dequeue();
        
        if (!childQueue.Any())
            return;

        do
        {
            var result = new NewValueResult();

            var nextSiteId = childQueue.Dequeue();

            if(formulaProjectMaterial.Prices.TryGetValue(nextSiteId, out var exisitngChildPriceData) && 
               exisitngChildPriceData.IngredientPriceSiteId == removedPrice.IngredientPriceSiteId)
            {
                UpdateChildPrice(removedPrice, result, exisitngChildPriceData);

                UpdatePriceData(exisitngChildPriceData);

                SetChangedPrice(exisitngChildPriceData, result);
            }
        }
        while (childQueue.Any());
    }

    private void UpdateChildPrice(FormulaProjectMaterialPrice removedPrice, NewValueResult result,
        FormulaProjectMaterialPrice exisitngChildPriceData)
    {
        // This uses the same formula as UpdateParentPrice: the replacement's visual price minus
        // the removed fixed cost, or null when the two are equal. The child keeps its own fixed
        // cost.
        result.NewPrice = _priceData.VisualPrice != removedPrice.FixedCostValue
            ? _priceData.VisualPrice - removedPrice.FixedCostValue.GetValueOrDefault()
            : null;

        result.NewFixedCost = exisitngChildPriceData.FixedCostValue;
        result.IsPersistedPrice = false;
    }
}
