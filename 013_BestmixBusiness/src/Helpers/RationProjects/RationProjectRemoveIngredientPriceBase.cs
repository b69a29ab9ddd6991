/*
 * Computes a replacement price record for an ingredient whose price is removed from a ration
 * project's formula material, then writes it into the material's per-site price map and copies its
 * origin flags onto the material. Subclasses implement RemoveIngredientPrice and drive the shared
 * helpers, which pass state through the fields. _ingredient, _hierarchyHelper and _priceConverter
 * must be set before the cache and price helpers use them. _priceData must be set before
 * UpdateMaterial or UpdatePriceData. Overlay and general pricelist values are fetched through API
 * functions and cached, and the fallback default comes from application settings.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.FunctionArguments.RationProjects;
using Bestmix.Domain.ListObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Business.Helpers.RationProjects
{
    public abstract class RationProjectRemoveIngredientPriceBase : IRationProjectRemoveIngredientPrice
    {
        internal readonly RationProject _entity;
        internal readonly IBestmixSharedBusinessServices _businessServices;
        /// <summary>
        /// Replacement record built by the current removal. IsPriceAlreadyRemoved sets it to null
        /// when the site/customer pair was already removed.
        /// </summary>
        internal FormulaProjectMaterialPrice _priceData;
        internal IngredientPriceValue _ingredientPriceValue;
        /// <summary>
        /// Filled by CacheOverlayValues, keyed by site id. Overlays with no price values are left
        /// out.
        /// </summary>
        internal Dictionary<int, IngredientPricelistSiteOverlay> _overlayPricesBySiteId;
        internal ListIngredient _ingredient;
        internal UnitConverterPrice _priceConverter;
        internal HierarchyHelper _hierarchyHelper;
        /// <summary>
        /// Read once at construction. When false, SetChangedPrice discards every fixed cost.
        /// </summary>
        internal readonly bool _useFixedCosts;

        public abstract Task RemoveIngredientPrice(int filterSiteId, FormulaProjectMaterial formulaProjectMaterial, FormulaProjectMaterialPrice removedPrice);

        public RationProjectRemoveIngredientPriceBase(IBestmixSharedBusinessServices businessServices, RationProject entity)
        {
            _entity = entity;
            _businessServices = businessServices;
            _useFixedCosts = _businessServices.ApplicationSettings.UseFixedCosts;
            _overlayPricesBySiteId = new();
            _ingredientPriceValue = new();
        }

        /// <summary>
        /// Fallback when no pricelist price applies. If the removed price had FixedCostValue 5, the
        /// record becomes fixed-cost-only with site -1. With no fixed cost and a settings price of
        /// 10, it is marked default. If both are null, neither flag is set.
        /// </summary>
        internal void GetDefaultPrice(FormulaProjectMaterial formulaProjectMaterial, FormulaProjectMaterialPrice removedPrice)
        {
            var result = new NewValueResult();
            GetResultFromDefault(removedPrice, result);

            _priceData = CreatePriceData(parentSiteId: -1,
                                         isPriceDefault: !result.NewFixedCost.HasValue && result.NewPrice.HasValue,
                                         isOnlyFixedCost: result.NewFixedCost.HasValue);
            SetChangedPrice(_priceData, result);
        }

        private void GetResultFromDefault(FormulaProjectMaterialPrice removedPrice, NewValueResult result)
        {
            // The settings price is replaced by null only when the no-price action is
            // IngredientNotAvailable and material availability is applied, which leaves the
            // ingredient without a price.
            result.NewPrice = _businessServices.ApplicationSettings.RationNoIngredientPriceActionName == BestmixPriceAction.IngredientNotAvailable.Name &&
                _businessServices.ApplicationSettings.RecipeApplyMaterialAvailability
                ? null : _businessServices.ApplicationSettings.RationNoIngredientPricePrice;
            result.NewFixedCost = removedPrice.FixedCostValue;
            // True only without a fixed cost, so SetChangedPrice converts the settings price from
            // the base unit into the unit system.
            result.IsPersistedPrice = !result.NewFixedCost.HasValue;
        }

        internal void UpdateMaterial(int filterSiteId, FormulaProjectMaterial formulaProjectMaterial)
        {
            // The indexer adds or overwrites the entry for filterSiteId, and the material-level
            // fields then mirror that record.
            formulaProjectMaterial.Prices[filterSiteId] = _priceData;
            formulaProjectMaterial.IsPriceOverlay = _priceData.IsPriceOverlay;
            formulaProjectMaterial.IngredientPriceSiteId = _priceData.IngredientPriceSiteId;
            formulaProjectMaterial.IngredientPriceCustomerId = _priceData.IngredientPriceCustomerId;
        }

        internal async Task CacheOverlayValues(int currentSiteId)
        {
            // Parents and children are unioned into one site set, so a single call caches the
            // overlays from both directions of the hierarchy.
            var parentIds = _hierarchyHelper.GetParentsWithoutBase(currentSiteId, true, true);
            var childrenIds = _hierarchyHelper.GetChildren(currentSiteId, true);

            var overlayPrices = (await _businessServices.ExecuteFunction(ApiFunction.RationProjectGetPricelistOverlaysForIngredients, _entity,
                new RationProjectGetPricelistOverlaysForIngredientsArg(
                    new HashSet<int> { _entity.IngredientPricelistId!.Value },
                    parentIds.Union(childrenIds).ToHashSet(),
                    new HashSet<int> { _ingredient.Id })))!
                    .Result.Json.FromJson<List<IngredientPricelistSiteOverlay>>()!;

            // ToDictionary throws ArgumentException if two returned overlays share a SiteId.
            _overlayPricesBySiteId.AddRange(overlayPrices.Where(x => x.IngredientPriceValues.Any())
                                                         .ToDictionary(x => x.SiteId));
        }

        internal async Task CacheGeneralValue()
        {
            var pricelists = (await _businessServices.ExecuteFunction(ApiFunction.RationProjectGetPricelistsForIngredients, _entity,
                new RationProjectGetPricelistsForIngredientsArg(
                    priceListIds: new HashSet<int> { _entity.IngredientPricelistId!.Value },
                    ingredientIds: new HashSet<int> { _ingredient.Id })))!
                    .Result.Json.FromJson<List<IngredientPricelist>>()!;

            // Takes the first returned pricelist and its value for this ingredient. The result is
            // null when nothing matches, despite the null-forgiving operator.
            _ingredientPriceValue = pricelists.FirstOrDefault()?.IngredientPriceValues.FirstOrDefault(x => x.IngredientId == _ingredient.Id)!;
        }

        internal void SetChangedPrice(FormulaProjectMaterialPrice priceData, NewValueResult result)
        {
            // A fixed-cost-only record drops the price while fixed costs are in use. When fixed
            // costs are off, the fixed cost is dropped instead.
            var price = priceData.IsOnlyFixedPrice && _useFixedCosts ? null : result.NewPrice;
            var fixedCost = !_useFixedCosts ? null : result.NewFixedCost;

            if (result.IsPersistedPrice)
            {
                // Only settings-derived defaults are stored in the base unit and need conversion.
                price = _priceConverter.ConvertValueFromBaseToUnitSystem(price);
            }

            priceData.FixedCostValue = fixedCost;
            // For example, price 10 and fixed cost 5 give 15, and no price with fixed cost 5 gives
            // 5. Both null gives null.
            priceData.VisualPrice = price != null ? price + (fixedCost ?? 0) : fixedCost;
            priceData.Changed = true;
            priceData.ChangedByRemove = true;

            // Per-product prices need no dry-matter view, and the zero check keeps the divisions
            // below from dividing by zero.
            if (_ingredient.PriceBaseName == BestmixPriceBase.OnProduct.Name || _ingredient.DryMatterValue == 0)
            {
                return;
            }

            if (_ingredient.PriceBaseName == BestmixPriceBase.OnDryMatter.Name)
            {
                // For example, VisualPrice 15 with DryMatterValue 0.5 gives 30.
                priceData.VisualPriceOnDM = priceData.VisualPrice / _ingredient.DryMatterValue;
            }
            else if (_ingredient.PriceBaseName == BestmixPriceBase.OnPercentDryMatter.Name)
            {
                // For example, 15 / 0.5 / 100 gives 0.3.
                priceData.VisualPriceOnPercentDM = priceData.VisualPrice / _ingredient.DryMatterValue / 100;
            }
        }

        /// <summary>
        /// Candidate values for a replacement price. IsNewPrice reports whether either a price or a
        /// fixed cost was found.
        /// </summary>
        internal record NewValueResult
        {
            public NewValueResult() { }

            public double? NewPrice { get; set; }
            public double? NewFixedCost { get; set; }
            public bool IsPersistedPrice { get; set; }
            public bool IsNewPrice => NewPrice is not null || NewFixedCost is not null;
        }

        /// <summary>
        /// A fixed-cost-only record ignores parentSiteId and isPriceOverlay, using site -1 and no
        /// overlay. The customer id is always -1.
        /// </summary>
        internal static FormulaProjectMaterialPrice CreatePriceData(int parentSiteId, bool isPriceOverlay = false, bool isPriceGeneral = false,
            bool isPriceDefault = false, bool isOnlyFixedCost = false)
        {
            return new FormulaProjectMaterialPrice
            {
                IngredientPriceSiteId = isOnlyFixedCost ? -1 : parentSiteId,
                IngredientPriceCustomerId = -1,
                IsPriceOverlay = isOnlyFixedCost ? false : isPriceOverlay,
                IsPriceDefault = isPriceDefault,
                IsPriceGeneral = isPriceGeneral,
                IsOnlyFixedPrice = isOnlyFixedCost
            };
        }

        internal async Task<HierarchyHelper> GetHierarchyHelper()
        {
            // Loads the site list into the cache first, so Get returns the full site set for the
            // hierarchy.
            await _businessServices.ListObjectCache.CacheListObjects<ListSite>();

            return HierarchyHelper.Create(_businessServices.ListObjectCache.Get<ListSite>().ToList());
        }

        /// <summary>
        /// Copies only origin flags and ids from _priceData onto an existing record. Values such as
        /// VisualPrice and FixedCostValue are left unchanged.
        /// </summary>
        internal void UpdatePriceData(FormulaProjectMaterialPrice priceDataToUpdate)
        {
            priceDataToUpdate.IsPriceOverlay = _priceData.IsPriceOverlay;
            priceDataToUpdate.IsPriceGeneral = _priceData.IsPriceGeneral;
            priceDataToUpdate.IsPriceDefault = _priceData.IsPriceDefault;
            priceDataToUpdate.IsOnlyFixedPrice = _priceData.IsOnlyFixedPrice;
            priceDataToUpdate.IngredientPriceSiteId = _priceData.IngredientPriceSiteId;
            priceDataToUpdate.IngredientPriceCustomerId = _priceData.IngredientPriceCustomerId;
        }

        internal bool IsPriceAlreadyRemoved(FormulaProjectMaterial formulaProjectMaterial, int siteId, int? customerId, NewValueResult newResult)
        {
            // Matches when RemovedPrices already holds an entry for this site and customer.
            // _priceData is then cleared so no replacement is applied.
            if (formulaProjectMaterial.RemovedPrices.TryGetValue(siteId, out var removedBySiteId) &&
                removedBySiteId.ContainsKey(customerId))
            {
                _priceData = null!;
                return true;
            }

            return false;
        }
    }
}
