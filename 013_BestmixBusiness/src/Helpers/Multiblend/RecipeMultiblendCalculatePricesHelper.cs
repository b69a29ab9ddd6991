/*
 * Builds and maintains the price caches for one multiblend dimension, keyed by site, ingredient
 * pricelist and material typed id, and applies single price edits to them. UpdatePriceData and
 * GetPriceDataForReport first bind the helper to pricelist, overlay and cache dictionaries, taken
 * from shared and dimension state or passed in, then add a PriceData for each material that has
 * none yet. Each price is resolved from the customer overlay, then the site overlays up the site
 * hierarchy, then the base pricelist. ChangePrice writes or masks a value, records it in the
 * changed-prices list, evicts that material from the cache and rebuilds it. Static methods compute
 * recipe prices bottom-up over a material tree.
 */
using Norrorel.Framework;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Tracking;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Contracts;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Nodes;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Multiblend
{
    /// <summary>
    /// Constructing an instance only stores its inputs; converters, lookup dictionaries and caches
    /// stay null until one of the public async methods runs an Initialize variant, so every entry
    /// point must initialize before it does any lookup.
    /// </summary>
    public class RecipeMultiblendCalculatePricesHelper
    {
        private readonly IBestmixSharedBusinessServices _businessServices;
        private readonly RecipeMultiblendSharedState _sharedState;
        private readonly RecipeMultiblendDimensionData _dimensionData;
        private readonly RecipeMultiblend _entity;
        private readonly WorkingDataSet _wds;
        /// <summary>
        /// Passed to the price converter in Initialize, so all visual prices come out in this
        /// currency when it is set.
        /// </summary>
        private readonly int? _overrideCurrencyId;
        private readonly int? _overridePriceWeightUnitId;
        /// <summary>
        /// Read once from application settings at construction; FindPrice collects fixed costs only
        /// when this is true.
        /// </summary>
        private readonly bool _useFixedCosts;
        private UnitConverterPrice _priceConverter;
        private UnitConverter.UnitConverter _unitConverter;
        private HierarchyHelper _siteHierarchyHelper;

        /// <summary>
        /// IngredientPricelistId -> IngredientPricelist
        /// </summary>
        private Dictionary<int, IngredientPricelist> _dataPriceListsById;

        /// <summary>
        /// IngredientPricelistId -> IngredientPricelistCustomerOverlay
        /// </summary>
        private Dictionary<int, IngredientPricelistCustomerOverlay> _dataCustomerPriceListById;
        /// <summary>
        /// SiteId -&gt; IngredientPricelistId -&gt; IngredientPricelistSiteOverlay. FindPrice walks
        /// it per hierarchy site, and SetIngredientPrice adds missing levels to it.
        /// </summary>
        private Dictionary<int, Dictionary<int, IngredientPricelistSiteOverlay>> _dataSitePriceListsById;

        /// <summary>
        /// IngredientId -> Ingredient
        /// </summary>
        private Dictionary<int, Ingredient> _cacheIngredientsInFormulas;

        /// <summary>
        /// SiteId -> IngredientPricelistId -> TypedId -> PriceData
        /// </summary>
        private ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>>
            _cachePricesBySiteAndPriceListId;

        /// <summary>
        /// SiteId -> IngredientPricelistId -> TypedId -> PriceData
        /// </summary>
        private ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>>
            _cachePricesBySiteAndPriceListIdForNextDimension;

        /// <summary>
        /// Price edits made so far. FindPriceValue treats an entry here with a null VisualPrice as
        /// a removed price, and ApplyPossibleChangedPrices and SetChangedPrice read and extend it.
        /// In project mode it is the dimension's own list; in report mode it is a fresh empty list.
        /// </summary>
        private List<ChangedPriceData> _cacheChangedPrices;
        /// <summary>
        /// When true, materials already cached for the next dimension are priced as well, so they
        /// are available when that dimension is calculated.
        /// </summary>
        private bool _takeFutureDimensionsIntoAccount;

        public RecipeMultiblendCalculatePricesHelper(IBestmixSharedBusinessServices businessServices,
            RecipeMultiblendSharedState sharedState, RecipeMultiblendDimensionData dimensionData,
            RecipeMultiblend entity,
            ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>>
                pricesBySiteAndPriceListIdForNextDimension = null,
            int? overrideCurrencyId = default(int?), int? overridePriceWeightUnitId = default(int?))
        {
            _businessServices = businessServices;
            _sharedState = sharedState;
            _dimensionData = dimensionData;
            _entity = entity;
            _overrideCurrencyId = overrideCurrencyId;
            _overridePriceWeightUnitId = overridePriceWeightUnitId;
            // May be null; it is only read when _takeFutureDimensionsIntoAccount is set, and then
            // through a null-conditional lookup.
            _cachePricesBySiteAndPriceListIdForNextDimension = pricesBySiteAndPriceListIdForNextDimension;
            var applicationSettings = _businessServices.ApplicationSettings;
            _useFixedCosts = applicationSettings.UseFixedCosts;
            _wds = _businessServices.WorkingDataSet;
        }

        /// <summary>
        /// Project mode: sources come from shared global data and the current dimension, so the
        /// caches and changed prices written here persist in that state beyond this helper
        /// instance.
        /// </summary>
        private async Task InitializeForProject()
        {
            var dataIngredientPricelistById = _sharedState.GlobalFormulaRelatedData.IngredientPricelistById;
            // Picks the customer overlays of the project's customer. When there is none, a new
            // empty dictionary is used; it is held only by this helper, and SetIngredientPrice may
            // add to it.
            var dataCustomerPriceListById = _sharedState.GlobalFormulaRelatedData
                .IngredientPricelistCustomerOverlayByCustomerId
                ?.GetValueForKey(_sharedState.GlobalFormulaRelatedData.CustomerId) ??
                                            new Dictionary<int, IngredientPricelistCustomerOverlay>();
            var dataSitePriceListsById = _sharedState.GlobalFormulaRelatedData
                .IngredientPricelistSiteOverlayBySiteId;
            var cachePricesBySiteAndPriceListId =
                _dimensionData.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId;
            var changedPrices = _dimensionData.DimensionFormulaRelatedData.ChangedPrices;
            await Initialize(dataIngredientPricelistById, dataCustomerPriceListById, dataSitePriceListsById,
                cachePricesBySiteAndPriceListId, changedPrices);
        }

        /// <summary>
        /// Report mode uses the caller's dictionaries and an empty changed-prices list, so pending
        /// edits made in the project never mask report prices.
        /// </summary>
        private async Task InitializeForReport(Dictionary<int, IngredientPricelist> dataIngredientPricelistById,
            Dictionary<int, IngredientPricelistCustomerOverlay> dataCustomerPriceListById,
            Dictionary<int, Dictionary<int, IngredientPricelistSiteOverlay>> dataSitePriceListsById,
            ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>>
                cachePricesBySiteAndPriceListId)
        {
            await Initialize(dataIngredientPricelistById, dataCustomerPriceListById, dataSitePriceListsById,
                cachePricesBySiteAndPriceListId, new List<ChangedPriceData>());
        }

        /// <summary>
        /// Both converters are built asynchronously here, so no other method may use
        /// _priceConverter or _unitConverter before this has completed.
        /// </summary>
        private async Task Initialize(Dictionary<int, IngredientPricelist> dataIngredientPricelistById,
            Dictionary<int, IngredientPricelistCustomerOverlay> dataCustomerPriceListById,
            Dictionary<int, Dictionary<int, IngredientPricelistSiteOverlay>> dataSitePriceListsById,
            ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>>
                cachePricesBySiteAndPriceListId,
            List<ChangedPriceData> changedPrices)
        {
            // Only the price converter gets the currency and weight unit overrides; _unitConverter
            // is built with the working data set's defaults.
            _priceConverter = await UnitConverterFactory.BuildUnitPriceConverter(_businessServices,
                overrideCurrencyId: _overrideCurrencyId, overridePriceweightUnitId: _overridePriceWeightUnitId);
            _unitConverter = await UnitConverterFactory.BuildUnitConverter(_businessServices);
            _siteHierarchyHelper = _dimensionData.SiteHierarchyHelper;
            _dataPriceListsById = dataIngredientPricelistById;
            _dataCustomerPriceListById = dataCustomerPriceListById;
            _dataSitePriceListsById = dataSitePriceListsById;
            _cacheIngredientsInFormulas =
                _sharedState.GlobalFormulaRelatedData.MultiblendFormulaCache.IngredientsById;
            _cachePricesBySiteAndPriceListId = cachePricesBySiteAndPriceListId;
            _cacheChangedPrices = changedPrices;
            _takeFutureDimensionsIntoAccount = _sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache
                .TakeFutureDimensionsIntoAccount;
        }

        /// <summary>
        /// The order of steps matters: initialize, choose the project's pricelists, fill ingredient
        /// prices, then compute contract prices. When formulaTypedIds is null, every formula of the
        /// dimension is priced.
        /// </summary>
        public async Task UpdatePriceData(HashSet<NorrorelTypedId> formulaTypedIds = null)
        {
            await InitializeForProject();
            var ingredientPricelistIds = GetPricelistIdsForProject();
            UpdatePriceDataFromIngredientPricelist(ingredientPricelistIds, formulaTypedIds);
            UpdatePriceDataFromContracts(_sharedState, _unitConverter, _wds);
        }

        /// <summary>
        /// Prices every pricelist in the given dictionary rather than the project's list, skips
        /// contracts, and sets callFromReports so that a missing price falls back to the configured
        /// default.
        /// </summary>
        public async Task GetPriceDataForReport(HashSet<NorrorelTypedId> formulaTypedIds,
            Dictionary<int, IngredientPricelist> dataIngredientPricelistById,
            Dictionary<int, IngredientPricelistCustomerOverlay> dataCustomerPriceListById,
            Dictionary<int, Dictionary<int, IngredientPricelistSiteOverlay>> dataSitePriceListsById,
            ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>>
                cachePricesBySiteAndPriceListId)
        {
            await InitializeForReport(dataIngredientPricelistById, dataCustomerPriceListById, dataSitePriceListsById,
                cachePricesBySiteAndPriceListId);
            var ingredientPricelistIds = dataIngredientPricelistById.Keys.ToList();
            UpdatePriceDataFromIngredientPricelist(ingredientPricelistIds, formulaTypedIds, callFromReports: true);
        }

        /// <summary>
        /// The dimension's main pricelist always comes first, with id 0 mapped to -1. Stock and
        /// contract stock pricelists are added only when the template enables them, a null template
        /// counting as disabled, and the transfer pricelist whenever it is set. Example: main 0,
        /// ApplyStock with StockPricelistId 7, transfer 9 gives [-1, 7, 9]. Duplicates are not
        /// removed.
        /// </summary>
        private List<int> GetPricelistIdsForProject()
        {
            var ingredientPricelistIds =
                new List<int>
                    {_dimensionData.IngredientPricelistId == 0 ? -1 : _dimensionData.IngredientPricelistId};
            if (_sharedState.ProjectTemplate?.ApplyStock ?? false)
            {
                if (_dimensionData.StockPricelistId.HasValue)
                {
                    ingredientPricelistIds.Add(_dimensionData.StockPricelistId.Value);
                }
            }

            if (_sharedState.ProjectTemplate?.ApplyContractStock ?? false)
            {
                if (_dimensionData.ContractStockPricelistId.HasValue)
                {
                    ingredientPricelistIds.Add(_dimensionData.ContractStockPricelistId.Value);
                }
            }

            if (_dimensionData.TransferPricelistId.HasValue)
            {
                ingredientPricelistIds.Add(_dimensionData.TransferPricelistId.Value);
            }

            return ingredientPricelistIds;
        }

        /// <summary>
        /// Groups the chosen formulas by site. For each site and pricelist it makes sure a cache
        /// dictionary exists, writes the stored price of historical products, then resolves and
        /// adds prices only for materials missing from that cache. Entries already cached are never
        /// recomputed here, so callers that need a fresh value must remove the entry first.
        /// </summary>
        private void UpdatePriceDataFromIngredientPricelist(List<int> ingredientPricelistIds,
            HashSet<NorrorelTypedId> formulaTypedIds = null, bool callFromReports = false)
        {
            using (new StopWatchTimer(nameof(UpdatePriceDataFromIngredientPricelist), overrideCategory: NorrorelTrackCategory.Database))
            {
                // Declared outside both loops and reassigned only when the next-dimension cache
                // holds an entry for the current site; otherwise the list from an earlier site
                // stays in effect.
                var materialsForNextDimension = new List<NorrorelTypedId>();
                // Used only when callFromReports is true, for materials whose pricelists hold no
                // value.
                var defaultIngredientPrice = _businessServices.ApplicationSettings.DefaultIngredientPriceInReports;
                var groupedFormulas = (formulaTypedIds != null
                        ? _dimensionData.Formulas.Values.Where(formula => formulaTypedIds.Contains(formula.Model.TypedId))
                        : _dimensionData.Formulas.Values)
                    .GroupBy(x => x.SiteId);
                foreach (var formulasGroupedBySite in groupedFormulas)
                {
                    var siteId = formulasGroupedBySite.Key;
                    var formulasOfSite = formulasGroupedBySite.ToList();
                    // Products with a historical price keep their saved price and are never
                    // resolved from pricelists.
                    var formulasWithHistoricalPrices = formulasOfSite
                        .Where(formula => formula.IsProduct && formula.HasHistoricalPrice).ToList();
                    // Creates the site level of the cache on demand, so the lookups below never
                    // see a missing site.
                    var cachePricesOfSite = _cachePricesBySiteAndPriceListId.GetValueForKey(siteId);
                    if (cachePricesOfSite == null)
                    {
                        cachePricesOfSite = new ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>();
                        _cachePricesBySiteAndPriceListId.TryAdd(siteId, cachePricesOfSite);
                    }

                    foreach (var ingredientPricelistId in ingredientPricelistIds)
                    {
                        var dataPriceList = _dataPriceListsById.GetValueForKey(ingredientPricelistId);
                        // The factor that turns one base unit into the pricelist's unit system;
                        // every resolved price is multiplied by it. With no pricelist (for example
                        // id -1) the factor is 1. Example: a factor of 0.5 turns a resolved 200
                        // into 100.
                        var baseForConversion = dataPriceList == null
                            ? 1
                            : _priceConverter.ConvertValueFromBaseToUnitSystem(1, dataPriceList);

                        var cachePricesOfSiteAndPricelist = cachePricesOfSite.GetValueForKey(ingredientPricelistId);
                        if (cachePricesOfSiteAndPricelist == null)
                        {
                            cachePricesOfSiteAndPricelist = new ConcurrentDictionary<NorrorelTypedId, PriceData>();
                            cachePricesOfSite.TryAdd(ingredientPricelistId, cachePricesOfSiteAndPricelist);
                        }

                        if (_takeFutureDimensionsIntoAccount)
                        {
                            var cachePricesOfSiteForNextDimension = _cachePricesBySiteAndPriceListIdForNextDimension
                                ?.GetValueForKey(siteId);
                            if (cachePricesOfSiteForNextDimension != null)
                            {
                                // Flattens the next-dimension cache of this site over all its
                                // pricelists into material typed ids.
                                materialsForNextDimension = cachePricesOfSiteForNextDimension
                                    .SelectMany(kv => kv.Value).Select(kv => kv.Key).ToList();
                            }
                        }

                        foreach (var historicalFormula in formulasWithHistoricalPrices)
                        {
                            var overlayPrice = historicalFormula.Model.OverlayPrice;
                            // An overlay price on the product wins over its total price; the
                            // historical price is written into every pricelist of the site.
                            var price = overlayPrice ?? historicalFormula.Model.TotalPriceOnProduct;
                            // Converted from the formula's own currency into the working data
                            // set's currency and price weight unit.
                            var priceConverted = GetConvertedPrice(price, historicalFormula.Model.CurrencyId);
                            // GetOrAdd keeps an existing PriceData and only overwrites its
                            // VisualPrice, so its other fields stay untouched.
                            var priceData = cachePricesOfSiteAndPricelist.GetOrAdd(
                                historicalFormula.GetTypedId(), _ => new PriceData());
                            priceData.VisualPrice = priceConverted;
                            // The customer id of the price is set from the formula's customer, and
                            // only when an overlay price exists.
                            if (overlayPrice != null && historicalFormula.CustomerId > 0)
                            {
                                priceData.IngredientPriceCustomerId = historicalFormula.CustomerId;
                            }
                        }

                        // Only materials absent from this site and pricelist cache are returned,
                        // which is why the historical entries written above are not resolved
                        // again.
                        var typedIds = DetermineMaterialTypedIds(formulasOfSite,
                            cachePricesOfSiteAndPricelist, materialsForNextDimension);

                        if (typedIds.Any())
                        {
                            var dataCustomerPriceList = _dataCustomerPriceListById?.GetValueForKey(ingredientPricelistId);
                            // The site ids FindPrice checks in order for site overlays.
                            var siteHierarchy =
                                _siteHierarchyHelper.GetParentsWithoutBase(siteId, reverse: false, includingMe: false);
                            var pricesToAdd = new List<PriceData>();
                            foreach (var typedId in typedIds)
                            {
                                // FindPrice returns the stored value plus where it came from: a
                                // customer id other than -1 for a customer overlay, a site id
                                // other than -1 for a site overlay, both -1 for the base
                                // pricelist.
                                var (priceValue, fixedCostValue, priceCustomerId, priceSiteId) =
                                    FindPrice(siteId, ingredientPricelistId, dataPriceList, dataCustomerPriceList,
                                        siteHierarchy, typedId);

                                var visualPriceValue = priceValue?.Value;
                                // Reports show the default price instead of an empty one; projects
                                // keep null.
                                if (callFromReports && !visualPriceValue.HasValue)
                                {
                                    visualPriceValue = defaultIngredientPrice;
                                }

                                // A fixed cost is added on top, counting a missing price as 0.
                                // Example: price 10 and fixed cost 3 give 13; no price and fixed
                                // cost 3 give 3.
                                if (fixedCostValue.HasValue)
                                {
                                    visualPriceValue = (visualPriceValue ?? 0) + fixedCostValue.Value;
                                }

                                // The multiplication keeps null as null, so an unpriced material
                                // stays unpriced in projects.
                                pricesToAdd.Add(new PriceData(ingredientPricelistId, siteId,
                                            _sharedState.GlobalFormulaRelatedData.CustomerId,
                                            visualPriceValue * baseForConversion,
                                            priceSiteId,
                                            priceCustomerId,
                                            _cacheIngredientsInFormulas.GetValueForKey(typedId.Id), dataPriceList?.CustomerId ?? -1
                                        )
                                        {FixedCostValue = fixedCostValue}
                                );
                            }

                            // Must run before the entries are written, because it compares the new
                            // prices with entries already cached for this site and pricelist.
                            ApplyPossibleChangedPrices(pricesToAdd, cachePricesOfSiteAndPricelist);

                            // AddOrUpdate replaces any entry another thread added in the meantime
                            // with the freshly resolved one.
                            pricesToAdd.ForEach(priceToAdd =>
                                cachePricesOfSiteAndPricelist.AddOrUpdate(priceToAdd.MaterialTypedId,
                                    priceToAdd,
                                    (_, _) => priceToAdd)
                            );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Static, so it can be run without a helper instance; it does nothing when the shared
        /// state has no contracts.
        /// </summary>
        public static void UpdatePriceDataFromContracts(RecipeMultiblendSharedState sharedState, UnitConverter.UnitConverter unitConverter,
            WorkingDataSet wds)
        {
            var contracts = sharedState.GlobalFormulaRelatedData.MultiblendContractsById.Values;
            if (contracts.IsNotNullOrEmpty())
            {
                ContractPriceHelper.CalculateVisualPriceData(unitConverter: unitConverter, wds, contracts);
            }
        }

        /// <summary>
        /// Converts a price from the given currency to base units, then to the working data set's
        /// currency, and divides by the value of one base unit in the price weight unit. Example: a
        /// converted amount of 50 with one base unit equal to 0.5 price weight units gives 100.
        /// </summary>
        private double? GetConvertedPrice(double? price, int? currencyId)
        {
            var denominator = _unitConverter.ConvertValueFromBaseToUnit(1, _wds.PriceWeightUnitId);
            var priceInBase = _unitConverter.ConvertValueFromUnitToBase(price, currencyId);
            var priceConverted = _unitConverter.ConvertValueFromBaseToUnit(priceInBase, _wds.CurrencyId);
            return priceConverted / denominator;
        }

        /// <summary>
        /// A null overlay yields null. The overlay's own pricelist, customer and site ids are
        /// passed on, so only edits recorded for that exact overlay mask its value.
        /// </summary>
        private IngredientPriceValue FindPriceValueInOverlay(IngredientPricelistOverlay ingredientPricelistOverlay,
            NorrorelTypedId materialTypedId)
        {
            if (ingredientPricelistOverlay != null)
            {
                return FindPriceValue(
                    ingredientPricelistOverlay.IngredientPricelistId, ingredientPricelistOverlay.CustomerId,
                    ingredientPricelistOverlay.SiteId, ingredientPricelistOverlay?.IngredientPriceValues, materialTypedId);
            }

            return null;
        }

        /// <summary>
        /// The base pricelist is identified by customer -1 and site -1, matching how changes to it
        /// are recorded.
        /// </summary>
        private IngredientPriceValue FindPriceValueInBasis(IngredientPricelist dataPriceList,
            NorrorelTypedId materialTypedId)
        {
            if (dataPriceList != null)
            {
                return FindPriceValue(
                    dataPriceList.IngredientPricelistId, ingredientPriceCustomerId: -1, ingredientPriceSiteId: -1,
                    dataPriceList?.IngredientPriceValues, materialTypedId);
            }

            return null;
        }

        private IngredientPriceValue FindPriceValue(int ingredientPricelistId, int ingredientPriceCustomerId,
            int ingredientPriceSiteId,
            IngredientPriceValueCollection ingredientPriceValues, NorrorelTypedId materialTypedId)
        {
            var priceValue = ingredientPriceValues?.GetByDomainKey(new IngredientPriceValue
            {
                IngredientId = materialTypedId.Id
            }.DomainKey);
            if (priceValue != null
                && _cacheChangedPrices.Any(x => x.IngredientPricelistId == ingredientPricelistId
                                                && x.IngredientPriceCustomerId == ingredientPriceCustomerId
                                                && x.IngredientPriceSiteId == ingredientPriceSiteId
                                                && x.IngredientId == materialTypedId.Id
                                                && x.VisualPrice == null))
            {
                priceValue = new IngredientPriceValue
                {
                    IngredientId = materialTypedId.Id,
                    FixedCostValue = priceValue?.FixedCostValue
                };
            }

            return priceValue;
        }

        /// <summary>
        /// Gathers ingredient typed ids from the constraints and compositions of the formulas, plus
        /// the next-dimension materials when that option is on, drops those already cached and
        /// removes duplicates through the HashSet.
        /// </summary>
        private HashSet<NorrorelTypedId> DetermineMaterialTypedIds(List<FormulaData> formulas,
            ConcurrentDictionary<NorrorelTypedId, PriceData> pricesByTypedId,
            List<NorrorelTypedId> materialsForNextDimension)
        {
            var existingIngredientTypedIds = pricesByTypedId?.Keys.ToHashSet() ?? new HashSet<NorrorelTypedId>();
            var ingredientTypedIds = formulas.SelectMany(x => x.MaterialConstraints
                .Where(y => y.IsIngredient), (x, y) => y.MaterialTypedId).Concat(
                formulas.SelectMany(x => x.Composition.Where(y => y.IsIngredient),
                    (x, y) => y.MaterialTypedId));
            if (_takeFutureDimensionsIntoAccount)
            {
                ingredientTypedIds = ingredientTypedIds.Concat(materialsForNextDimension);
            }

            return ingredientTypedIds.Where(x => !existingIngredientTypedIds.Contains(x)).ToHashSet();
        }

        /// <summary>
        /// Carries edited prices over to newly resolved ones. It returns early unless some cached
        /// entry of this site and pricelist has changes; otherwise, for each new price, it looks
        /// for cached entries of the same pricelist and ingredient and copies values from one of
        /// them through UpdatePrice.
        /// </summary>
        private void ApplyPossibleChangedPrices(IEnumerable<PriceData> pricesToAdd,
            ConcurrentDictionary<NorrorelTypedId, PriceData> prices)
        {
            if (!prices.Values.Where(x => x.HasChanges).Any())
            {
                return;
            }

            foreach (var priceToAdd in pricesToAdd)
            {
                PriceData priceToUse = null;
                var existingPrices = prices.Values.Where(x =>
                    x.IngredientPricelistId == priceToAdd.IngredientPricelistId
                    && x.IngredientId == priceToAdd.IngredientId).ToList();
                if (existingPrices.Any())
                {
                    // Customer ingredients and customer pricelists take the cached entry stored on
                    // the base level, where both customer and site are -1.
                    if (priceToAdd.IsCustomerIngredient || priceToAdd.IsCustomerIngredientPricelist)
                    {
                        priceToUse = existingPrices.FirstOrDefault(x => x.IngredientPriceCustomerId == -1
                                                                        && x.IngredientPriceSiteId == -1);
                    }
                    else if (priceToAdd.CustomerId != priceToAdd.IngredientPriceCustomerId ||
                             priceToAdd.SiteId != priceToAdd.IngredientPriceSiteId)
                    {
                        priceToUse = existingPrices.FirstOrDefault(x =>
                            x.IngredientPriceCustomerId == priceToAdd.CustomerId &&
                            priceToAdd.CustomerId != -1);
                        // If that fails and the new price is not a customer price, the parent
                        // sites are tried in order and the first site with a cached entry wins.
                        if (priceToUse == null && priceToAdd.IngredientPriceCustomerId == -1)
                        {
                            foreach (var siteId in _siteHierarchyHelper.GetParents(priceToAdd.SiteId, reverse: false,
                                         includingMe: false))
                            {
                                priceToUse = existingPrices.FirstOrDefault(x => x.IngredientPriceSiteId == siteId);
                                if (priceToUse != null)
                                {
                                    break;
                                }
                            }
                        }
                    }

                    if (priceToUse != null)
                    {
                        priceToAdd.UpdatePrice(priceToUse);
                    }
                }
            }
        }

        /// <summary>
        /// Initializes, then changes only ingredient prices; for any other material it returns a
        /// null value with ids -1. The returned codes are the list-cache descriptions of the
        /// customer and site on which the price now lives.
        /// </summary>
        public async Task<(double? VisualValue, int CustomerId, string CustomerCode, int SiteId, string SiteCode)>
            ChangePrice(int ingredientPricelistId, int siteId, NorrorelTypedId materialTypedId, double? visualValue)
        {
            (double? changedVisualValue, int newCustomerId, int newSiteId) = (null, -1, -1);

            await InitializeForProject();

            if (materialTypedId.IsIngredient())
            {
                (changedVisualValue, newCustomerId, newSiteId) =
                    ChangeIngredientPrice(ingredientPricelistId, siteId, materialTypedId, visualValue);
            }

            var customerCode = _businessServices.ListObjectCache.Get<ListCustomer>(newCustomerId)
                ?.DescriptionOrNoDescription;
            var siteCode = _businessServices.ListObjectCache.Get<ListSite>(newSiteId)
                ?.DescriptionOrNoDescription;
            return (changedVisualValue, newCustomerId, customerCode, newSiteId, siteCode);
        }

        /// <summary>
        /// A null value removes the price at its current level; any other value sets it.
        /// </summary>
        private (double? VisualValue, int CustomerId, int SiteId) ChangeIngredientPrice(int ingredientPricelistId,
            int siteId, NorrorelTypedId materialTypedId, double? visualValue)
        {
            return visualValue.HasValue
                ? SetIngredientPrice(ingredientPricelistId, siteId, materialTypedId, visualValue)
                : RemoveIngredientPrice(ingredientPricelistId, siteId, materialTypedId);
        }

        /// <summary>
        /// Chooses where the edit is stored: the customer overlay, a site overlay, or the base
        /// pricelist. It writes the value in base units, records the change, and rebuilds the cache
        /// for the material. Overlays are considered only when neither the pricelist nor the cached
        /// ingredient belongs to a customer; an ingredient missing from the formula cache always
        /// goes to the base pricelist.
        /// </summary>
        private (double? VisualValue, int CustomerId, int SiteId) SetIngredientPrice(int ingredientPricelistId,
            int siteId, NorrorelTypedId materialTypedId, double? visualValue)
        {
            var newCustomerId = -1;
            var newSiteId = -1;
            var fixedCostSiteId = -1;
            // The indexer throws KeyNotFoundException when the pricelist id is not loaded.
            var dataPriceList = _dataPriceListsById[ingredientPricelistId];
            if (dataPriceList.CustomerId == -1 && _sharedState.GlobalFormulaRelatedData.MultiblendFormulaCache
                    .IngredientsById.TryGetValue(materialTypedId.Id, out var ingredient) &&
                ingredient.CustomerId == -1)
            {
                // The customer overlay is chosen when it already holds a value for the project's
                // customer, or when settings say to save such prices as customer overlays.
                if (_sharedState.GlobalFormulaRelatedData.CustomerId != -1)
                {
                    var customerPriceList = _dataCustomerPriceListById?.GetValueForKey(ingredientPricelistId);
                    var ingredientPriceValue = FindPriceValueInOverlay(customerPriceList, materialTypedId);
                    if (ingredientPriceValue?.Value.HasValue == true)
                    {
                        newCustomerId = _sharedState.GlobalFormulaRelatedData.CustomerId;
                    }
                    else if (_businessServices.ApplicationSettings.RecipePriceCustomerSaveAsName ==
                             BestmixPriceSaveAs.CustomerOverlay.Name)
                    {
                        newCustomerId = _sharedState.GlobalFormulaRelatedData.CustomerId;
                    }
                }

                if (newCustomerId == -1)
                {
                    // Fixed costs are read from the edited site's overlay only when the edit is
                    // not stored on the customer.
                    fixedCostSiteId = siteId;
                    if (_businessServices.ApplicationSettings.RecipePriceSiteSaveAsName ==
                        BestmixPriceSaveAs.SiteOverlay.Name)
                    {
                        newSiteId = siteId;
                    }
                    else
                    {
                        // Without the site-overlay setting, the edit goes to the first hierarchy
                        // site whose overlay already holds a value; if there is none, newSiteId
                        // stays -1 and the base pricelist is used.
                        foreach (var siteHierarchyId in _siteHierarchyHelper.GetParentsWithoutBase(siteId,
                                     reverse: false,
                                     includingMe: false))
                        {
                            var dataSpecificPriceList =
                                _dataSitePriceListsById.GetValueForKey(siteHierarchyId)
                                    ?.GetValueForKey(ingredientPricelistId);
                            var priceValue = FindPriceValueInOverlay(dataSpecificPriceList, materialTypedId);
                            if (priceValue?.Value.HasValue == true)
                            {
                                newSiteId = siteHierarchyId;
                                break;
                            }
                        }
                    }
                }
            }

            var priceValueWithoutTag = new IngredientPriceValue
            {
                IngredientId = materialTypedId.Id
            };
            // Looks up the fixed cost stored for this ingredient in the edited site's overlay, if
            // any.
            var dataSpecificPriceList2 = fixedCostSiteId == -1 ? null : _dataSitePriceListsById.GetValueForKey(fixedCostSiteId)?.GetValueForKey(ingredientPricelistId);
            var fixedCostValue = dataSpecificPriceList2?.IngredientPriceValues?.GetByDomainKey(priceValueWithoutTag.DomainKey)?.FixedCostValue;

            IngredientPriceValueCollection ingredientPriceValues;
            if (newCustomerId != -1)
            {
                var customerPriceList = _dataCustomerPriceListById?.GetValueForKey(ingredientPricelistId);
                if (customerPriceList == null)
                {
                    // Creates the customer overlay on demand so the new value has a collection to
                    // go into.
                    _dataCustomerPriceListById.Add(ingredientPricelistId, customerPriceList =
                        new IngredientPricelistCustomerOverlay
                        {
                            IngredientPricelistId = ingredientPricelistId,
                            CustomerId = newCustomerId,
                            SiteId = -1
                        });
                }

                ingredientPriceValues = customerPriceList.IngredientPriceValues;
            }
            else if (newSiteId != -1)
            {
                var dataSitePriceList = _dataSitePriceListsById.GetValueForKey(newSiteId);
                if (dataSitePriceList == null)
                {
                    // Creates the site and overlay levels on demand, in the same way as for the
                    // customer overlay.
                    _dataSitePriceListsById.Add(newSiteId, dataSitePriceList =
                        new Dictionary<int, IngredientPricelistSiteOverlay>());
                }

                var dataSpecificPriceList = dataSitePriceList.GetValueForKey(ingredientPricelistId);
                if (dataSpecificPriceList == null)
                {
                    dataSitePriceList.Add(ingredientPricelistId, dataSpecificPriceList =
                        new IngredientPricelistSiteOverlay
                        {
                            IngredientPricelistId = ingredientPricelistId,
                            CustomerId = -1,
                            SiteId = newSiteId
                        });
                }

                ingredientPriceValues = dataSpecificPriceList.IngredientPriceValues;
            }
            else
            {
                ingredientPriceValues = dataPriceList.IngredientPriceValues;
            }

            // A null collection means nothing is written or recorded, yet the requested value is
            // still returned.
            if (ingredientPriceValues != null)
            {
                var priceValue = ingredientPriceValues.GetByDomainKey(priceValueWithoutTag.DomainKey);

                if (priceValue == null)
                {
                    // A missing entry is created from the key object, so later lookups by the same
                    // domain key find it.
                    ingredientPriceValues.Add(priceValue = priceValueWithoutTag);
                }

                // Read before Value is overwritten, so the recorded original is the price as it
                // was before the edit.
                var (originalVisualPrice, isComingFromOverlay) =
                    GetOriginalVisualPrice(ingredientPricelistId, materialTypedId, newSiteId, dataPriceList, priceValue);
                var changedPriceData = SetChangedPrice(
                    ingredientPricelistId, materialTypedId, priceValue.Ingredient.CustomerId, newCustomerId, newSiteId,
                    priceValue.Ingredient.PriceBaseName, priceValue.Ingredient.DryMatterValue, visualValue,
                    fixedCostValue, originalVisualPrice, isComingFromOverlay);
                // Stores the recorded visual price, which SetChangedPrice may have adjusted, in
                // base units. The fixed cost is subtracted because the rebuild adds a found fixed
                // cost back. Example: visual 13 with fixed cost 3 is stored as 10 and shown again
                // as 13.
                priceValue.Value = _priceConverter.ConvertValueFromUnitSystemToBase(changedPriceData.VisualPrice, dataPriceList);
                if (fixedCostValue != null)
                {
                    priceValue.Value -= fixedCostValue;
                }

                // Evicts the material from every site's cache for this pricelist and rebuilds, so
                // all sites pick up the new value.
                UpdatePriceDataFromIngredientPricelist(ingredientPricelistId, materialTypedId);
            }

            // Returns the requested value, not the converted one, together with the level chosen.
            return (visualValue, newCustomerId, newSiteId);
        }

        /// <summary>
        /// Locates the level the price currently resolves from. If deleting it is permitted, the
        /// change is recorded with a null visual price; the entry stays in its collection, and
        /// FindPriceValue then masks it. The cache is rebuilt whether or not the delete was
        /// allowed. The method returns the value and level that now apply.
        /// </summary>
        private (double? VisualValue, int CustomerId, int SiteId) RemoveIngredientPrice(int ingredientPricelistId,
            int siteId, NorrorelTypedId materialTypedId)
        {
            var dataPriceList = _dataPriceListsById[ingredientPricelistId];
            var dataCustomerPriceList = _dataCustomerPriceListById?.GetValueForKey(ingredientPricelistId);
            var siteHierarchy =
                _siteHierarchyHelper.GetParentsWithoutBase(siteId, reverse: false, includingMe: false);
            // The overload without a site id ignores fixed costs; only the value and its level
            // matter here.
            var (priceValue, priceCustomerId, priceSiteId) = FindPrice(ingredientPricelistId, siteHierarchy,
                materialTypedId, dataPriceList, dataCustomerPriceList);

            if (priceValue != null)
            {
                var deleteHelper = new DeleteGeneralAndSiteIngredientPriceHelper(
                    new PriceData
                    {
                        IngredientId = priceValue.IngredientId,
                        IsCustomerIngredient = priceValue.Ingredient.CustomerId != -1,
                        IngredientPriceSiteId = priceSiteId,
                        IngredientPriceCustomerId = priceCustomerId,
                        IsCustomerIngredientPricelist = dataPriceList != null && dataPriceList.CustomerId != -1
                    }, _businessServices.Context.Permissions);

                // When deletion is not allowed, nothing is recorded and the rebuild below gives
                // back the unchanged price.
                if (deleteHelper.CanDeletePrice(_entity))
                {
                    var (originalVisualPrice, isComingFromOverlay) =
                        GetOriginalVisualPrice(ingredientPricelistId, materialTypedId, priceSiteId, dataPriceList, priceValue);
                    SetChangedPrice(
                        ingredientPricelistId, materialTypedId, priceValue.Ingredient.CustomerId, priceCustomerId,
                        priceSiteId, priceValue.Ingredient.PriceBaseName, priceValue.Ingredient.DryMatterValue, null,
                        priceValue.FixedCostValue, originalVisualPrice, isComingFromOverlay);
                }
            }

            UpdatePriceDataFromIngredientPricelist(ingredientPricelistId, materialTypedId);

            // Read back from the rebuilt cache for the edited site, then FindPrice runs again so
            // the returned level reflects the masked value.
            var visualValue = _cachePricesBySiteAndPriceListId.GetValueForKey(siteId)?.GetValueForKey(ingredientPricelistId)
                ?.GetValueForKey(materialTypedId)?.VisualPrice;
            (priceValue, priceCustomerId, priceSiteId) = FindPrice(ingredientPricelistId, siteHierarchy,
                materialTypedId, dataPriceList, dataCustomerPriceList);
            return (visualValue, priceCustomerId, priceSiteId);
        }

        /// <summary>
        /// Uses the cached visual price when the cache holds one under priceSiteId, flagged as an
        /// overlay price when its site id is not -1. Otherwise it converts the stored base value
        /// into the pricelist's unit system and flags it as not coming from an overlay.
        /// </summary>
        private (double? OriginalVisualPrice, bool IsComingFromOverlay) GetOriginalVisualPrice(int ingredientPricelistId,
            NorrorelTypedId materialTypedId, int priceSiteId, IngredientPricelist dataPriceList,
            IngredientPriceValue priceValue)
        {
            if (!_cachePricesBySiteAndPriceListId.TryGetValue(priceSiteId, out var pricesBySiteId) ||
                !pricesBySiteId.TryGetValue(ingredientPricelistId, out var pricesById) ||
                !pricesById.TryGetValue(materialTypedId, out var priceData))
            {
                return (_priceConverter.ConvertValueFromBaseToUnitSystem(priceValue.Value, dataPriceList), false);
            }

            return (priceData.VisualPriceOnProduct, priceData.IngredientPriceSiteId != -1);
        }

        /// <summary>
        /// Resolution order: a customer overlay value, then the first site overlay with a value
        /// while walking the hierarchy, then the base pricelist. A fixed cost is taken only from
        /// the overlay of siteId itself and only when fixed costs are enabled, even if that overlay
        /// has no value. Example: hierarchy [5, 2], siteId 5 with fixed cost 3 but no value, site 2
        /// with value 10 gives value 10, fixed cost 3, price site 2.
        /// </summary>
        private (IngredientPriceValue PriceValue, double? FixedCostValue, int PriceCustomerId, int PriceSiteId) FindPrice(int siteId,
            int ingredientPricelistId,
            IngredientPricelist dataPriceList, IngredientPricelistCustomerOverlay dataCustomerPriceList,
            List<int> siteHierarchy, NorrorelTypedId materialTypedId)
        {
            var priceSiteId = -1;
            var priceCustomerId = -1;
            IngredientPriceValue priceValue;

            double? fixedCostValue = null;

            // A customer entry without a value does not count; the site walk then runs instead.
            if ((priceValue = FindPriceValueInOverlay(dataCustomerPriceList, materialTypedId)) != null &&
                priceValue.Value.HasValue)
            {
                priceCustomerId = _sharedState.GlobalFormulaRelatedData.CustomerId;
            }
            else
            {
                foreach (var tmpSiteId in siteHierarchy)
                {
                    var ingredientPricelistSiteOverlay = _dataSitePriceListsById.GetValueForKey(tmpSiteId)
                        ?.GetValueForKey(ingredientPricelistId);
                    if ((priceValue = FindPriceValueInOverlay(ingredientPricelistSiteOverlay, materialTypedId)) != null)
                    {
                        if (_useFixedCosts && tmpSiteId == siteId)
                        {
                            fixedCostValue = priceValue.FixedCostValue;
                        }

                        if (priceValue.Value.HasValue)
                        {
                            priceSiteId = tmpSiteId;
                            break;
                        }
                    }
                }
            }

            // The base pricelist is the last fallback, and then both ids stay -1. The result may
            // still be null or lack a value.
            if (priceValue == null || !priceValue.Value.HasValue)
            {
                priceValue = FindPriceValueInBasis(dataPriceList, materialTypedId);
            }

            return (priceValue, fixedCostValue, priceCustomerId, priceSiteId);
        }

        /// <summary>
        /// Passes site id 0, so no fixed cost is collected unless a hierarchy site has id 0; the
        /// fixed cost is discarded anyway.
        /// </summary>
        private (IngredientPriceValue PriceValue, int priceCustomerId, int priceSiteId) FindPrice(int ingredientPricelistId,
            List<int> siteHierarchy, NorrorelTypedId materialTypedId, IngredientPricelist dataPriceList,
            IngredientPricelistCustomerOverlay dataCustomerPriceList)
        {
            var (priceValue, _, priceCustomerId, priceSiteId) = FindPrice(
                siteId: 0, ingredientPricelistId, dataPriceList, dataCustomerPriceList, siteHierarchy, materialTypedId);

            return (priceValue, priceCustomerId, priceSiteId);
        }

        /// <summary>
        /// Removes the material from this pricelist in every site's cache, then reruns the full
        /// fill for all project pricelists and formulas. Only the evicted entries and any other
        /// missing ones are recomputed.
        /// </summary>
        private void UpdatePriceDataFromIngredientPricelist(int ingredientPricelistId, NorrorelTypedId materialTypedId)
        {
            foreach (var pricesBySiteId in _cachePricesBySiteAndPriceListId.Values)
            {
                var pricesById = pricesBySiteId.GetValueForKey(ingredientPricelistId);
                pricesById?.TryRemove(materialTypedId, out var _);
            }

            var ingredientPricelistIds = GetPricelistIdsForProject();
            UpdatePriceDataFromIngredientPricelist(ingredientPricelistIds);
        }

        /// <summary>
        /// Finds or creates the change entry for this pricelist, customer, site and ingredient. The
        /// original price and overlay flag are set only on creation, so repeated edits keep the
        /// first original. Visual price, price on product and fixed cost are overwritten on every
        /// call. A null visualValue marks the price as removed for FindPriceValue.
        /// </summary>
        private ChangedPriceData SetChangedPrice(int ingredientPricelistId, NorrorelTypedId materialTypedId,
            int ingredientCustomerId, int priceCustomerId, int priceSiteId, string priceBaseName,
            double? dryMatterValue, double? visualValue, double? fixedCostValue, double? originalValue, bool isComingFromOverlay)
        {
            var priceValue = _cacheChangedPrices.FirstOrDefault(x =>
                x.IngredientPricelistId == ingredientPricelistId && x.IngredientPriceCustomerId == priceCustomerId &&
                x.IngredientPriceSiteId == priceSiteId &&
                x.IngredientId == materialTypedId.Id);
            if (priceValue == null)
            {
                _cacheChangedPrices.Add(priceValue = new ChangedPriceData
                {
                    CustomerId = ingredientCustomerId,
                    IsCustomerIngredient = ingredientCustomerId > 0,
                    IngredientPricelistId = ingredientPricelistId,
                    IngredientPriceCustomerId = priceCustomerId,
                    IngredientPriceSiteId = priceSiteId,
                    IngredientId = materialTypedId.Id,
                    PriceBaseName = priceBaseName,
                    DryMatterValue = dryMatterValue,
                    OriginalVisualPrice = originalValue,
                    IsOriginalPriceFromOverlay = isComingFromOverlay
                });
            }

            priceValue.VisualPrice = visualValue;
            priceValue.VisualPriceOnProduct = visualValue;
            priceValue.FixedCostValue = fixedCostValue;
            // UpdateVisualPrice is called only when a non-zero dry matter value is given.
            if (dryMatterValue.HasValue && dryMatterValue != 0)
            {
                priceValue.UpdateVisualPrice();
            }

            return priceValue;
        }

        /// <summary>
        /// For each recipe constraint of the mapped dimension, ensures a PriceData exists in the
        /// cache under the recipe's site and the pricelist, with a null pricelist id keyed as 0. A
        /// recipe with an overlay price takes that price and is attributed to its customer, or to
        /// its site when it has no customer; otherwise the price is computed from its composition
        /// tree.
        /// </summary>
        public static void CalculateFirstLevelIncludedRecipePrices(
            FormulaProjectMaterialConstraintCollection materialConstraints, int? mappedDimensionId,
            ConcurrentDictionary<NorrorelTypedId, FormulaData> formulasByTypedId,
            RecipeMultiblendDimensionFormulaRelatedData formulaRelatedData,
            int? ingredientPricelistId,
            CostsHelper costsHelper)
        {
            foreach (var recipeTypedId in materialConstraints
                         .Where(material => material.DimensionId == mappedDimensionId &&
                                            material.MaterialTypedId.IsRecipe())
                         .Select(material => material.MaterialTypedId))
            {
                var recipe = formulasByTypedId.GetValueForKey(recipeTypedId);
                var materialTree =
                    FormulaDataMaterialTreeHelper.GetMaterialTreeForRecipe(recipe,
                        formulaRelatedData);
                var priceData = formulaRelatedData.PricesCacheBySiteAndPriceListId
                    .GetOrAdd(recipe.SiteId, _ => new ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>())
                    .GetOrAdd(ingredientPricelistId ?? 0, _ => new ConcurrentDictionary<NorrorelTypedId, PriceData>())
                    .GetOrAdd(recipe.Model.TypedId, _ => new PriceData());
                if (recipe.VisualOverlayPrice.HasValue)
                {
                    priceData.VisualPrice = recipe.VisualOverlayPrice.Value;
                    if (recipe.CustomerId > 0)
                    {
                        priceData.IngredientPriceCustomerId = recipe.CustomerId;
                    }
                    else
                    {
                        priceData.IngredientPriceSiteId = recipe.SiteId;
                    }
                }
                else
                {
                    priceData.VisualPrice = CalculatePricesFromRecipeComposition(recipe, materialTree, formulasByTypedId,
                        formulaRelatedData.PricesCacheBySiteAndPriceListId, ingredientPricelistId, costsHelper, out var _);
                }
            }
        }

        /// <summary>
        /// Walks the tree children-first and adds each child's price times its share of the
        /// parent's composition into that parent's node data; the root's total, under parent id 0,
        /// is returned. Example: amounts 60 and 40 with prices 10 and 20 give 0.6*10 + 0.4*20 = 14,
        /// or 15.4 with an evaporation factor of 1.1.
        /// </summary>
        public static double CalculatePricesFromRecipeComposition(FormulaData recipe, MaterialTree tree,
            IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId,
            ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>>
                pricesCacheBySiteAndPriceListId,
            int? ingredientPricelistId, CostsHelper costsHelper,
            out Dictionary<int, CalculateRecipePriceNodeData> nodeDataByNodeId)
        {
            nodeDataByNodeId = new Dictionary<int, CalculateRecipePriceNodeData>();

            FormulaData formula = null;
            // A value no node can have as parent, so the first node always loads its formula and
            // prices.
            var lastParentNodeId = int.MinValue;
            var pricesByTypedId = new ConcurrentDictionary<NorrorelTypedId, PriceData>();
            var sumAbsoluteCompositionAmounts = 0d;
            // The formula, price cache and composition sum are reloaded only when the parent
            // changes. A recipe base node's own total must already be complete when it is reached,
            // which the reversed order is relied on to ensure.
            foreach (var node in tree.TreeNodesWithoutRootReversed)
            {
                if (node.ParentNodeId != lastParentNodeId)
                {
                    if (node.ParentNodeId == 0)
                    {
                        formula = recipe;
                    }
                    else
                    {
                        formula = FormulaDataMaterialTreeHelper.GetFormulaForNodeId(node.ParentNodeId, tree,
                            formulasByTypedId);
                    }

                    // Uses the price cache of the formula's own site, so sub-recipes on other
                    // sites are priced with that site's prices; with no cache an empty dictionary
                    // makes every ingredient price missing.
                    pricesByTypedId = pricesCacheBySiteAndPriceListId.GetValueForKey(formula.SiteId)
                                          ?.GetValueForKey(ingredientPricelistId ?? 0) ??
                                      new ConcurrentDictionary<NorrorelTypedId, PriceData>();
                    sumAbsoluteCompositionAmounts = formula.Composition.Sum(x => x.AmountAbsolute ?? 0);
                    lastParentNodeId = node.ParentNodeId;
                }

                var typedId = tree.GetTypedIdForNodeId(node.NodeId);
                // A child missing from the composition gets an amount of 0 and contributes
                // nothing.
                var compositionValue = formula.Composition.Find(typedId) ?? new CompositionValue(typedId);
                var percentualValue = compositionValue.AmountAbsolute.GetValueOrDefault();
                // Created for every node regardless of amount, so the root entry exists whenever
                // the root has children.
                var outData = nodeDataByNodeId.GetOrAddValueForKey(node.ParentNodeId, () => new CalculateRecipePriceNodeData(0d));

                // Zero or negative amounts, or a composition summing to 0, contribute nothing.
                if (sumAbsoluteCompositionAmounts > 0 && percentualValue > 0)
                {
                    percentualValue = percentualValue / sumAbsoluteCompositionAmounts;
                    // Evaluated as (main formula and percentual) or absolute composition.
                    if (formula.IsMainFormula && formula.IsPercentual || formula.HasAbsoluteComposition)
                    {
                        percentualValue *= formula.EvaporationFactor;
                    }

                    double price;
                    if (typedId.IsIngredient())
                    {
                        var visualPriceOnProductForIngredient =
                            pricesByTypedId.GetValueForKey(compositionValue.MaterialTypedId)?.VisualPriceOnProduct;
                        // The costs helper decides what replaces a missing ingredient price; a
                        // still-missing price counts as 0.
                        var (visualPrice, isIngredientWithNegotiatedPrice) =
                            costsHelper.ApplyPriceForMissingIngredientPriceIfRequired(ingredientPricelistId ?? 0,
                                visualPriceOnProductForIngredient, BestmixDomainType.Recipe.Name);
                        price = visualPrice ?? 0;
                    }
                    else if (typedId.IsRecipeBase())
                    {
                        var recipeBase = formulasByTypedId.GetValueForKey(typedId);
                        // A recipe base with an overlay price uses it; otherwise its own node
                        // total, gathered earlier in the walk, is used, and a missing total
                        // throws.
                        if (recipeBase.VisualOverlayPrice.HasValue)
                        {
                            price = recipeBase.VisualOverlayPrice.Value;
                        }
                        else
                        {
                            if (!nodeDataByNodeId.TryGetValue(node.NodeId, out var recipeBaseNodeData))
                            {
                                throw new KeyNotFoundException($"{nameof(node.NodeId)} {node.NodeId}");
                            }

                            price = recipeBaseNodeData.VisualPrice;
                        }
                    }
                    else
                    {
                        // Only ingredients and recipe bases are supported as composition members.
                        throw new NotImplementedException("BestmixDomainType " + typedId.DomainTypeName);
                    }

                    outData.VisualPrice += price * percentualValue;
                    // Written back so the sum is kept even if CalculateRecipePriceNodeData is a
                    // value type.
                    nodeDataByNodeId[node.ParentNodeId] = outData;
                }
            }

            // Throws KeyNotFoundException when the tree has no nodes below the root.
            return nodeDataByNodeId[0].VisualPrice;
        }
    }
}
