/*
 * Builds the layered overlay analyses of lots. Each lot linked to a product or an ingredient gets
 * a parent analysis taken from that material, refined for site-bound ingredient lots by the
 * ingredient site overlays along the site hierarchy, and the lot's own analysis values are then
 * laid over that parent. InitializeLotsAnalysis must run first on an instance, because it fills
 * the shared calculator data, the nutrient expression calculator and the dry matter and moisture
 * nutrient ids that the overlay methods read. It adds the parent analysis as the first entry of
 * each lot's OverlayAnalysisValues and then computes the lot's own overlay as the second entry.
 * For site-bound ingredient lots, the chain runs from the bottom ingredient analysis through
 * ancestor site overlays to the lot's site overlay, and ApplyOverlay applies each layer on top of
 * the previous one. SetNutrientValueForLot changes one value and rebuilds only the lot's own
 * overlay, reusing the parent entry already in place.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Equations;
using Bestmix.Business.Helpers.Procision.Lots;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.Helpers;
using Microsoft.CodeAnalysis;
using Newtonsoft.Json;
using Lot = Bestmix.Domain.DomainObjects.Procision.Lot;

namespace Bestmix.Business.Helpers.BatchProcessing.LotAnalysis;

/// <summary>
/// State set by InitializeLotsAnalysis stays on the instance and is replaced by the next call to
/// it, so later calls work with the data of the most recent initialization.
/// </summary>
public class LotAnalysisCalculator
{
    private readonly IBestmixSharedBusinessServices _sharedBusinessServices;
    /// <summary>
    /// Used only in InitializeLotsAnalysis, to cache the dependencies of the lots before any
    /// analysis is built.
    /// </summary>
    private readonly CacheInitializerForLot _cacheInitializerForLot;

    // Shared data for the analysis calculation
    private AnalysisCalculatorData _analysisCalculatorData = null!;
    /// <summary>
    /// Built from the nutrients in _analysisCalculatorData, and used to evaluate the fixed nutrient
    /// expressions of every analysis recalculated here.
    /// </summary>
    private NutrientExpressionsCalculator _nutrientExpressionsCalculator = null!;
    /// <summary>
    /// Both ids come from application settings and fall back to 0 when a setting has no value, in
    /// which case the dry matter lookup in CalculateIHasAnalysisOverlayValues finds nothing unless
    /// a nutrient with id 0 exists.
    /// </summary>
    private int _dryMatterNutrientId;
    private int _moistureNutrientId;

    /// <summary>
    /// The services instance is passed on to the cache initializer and to every calculator and
    /// helper created later.
    /// </summary>
    public LotAnalysisCalculator(IBestmixSharedBusinessServices sharedBusinessServices)
    {
        _sharedBusinessServices = sharedBusinessServices;
        _cacheInitializerForLot = new CacheInitializerForLot(sharedBusinessServices);
    }

    /// <summary>
    /// The lot must already be initialized, because CalculateLotsOverlayAnalysis reads its first
    /// OverlayAnalysisValues entry as the parent and uses the shared fields set by
    /// InitializeLotsAnalysis.
    /// </summary>
    public async Task SetNutrientValueForLot(SetBatchProcessingLotAnalysisValueArg arg, Bestmix.Domain.DomainObjects.Procision.Lot lot)
    {
        // The calculator works on the lot itself, so the value set below changes the lot's own
        // analysis, which the overlay is built from.
        var analysisCalculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(lot, _sharedBusinessServices);

        var analysisBase = BestmixAnalysisBase.GetByName(arg.AnalysisBaseName);
        analysisCalculator.SetAnalysisValue(analysisBase, arg.NutrientId, arg.AnalysisValue, true);

        // Display values are refreshed before the overlay is rebuilt, because the overlay copies
        // the lot's analysis values together with their display values.
        analysisCalculator.CalculateAnalysisDisplayValues();

        // Rebuilding replaces only the second overlay entry and keeps the parent entry as it is,
        // so a value change does not recompute any product or ingredient analysis.
        await CalculateLotsOverlayAnalysis(new List<Bestmix.Domain.DomainObjects.Procision.Lot>() {lot});
    }
    
    /// <summary>
    /// Lots are grouped by equation id, taken from ingredientEquationId when it is given and
    /// otherwise from each lot's own EquationId; lots with neither are skipped. Example: with
    /// ingredientEquationId null, lots with EquationId 4, 4 and null form one group {4: two lots},
    /// and the third lot is not run.
    /// </summary>
    public async Task<FunctionResponse> ExecuteIngredientEquationForLots(List<Bestmix.Domain.DomainObjects.Procision.Lot> lots, int? ingredientEquationId)
    {
        var equationHelper = new ExecuteIngredientEquationHelper(_sharedBusinessServices);
        var lotPerEquation = lots.GroupBy(x => ingredientEquationId ?? x.EquationId).Where(x => x.Key.HasValue)
            .ToDictionary(g => g.Key!.Value, g => g.ToList());

        // Each equation is loaded once per group. The first failed execution returns its failure
        // at once, so lots already run stay changed and the remaining lots are not run.
        foreach (int equationId in lotPerEquation.Keys)
        {
            Bestmix.Domain.DomainObjects.Equation equation = await _sharedBusinessServices.DomainObjectCache.Cache<Bestmix.Domain.DomainObjects.Equation>(equationId, true);
            foreach (Lot lot in lotPerEquation.GetValueForKey(equationId))
            {
                EquationResultWrapper equationResult =
                    await equationHelper.Execute((Bestmix.Domain.DomainObjects.Procision.Lot)lot, equation,
                        false, false, false);
                if (equationResult.IsFailed)
                {
                    return FunctionResponse.Fail(equationResult.FailureReason!);
                }
            }
        }

        return FunctionResponse.Ok();
    }

    /// <summary>
    /// Lots with LinkedMaterialId 0 have no material to take a parent analysis from, so they are
    /// dropped both from initialization and from the returned list.
    /// </summary>
    public async Task<List<Bestmix.Domain.DomainObjects.Procision.Lot>> InitializeAnalysisAndReturnLots(List<int> lotIds)
    {
        // Load lots
        List<Lot> lots = await _sharedBusinessServices.DomainObjectCache.Cache<Lot>(lotIds, shouldFetchLatestVersion: false);
        var lotsWithLinkedMaterial = lots.Where(l => l.LinkedMaterialId != 0).ToList();

        // Initialize analysis and dependencies
        await InitializeLotsAnalysis(lotsWithLinkedMaterial);
        
        return lotsWithLinkedMaterial;
    }

    /// <summary>
    /// The order matters: the two analysis steps read the calculator data, nutrient calculator and
    /// nutrient ids assigned just before them, and the overlay step reads the parent entry that
    /// SetLotsParentAnalysis adds.
    /// </summary>
    public async Task InitializeLotsAnalysis(List<Bestmix.Domain.DomainObjects.Procision.Lot> lots)
    {
        await _cacheInitializerForLot.CacheDependencies(lots);

        _analysisCalculatorData = await AnalysisCalculatorFactory.BuildAnalysisCalculatorData(_sharedBusinessServices);
        _nutrientExpressionsCalculator = new NutrientExpressionsCalculator(_analysisCalculatorData.NutrientsById);
        var dryMatterSettings = new ApplicationSettings(_sharedBusinessServices.Context);
        _dryMatterNutrientId = dryMatterSettings.SystemNutrientDryMatterId.GetValueOrDefault();
        _moistureNutrientId = dryMatterSettings.SystemNutrientMoistureId.GetValueOrDefault();

        await SetLotsParentAnalysis(lots);
        await CalculateLotsOverlayAnalysis(lots);
    }

    /// <summary>
    /// Adds one parent entry to the OverlayAnalysisValues of each product or ingredient lot; lots
    /// of any other linked material type are left untouched here.
    /// </summary>
    private async Task SetLotsParentAnalysis(List<Bestmix.Domain.DomainObjects.Procision.Lot> lots)
    {
        // Split lots into the correct types
        var linkedMaterialTypeLot = lots.GroupBy(l => l.LinkedMaterialTypeName).ToList();
        var productLots = linkedMaterialTypeLot.Where(g => g.Key == BestmixDomainType.Product.Name)
            .SelectMany(g => g.ToList()).ToList();
        var ingredientLots = linkedMaterialTypeLot.Where(g => g.Key == BestmixDomainType.Ingredient.Name)
            .SelectMany(g => g.ToList()).ToList();

        // Product overlays
        if (productLots.Any()) // no need to execute the product analysis logic if we have no products
        {
            // calculate analysis for the products
            var productIds = new HashSet<int>(productLots.Select(l => l.LinkedMaterialId));
            // Product ids are de-duplicated, so each product is loaded and calculated once even
            // when several lots share it.
            List<Product> products =
                await _sharedBusinessServices.DomainObjectCache.Cache<Product>(productIds, shouldFetchLatestVersion: false);
            var formulaHelper = new FormulaHelper(_sharedBusinessServices);
            foreach (Product product in products)
            {
                formulaHelper.CalculateProductAmountsAbsolute(product);
                formulaHelper.ConvertAbsoluteProduct2Percentual(product);
                await CalculateLinkedMaterialAnalysis(product);
            }

            // Lots that share a product all receive that product's Analysis collection as their
            // parent.
            var productsByProductId = products.ToDictionary(p => p.Id); // mapping of the products to it's id
            foreach (Bestmix.Domain.DomainObjects.Procision.Lot lot in productLots)
            {
                // take the parent analysis from the product
                AnalysisValueCollection productAnalysis =
                    productsByProductId.GetValueForKey(lot.LinkedMaterialId).Analysis;

                // Example: a lot with Code "L10" gets a parent entry with Id -1 and Code "L10_-1".
                lot.OverlayAnalysisValues.Add(new Bestmix.Domain.DomainObjects.Procision.Lot()
                {
                    Id = -1, // -1 means overlay that isn't in the DB anymore
                    Code = $"{lot.Code}_{-1}",
                    Analysis = productAnalysis
                });
            }
        }

        // ingredient SiteOverlays
        if (ingredientLots.Any())
        {
            // Lots with a site need the site overlay chain; lots without one take the ingredient
            // analysis directly as their parent.
            List<Bestmix.Domain.DomainObjects.Procision.Lot> ingredientLotsWithSite =
                ingredientLots.Where(l => l.SiteId.HasValue).ToList();
            List<Bestmix.Domain.DomainObjects.Procision.Lot> ingredientLotsWithoutSite =
                ingredientLots.Where(l => !l.SiteId.HasValue).ToList(); // no need for site-overlay

            var ingredientIdsForLotsWithSite = new HashSet<int>(ingredientLotsWithSite.Select(l => l.LinkedMaterialId));
            var ingredientIdsForLotsWithoutSite =
                new HashSet<int>(ingredientLotsWithoutSite.Select(l => l.LinkedMaterialId));


            #region Ingredient overlays when site was not set

            if (ingredientLotsWithoutSite.Any()) // no need to execute the SiteOverlay logic if we have no lots to find them for
            {
                List<Ingredient> ingredientsForLotsWithoutSite =
                    await _sharedBusinessServices.DomainObjectCache.Cache<Ingredient>(ingredientIdsForLotsWithoutSite,
                        shouldFetchLatestVersion: false);

                // Calculate the parentAnalysis for the ingredients
                // NOTE: We already calculated the overlays once, this extra calculation of the parent analysis
                // makes sure ingredients that are in multiple recipes don't affect each other
                foreach (Ingredient ingredient in ingredientsForLotsWithoutSite)
                {
                    await CalculateLinkedMaterialAnalysis(ingredient);
                }

                // Keyed by ingredient id, so lots that share an ingredient receive the same
                // ingredient Analysis as their parent.
                var ingredientsForLotsWithoutSiteHash = ingredientsForLotsWithoutSite.ToDictionary(i => i.Id);
                foreach (Bestmix.Domain.DomainObjects.Procision.Lot lot in ingredientLotsWithoutSite)
                {
                    AnalysisValueCollection ingredientAnalysis =
                        ingredientsForLotsWithoutSiteHash.GetValueForKey(lot.LinkedMaterialId).Analysis;

                    lot.OverlayAnalysisValues.Add(new Bestmix.Domain.DomainObjects.Procision.Lot()
                    {
                        Id = -1, // -1 means overlay that isn't in the DB anymore
                        Code = $"{lot.Code}_{-1}",
                        Analysis = ingredientAnalysis
                    });
                }
            }

            #endregion

            #region Ingredient overlays when site was set

            if (ingredientLotsWithSite.Any()) // no need to execute the SiteOverlay logic if we have no lots to find them for
            {
                List<Ingredient> ingredientsForLotsWithSite =
                    await _sharedBusinessServices.DomainObjectCache.Cache<Ingredient>(ingredientIdsForLotsWithSite, 
                        shouldFetchLatestVersion: false);

                // Idem for the dito as in ingredientsForLotsWithoutSite
                foreach (Ingredient ingredient in ingredientsForLotsWithSite)
                {
                    await CalculateLinkedMaterialAnalysis(ingredient);
                }

                // we need to find all the site overlays for the ingredients with a site (direct and indirect)
                // to determine which lots need to be included
                var siteOverlays = new List<NorrorelDomainKey>();
                // Two structures are filled: the domain keys to query, de-duplicated through the
                // string lookup, and one in-memory overlay per key to stand in when the query
                // finds no stored overlay. Lots on the same ingredient and site collapse to one
                // key and one overlay.
                var neededSiteOverlaysForLookup = new HashSet<string>();
                Dictionary<string, IngredientSiteOverlay> neededSiteOverlays = [];
                foreach (Bestmix.Domain.DomainObjects.Procision.Lot lot in ingredientLotsWithSite)
                {
                    var siteOverlayDomainKey = new NorrorelDomainKey(new IngredientSiteOverlay()
                    {
                        IngredientId = lot.LinkedMaterialId,
                        SiteId = lot.SiteId.Value,
                        CustomerId = -1
                    });

                    if (!neededSiteOverlaysForLookup.Contains(siteOverlayDomainKey))
                    {
                        neededSiteOverlaysForLookup.Add(siteOverlayDomainKey);
                        siteOverlays.Add(siteOverlayDomainKey);
                    }

                    // Also track the actual object for use later
                    var actualOverlay = new IngredientSiteOverlay()
                    {
                        IngredientId = lot.LinkedMaterialId,
                        SiteId = lot.SiteId.Value,
                        CustomerId = -1
                    };
                    if (!neededSiteOverlays.ContainsKey(actualOverlay.DomainKey))
                    {
                        neededSiteOverlays[actualOverlay.DomainKey] = actualOverlay;
                    }
                }

                // A single call fetches the stored overlays for all collected keys, and the JSON
                // of the response is read as a list of IngredientSiteOverlay.
                FunctionResponse siteOverlaysResponse = await _sharedBusinessServices.ExecuteFunction(
                 ApiFunction.GetIngredientOverlaysByDomainKey, new IngredientSiteOverlay(), 
                 new FunctionArgument()
                     .WithString(BestmixDomainType.IngredientSiteOverlay.Name)
                     .WithJsonObject(siteOverlays.ToList()));
                
                List<IngredientSiteOverlay> existingSiteOverlays = 
                    siteOverlaysResponse.Result.Json.FromJson<List<IngredientSiteOverlay>>();

                // Add the overlays that were not found in DB - these will be "new" overlays
                var existingSiteOverlaysForLookup =
                    new HashSet<string>(existingSiteOverlays.Select(ovl => ovl.DomainKey));
                // Needed overlays with no stored match are added as new objects with only
                // ingredient, site and customer set, so the key of every lot is present in the
                // list used below.
                foreach (var neededOverlay in neededSiteOverlays.Values)
                {
                    if (!existingSiteOverlaysForLookup.Contains(neededOverlay.DomainKey))
                    {
                        existingSiteOverlaysForLookup.Add(neededOverlay.DomainKey);
                        existingSiteOverlays.Add(neededOverlay);
                    }
                }

                // Collects the site branches of these overlays and the overlays of their ancestor
                // sites. AttachParentOverlays uses them to build each overlay's parent chain,
                // ProcessParentOverlays layers that chain, and the lots then take their parent
                // entry from the result.
                var overlayData = await GetParentSiteOverlayData(existingSiteOverlays);

                // initialize the parentOverlays of the ingredients and it's overlays
                await AttachParentOverlays(existingSiteOverlays, ingredientsForLotsWithSite.ToDictionary(i => i.Id),
                    overlayData);

                // determine the parentOverlays for the site overlay
                ProcessParentOverlays(existingSiteOverlays, ingredientsForLotsWithSite.ToDictionary(i => i.Id));

                // attach the overlay to the lot => filter the ingredientLotsWithSite to parentOverlays
                AttachOverlayAnalysisValuesToLots(ingredientLotsWithSite, existingSiteOverlays);
            }

            #endregion
        }
    }

    /// <summary>
    /// For each lot, the first OverlayAnalysisValues entry is the parent and the lot's own Analysis
    /// is laid over it, so the lot must already hold a parent entry.
    /// </summary>
    private async Task CalculateLotsOverlayAnalysis(List<Bestmix.Domain.DomainObjects.Procision.Lot> lots)
    {
        foreach (Bestmix.Domain.DomainObjects.Procision.Lot lot in lots)
        {
            AnalysisValueCollection parentAnalysis =
                lot.OverlayAnalysisValues.First().Analysis;

            // The overlay starts from the lot's own analysis, but CalculateLotOverlayValues
            // replaces it with new copied values before changing anything, so the lot's own
            // AnalysisValue objects are left unaltered.
            var lotOverlay = new Bestmix.Domain.DomainObjects.Procision.Lot()
            {
                Id = lot.Id,
                Code = lot.Code,
                AnalysisBaseValue = 1.0,
                Analysis = lot.Analysis, // Take the complete analysis from the lot
                LinkedMaterialTypeName = lot.LinkedMaterialTypeName,
                LinkedMaterialId = lot.LinkedMaterialId
            };

            // The sets are new for each lot, so no mark carries over from another lot, and the
            // OverlayMode set in ApplyOverlay is WithoutOverlay unless it is changed to Virtual
            // there.
            var hasOverlayOnProduct =
                new HashSet<int>(); // keep track of the nutrients with an overlay -> used for SetOverlayMode
            var hasOverlayOnDryMatter =
                new HashSet<int>(); // keep track of the nutrients with an overlay -> used for SetOverlayMode

            // Only ingredient and product lots get a linked material here; its
            // PerBaseForAnalysisUnit is used when the overlay is recalculated.
            IHasAnalysis hasAnalysis = null;
            if (lot.LinkedMaterialTypeName == BestmixDomainType.Ingredient.Name)
            {
                hasAnalysis = await _sharedBusinessServices.DomainObjectCache.Cache<Ingredient>(
                    lot.LinkedMaterialId, shouldFetchLatestVersion: false);
            }
            else if (lot.LinkedMaterialTypeName == BestmixDomainType.Product.Name)
            {
                Product product = await _sharedBusinessServices.DomainObjectCache.Cache<Product>(
                    lot.LinkedMaterialId, shouldFetchLatestVersion: false);
                hasAnalysis = product;
                // Product lots use the product's analysis base value instead of the default 1.0
                // set above.
                lotOverlay.AnalysisBaseValue = product.AnalysisBaseValue;
            }

            CalculateLotOverlayValues(hasAnalysis, parentAnalysis, lotOverlay, hasOverlayOnProduct,
                hasOverlayOnDryMatter);

            // Leaves exactly two entries: the parent analysis first and the lot's own calculated
            // overlay second.
            lot.OverlayAnalysisValues.OverwriteFrom(new OverwritableCollection<Bestmix.Domain.DomainObjects.Procision.Lot>()
            {
                lot.OverlayAnalysisValues.First(),
                lotOverlay
            });
        }
    }

    /// <summary>
    /// Runs after AttachParentOverlays has filled each overlay's chain with the bottom ingredient
    /// entry and the ancestor site overlays; the appended clone becomes the last and most specific
    /// layer.
    /// </summary>
    private void ProcessParentOverlays(List<IngredientSiteOverlay> siteOverlays, Dictionary<int, Ingredient> ingredients)
    {
        foreach (IngredientSiteOverlay overlay in siteOverlays)
        {
            Ingredient linkedIngredient = ingredients.GetValueForKey(overlay.IngredientId);
            overlay.ParentSiteOverlays.Add(overlay.Clone()); // the ingredient overlay itself is also included => only for this instance

            ProcessParentOverlay(overlay, linkedIngredient);
        }
    }

    /// <summary>
    /// Walks the cloned chain from the bottom. The first entry only supplies the starting parent
    /// analysis, and each later entry is recalculated on top of the previous result, so the layers
    /// add up. Example: a chain of ingredient, site 3 and site 5 gives site 3 computed over the
    /// ingredient and site 5 computed over the site 3 result.
    /// </summary>
    private void ProcessParentOverlay(IngredientSiteOverlay overlay, Ingredient ingredient)
    {
        // The sets are shared by all layers of the chain, so a nutrient marked in one layer shows
        // OverlayMode Overlay when a later layer inherits it.
        var hasOverlayOnProduct = new HashSet<int>(); // keep track of the nutrients with an overlay -> used for SetOverlayMode
        var hasOverlayOnDryMatter = new HashSet<int>(); // keep track of the nutrients with an overlay -> used for SetOverlayMode

        AnalysisValueCollection parentAnalysis = null; // main parent is the ingredient itself
        // Working on a clone leaves ParentSiteOverlays itself unchanged; the calculated layers are
        // stored in SiteAnalysisValues instead.
        OverlayAnalysisValues<IngredientSiteOverlay> clonedParentSiteOverlays = overlay.ParentSiteOverlays.Clone();
        foreach (IngredientSiteOverlay parentSiteOverlay in clonedParentSiteOverlays)
        {
            if (parentAnalysis != null)
            {
                CalculateIngredientOverlayAnalysisValues(parentSiteOverlay, parentAnalysis, ingredient,
                    hasOverlayOnProduct, hasOverlayOnDryMatter);
            }

            // Read after the calculation, so the next layer sees this layer's recalculated
            // analysis.
            parentAnalysis = parentSiteOverlay.Analysis;
        }

        overlay.SiteAnalysisValues.OverwriteFrom(clonedParentSiteOverlays);
    }

    /// <summary>
    /// Replaces the overlay's analysis with value-by-value copies before any change, so the values
    /// of stored or parent overlays are not modified in place.
    /// </summary>
    private void CalculateIngredientOverlayAnalysisValues(
        IngredientSiteOverlay overlay,
        AnalysisValueCollection parentAnalysis,
        Ingredient ingredient,
        HashSet<int> hasOverlayOnProduct,
        HashSet<int> hasOverlayOnDryMatter)
    {
        // Deep copy to avoid referencing the cached version
        var analysisValueCopy = new AnalysisValueCollection(
            overlay.Analysis
                .Select(CopyAnalysisValue)
        );

        overlay.Analysis = analysisValueCopy;

        CalculateIHasAnalysisOverlayValues(ingredient, parentAnalysis, hasOverlayOnProduct, hasOverlayOnDryMatter,
            overlay);
    }

    /// <summary>
    /// Follows the same copy-then-apply step as for ingredient overlays, here for a lot overlay;
    /// the linked material only supplies PerBaseForAnalysisUnit for the recalculation.
    /// </summary>
    private void CalculateLotOverlayValues(
        IHasAnalysis hasAnalysis,
        AnalysisValueCollection parentAnalysis,
        Bestmix.Domain.DomainObjects.Procision.Lot lotOverlay,
        HashSet<int> hasOverlayOnProduct,
        HashSet<int> hasOverlayOnDryMatter)
    {
        // Deep copy to avoid referencing the cached version
        var analysisValueCopy = new AnalysisValueCollection(
            lotOverlay.Analysis
                .Select(CopyAnalysisValue));

        lotOverlay.Analysis = analysisValueCopy;

        CalculateIHasAnalysisOverlayValues(hasAnalysis, parentAnalysis, hasOverlayOnProduct, hasOverlayOnDryMatter,
            lotOverlay);
    }

    /// <summary>
    /// Merges the parent analysis into the overlay nutrient by nutrient, then recalculates the
    /// overlay's fixed expressions and display values. The dictionary holds the overlay's own
    /// values by nutrient id, so nutrient ids must be unique, and ApplyOverlay removes each entry
    /// it has handled.
    /// </summary>
    private void CalculateIHasAnalysisOverlayValues(
        IHasAnalysis hasAnalysis,
        AnalysisValueCollection parentAnalysis,
        HashSet<int> hasOverlayOnProduct,
        HashSet<int> hasOverlayOnDryMatter,
        IHasAnalysis overlay)
    {
        var analysisDic = overlay.Analysis.ToDictionary(x => x.NutrientId);

        analysisDic.TryGetValue(_dryMatterNutrientId, out AnalysisValue dryMatterOverlay);
        // A dry matter overlay exists only when the overlay itself holds a persisted dry matter
        // value; an inherited one does not count, because this is read before any parent value is
        // applied.
        var hasDryMatterOverlay = dryMatterOverlay?.PersistedValue.HasValue == true;

        // Order: first overlays that have a parent value, then overlays that don't have a parent value
        foreach (AnalysisValue analysisValue in parentAnalysis)
        {
            ApplyOverlay(overlay, analysisDic, analysisValue, hasOverlayOnProduct, hasOverlayOnDryMatter,
                hasDryMatterOverlay);
        }

        // After the parent loop, the dictionary holds only the overlay values for nutrients
        // missing from the parent. ToList is needed because ApplyOverlay removes entries from the
        // dictionary while it is being enumerated.
        foreach (AnalysisValue analysisValue in analysisDic.Values.Where(x => x.PersistedValue.HasValue).ToList()) // Calculated or manual analysis values
        {
            ApplyOverlay(overlay, analysisDic, analysisValue, hasOverlayOnProduct, hasOverlayOnDryMatter,
                hasDryMatterOverlay);
        }

        // Recalculate the overlay
        var analysisCalculator =
            new AnalysisCalculator(overlay, _analysisCalculatorData, hasAnalysis.PerBaseForAnalysisUnit);
        // The calculator uses the PerBaseForAnalysisUnit of the linked material, not that of the
        // overlay.
        _nutrientExpressionsCalculator.CalculateFixedExpressions(analysisCalculator, true);
        analysisCalculator.CalculateAnalysisDisplayValues();
    }

    /// <summary>
    /// The hasAnalysis parameter receives the overlay being built, so AnalysisBase and
    /// IHasAnalysisOrigin are checked on the overlay. There are three cases: with no persisted
    /// value of its own, the parent value is inherited; with a persisted value on a nutrient that
    /// is neither ratio nor sum, both displays become Virtual; with a persisted value on a ratio or
    /// sum nutrient, the value is left as it is.
    /// </summary>
    private void ApplyOverlay(
        IHasAnalysis hasAnalysis,
        Dictionary<int, AnalysisValue> analysisDic,
        AnalysisValue analysisValue,
        HashSet<int> hasOverlayOnProduct,
        HashSet<int> hasOverlayOnDryMatter,
        bool hasDryMatterOverlay)
    {
        // The indexer requires every nutrient id in the parent and overlay analyses to be present
        // in the shared nutrient data.
        var nutrient = _analysisCalculatorData.NutrientsById[analysisValue.NutrientId];
        analysisDic.TryGetValue(analysisValue.NutrientId, out var analysisValueOverlay);

        // with a calculated or mean analysised value the ValueOnProduct/ValueOnDryMatter will be used instead of UserDefinedValueOnAssigedBase
        bool hasManualValueOverlay = analysisValueOverlay?.PersistedValue.HasValue == true;

        if (!hasManualValueOverlay) // ignore if the overlay has a manual value
        {
            // With no value of its own, a copy of the parent value is appended to the overlay's
            // Analysis. An existing value that has no persisted value is overwritten with the
            // parent's values, including its PersistedValue.
            AnalysisValue overlayValueToUse = analysisValueOverlay;
            if (overlayValueToUse == null)
            {
                overlayValueToUse = CopyAnalysisValue(analysisValue);
                hasAnalysis.Analysis.Add(overlayValueToUse);
            }
            else
            {
                overlayValueToUse.ValueOnProduct = analysisValue.ValueOnProduct;
                overlayValueToUse.ValueOnDryMatter = analysisValue.ValueOnDryMatter;
                overlayValueToUse.DisplayValueOnProduct = CopyAnalysisDisplayValueOnProduct(analysisValue);
                overlayValueToUse.DisplayValueOnDryMatter = CopyAnalysisDisplayValueOnDryMatter(analysisValue);
                overlayValueToUse.PersistedValue = analysisValue.PersistedValue;
            }

            // Overlay is shown when an earlier layer marked this nutrient in the shared sets;
            // otherwise the value is WithoutOverlay.
            overlayValueToUse.DisplayValueOnProduct.OverlayMode = hasOverlayOnProduct.Contains(analysisValue.NutrientId)
                ? AnalysisOverlayMode.Overlay
                : AnalysisOverlayMode.WithoutOverlay;
            overlayValueToUse.DisplayValueOnDryMatter.OverlayMode =
                hasOverlayOnDryMatter.Contains(analysisValue.NutrientId)
                    ? AnalysisOverlayMode.Overlay
                    : AnalysisOverlayMode.WithoutOverlay;

            // With overlays, the origin should always be Bestmix (overlays are calculated)
            if (hasAnalysis is IHasAnalysisOrigin)
            {
                // Overwrites the inherited origin on the value and on both displays whenever the
                // overlay carries an origin.
                var origin = BestmixAnalysisOrigin.Bestmix.Name;
                overlayValueToUse.DisplayValueOnProduct.AnalysisOriginName = origin;
                overlayValueToUse.DisplayValueOnDryMatter.AnalysisOriginName = origin;
                overlayValueToUse.AnalysisOriginName = origin;
            }

            // Apply overlay value
            if (hasDryMatterOverlay)
            {
                // With a dry matter overlay, an inherited persisted value that
                // RecalculateDryMatter accepts, with ratio and sum nutrients excluded, has its
                // opposite base marked Virtual and recorded in the matching set. Example: for an
                // overlay with AnalysisBase OnDryMatter, the on-product display becomes Virtual
                // and the nutrient is added to hasOverlayOnProduct.
                if (overlayValueToUse.PersistedValue.HasValue && !nutrient.IsRatio &&
                    !nutrient.IsSum &&
                    AnalysisCalculator.RecalculateDryMatter(nutrient, _dryMatterNutrientId,
                        _moistureNutrientId)) // for a nutrient with a persisted value on dry matter, it's value will recalculate
                {
                    if (hasAnalysis.AnalysisBase == BestmixAnalysisBase.OnDryMatter)
                    {
                        overlayValueToUse.DisplayValueOnProduct.OverlayMode = AnalysisOverlayMode.Virtual;
                        hasOverlayOnProduct.Add(analysisValue.NutrientId);
                    }
                    else
                    {
                        overlayValueToUse.DisplayValueOnDryMatter.OverlayMode = AnalysisOverlayMode.Virtual;
                        hasOverlayOnDryMatter.Add(analysisValue.NutrientId);
                    }
                }
            }

            // Every value filled from the parent is flagged as not persisted on both displays,
            // whatever the parent value had.
            overlayValueToUse.DisplayValueOnProduct.IsActuallyPersistedInDatabase = false;
            overlayValueToUse.DisplayValueOnDryMatter.IsActuallyPersistedInDatabase = false;
        }
        else if (!nutrient.IsRatio && !nutrient.IsSum)
        {
            // no need to make the changes irrelevant when it comes to display with for example a dryMatterOverlay
            // this value just won't be included in the dry matter calculations
            analysisValueOverlay.DisplayValueOnProduct.OverlayMode = AnalysisOverlayMode.Virtual;
            analysisValueOverlay.DisplayValueOnDryMatter.OverlayMode = AnalysisOverlayMode.Virtual;
            // Recording the nutrient in both sets makes later layers that inherit it show
            // OverlayMode Overlay.
            hasOverlayOnProduct.Add(analysisValue.NutrientId);
            hasOverlayOnDryMatter.Add(analysisValue.NutrientId);
        }

        if (analysisValueOverlay != null) // to prevent overlay values from being added into the overlay
        {
            // Removal also keeps the caller's second loop, which visits only values still in the
            // dictionary, from handling this nutrient again.
            analysisDic.Remove(analysisValueOverlay.NutrientId);
        }
    }

    /// <summary>
    /// Builds a new AnalysisValue with new display objects from the listed properties, so changes
    /// to the copy do not reach the source value; properties not listed keep their defaults.
    /// </summary>
    private static AnalysisValue CopyAnalysisValue(AnalysisValue analysisValue)
    {
        return new AnalysisValue()
        {
            NutrientId = analysisValue.NutrientId,
            UnitSystemId = analysisValue.UnitSystemId,
            ValueOnProduct = analysisValue.ValueOnProduct,
            ValueOnDryMatter = analysisValue.ValueOnDryMatter,
            DisplayValueOnProduct = CopyAnalysisDisplayValueOnProduct(analysisValue),
            DisplayValueOnDryMatter = CopyAnalysisDisplayValueOnDryMatter(analysisValue),
            PersistedValue = analysisValue.PersistedValue,
            AnalysisOriginName = analysisValue.AnalysisOriginName
        };
    }

    /// <summary>
    /// Copies the six listed properties of the on-dry-matter display into a new object; the
    /// on-product counterpart below does the same for the other display.
    /// </summary>
    private static AnalysisDisplayValue CopyAnalysisDisplayValueOnDryMatter(AnalysisValue analysisValue)
    {
        return new AnalysisDisplayValue()
        {
            Value = analysisValue.DisplayValueOnDryMatter.Value,
            OverlayMode = analysisValue.DisplayValueOnDryMatter.OverlayMode,
            IsActuallyPersistedInDatabase = analysisValue.DisplayValueOnDryMatter.IsActuallyPersistedInDatabase,
            ActualPersistedValue = analysisValue.DisplayValueOnDryMatter.ActualPersistedValue,
            IsOnDryMatterValue = analysisValue.DisplayValueOnDryMatter.IsOnDryMatterValue,
            AnalysisOriginName = analysisValue.DisplayValueOnDryMatter.AnalysisOriginName
        };
    }

    private static AnalysisDisplayValue CopyAnalysisDisplayValueOnProduct(AnalysisValue analysisValue)
    {
        return new AnalysisDisplayValue()
        {
            Value = analysisValue.DisplayValueOnProduct.Value,
            OverlayMode = analysisValue.DisplayValueOnProduct.OverlayMode,
            IsActuallyPersistedInDatabase = analysisValue.DisplayValueOnProduct.IsActuallyPersistedInDatabase,
            ActualPersistedValue = analysisValue.DisplayValueOnProduct.ActualPersistedValue,
            IsOnDryMatterValue = analysisValue.DisplayValueOnProduct.IsOnDryMatterValue,
            AnalysisOriginName = analysisValue.DisplayValueOnProduct.AnalysisOriginName
        };
    }

    /// <summary>
    /// Each lot receives a parent entry copied from the last OverlayAnalysisValues entry of its
    /// site overlay, which is found by the same ingredient, site and CustomerId -1 key used when
    /// the overlays were collected. The key dictionary requires unique domain keys, and lots on the
    /// same ingredient and site get separate copies of the same values.
    /// </summary>
    private void AttachOverlayAnalysisValuesToLots(List<Bestmix.Domain.DomainObjects.Procision.Lot> lots,
        List<IngredientSiteOverlay> siteOverlays)
    {
        var overlaysByKey =
            siteOverlays.ToDictionary(ovl => ovl.DomainKey);
        foreach (Bestmix.Domain.DomainObjects.Procision.Lot lot in lots)
        {
            var lookupKey = new IngredientSiteOverlay()
            {
                IngredientId = lot.LinkedMaterialId,
                SiteId = lot.SiteId!.Value,
                CustomerId = -1
            }.DomainKey;

            AnalysisValueCollection parentAnalysis = new AnalysisValueCollection(
                overlaysByKey.GetValueForKey(lookupKey).OverlayAnalysisValues.Last().Analysis
                    .Select(CopyAnalysisValue));

            lot.OverlayAnalysisValues.Add(new Bestmix.Domain.DomainObjects.Procision.Lot()
            {
                Id = -1, // -1 means overlay that isn't in the DB anymore
                Code = $"{lot.Code}_{-1}",
                Analysis = parentAnalysis
            });
        }
    }

    /// <summary>
    /// Rebuilds each overlay's ParentSiteOverlays from scratch: the ingredient's own analysis as
    /// the bottom entry with SiteId -1, followed by one entry for each ancestor site taken from the
    /// branch data.
    /// </summary>
    private async Task AttachParentOverlays(
        List<IngredientSiteOverlay> existingSiteOverlays,
        Dictionary<int, Ingredient> ingredientsForLotsWithSiteDictionary,
        (List<IngredientSiteOverlay> allParentSiteOverlays, Dictionary<int, HashSet<int>> sitesPerBranch) overlayData)
    {
        var overlaysGroupedByIngredient =
            overlayData.allParentSiteOverlays.ToLookup(ovl => ovl.IngredientId);
        foreach (IngredientSiteOverlay overlay in existingSiteOverlays)
        {
            Ingredient linkedIngredient = ingredientsForLotsWithSiteDictionary.GetValueForKey(overlay.IngredientId);

            overlay.ParentSiteOverlays.Clear();
            overlay.ParentSiteOverlays.Add(new IngredientSiteOverlay()
            {
                IngredientId = linkedIngredient.Id,
                SiteId = -1, // bottom parent
                CustomerId = linkedIngredient.CustomerId,
                Analysis = linkedIngredient.Analysis
            });
            var siteIds = new HashSet<int>();
            // Only the site ids that follow -1 in the overlay's branch set are used; with no such
            // ids, the chain keeps only the bottom entry, and ProcessParentOverlays later adds the
            // overlay itself.
            siteIds.AddRange(overlayData.sitesPerBranch.GetValueForKey(overlay.SiteId).SkipWhile(x => x != -1).Skip(1)
                .ToList());
            // Candidate parents are the collected overlays of the same ingredient, keyed by site
            // id, which requires at most one such overlay per site.
            if (siteIds.Any())
            {
                // Look for cached overlays (both persisted and temporary)
                var allOverlaysDic = overlaysGroupedByIngredient.Contains(overlay.IngredientId)
                    ? overlaysGroupedByIngredient[overlay.IngredientId].ToDictionary(ovl => ovl.SiteId)
                    : [];

                foreach (int siteId in siteIds)
                {
                    // Clone cached overlay to avoid modifying the cached version
                    IngredientSiteOverlay parentOverlay;
                    // A known overlay is cloned, and its dry matter and display values are
                    // recalculated before use; a site with no known overlay gets a new overlay
                    // with only ingredient, site and customer set.
                    if (allOverlaysDic.ContainsKey(siteId))
                    {
                        // The clone is taken before ProcessParentOverlays runs, so a parent layer
                        // carries its own values rather than already layered ones, and each chain
                        // is layered again from the bottom.
                        parentOverlay = allOverlaysDic[siteId].Clone();
                        var analysisCalculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(parentOverlay, _sharedBusinessServices);
                        analysisCalculator.UpdateDryMatter();
                        analysisCalculator.CalculateAnalysisDisplayValues();        
                    }
                    else
                    {
                        // Create new overlay for calculation
                        parentOverlay = new IngredientSiteOverlay
                        {
                            IngredientId = linkedIngredient.Id,
                            SiteId = siteId,
                            CustomerId = linkedIngredient.CustomerId
                        };
                    }

                    overlay.ParentSiteOverlays.Add(parentOverlay);
                }
            }
        }
    }

    /// <summary>
    /// Recalculates a product's or an ingredient's own analysis in place: fixed expressions, then
    /// display values, then dry matter. Here display values are computed before UpdateDryMatter,
    /// whereas the stored parent overlays in AttachParentOverlays update dry matter first.
    /// </summary>
    private async Task CalculateLinkedMaterialAnalysis(IHasAnalysis hasAnalysis)
    {
        var analysisCalculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(hasAnalysis, _sharedBusinessServices, hasAnalysis.PerBaseForAnalysisUnit);
        _nutrientExpressionsCalculator.CalculateFixedExpressions(analysisCalculator, true);
        analysisCalculator.CalculateAnalysisDisplayValues();        
        analysisCalculator.UpdateDryMatter();        
    }

    /// <summary>
    /// Returns the overlays that can act as parents, meaning those read from storage for ancestor
    /// sites plus those given overlays whose site appears in some branch, together with the branch
    /// set of every given site.
    /// </summary>
    private async Task<(List<IngredientSiteOverlay> allParentSiteOverlays, Dictionary<int, HashSet<int>> sitesPerBranch)>
        GetParentSiteOverlayData(List<IngredientSiteOverlay> siteOverlays)
    {
        var siteIds= new HashSet<int>(siteOverlays.Select(ovl => ovl.SiteId));
        
        // Initialize siteParentsData
        SitesForOverlayCalculation siteData =
            await DetermineSitesForOverlayCalculation(siteIds.ToList());

        Dictionary<string, IngredientSiteOverlay> allOverlaysToFind = new();
        var existingOverlayKeys = new HashSet<string>(siteOverlays.Select(ovl => ovl.DomainKey));
        foreach (IngredientSiteOverlay overlay in siteOverlays)
        {
            // Example: if the branch set of site 7 holds -1, 3 and 5, keys for sites 3 and 5 with
            // the overlay's ingredient are requested, unless they are already among the given
            // overlays.
            foreach (int siteId in siteData.SitesPerBranch.GetValueForKey(overlay.SiteId).Where(x => x != -1).ToList())
            {
                var overlayForSite = new IngredientSiteOverlay()
                {
                    IngredientId = overlay.IngredientId,
                    SiteId = siteId,
                    CustomerId = -1
                };

                if (!existingOverlayKeys.Contains(overlayForSite.DomainKey) &&
                    !allOverlaysToFind.ContainsKey(overlayForSite.DomainKey))
                {
                    allOverlaysToFind[overlayForSite.DomainKey] = overlayForSite;
                }
            }
        }

        var overlaysToFind = allOverlaysToFind.Select(kvp => new NorrorelDomainKey(kvp.Value)).ToList();

        List<IngredientSiteOverlay> allParentOverlays = [];
        // Storage is queried only when there is at least one key. Ancestor sites with nothing
        // stored get no entry here, and AttachParentOverlays creates new overlays for them.
        if (overlaysToFind.Any())
        {
            FunctionResponse siteOverlaysResponse = await _sharedBusinessServices.ExecuteFunction(
             ApiFunction.GetIngredientOverlaysByDomainKey, new IngredientSiteOverlay(), 
             new FunctionArgument()
                 .WithString(BestmixDomainType.IngredientSiteOverlay.Name)
                 .WithJsonObject(overlaysToFind));
             
             List<IngredientSiteOverlay> overlaysFromDb = 
                 siteOverlaysResponse.Result.Json.FromJson<List<IngredientSiteOverlay>>();
             
            allParentOverlays.AddRange(overlaysFromDb);
        }

        // Given overlays whose site lies in some branch are added, so the site overlay of one lot
        // can serve as a parent for another lot's overlay of the same ingredient on a site below
        // it.
        foreach (IngredientSiteOverlay overlay in siteOverlays)
        {
            if (siteData.SitesPerBranch.Values.Any(x => x.Contains(overlay.SiteId)) &&
                !allParentOverlays.Contains(overlay))
            {
                allParentOverlays.Add(overlay);
            }
        }

        return (allParentOverlays, siteData.SitesPerBranch);
    }

    /// <summary>
    /// Finds the ancestor set of each given site in the full site hierarchy rooted at -1. Sites are
    /// taken in the reversed order of the root's children list, and the join drops ids not found in
    /// that list. A null list, or one holding only -1, returns an empty result.
    /// </summary>
    private async Task<SitesForOverlayCalculation> DetermineSitesForOverlayCalculation(List<int> siteIds)
    {
        IEnumerable<Site> allSites = await _sharedBusinessServices.DomainObjectCache.Cache<Site>(shouldFetchLatestVersion: false);
        var hierarchyGenerator = new Hierarchy<Site>(allSites);

        if (siteIds != null)
        {
            if (siteIds.Any(x => x != -1)) // no need to calculate anything when it's the linked materials own analysis
            {
                List<int> allChildren = hierarchyGenerator.GetChildren(-1, int.MaxValue);
                allChildren.Reverse();
                siteIds = allChildren.Join(siteIds, childSiteId => childSiteId, siteId => siteId,
                        (childSiteId, siteId) => siteId)
                    .ToList();
                var allParents = new HashSet<int>();
                var sitesPerBranch = new Dictionary<int, HashSet<int>>();
                foreach (int siteId in siteIds)
                {
                    // The ContainsKey check keeps the first branch set when a site id appears more
                    // than once.
                    if (!sitesPerBranch.ContainsKey(siteId))
                    {
                        List<int> parentsOfSite = hierarchyGenerator.GetParents(siteId, int.MaxValue);
                        var parentsHashSet = new HashSet<int>(parentsOfSite);
                        allParents.AddRange(parentsOfSite);
                        sitesPerBranch.Add(siteId, parentsHashSet);
                    }
                }

                // Example: if the union of parents enumerates as 8, -1, 3, 5, the parent site ids
                // are 3 and 5.
                List<int> parentSiteIds =
                    allParents.SkipWhile(x => x != -1).Skip(1).ToList(); // skip everything up to and including -1 because we don't need those

                return new SitesForOverlayCalculation(sitesPerBranch, new HashSet<int>(parentSiteIds));
            }
        }

        return new SitesForOverlayCalculation();
    }
}
