/*
 * Holds the price of one ingredient within one price list, site and customer, and keeps three
 * figures in step: VisualPrice on the price base, DryMatterValue, and VisualPriceOnProduct, the
 * price converted to the product itself. The constructors start from raw values, cached formula
 * rows, domain overlays, an Ingredient, a formula with its price list, or another PriceData. Most
 * of them end by resolving dry matter through UpdateIngredient or by calling
 * UpdateVisualPriceOnProduct. Dry matter comes first from a customer overlay and then from site
 * overlays found by walking the site hierarchy. Every setter raises change notifications, also for
 * the computed properties derived from it.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Ingredients;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos;

public class PriceData : OverwritableObject, IHasDomainKey, IMetaModelObject
{
    private int _ingredientPricelistId;
    private int _siteId;
    private int _customerId;
    private int _ingredientId;
    private int? _lotId;
    /// <summary>
    /// -1 means no site overlay supplied the price. Together with the customer counterpart it
    /// drives IsPriceOverlay, so a new object is not an overlay.
    /// </summary>
    private int _ingredientPriceSiteId = -1;
    private int _ingredientPriceCustomerId = -1;
    private double? _visualPrice;
    private double? _fixedCostValue;
    private double? _visualPriceOnProduct;
    private double? _dryMatterValue;
    private string? _priceBaseName;
    private bool _isCustomerIngredient;
    private bool _isCustomerIngredientPricelist;
    private bool _hasChanges;
    private bool _hasAcceptedMissingPrice;
    private bool _isDefaultPrice;

    public PriceData()
    {
    }

    /// <summary>
    /// Leaves LotId null, so MaterialTypedId refers to the ingredient and not to a lot.
    /// </summary>
    public PriceData(int ingredientPricelistId, int siteId, int customerId, int ingredientId) : this(
        ingredientPricelistId, siteId, customerId, ingredientId, null)
    {
    }

    /// <summary>
    /// The values go through the properties, so DomainKey and MaterialTypedId notifications are
    /// raised during construction too.
    /// </summary>
    public PriceData(int ingredientPricelistId, int siteId, int customerId, int ingredientId, int? lotId)
    {
        IngredientPricelistId = ingredientPricelistId;
        SiteId = siteId;
        CustomerId = customerId;
        IngredientId = ingredientId;
        LotId = lotId;
    }

    /// <summary>
    /// Builds the price from a cached formula row. A null formulaCacheRowModel makes both overlay
    /// dictionaries null, which UpdateIngredient tolerates because it checks them with
    /// IsNotNullOrEmpty before any lookup.
    /// </summary>
    public PriceData(int ingredientPricelistId,
                     int siteId,
                     int customerId,
                     double? visualPrice,
                     double? fixedCostValue,
                     int? ingredientPriceSiteId,
                     int? ingredientPriceCustomerId,
                     ListIngredient ingredient,
                     FormulaCacheRowModel formulaCacheRowModel,
                     int ingredientPricelistCustomerId,
                     int? siteIdForOverlayValues,
                     HierarchyHelper hierarchyHelper)
        : this(ingredientPricelistId, siteId, customerId, ingredient.Id)
    {
        VisualPrice = visualPrice;
        FixedCostValue = fixedCostValue;
        // Null ids collapse to -1, the value IsPriceOverlay reads as no overlay.
        IngredientPriceSiteId = ingredientPriceSiteId ?? -1;
        IngredientPriceCustomerId = ingredientPriceCustomerId ?? -1;
        // A CustomerId of -1 marks an ingredient or price list that belongs to no customer; any
        // other value marks it as customer-specific.
        IsCustomerIngredient = ingredient.CustomerId != -1;
        IsCustomerIngredientPricelist = ingredientPricelistCustomerId != -1;

        // Must run after VisualPrice is set: it fills PriceBaseName and DryMatterValue and ends by
        // computing VisualPriceOnProduct from that price.
        UpdateIngredient(ingredient,
                         formulaCacheRowModel?.CustomerOverlayByCustomerId,
                         formulaCacheRowModel?.SiteOverlayBySiteId,
                         customerId,
                         siteId,
                         siteIdForOverlayValues,
                         hierarchyHelper);
    }

    /// <summary>
    /// Same steps as the FormulaCacheRowModel overload, but the overlay dictionaries come from a
    /// FormulaCache; overload resolution on their types picks the matching UpdateIngredient.
    /// </summary>
    public PriceData(int ingredientPricelistId,
                     int siteId,
                     int customerId,
                     double? visualPrice,
                     double? fixedCostValue,
                     int? ingredientPriceSiteId,
                     int? ingredientPriceCustomerId,
                     ListIngredient ingredient,
                     FormulaCache formulaCache,
                     int ingredientPricelistCustomerId,
                     int? siteIdForOverlayValues,
                     HierarchyHelper hierarchyHelper)
        : this(ingredientPricelistId, siteId, customerId, ingredient.Id)
    {
        VisualPrice = visualPrice;
        FixedCostValue = fixedCostValue;
        IngredientPriceSiteId = ingredientPriceSiteId ?? -1;
        IngredientPriceCustomerId = ingredientPriceCustomerId ?? -1;
        IsCustomerIngredient = ingredient.CustomerId != -1;
        IsCustomerIngredientPricelist = ingredientPricelistCustomerId != -1;

        UpdateIngredient(ingredient,
                         formulaCache?.CustomerOverlayByCustomerId,
                         formulaCache?.SiteOverlayBySiteId,
                         customerId,
                         siteId,
                         siteIdForOverlayValues,
                         hierarchyHelper);
    }

    /// <summary>
    /// Works without overlays: dry matter is the ingredient's own value, FixedCostValue stays null
    /// and no site or customer overlay is consulted.
    /// </summary>
    public PriceData(int ingredientPricelistId,
                     int siteId,
                     int customerId,
                     double? visualPrice,
                     int? ingredientPriceSiteId,
                     int? ingredientPriceCustomerId,
                     Ingredient ingredient,
                     int ingredientPricelistCustomerId) : this(ingredientPricelistId, siteId, customerId, ingredient.Id)
    {
        VisualPrice               = visualPrice;
        IngredientPriceSiteId     = ingredientPriceSiteId ?? -1;
        IngredientPriceCustomerId = ingredientPriceCustomerId ?? -1;
        IsCustomerIngredient      = ingredient.CustomerId != -1;
        IsCustomerIngredientPricelist = ingredientPricelistCustomerId != -1;
        PriceBaseName      = ingredient.PriceBaseName;
        // Both values must be in place before the on-product price is computed, or it would use a
        // null dry matter or the wrong base.
        DryMatterValue     = ingredient.DryMatterValue;

        UpdateVisualPriceOnProduct();
    }

    /// <summary>
    /// Price of one ingredient of a formula taken from a price list (its site and customer overlays
    /// already applied). Without a list or a list value the price stays null. The list value is
    /// multiplied by factor, the converted value of one base unit.
    /// </summary>
    public PriceData(Bestmix.Domain.DomainObjects.Formulas.Formula formula,
                     ListIngredient ingredient,
                     IngredientPricelist priceList,
                     Bestmix.Domain.Blobs.IngredientPriceValue value,
                     Bestmix.Domain.Helpers.ApplicationSettings applicationSettings,
                     double? factor)
        : this(priceList?.Id ?? formula.IngredientPricelistId.GetValueOrDefault(), formula.SiteId, formula.CustomerId, ingredient.Id)
    {
        // The chained key uses the price list's id, then the formula's, or 0 when both are
        // missing. A missing list value or a null factor leaves the price null through null
        // propagation. For example, a list value of 2.5 with a factor of 1000 gives 2500.
        VisualPrice = value?.Value * factor;
        // Fixed costs are carried only when the application settings enable them; otherwise
        // FixedCostValue stays null even if the list value has one.
        FixedCostValue = applicationSettings.UseFixedCosts ? value?.FixedCostValue * factor : null;
        IsCustomerIngredient = ingredient.CustomerId != -1;
        // Without a price list the entry never counts as a customer price list.
        IsCustomerIngredientPricelist = priceList != null && priceList.CustomerId != -1;
        PriceBaseName = ingredient.PriceBaseName;
        DryMatterValue = ingredient.DryMatterValue;
        // Needs PriceBaseName and DryMatterValue, like the Ingredient overload.
        UpdateVisualPriceOnProduct();
    }

    /// <summary>
    /// Copies everything from the source through the copy constructor, then replaces only the two
    /// overlay ids.
    /// </summary>
    public PriceData(PriceData currentPriceData,
                     int? ingredientPriceSiteId,
                     int? ingredientPriceCustomerId) : this(currentPriceData)
    {
        IngredientPriceSiteId     = ingredientPriceSiteId     ?? -1;
        IngredientPriceCustomerId = ingredientPriceCustomerId ?? -1;
    }

    /// <summary>
    /// Copies the price, the fixed cost, the overlay ids, the base, the dry matter and both
    /// customer flags. LotId, HasChanges, HasAcceptedMissingPrice and IsDefaultPrice are not copied
    /// and keep their defaults.
    /// </summary>
    public PriceData(PriceData currentPriceData)
        : this(currentPriceData.IngredientPricelistId,
               currentPriceData.SiteId,
               currentPriceData.CustomerId,
               currentPriceData.IngredientId)
    {
        VisualPrice               = currentPriceData.VisualPrice;
        FixedCostValue            = currentPriceData.FixedCostValue;
        IngredientPriceSiteId     = currentPriceData.IngredientPriceSiteId;
        IngredientPriceCustomerId = currentPriceData.IngredientPriceCustomerId;
        PriceBaseName             = currentPriceData.PriceBaseName;
        DryMatterValue            = currentPriceData.DryMatterValue;
        IsCustomerIngredient      = currentPriceData.IsCustomerIngredient;
        IsCustomerIngredientPricelist = currentPriceData.IsCustomerIngredientPricelist;
        // Taken over as stored rather than recomputed, so the copy shows exactly the source's
        // cached on-product price.
        VisualPriceOnProduct = currentPriceData.VisualPriceOnProduct;
    }

    /// <summary>
    /// Turns the cached-row overlay dictionaries, keyed by customer or site id and then by
    /// ingredient id, into the lookup delegates of the core overload, so the precedence rules exist
    /// once.
    /// </summary>
    private void UpdateIngredient(ListIngredient                                                                       ingredient,
                                  Dictionary<int, Dictionary<int, IngredientOverlayRowModel>>  customerOverlayByCustomerId,
                                  Dictionary<int, Dictionary<int, IngredientOverlayRowModel>>     siteOverlayBySiteId,
                                     int                                                                                formulaCustomerId,
                                     int                                                                                formulaSiteId,
                                     int?                                                                               siteIdForOverlayValues,
                                     HierarchyHelper                                                                hierarchyHelper)
    {
        UpdateIngredient(ingredient,
                         formulaSiteId,
                         siteIdForOverlayValues,
                         hierarchyHelper,
                         () =>
                         {
                             IHasDryMatterOverlay? customerOverlay = null;

                             // There is no customer overlay when the formula has no customer (-1),
                             // when the dictionary is null or empty, or when the customer or the
                             // ingredient has no entry.
                             if (formulaCustomerId != -1 &&
                                 customerOverlayByCustomerId.IsNotNullOrEmpty() &&
                                 customerOverlayByCustomerId.TryGetValue(formulaCustomerId, out var items) &&
                                 items.TryGetValue(ingredient.Id, out var customerOverlayRowModel))
                             {
                                 customerOverlay = customerOverlayRowModel;
                             }

                             return customerOverlay;
                         },
                         siteOverlayBySiteId.IsNotNullOrEmpty(),
                         siteId =>
                         {
                             // The site dictionary is not null-checked here. The core overload
                             // calls this delegate only when the flag computed with
                             // IsNotNullOrEmpty is true.
                             IHasDryMatterOverlay? siteOverlay = null;

                             if (siteOverlayBySiteId.TryGetValue(siteId, out var items) &&
                                 items.TryGetValue(ingredient.Id, out var siteOverlayRowModel))
                             {
                                 siteOverlay = siteOverlayRowModel;
                             }

                             return siteOverlay;
                         });
    }

    /// <summary>
    /// Public counterpart that works on domain overlay objects instead of cached rows; the lookups
    /// are the same.
    /// </summary>
    public void UpdateIngredient(ListIngredient                                                 ingredient,
                                 Dictionary<int, Dictionary<int, IngredientCustomerOverlay>>  customerOverlayByCustomerId,
                                 Dictionary<int, Dictionary<int, IngredientSiteOverlay>>                     siteOverlayBySiteId,
                                 int                                                    formulaCustomerId,
                                 int                                                    formulaSiteId,
                                 int?                                                   siteIdForOverlayValues,
                                 HierarchyHelper                                                          hierarchyHelper)
    {
        UpdateIngredient(ingredient,
                         formulaSiteId,
                         siteIdForOverlayValues,
                         hierarchyHelper,
                         () =>
                         {
                             IHasDryMatterOverlay? customerOverlay = null;

                             // Same guards as for cached rows: no customer on the formula, an
                             // empty or null dictionary, or a missing entry all give null.
                             if (formulaCustomerId != -1 &&
                                 customerOverlayByCustomerId.IsNotNullOrEmpty() &&
                                 customerOverlayByCustomerId.TryGetValue(formulaCustomerId, out var items) &&
                                 items.TryGetValue(ingredient.Id, out var customerOverlayRowModel))
                             {
                                 customerOverlay = customerOverlayRowModel;
                             }

                             return customerOverlay;
                         },
                         siteOverlayBySiteId.IsNotNullOrEmpty(),
                         siteId =>
                         {
                             IHasDryMatterOverlay? siteOverlay = null;

                             // Like the cached-row version, this runs only when
                             // hasSiteAnalysisValues is true, so the dictionary is not null here.
                             if (siteOverlayBySiteId.TryGetValue(siteId, out var items) &&
                                 items.TryGetValue(ingredient.Id, out var siteOverlayRowModel))
                             {
                                 siteOverlay = siteOverlayRowModel;
                             }

                             return siteOverlay;
                         });
    }

    /// <summary>
    /// Resolves dry matter. Only the dry matter and percent dry matter bases use a dry matter
    /// value; for any other base DryMatterValue keeps what it already held. Customer ingredients
    /// keep the ingredient's own value. For own ingredients, a customer overlay with a dry matter
    /// value wins; otherwise site overlays along the hierarchy are searched.
    /// </summary>
    private void UpdateIngredient(
       ListIngredient                    ingredient,
       int                               formulaSiteId,
       int?                              siteIdForOverlayValues,
       HierarchyHelper               hierarchyHelper,
       Func<IHasDryMatterOverlay?>       getCustomerAnalysisOverlay,
       bool                              hasSiteAnalysisValues,
       Func<int, IHasDryMatterOverlay?> getSiteAnalysisOverlay)
    {
        PriceBaseName = ingredient.PriceBaseName;

        // Other price bases skip dry matter, so the on-product price computed at the end equals
        // VisualPrice.
        if (PriceBaseName == BestmixPriceBase.OnDryMatter.Name || PriceBaseName == BestmixPriceBase.OnPercentDryMatter.Name)
        {
            // The ingredient's value is the fallback when no overlay supplies one.
            DryMatterValue = ingredient.DryMatterValue;

            if (ingredient.CustomerId == -1) //only use overlay values for own ingredients
            {
                // By default the site search starts at the formula's site.
                var siteIdForOverlay = (int?)formulaSiteId;
                var customerAnalysisOverlay = getCustomerAnalysisOverlay();

                // A customer overlay with analysis decides the site search. With a dry matter
                // value it ends the search by setting the site to null. Without one, the search
                // starts at siteIdForOverlayValues instead, and a null there skips site overlays.
                // Without a customer overlay or analysis, the formula site stays.
                if (customerAnalysisOverlay != null && customerAnalysisOverlay.HasAnalysis())
                {
                    if (customerAnalysisOverlay.DryMatterValue != null)
                    {
                        DryMatterValue = customerAnalysisOverlay.DryMatterValue;
                        siteIdForOverlay = null;
                    }
                    else
                    {
                        siteIdForOverlay = siteIdForOverlayValues;
                    }
                }

                // hasSiteAnalysisValues also protects the site delegate from a null or empty
                // dictionary.
                if (siteIdForOverlay != null && hasSiteAnalysisValues)
                {
                    // The list includes the start site itself and is read from its end toward its
                    // start. The first overlay with analysis and a dry matter value wins. For
                    // example, with [A, B, C] the order is C, then B, then A; if only B and A have
                    // dry matter, B's value is used.
                    var parents = hierarchyHelper.GetParentsWithoutBase(siteIdForOverlay.Value, includingMe: true);

                    for (var i = parents.Count - 1; i >= 0; i--)
                    {
                        var itemSiteId = parents[i];

                        var siteAnalysisOverlay = getSiteAnalysisOverlay(itemSiteId);

                        // An overlay with analysis but no dry matter value does not stop the walk,
                        // so a later site can still supply one.
                        if (siteAnalysisOverlay != null && siteAnalysisOverlay.HasAnalysis())
                        {
                            if (siteAnalysisOverlay.DryMatterValue != null)
                            {
                                DryMatterValue = siteAnalysisOverlay.DryMatterValue;

                                break;
                            }
                        }
                    }
                }
            }
        }

        // Runs for every price base, so the cached on-product price matches the current
        // VisualPrice, base and dry matter.
        UpdateVisualPriceOnProduct();
    }

    /// <summary>
    /// Call this after changing VisualPrice, PriceBaseName or DryMatterValue directly, because
    /// those setters do not recompute VisualPriceOnProduct.
    /// </summary>
    public void UpdateVisualPriceOnProduct()
    {
        VisualPriceOnProduct = GetVisualPriceOnProduct();
    }

    public double? GetVisualPriceOnProduct() =>
        GetVisualPriceOnProduct(VisualPrice, PriceBaseName, DryMatterValue);

    /// <summary>
    /// Converts a price on the price base into a price on the product. On dry matter, 200 with a
    /// dry matter of 0.88 gives 176. On percent dry matter, 2 with 0.88 gives 2 × 0.88 × 100 = 176.
    /// A null price or dry matter gives null. Any other base, including a null name, returns the
    /// price unchanged.
    /// </summary>
    public static  double? GetVisualPriceOnProduct(double? visualPrice, string priceBaseName, double? dryMatterValue)
    {
        if (priceBaseName == BestmixPriceBase.OnDryMatter.Name)
        {
            return visualPrice * dryMatterValue;
        }

        if (priceBaseName == BestmixPriceBase.OnPercentDryMatter.Name)
        {
            return visualPrice * dryMatterValue * 100;
        }

        return visualPrice;
    }

    /// <summary>
    /// Works in the opposite direction to UpdateVisualPriceOnProduct: it derives VisualPrice from
    /// an edited on-product price.
    /// </summary>
    public void UpdateVisualPrice()
    {
        VisualPrice = GetVisualPrice();
    }

    public double? GetVisualPrice() =>
        GetVisualPrice(VisualPriceOnProduct, PriceBaseName, DryMatterValue);

    /// <summary>
    /// Inverse of the on-product conversion. On dry matter, 176 with 0.88 gives 200. On percent dry
    /// matter, 176 with 0.88 gives 176 / 0.88 / 100 = 2. Null inputs give null; other bases pass
    /// the value through.
    /// </summary>
    public static  double? GetVisualPrice(double? visualPriceOnProduct, string priceBaseName, double? dryMatterValue)
    {
        if (priceBaseName == BestmixPriceBase.OnDryMatter.Name)
        {
            return visualPriceOnProduct / dryMatterValue;
        }

        if (priceBaseName == BestmixPriceBase.OnPercentDryMatter.Name)
        {
            return visualPriceOnProduct / dryMatterValue / 100;
        }

        return visualPriceOnProduct;
    }

    /// <summary>
    /// Takes the price, the overlay ids and HasChanges from another entry. It keeps this entry's
    /// base and dry matter, and the on-product price is recomputed with them. FixedCostValue is not
    /// taken over.
    /// </summary>
    public void UpdatePrice(PriceData priceData)
    {
        VisualPrice = priceData.VisualPrice;
        IngredientPriceSiteId = priceData.IngredientPriceSiteId;
        IngredientPriceCustomerId = priceData.IngredientPriceCustomerId;
        UpdateVisualPriceOnProduct();
        HasChanges = priceData.HasChanges;
    }

    /// <summary>
    /// Identifies the entry by price list, ingredient, site and customer. LotId is not part of the
    /// key, so different lots of the same ingredient share one key.
    /// </summary>
    [JsonIgnore]
    public string DomainKey => CreateDomainKey(IngredientPricelistId, IngredientId, SiteId, CustomerId);

    public static string CreateDomainKey(int ingredientPricelistId, int ingredientId, int siteId, int customerId)
    {
        return OverwritableObject.CreateDomainKey(new object[] { ingredientPricelistId, ingredientId, siteId, customerId });
    }

    public int IngredientPricelistId
    {
        get => _ingredientPricelistId;
        set
        {
            // An equal value returns early and raises no notification. A change also notifies
            // DomainKey, which is built from this id.
            if (_ingredientPricelistId == value) { return; }
            _ingredientPricelistId = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(IngredientPricelistId));
        }
    }

    public int SiteId
    {
        get => _siteId;
        set
        {
            if (_siteId == value) { return; }
            _siteId = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(SiteId));
        }
    }
    public int CustomerId
    {
        get => _customerId;
        set
        {
            if (_customerId == value) { return; }
            _customerId = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(CustomerId));
        }
    }
    public int IngredientId
    {
        get => _ingredientId;
        set
        {
            if (_ingredientId == value) { return; }
            _ingredientId = value;
            // The ingredient id feeds MaterialTypedId, when no lot is set, and DomainKey.
            NotifyOfPropertyChange(nameof(MaterialTypedId));
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(IngredientId));
        }
    }

    public int? LotId
    {
        get => _lotId;
        set
        {
            if (_lotId == value) { return; }
            _lotId = value;
            // Setting or clearing a lot switches MaterialTypedId between the lot and the
            // ingredient.
            NotifyOfPropertyChange(nameof(MaterialTypedId));
            NotifyOfPropertyChange(nameof(LotId));
        }
    }

    [JsonIgnore]
    public NorrorelTypedId MaterialTypedId =>
        !LotId.HasValue
            ? NorrorelTypedId.Create(BestmixDomainType.Ingredient, IngredientId)
            : NorrorelTypedId.Create(BestmixDomainType.Lot, LotId);

    public int IngredientPriceSiteId
    {
        get => _ingredientPriceSiteId;
        set
        {
            if (_ingredientPriceSiteId == value) { return; }
            _ingredientPriceSiteId = value;
            // IsPriceOverlay is derived from both overlay ids, so a change to either must notify
            // it.
            NotifyOfPropertyChange(nameof(IsPriceOverlay));
            NotifyOfPropertyChange(nameof(IngredientPriceSiteId));
        }
    }

    public int IngredientPriceCustomerId
    {
        get => _ingredientPriceCustomerId;
        set
        {
            if (_ingredientPriceCustomerId == value) { return; }
            _ingredientPriceCustomerId = value;
            NotifyOfPropertyChange(nameof(IsPriceOverlay));
            NotifyOfPropertyChange(nameof(IngredientPriceCustomerId));
        }
    }

    /// <summary>
    /// True when the price comes from a site or a customer overlay; -1 in both ids means the plain
    /// price-list price.
    /// </summary>
    [JsonIgnore]
    public bool IsPriceOverlay => IngredientPriceSiteId != -1 || IngredientPriceCustomerId != -1;

    public double? VisualPrice
    {
        get => _visualPrice;
        set
        {
            if (_visualPrice == value) { return; }
            _visualPrice = value;
            // Dependent properties are notified, but VisualPriceOnProduct is not recomputed; call
            // UpdateVisualPriceOnProduct afterwards.
            NotifyOfPropertyChange(nameof(VisualPriceOnDM));
            NotifyOfPropertyChange(nameof(VisualPriceOnPercentDM));
            NotifyOfPropertyChange(nameof(HasPrice));
            NotifyOfPropertyChange(nameof(VisualPrice));
        }
    }

    public double? FixedCostValue
    {
        get => _fixedCostValue;
        set
        {
            if (_fixedCostValue == value) { return; }
            _fixedCostValue = value;
            NotifyOfPropertyChange(nameof(FixedCostValue));
        }
    }

    public double? VisualPriceOnProduct
    {
        get => _visualPriceOnProduct;
        set
        {
            if (_visualPriceOnProduct == value) { return; }
            _visualPriceOnProduct = value;
            NotifyOfPropertyChange(nameof(VisualPriceOnProduct));
        }
    }

    /// <summary>
    /// Null for any base other than dry matter; percent dry matter has its own property below.
    /// </summary>
    [JsonIgnore]
    public double? VisualPriceOnDM => PriceBaseName != BestmixPriceBase.OnDryMatter.Name ? null : VisualPrice;

    [JsonIgnore]
    public double? VisualPriceOnPercentDM => PriceBaseName != BestmixPriceBase.OnPercentDryMatter.Name ? null : VisualPrice;

    public double? DryMatterValue
    {
        get => _dryMatterValue;
        set
        {
            if (_dryMatterValue == value) { return; }
            _dryMatterValue = value;
            // Like VisualPrice, this does not recompute the on-product price.
            NotifyOfPropertyChange(nameof(DryMatterValue));
        }
    }

    public string? PriceBaseName
    {
        get => _priceBaseName;
        set
        {
            // Compared ordinally, like the exact string comparisons against the price base names
            // in this class.
            if (string.Equals(_priceBaseName, value, StringComparison.Ordinal)) { return; }
            _priceBaseName = value;
            NotifyOfPropertyChange(nameof(VisualPriceOnDM));
            NotifyOfPropertyChange(nameof(VisualPriceOnPercentDM));
            NotifyOfPropertyChange(nameof(PriceBaseName));
        }
    }

    public bool IsCustomerIngredient
    {
        get => _isCustomerIngredient;
        set
        {
            if (_isCustomerIngredient == value) { return; }
            _isCustomerIngredient = value;
            NotifyOfPropertyChange(nameof(IsCustomerIngredient));
        }
    }

    public bool IsCustomerIngredientPricelist
    {
        get => _isCustomerIngredientPricelist;
        set
        {
            if (_isCustomerIngredientPricelist == value) { return; }
            _isCustomerIngredientPricelist = value;
            NotifyOfPropertyChange(nameof(IsCustomerIngredientPricelist));
        }
    }

    public bool HasChanges
    {
        get => _hasChanges;
        set
        {
            if (_hasChanges == value) { return; }
            _hasChanges = value;
            NotifyOfPropertyChange(nameof(HasChanges));
        }
    }

    /// <summary>
    /// A price of 0 still counts as present; only null means the price is missing.
    /// </summary>
    public bool HasPrice => VisualPrice.HasValue;

    public bool HasAcceptedMissingPrice
    {
        get => _hasAcceptedMissingPrice;
        set
        {
            if (_hasAcceptedMissingPrice == value) { return; }
            _hasAcceptedMissingPrice = value;
            NotifyOfPropertyChange(nameof(HasAcceptedMissingPrice));
        }
    }

    public bool IsDefaultPrice
    {
        get => _isDefaultPrice;
        set
        {
            if (_isDefaultPrice == value) { return; }
            _isDefaultPrice = value;
            NotifyOfPropertyChange(nameof(IsDefaultPrice));
        }
    }
}
