/*
 * Computes the merged nutrient analysis of ingredient overlays, first down chains of sites and
 * then per customer, and marks on each value whether it comes from the overlay itself or from a
 * level above. Each public entry point reloads _calculatorData and _nutrientExpressionsCalculator,
 * and the site entry point also stores _siteData. The helper methods further down read these
 * fields, so GetIngredientSiteOverlays or GetIngredientCustomerOverlays must run on the instance
 * before those helpers are called. Stored overlays come back as JSON from shared API functions.
 * Each overlay starts with its own values, and each missing or unpersisted nutrient is filled from
 * the parent analysis by ApplyOverlay. An IngredientOverlayAnalysisCalculator then computes the
 * overlay's display values. Batches of 25 or more ingredients are processed with Parallel.ForEach,
 * and results are gathered in concurrent dictionaries.
 */
#nullable disable
using System.Collections.Concurrent;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.IngredientOverlays;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Optimization;
using Norrorel.Framework.Core;
using Norrorel.Framework.Cloning;
using Bestmix.Domain.Enums;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Business.Helpers.BatchProcessing.IngredientOverlayAnalysis;

#pragma warning disable aot, da

public class IngredientOverlayCalculator
{
    private readonly IBestmixSharedBusinessServices _sharedBusinessServices;
    private readonly OverlaysHelper _overlaysHelper;
    /// <summary>
    /// Built fresh on each top-level call and shared by every iteration of the parallel loops
    /// below, so it must stay usable from several threads at once.
    /// </summary>
    private ThreadSafeNutrientExpressionsCalculator _nutrientExpressionsCalculator;
    /// <summary>
    /// Nutrient, unit and converter data used by every analysis calculator this instance creates;
    /// null until one of the Get methods has run.
    /// </summary>
    private AnalysisCalculatorData _calculatorData;
    /// <summary>
    /// Site chains from the last GetIngredientSiteOverlays call;
    /// CalculateIngredientSiteAnalysisOverlayValues falls back to it and GetSitesPerBranch copies
    /// it.
    /// </summary>
    private SitesForOverlayCalculation _siteData;

    public IngredientOverlayCalculator(IBestmixSharedBusinessServices sharedBusinessServices)
    {
        _sharedBusinessServices = sharedBusinessServices;
        // The overlays helper shares the same business services and supplies the site chains for
        // site calculations.
        _overlaysHelper = new OverlaysHelper(_sharedBusinessServices);
    }

    public async Task<(Dictionary<int, List<IngredientCustomerOverlay>>, Dictionary<int, List<IngredientSiteOverlay>>)> GetIngredientCustomerOverlays(List<Ingredient> ingredients, List<int> customerIds, bool initializeIngredientAnalysis = false)
    {
        // Reloading here overwrites any calculator data from an earlier call, so later helper
        // calls on this instance use the state of the latest run.
        _calculatorData = await AnalysisCalculatorFactory.BuildAnalysisCalculatorData(_sharedBusinessServices);
        _nutrientExpressionsCalculator = new ThreadSafeNutrientExpressionsCalculator(_calculatorData.NutrientsById);
        // When requested, the ingredients' own display values are brought up to date before any
        // overlay inherits from them, because ingredient.Analysis becomes the base of every chain.
        if (initializeIngredientAnalysis)
        {
            var analysisHelper = await AnalysisHelperFactory.Create(_sharedBusinessServices);
            // The cutoff is fixed: 24 ingredients run one after another, while 25 or more run in
            // parallel; the body is the same in both branches.
            if (ingredients.Count < 25)
            {
                // Calculate display values
                foreach (var ingredient in ingredients)
                {
                    // Missing nutrients are filled first so that fixed expressions and display
                    // values see a complete analysis; expressions run before display values so the
                    // display step includes their results.
                    analysisHelper.FillMissingNutrients(ingredient.Analysis);
                    var analysisCalculator = new AnalysisCalculator(ingredient, _calculatorData, ingredient.PerBaseForAnalysisUnit);
                    _nutrientExpressionsCalculator.CalculateFixedExpressions(analysisCalculator, true);
                    analysisCalculator.CalculateAnalysisDisplayValues();
                }
            }
            else
            {
                // Calculate display values
                System.Threading.Tasks.Parallel.ForEach(ingredients, ingredient =>
                {
                    analysisHelper.FillMissingNutrients(ingredient.Analysis);
                    var analysisCalculator = new AnalysisCalculator(ingredient, _calculatorData, ingredient.PerBaseForAnalysisUnit);
                    _nutrientExpressionsCalculator.CalculateFixedExpressions(analysisCalculator, true);
                    analysisCalculator.CalculateAnalysisDisplayValues();
                });
            }
        }
       
        // Stored customer overlays are fetched for every pair of requested ingredient and customer
        // in a single API call.
        var ingredientIds = ingredients.Select(i => i.Id).ToList();
        var customerOverlays = await GetIngredientCustomerOverlaysForCustomers(ingredientIds, customerIds);

        // Hands off to the private overload, which adds site inheritance and fills in customers
        // that have no stored overlay.
        return await GetIngredientCustomerOverlays(ingredients, customerIds, customerOverlays);
    }

    /// <summary>
    /// Recalculates one ingredient for one customer from an overlay the caller supplies, skipping
    /// the fetch from storage. It relies on _calculatorData and the expressions calculator already
    /// being set by an earlier Get call on this instance.
    /// </summary>
    public async Task<(Dictionary<int, List<IngredientCustomerOverlay>>, Dictionary<int, List<IngredientSiteOverlay>>)> UpdateIngredientCustomerOverlays(Ingredient ingredient, int customerId, IngredientCustomerOverlay customerOverlay)
    {
        return await GetIngredientCustomerOverlays(new List<Ingredient>() { ingredient }, new List<int>() { customerId }, new List<IngredientCustomerOverlay>() { customerOverlay } );
    }

    private async Task<(Dictionary<int, List<IngredientCustomerOverlay>>, Dictionary<int, List<IngredientSiteOverlay>>)> GetIngredientCustomerOverlays(List<Ingredient> ingredients, List<int> customerIds, List<IngredientCustomerOverlay> customerOverlays)
    {
        // Groups the overlays per ingredient so each ingredient's stored customer overlays can be
        // looked up by its Id during the calculation.
        var customerOverlaysByIngredient = customerOverlays.GroupBy(ovl => ovl.IngredientId).ToDictionary(i => i.Key, g => g.ToList());
        // Only customers whose cached entry names a SiteIdForOverlayValues need site results; each
        // site is requested once even if several customers point to it.
        var sitesNeeded = _sharedBusinessServices.ListObjectCache.Get<ListCustomer>(customerIds).Where(o => o.SiteIdForOverlayValues.HasValue).Select(o => o.SiteIdForOverlayValues.Value).Distinct().ToList();

        var connectedSiteOverlaysByIngredient = new Dictionary<int, Dictionary<int, IngredientSiteOverlay>>();
        var overlayAnalysisValuesByIngredient = new Dictionary<int, List<IngredientSiteOverlay>>();
        // With no such site, both result dictionaries stay empty and every customer overlay
        // inherits directly from ingredient.Analysis.
        if (sitesNeeded.Any())
        {
            // A separate calculator instance is used, so its reload of calculator data and site
            // data does not replace this instance's fields.
            var calc = new IngredientOverlayCalculator(_sharedBusinessServices);
            // The same site result is used twice: as the second tuple item, unchanged, and
            // re-indexed by SiteId so each customer's site can be looked up directly.
            connectedSiteOverlaysByIngredient = (overlayAnalysisValuesByIngredient = await calc.GetIngredientSiteOverlays(ingredients, sitesNeeded)).ToDictionary(
                i => i.Key, 
                i => i.Value.ToDictionary(s => s.SiteId));
        }

        // The first tuple item maps each ingredient Id to its customer overlays; the second holds
        // the site overlays those customers inherit from.
        return (CalculateIngredientAnalysisCustomerOverlays(ingredients, customerOverlaysByIngredient, connectedSiteOverlaysByIngredient, customerIds), overlayAnalysisValuesByIngredient);
    }

    private async Task<List<IngredientCustomerOverlay>> GetIngredientCustomerOverlaysForCustomers(List<int> ingredientIds, List<int> customerIds)
    {
        var arg = new GetIngredientCustomerOverlayAnalysisDataArg(ingredientIds, customerIds);
        // The arguments travel as a JSON object, with an empty Ingredient as the domain object,
        // and the reply's JSON is deserialized into a flat list of customer overlays.
        var result = await _sharedBusinessServices.ExecuteFunction(ApiFunction.GetIngredientCustomerOverlaysForCustomers, new Ingredient(), new FunctionArgument().WithJsonObject(arg));

        return result.Result.Json.FromJson<List<IngredientCustomerOverlay>>();
    }

    /// <summary>
    /// For each ingredient, this builds one overlay per requested customer, reusing a stored
    /// overlay where one exists and creating an empty one (SiteId -1) otherwise, then merges its
    /// values over the customer's base analysis. Stored overlays for customers outside customerIds
    /// are carried through to the result without being recalculated.
    /// </summary>
    private Dictionary<int, List<IngredientCustomerOverlay>> CalculateIngredientAnalysisCustomerOverlays(List<Ingredient> ingredients, Dictionary<int, List<IngredientCustomerOverlay>> customerOverlaysByIngredient, 
        Dictionary<int,Dictionary<int,IngredientSiteOverlay>> connectedSiteOverlaysByIngredient, List<int> customerIds)
    {
        // Concurrent dictionaries are used because the parallel branch writes results from many
        // threads.
        var overlayAnalysisValuesByIngredient = new ConcurrentDictionary<int, List<IngredientCustomerOverlay>>();
        var customerOverlaysByIngredientThreadSafe =
            customerOverlaysByIngredient.ToConcurrentDictionary(i => i.Key, i => i.Value);

        // Same cutoff as above: fewer than 25 ingredients run sequentially, otherwise
        // Parallel.ForEach runs the identical body.
        if (ingredients.Count < 25)
        {
            ingredients.ForEach(ingredient =>
            {
                var overlays = new List<IngredientCustomerOverlay>();
                if (customerOverlaysByIngredientThreadSafe.ContainsKey(ingredient.Id))
                {
                    overlays.AddRange(customerOverlaysByIngredientThreadSafe.GetValueForKey(ingredient.Id));
                }
                
                // Indexing by CustomerId assumes each customer has at most one stored overlay per
                // ingredient; a duplicate CustomerId makes ToDictionary throw.
                var existingCustomerOverlays = overlays.ToDictionary(o => o.CustomerId);

                foreach (var cusId in customerIds)
                {
                    // A customer with no stored overlay gets a blank one, so every requested
                    // customer appears in the result even when only the base values apply.
                    var ingredientCustomerOverlay = existingCustomerOverlays.GetValueForKey(cusId);
                    if (ingredientCustomerOverlay == null)
                    {
                        ingredientCustomerOverlay = new IngredientCustomerOverlay()
                        {
                            CustomerId = cusId,
                            IngredientId = ingredient.Id,
                            SiteId = -1,
                        };

                    }
                    // Example: if the customer's SiteIdForOverlayValues is 5, the base is site 5's
                    // MergedAnalysis for this ingredient; if it has none, the base is the
                    // ingredient's own Analysis.
                    var customerOverlay = ingredientCustomerOverlay;
                    //This is the site-merged analysis within the context of the customer
                    var baseAnalysis = customerOverlay.Customer.SiteIdForOverlayValues.HasValue == false
                        ? ingredient.Analysis
                        : connectedSiteOverlaysByIngredient.GetValueForKey(ingredient.Id)
                            .GetValueForKey(customerOverlay.Customer.SiteIdForOverlayValues.Value).MergedAnalysis;
                    // A synthetic first entry with CustomerId -1 carries the base analysis, which
                    // is the shape the Ensure checks in the worker method require.
                    var ingredientCustomerOverlays = new List<IngredientCustomerOverlay>()
                    {
                        new IngredientCustomerOverlay()
                        {
                            IngredientId = ingredient.Id,
                            SiteId = -1,
                            CustomerId = -1,
                            MergedAnalysis = baseAnalysis,
                        },
                        customerOverlay
                    };

                    // This merges customerOverlay in place, filling its MergedAnalysis and display
                    // values.
                    CalculateIngredientAnalysisCustomerOverlays(ingredient, ingredientCustomerOverlays);
                    // Stored overlays are already in the list, so only newly created ones are
                    // appended to avoid duplicates.
                    if (existingCustomerOverlays.ContainsKey(customerOverlay.CustomerId) == false)
                    {
                        overlays.Add(customerOverlay);
                    }
                    
                }

                // Only this ingredient's entry is written, so parallel iterations never touch the
                // same key.
                overlayAnalysisValuesByIngredient[ingredient.Id] = overlays;
            });
        }
        else
        {
            // Parallel counterpart of the loop above, used for 25 or more ingredients; any change
            // to one body must be mirrored in the other.
            System.Threading.Tasks.Parallel.ForEach(ingredients, ingredient =>
            {
                var overlays = new List<IngredientCustomerOverlay>();
                if (customerOverlaysByIngredientThreadSafe.ContainsKey(ingredient.Id))
                {
                    overlays.AddRange(customerOverlaysByIngredientThreadSafe.GetValueForKey(ingredient.Id));
                }

                var existingCustomerOverlays = overlays.ToDictionary(o => o.CustomerId);

                foreach (var cusId in customerIds)
                {
                    var ingredientCustomerOverlay = existingCustomerOverlays.GetValueForKey(cusId);
                    if (ingredientCustomerOverlay == null)
                    {
                        ingredientCustomerOverlay = new IngredientCustomerOverlay()
                        {
                            CustomerId = cusId,
                            IngredientId = ingredient.Id,
                            SiteId = -1,
                        };
                    }
                    var customerOverlay = ingredientCustomerOverlay;
                    //This is the site-merged analysis within the context of the customer
                    var baseAnalysis = customerOverlay.Customer.SiteIdForOverlayValues.HasValue == false
                        ? ingredient.Analysis
                        : connectedSiteOverlaysByIngredient.GetValueForKey(ingredient.Id)
                            .GetValueForKey(customerOverlay.Customer.SiteIdForOverlayValues.Value).MergedAnalysis;
                    var ingredientCustomerOverlays = new List<IngredientCustomerOverlay>()
                    {
                        new IngredientCustomerOverlay()
                        {
                            IngredientId = ingredient.Id,
                            SiteId = -1,
                            CustomerId = -1,
                            MergedAnalysis = baseAnalysis,
                        },
                        customerOverlay
                    };

                    CalculateIngredientAnalysisCustomerOverlays(ingredient, ingredientCustomerOverlays);
                    if (existingCustomerOverlays.ContainsKey(customerOverlay.CustomerId) == false)
                    {
                        overlays.Add(customerOverlay);
                    }
                }

                overlayAnalysisValuesByIngredient[ingredient.Id] = overlays;
            });
        }

        // Copied into a plain Dictionary for callers; the per-ingredient lists are the same list
        // instances that were built above.
        return overlayAnalysisValuesByIngredient.ToDictionary(i => i.Key, i => i.Value);
    }

    /// <summary>
    /// Merges one customer overlay over a parent analysis the caller supplies, for example an
    /// edited site result. Skipping fixed expressions leaves those nutrient values as they are.
    /// </summary>
    public void CalculateIngredientAnalysisCustomerOverlay(Ingredient ingredient, IngredientCustomerOverlay customerOverlay, AnalysisValueCollection parentOverlayMergedAnalysis, bool calculateFixedExpressions = true)
    {
        var ingredientCustomerOverlays = new List<IngredientCustomerOverlay>()
        {
            new()
            {
                IngredientId = ingredient.Id,
                SiteId = -1,
                CustomerId = -1,
                MergedAnalysis = parentOverlayMergedAnalysis,
            },
            customerOverlay
        };
        CalculateIngredientAnalysisCustomerOverlays(ingredient, ingredientCustomerOverlays, calculateFixedExpressions); 
    }

    /// <summary>
    /// Expects exactly two entries: the base values with CustomerId -1, then the real customer
    /// overlay. It rebuilds the second entry's MergedAnalysis and display values.
    /// </summary>
    private void CalculateIngredientAnalysisCustomerOverlays(Ingredient ingredient, IList<IngredientCustomerOverlay> ingredientCustomerOverlays, bool calculateFixedExpressions = true)
    {
        // Dry matter and moisture ids come from the application settings; when either setting is
        // unset, GetValueOrDefault yields 0.
        var applicationSettings = new ApplicationSettings(_sharedBusinessServices.Context);
        var dryMatterNutrientId = applicationSettings.SystemNutrientDryMatterId.GetValueOrDefault();
        var moistureNutrientId = applicationSettings.SystemNutrientMoistureId.GetValueOrDefault();

        // The order matters: First() is read as the parent analysis and Last() as the overlay
        // being calculated.
        Ensure.That(ingredientCustomerOverlays.Count == 2, $"{ingredientCustomerOverlays} should contain exactly 2 entries.");
        Ensure.That(ingredientCustomerOverlays.First().CustomerId == -1, $"The first entry for {ingredientCustomerOverlays} should represent the base values, using the system customer id.");
        Ensure.That(ingredientCustomerOverlays.Last().CustomerId != -1, $"The second/last entry for {ingredientCustomerOverlays} should represent the customer values, using an actual customer id.");

        AnalysisValueCollection parentOverlayAnalysisValues = ingredientCustomerOverlays.First().MergedAnalysis;
        IngredientCustomerOverlay ingredientAnalysisOverlay = ingredientCustomerOverlays.Last();
        // The overlay's own Analysis is deep-cloned into MergedAnalysis, so later changes to
        // display values and overlay modes never reach the stored Analysis values.
        ingredientAnalysisOverlay.MergedAnalysis = new (ingredientAnalysisOverlay.Analysis.Select(av =>
            NorrorelCloner.Clone(av)));
        // This lookup doubles as a worklist: ApplyOverlay removes each nutrient it handles, so
        // afterwards only nutrients that the parent lacks remain.
        var analysisByNutrient = ingredientAnalysisOverlay.MergedAnalysis.ToDictionary(x => x.NutrientId);
        // The overlay counts as overriding dry matter only if its dry matter value has a
        // PersistedValue; a value that is present but not persisted does not count.
        var hasDryMatterOverlay = analysisByNutrient.TryGetValue(dryMatterNutrientId, out var dryMatterAnalysis) &&
                                  dryMatterAnalysis.PersistedValue.HasValue;

        // First pass: every parent nutrient is either inherited or marked as overridden, depending
        // on whether the overlay persists its own value.
        foreach (var analysisValue in parentOverlayAnalysisValues)
        {
            ApplyOverlay(ingredientAnalysisOverlay, analysisByNutrient, analysisValue,
                hasDryMatterOverlay, ingredient.AnalysisBase, _calculatorData.NutrientsById, dryMatterNutrientId, moistureNutrientId);
        }

        // Second pass over the nutrients that only the overlay has. The snapshot taken with ToList
        // is needed because ApplyOverlay removes entries from analysisByNutrient, which would
        // break enumeration of the live Values.
        foreach (var analysisValue in analysisByNutrient.Values.Where(a => a.PersistedValue.HasValue)
                     .Select(av => NorrorelCloner.Clone(av)).ToList())
        {
            ApplyOverlay(ingredientAnalysisOverlay, analysisByNutrient, analysisValue, hasDryMatterOverlay, ingredient.AnalysisBase, _calculatorData.NutrientsById, dryMatterNutrientId, moistureNutrientId);
        }

        // The analysis calculator receives both the overlay and its parent values, so it can work
        // out display values against the inherited analysis.
        var analysisOverlayCalculator = new IngredientOverlayAnalysisCalculator(ingredientAnalysisOverlay, parentOverlayAnalysisValues, _calculatorData, ingredient.PerBaseForAnalysisUnit);
        if (calculateFixedExpressions)
        {
            _nutrientExpressionsCalculator.CalculateFixedExpressions(analysisOverlayCalculator, true);
        }
        // Display values are computed after the merge and after any fixed expressions, so they
        // reflect the final merged numbers.
        analysisOverlayCalculator.CalculateAnalysisDisplayValues();
    }

    /// <summary>
    /// Handles one nutrient for a customer overlay. When the overlay lacks a persisted value, it
    /// inherits the parent's values and overlay modes. When the overlay persists its own value, it
    /// keeps it and flags it PersistedOrParent; ratio and sum nutrients keep the modes they already
    /// have.
    /// </summary>
    private void ApplyOverlay(IngredientCustomerOverlay ingredientAnalysisOverlay, Dictionary<int, AnalysisValue> analysisByNutrient,
        AnalysisValue analysisValue, bool hasDryMatterOverlay, BestmixAnalysisBase analysisBase, 
        Dictionary<int, INutrient> nutrientsDic, int dryMatterNutrientId, int moistureNutrientId)
    {
        // A parent nutrient missing from the nutrient dictionary throws KeyNotFoundException here.
        var nutrient = nutrientsDic[analysisValue.NutrientId];
        analysisByNutrient.TryGetValue(analysisValue.NutrientId, out var customerOverlayAnalysisValue);
        // A value that exists on the overlay but has no PersistedValue is treated like a missing
        // one and is overwritten from the parent.
        if (customerOverlayAnalysisValue == null || customerOverlayAnalysisValue.PersistedValue.HasValue == false)
        {
            var av = customerOverlayAnalysisValue;
            if (av == null)
            {
                // The parent's value is cloned before being added to MergedAnalysis, so the merged
                // values never share instances with the parent analysis.
                av = NorrorelCloner.Clone(analysisValue);
                ingredientAnalysisOverlay.MergedAnalysis.Add(av);
            }
            else
            {
                // The existing entry is kept but takes the parent's numbers, including
                // PersistedValue; the display values are cloned so their modes can be changed
                // without affecting the parent.
                av.ValueOnProduct = analysisValue.ValueOnProduct;
                av.ValueOnDryMatter = analysisValue.ValueOnDryMatter;
                av.DisplayValueOnProduct = NorrorelCloner.Clone(analysisValue.DisplayValueOnProduct);
                av.DisplayValueOnDryMatter = NorrorelCloner.Clone(analysisValue.DisplayValueOnDryMatter);
                av.PersistedValue = analysisValue.PersistedValue;
            }
            // An inherited value shows Persisted when the parent marked it as Persisted or
            // PersistedOrParent, meaning some level above set it; otherwise it shows None.
            av.DisplayValueOnProduct.OverlayMode =
                analysisValue.DisplayValueOnProduct.OverlayMode.HasFlag(AnalysisOverlayMode.Persisted) || analysisValue.DisplayValueOnProduct.OverlayMode.HasFlag(AnalysisOverlayMode.PersistedOrParent)
                    ? AnalysisOverlayMode.Persisted
                    : AnalysisOverlayMode.None;
            av.DisplayValueOnDryMatter.OverlayMode =
                analysisValue.DisplayValueOnDryMatter.OverlayMode.HasFlag(AnalysisOverlayMode.Persisted) || analysisValue.DisplayValueOnDryMatter.OverlayMode.HasFlag(AnalysisOverlayMode.PersistedOrParent)
                    ? AnalysisOverlayMode.Persisted
                    : AnalysisOverlayMode.None;
            // When the overlay persists its own dry matter, inherited values whose nutrient makes
            // AnalysisCalculator.RecalculateDryMatter return true get special treatment. If those
            // values are persisted and are neither ratios nor sums, the display on the base
            // opposite the ingredient's AnalysisBase is flagged PersistedOrParent.
            if (hasDryMatterOverlay && av.PersistedValue.HasValue && !nutrient.IsRatio && !nutrient.IsSum
                                    && AnalysisCalculator.RecalculateDryMatter(nutrient, dryMatterNutrientId, moistureNutrientId))
            {
                //check if Overlay is Product or DryMatter Base?
                if (analysisBase == BestmixAnalysisBase.OnDryMatter)
                {
                    // Example: for an ingredient analysed on dry matter, only the product-basis
                    // display changes mode; the dry-matter display keeps the mode inherited above.
                    av.DisplayValueOnProduct.OverlayMode = AnalysisOverlayMode.PersistedOrParent;
                }
                else
                {
                    av.DisplayValueOnDryMatter.OverlayMode = AnalysisOverlayMode.PersistedOrParent;
                }
                
            }

            // Inherited values are never marked as stored on this overlay, even though their
            // PersistedValue was copied from the parent.
            av.DisplayValueOnProduct.IsActuallyPersistedInDatabase = false;
            av.DisplayValueOnDryMatter.IsActuallyPersistedInDatabase = false;
        }
        else if (!nutrient.IsRatio && !nutrient.IsSum)
        {
            // The overlay's own persisted value wins on both bases; this is also the path the
            // second pass in the worker method takes.
            customerOverlayAnalysisValue.DisplayValueOnProduct.OverlayMode = AnalysisOverlayMode.PersistedOrParent;
            customerOverlayAnalysisValue.DisplayValueOnDryMatter.OverlayMode = AnalysisOverlayMode.PersistedOrParent;
        }

        if (customerOverlayAnalysisValue != null)
        {
            // Removing the nutrient marks it as handled, so the second pass in the caller skips
            // it.
            analysisByNutrient.Remove(customerOverlayAnalysisValue.NutrientId);
        }
    }

    #region site overlay calculations
    /// <summary>
    /// Loads stored site overlays, fills gaps for every site in the branches the overlays helper
    /// returns, and merges each site over the one before it in its branch. The site data is stored
    /// on the instance for later single-ingredient recalculation.
    /// </summary>
    public async Task<Dictionary<int, List<IngredientSiteOverlay>>> GetIngredientSiteOverlays(List<Ingredient> ingredients, List<int> siteIds, bool initializeIngredientAnalysis = false)
    {
        _calculatorData = await AnalysisCalculatorFactory.BuildAnalysisCalculatorData(_sharedBusinessServices);
        _nutrientExpressionsCalculator = new ThreadSafeNutrientExpressionsCalculator(_calculatorData.NutrientsById);
        if (initializeIngredientAnalysis)
        {
            var analysisHelper = await AnalysisHelperFactory.Create(_sharedBusinessServices);
            // Calculate display values
            if (ingredients.Count < 25)
            {
                foreach (var ingredient in ingredients)
                {
                    analysisHelper.FillMissingNutrients(ingredient.Analysis);
                    var analysisCalculator = new AnalysisCalculator(ingredient, _calculatorData, ingredient.PerBaseForAnalysisUnit);
                    _nutrientExpressionsCalculator.CalculateFixedExpressions(analysisCalculator, true);
                    analysisCalculator.CalculateAnalysisDisplayValues();
                }
            }
            else
            {
                System.Threading.Tasks.Parallel.ForEach(ingredients, ingredient =>
                {
                    analysisHelper.FillMissingNutrients(ingredient.Analysis);
                    var analysisCalculator = new AnalysisCalculator(ingredient, _calculatorData, ingredient.PerBaseForAnalysisUnit);
                    _nutrientExpressionsCalculator.CalculateFixedExpressions(analysisCalculator, true);
                    analysisCalculator.CalculateAnalysisDisplayValues();
                });
                    
            }
            
        }

        var ingredientIds = ingredients.Select(i => i.Id).ToList();
        // The overlays helper expands the requested sites into chains, in SitesPerBranch, and the
        // full set of sites whose overlays must be loaded; the -1 and true arguments are passed to
        // it unchanged.
        _siteData = await _overlaysHelper.DetermineSitesForOverlayCalculation(siteIds, -1, true);
        var sitesNeeded = _siteData.SitesNeededForCalculation.ToList();
        // Loads the stored overlays for every needed site, which can include ancestor sites that
        // were not requested, so the chains can be merged from the top.
        var siteOverlays = await GetIngredientSiteOverlaysForSites(ingredientIds, sitesNeeded);

        // Stored overlays are grouped per ingredient for the per-ingredient chain calculation.
        return CalculateIngredientAnalysisSiteOverlays(ingredients,
            siteOverlays.GroupBy(ovl => ovl.IngredientId).ToDictionary(i => i.Key, g => g.ToList()),
            _siteData.SitesPerBranch,
            siteIds);
    }

    private async Task<List<IngredientSiteOverlay>> GetIngredientSiteOverlaysForSites(List<int> ingredientIds, List<int> siteIds)
    {
        var arg = new GetIngredientSiteOverlayAnalysisDataArg(ingredientIds, siteIds);
        // Same JSON request pattern as the customer fetch, using the site API function.
        var result = await _sharedBusinessServices.ExecuteFunction(ApiFunction.GetIngredientSiteOverlaysForSites, new Ingredient(), new FunctionArgument().WithJsonObject(arg));

        return result.Result.Json.FromJson<List<IngredientSiteOverlay>>();
    }

    public void CalculateIngredientSiteAnalysisOverlayValues(Ingredient ingredient, List<IngredientSiteOverlay> siteOverlays, Dictionary<int, HashSet<int>> sitesPerBranch = null, bool calculateFixedExpressions = true)
    {
        // With no sitesPerBranch given, this uses the chains from the last
        // GetIngredientSiteOverlays call; before any such call _siteData is null and this throws.
        CalculateIngredientSiteAnalysisOverlayValuesInternal(ingredient, siteOverlays, sitesPerBranch ?? _siteData.SitesPerBranch, calculateFixedExpressions); 
    }

    /// <summary>
    /// Builds each ingredient's full list of site overlays, headed by a synthetic root overlay
    /// (SiteId -1) that carries the ingredient's own Analysis. It adds a blank overlay for each
    /// needed site that has none stored, then merges the chains.
    /// </summary>
    private Dictionary<int, List<IngredientSiteOverlay>> CalculateIngredientAnalysisSiteOverlays(List<Ingredient> ingredients, Dictionary<int, List<IngredientSiteOverlay>> siteOverlaysByIngredient,
        Dictionary<int, HashSet<int>> sitesPerBranch, List<int> siteIds)
    {
        var overlayAnalysisValuesByIngredient = new ConcurrentDictionary<int, List<IngredientSiteOverlay>>();
        var siteOverlaysByIngredientThreadSafe =
            siteOverlaysByIngredient.ToConcurrentDictionary(i => i.Key, i => i.Value);
        // Collects every site that appears after the -1 entry in any branch, meaning all sites
        // that need an overlay of their own.
        var neededSites = new HashSet<int>();

        //flatten and merge
        foreach (var sites in sitesPerBranch)
        {
            // Example: a branch enumerated as [3, -1, 5, 7] contributes 5 and 7; a branch without
            // -1 contributes nothing, because SkipWhile consumes all of it.
            var sitesInBranch = sites.Value.SkipWhile(x => x != -1).Skip(1).ToList(); //branch without parent site
            neededSites.AddRange(sitesInBranch);
        }

        // Without requested sites or chain sites the result is an empty dictionary, with no entry
        // even for the ingredients themselves.
        if (siteIds.IsNullOrEmpty() || neededSites.IsNullOrEmpty())
        {
            return new Dictionary<int, List<IngredientSiteOverlay>>();
        }

        // Same 25-ingredient cutoff as the customer path; both branches must stay identical.
        if (ingredients.Count < 25)
        {
            ingredients.ForEach(ingredient =>
            {
                overlayAnalysisValuesByIngredient[ingredient.Id] = new List<IngredientSiteOverlay>();
                // The root entry ties the chain to ingredient.Analysis, so the first real site in
                // each branch inherits from the ingredient.
                var overlays = new List<IngredientSiteOverlay>
                {
                    new IngredientSiteOverlay()
                    {
                        IngredientId = ingredient.Id,
                        SiteId = -1,
                        CustomerId = ingredient.CustomerId,
                        Analysis = ingredient.Analysis
                    }
                };
                if (siteOverlaysByIngredientThreadSafe.ContainsKey(ingredient.Id))
                {
                    overlays.AddRange(siteOverlaysByIngredientThreadSafe.GetValueForKey(ingredient.Id));
                }

                // A stored overlay with SiteId -1, or two stored overlays for the same site,
                // collides on this key and makes ToDictionary throw.
                var existingSiteOverlays = overlays.ToDictionary(o => o.SiteId);

                // Blank overlays give every chain site a place to hold its merged values, even
                // when nothing is stored for that site.
                foreach (var siteId in neededSites)
                {
                    var ovl = existingSiteOverlays.GetValueForKey(siteId);
                    if (ovl == null)
                    {
                        ovl = new IngredientSiteOverlay() {IngredientId = ingredient.Id, SiteId = siteId, CustomerId = ingredient.CustomerId};
                    }

                    var siteOverlay = ovl;
                    if (existingSiteOverlays.ContainsKey(siteId) == false)
                    {
                        overlays.Add(siteOverlay);
                    }
                }
                // This merges every overlay in place; the synthetic root entry stays in the
                // returned list.
                CalculateIngredientSiteAnalysisOverlayValuesInternal(ingredient, overlays,
                    sitesPerBranch);

                overlayAnalysisValuesByIngredient[ingredient.Id] = overlays;
            });
        }
        else
        {
            // Parallel counterpart of the loop above; here the prepared empty list is filled at
            // the end instead of being replaced.
            System.Threading.Tasks.Parallel.ForEach(ingredients, ingredient =>
            {
                //each site overlay list starts with the parent site overlay
                overlayAnalysisValuesByIngredient[ingredient.Id] = new List<IngredientSiteOverlay>();
                var ingredientSiteOverlays = new List<IngredientSiteOverlay>
                {
                    new IngredientSiteOverlay
                    {
                        IngredientId = ingredient.Id,
                        SiteId = -1,
                        CustomerId = ingredient.CustomerId,
                        Analysis = ingredient.Analysis
                    }
                };

                if (siteOverlaysByIngredientThreadSafe.ContainsKey(ingredient.Id))
                {
                    ingredientSiteOverlays.AddRange(siteOverlaysByIngredientThreadSafe.GetValueForKey(ingredient.Id));
                }

                var existingSiteOverlays = ingredientSiteOverlays.ToDictionary(o => o.SiteId);

                foreach (var siteId in neededSites)
                {
                    var ovl = existingSiteOverlays.GetValueForKey(siteId);
                    if (ovl == null)
                    {
                        ovl = new IngredientSiteOverlay() {IngredientId = ingredient.Id, SiteId = siteId, CustomerId = ingredient.CustomerId};
                    }

                    var siteOverlay = ovl;

                    if (existingSiteOverlays.ContainsKey(siteId) == false)
                    {
                        ingredientSiteOverlays.Add(siteOverlay);
                    }
                }
                CalculateIngredientSiteAnalysisOverlayValuesInternal(ingredient, ingredientSiteOverlays, sitesPerBranch);

                // Each iteration adds only to its own ingredient's list, so AddRange on the shared
                // dictionary's value does not race.
                overlayAnalysisValuesByIngredient[ingredient.Id].AddRange(ingredientSiteOverlays);
            });
        }

        return overlayAnalysisValuesByIngredient.ToDictionary(i => i.Key, i => i.Value);
    }

    /// <summary>
    /// Walks each branch from its start, merging every site overlay over the previous one. Overlays
    /// shared by several branches are calculated once and reused as parents afterwards.
    /// </summary>
    private void CalculateIngredientSiteAnalysisOverlayValuesInternal(
        Ingredient ingredient, IList<IngredientSiteOverlay> ingredientSiteOverlays, 
        Dictionary<int, HashSet<int>> sitesPerBranch, bool calculateFixedExpressions = true)
    {
        // Settings are re-read on every call; each iteration of the parallel callers does its own
        // read.
        var applicationSettings = new ApplicationSettings(_sharedBusinessServices.Context);
        var dryMatterNutrientId = applicationSettings.SystemNutrientDryMatterId.GetValueOrDefault();
        var moistureNutrientId = applicationSettings.SystemNutrientMoistureId.GetValueOrDefault();

        // With no chains, nothing is calculated and the overlays keep whatever MergedAnalysis they
        // had.
        if (!sitesPerBranch.IsNullOrEmpty())
        {
            // Holds the DomainKey of every overlay already calculated, across branches, so a
            // shared ancestor is not merged again by a later branch.
            var customerSiteOverlays = new HashSet<string>();
            // Each branch starts with no parent and empty override sets, so override marks are
            // tracked separately per chain.
            foreach (var branch in sitesPerBranch)
            {
                var sitesForBranch = new HashSet<int>(branch.Value);
                AnalysisValueCollection parentOverlayAnalysisValues = null;
                var nutrientsWithOverlayOnProduct = new HashSet<int>();
                var nutrientsWithOverlayOnDryMatter = new HashSet<int>();
                // The list copy gives each site its position in the branch, which sets the order
                // of the merge.
                var sitesForBranchList = sitesForBranch.ToList();

                // Only overlays for sites in this branch take part, taken in branch order, so
                // every overlay comes after its parent.
                foreach (var ingredientSiteOverlay in ingredientSiteOverlays
                             .Where(ovl => sitesForBranch.Contains(ovl.SiteId))
                             .OrderBy(ovl => sitesForBranchList.IndexOf(ovl.SiteId)).ToList())
                {
                    // An overlay done in an earlier branch is not recalculated; it becomes the
                    // parent for what follows, and its override marks are gathered into this
                    // branch's sets.
                    if (customerSiteOverlays.Contains(ingredientSiteOverlay.DomainKey))
                    {
                        // The root's parent values are the raw ingredient Analysis; any other site
                        // passes on its MergedAnalysis.
                        parentOverlayAnalysisValues = ingredientSiteOverlay.SiteId == -1
                            ? ingredientSiteOverlay.Analysis
                            : ingredientSiteOverlay.MergedAnalysis;

                        // A nutrient marked PersistedOrParent on an ancestor counts as overridden
                        // above, so descendants that inherit it show it as Persisted.
                        if (ingredientSiteOverlay.SiteId != -1)
                        {
                            parentOverlayAnalysisValues.ForEach(av =>
                            {
                                if (av.DisplayValueOnProduct.OverlayMode == AnalysisOverlayMode.PersistedOrParent)
                                {
                                    nutrientsWithOverlayOnProduct.Add(av.NutrientId);
                                }

                                if (av.DisplayValueOnDryMatter.OverlayMode == AnalysisOverlayMode.PersistedOrParent)
                                {
                                    nutrientsWithOverlayOnDryMatter.Add(av.NutrientId);
                                }
                            });

                        }
                    }
                    else
                    {
                        // The site's own values are deep-cloned into MergedAnalysis before
                        // merging, so its stored Analysis stays untouched.
                        ingredientSiteOverlay.MergedAnalysis = new(ingredientSiteOverlay.Analysis.Select(av =>
                            NorrorelCloner.Clone(av)));
                        // The first overlay in a branch, normally the root, has no parent; its
                        // MergedAnalysis is just the clone of its own Analysis.
                        if (parentOverlayAnalysisValues != null)
                        {
                            var analysisByNutrient = ingredientSiteOverlay.MergedAnalysis.ToDictionary(x => x.NutrientId);
                            // As in the customer path, a site overrides dry matter only when its
                            // dry matter value is persisted.
                            var hasDryMatterOverlay = analysisByNutrient.TryGetValue(dryMatterNutrientId, out var dryMatterAnalysis) &&
                                                      dryMatterAnalysis.PersistedValue.HasValue;
                            // First pass inherits or marks each parent nutrient; the second pass
                            // below handles persisted values that only this site has. The ToList
                            // snapshot is needed because ApplyOverlay removes entries from
                            // analysisByNutrient.
                            foreach (var analysisValue in parentOverlayAnalysisValues)
                            {
                                ApplyOverlay(ingredientSiteOverlay, analysisByNutrient, analysisValue,
                                    nutrientsWithOverlayOnProduct, nutrientsWithOverlayOnDryMatter, 
                                    hasDryMatterOverlay, ingredient.AnalysisBase, _calculatorData.NutrientsById, dryMatterNutrientId, moistureNutrientId);
                            }

                            // Apply site overlays on top of the parent analysis...
                            foreach (var analysisValue in analysisByNutrient.Values.Where(a => a.PersistedValue.HasValue)
                                         .Select(av => NorrorelCloner.Clone(av)).ToList())
                            {
                                ApplyOverlay(ingredientSiteOverlay, analysisByNutrient, analysisValue,
                                    nutrientsWithOverlayOnProduct, nutrientsWithOverlayOnDryMatter,
                                    hasDryMatterOverlay, ingredient.AnalysisBase, _calculatorData.NutrientsById, dryMatterNutrientId, moistureNutrientId);
                            }

                        }

                        // The overlay just merged becomes the parent of the next site. Example: in
                        // branch [-1, 5, 7], site 5 merges over the ingredient Analysis and site 7
                        // merges over site 5's MergedAnalysis.
                        parentOverlayAnalysisValues = ingredientSiteOverlay.SiteId == -1
                            ? ingredientSiteOverlay.Analysis
                            : ingredientSiteOverlay.MergedAnalysis;

                        // The root's display values are not recalculated here; only real sites get
                        // a calculator pass.
                        if (ingredientSiteOverlay.SiteId != -1)
                        {
                            var analysisOverlayCalculator = new IngredientOverlayAnalysisCalculator(ingredientSiteOverlay, parentOverlayAnalysisValues, _calculatorData, ingredient.PerBaseForAnalysisUnit);
                            if (calculateFixedExpressions)
                            {
                                _nutrientExpressionsCalculator.CalculateFixedExpressions(analysisOverlayCalculator, true);
                            }
                            analysisOverlayCalculator.CalculateAnalysisDisplayValues();
                            // A second display pass is run on the site's own Analysis, in addition
                            // to the merged values.
                            analysisOverlayCalculator.CalculateAnalysisDisplayValues(ingredientSiteOverlay.Analysis);

                        }

                        // Recorded only after the full calculation, so a later branch reuses this
                        // overlay with its final values.
                        customerSiteOverlays.Add(ingredientSiteOverlay.DomainKey);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Site version of the merge step. Inherited values show Persisted only for nutrients that some
    /// earlier site in this branch overrode, tracked in the two shared sets. Every new override is
    /// added to those sets so sites further down the chain see it.
    /// </summary>
    private void ApplyOverlay(IngredientSiteOverlay ingredientAnalysisOverlay, Dictionary<int, AnalysisValue> analysisByNutrient,
        AnalysisValue analysisValue, HashSet<int> hasOverlayOnProduct, HashSet<int> hasOverlayOnDryMatter, 
        bool hasDryMatterOverlay, BestmixAnalysisBase analysisBase, Dictionary<int, INutrient> nutrientsDic, int dryMatterNutrientId, int moistureNutrientId)
    {
        var nutrient = nutrientsDic[analysisValue.NutrientId];
        analysisByNutrient.TryGetValue(analysisValue.NutrientId, out var siteAnalysisValue);
        // As in the customer version, an unpersisted value on the site is replaced by the parent's
        // value.
        if (siteAnalysisValue == null || siteAnalysisValue.PersistedValue.HasValue == false)
        {
            var av = siteAnalysisValue;
            if (av == null)
            {
                av = NorrorelCloner.Clone(analysisValue);
                ingredientAnalysisOverlay.MergedAnalysis.Add(av);
            }
            else
            {
                av.ValueOnProduct = analysisValue.ValueOnProduct;
                av.ValueOnDryMatter = analysisValue.ValueOnDryMatter;
                av.DisplayValueOnProduct = NorrorelCloner.Clone(analysisValue.DisplayValueOnProduct);
                av.DisplayValueOnDryMatter = NorrorelCloner.Clone(analysisValue.DisplayValueOnDryMatter);
                av.PersistedValue = analysisValue.PersistedValue;
            }
            // Unlike the customer version, the mode does not come from the parent value's flags;
            // it comes from whether this branch has recorded an override above.
            if (hasOverlayOnProduct.Contains(analysisValue.NutrientId))
            {
                av.DisplayValueOnProduct.OverlayMode = AnalysisOverlayMode.Persisted;
            }
            else
            {
                av.DisplayValueOnProduct.OverlayMode = AnalysisOverlayMode.None;
            }
            if (hasOverlayOnDryMatter.Contains(analysisValue.NutrientId))
            {
                av.DisplayValueOnDryMatter.OverlayMode = AnalysisOverlayMode.Persisted;
            }
            else
            {
                av.DisplayValueOnDryMatter.OverlayMode = AnalysisOverlayMode.None;
            }
            // The dry matter rule matches the customer version, and it also records the nutrient
            // in the matching set so sites further down see the override.
            if (hasDryMatterOverlay && av.PersistedValue.HasValue && !nutrient.IsRatio && !nutrient.IsSum
                                    && AnalysisCalculator.RecalculateDryMatter(nutrient, dryMatterNutrientId, moistureNutrientId))
            {
                //check if Overlay is Product or DryMatter Base?
                if (analysisBase == BestmixAnalysisBase.OnDryMatter)
                {
                    av.DisplayValueOnProduct.OverlayMode = AnalysisOverlayMode.PersistedOrParent;
                    // Only the product set is updated here, matching the one display mode changed
                    // on the line before.
                    hasOverlayOnProduct.Add(analysisValue.NutrientId);
                }
                else
                {
                    av.DisplayValueOnDryMatter.OverlayMode = AnalysisOverlayMode.PersistedOrParent;
                    hasOverlayOnDryMatter.Add(analysisValue.NutrientId);
                }
            }
            av.DisplayValueOnProduct.IsActuallyPersistedInDatabase = false;
            av.DisplayValueOnDryMatter.IsActuallyPersistedInDatabase = false;
        }
        else if (!nutrient.IsRatio && !nutrient.IsSum)
        {
            // An own persisted value marks the nutrient as overridden on both bases, both for this
            // site and for every later site in the branch.
            siteAnalysisValue.DisplayValueOnProduct.OverlayMode = AnalysisOverlayMode.PersistedOrParent;
            siteAnalysisValue.DisplayValueOnDryMatter.OverlayMode = AnalysisOverlayMode.PersistedOrParent;
            hasOverlayOnProduct.Add(analysisValue.NutrientId);
            hasOverlayOnDryMatter.Add(analysisValue.NutrientId);
        }

        if (siteAnalysisValue != null)
        {
            // Removing the nutrient marks it as handled, so the second pass in the caller skips
            // it.
            analysisByNutrient.Remove(siteAnalysisValue.NutrientId);
        }
    }

    public Dictionary<int, HashSet<int>> GetSitesPerBranch()
    {
        // Returns new dictionary and set instances, so callers can change the result without
        // altering _siteData. It throws if GetIngredientSiteOverlays has not run.
        return _siteData.SitesPerBranch.ToDictionary(x => x.Key, x => new HashSet<int>(x.Value));
    }
    #endregion

    public void SetNutrientValueForIngredientAnalysisOverlay(IIngredientOverlay overlay, AnalysisValueCollection parentOverlayMergedAnalysis, int nutrientId, double? value, string analysisBaseName)
    {
        // A calculator is built for this overlay over the given parent analysis, using the
        // instance's _calculatorData, which must already be loaded.
        var analysisOverlayCalculator = new IngredientOverlayAnalysisCalculator(overlay, parentOverlayMergedAnalysis, _calculatorData, overlay.PerBaseForAnalysisUnit);

        // The base name is converted with BestmixAnalysisBase.GetByName; the value is then set on
        // that base, with the final flag passed as true.
        var analysisBase = BestmixAnalysisBase.GetByName(analysisBaseName);
        analysisOverlayCalculator.SetAnalysisValue(analysisBase, nutrientId, value, true);
    }

    public void SetNutrientValuesForIngredientAnalysisOverlay(IIngredientOverlay overlay, AnalysisValueCollection parentOverlayMergedAnalysis, Dictionary<int, double?> nutrientIds, string analysisBaseName)
    {
        // Same as the single-value version, but one calculator applies every entry in order; a
        // null value in the dictionary is passed through to SetAnalysisValue.
        var analysisOverlayCalculator = new IngredientOverlayAnalysisCalculator(overlay, parentOverlayMergedAnalysis, _calculatorData, overlay.PerBaseForAnalysisUnit);

        var analysisBase = BestmixAnalysisBase.GetByName(analysisBaseName);
        foreach(var nutrient in nutrientIds)
        {
            analysisOverlayCalculator.SetAnalysisValue(analysisBase, nutrient.Key, nutrient.Value, true);
        }
    }

    public void ThreadSafeSetNutrientValueForIngredientAnalysisOverlay(IIngredientOverlay overlay, AnalysisValueCollection parentOverlayMergedAnalysis, int nutrientId, double? value, string analysisBaseName, AnalysisCalculatorData threadSafeCalculatorData)
    {
        // Uses calculator data supplied by the caller instead of the shared field; pair it with
        // GetThreadSafeCalculatorData when setting values from several threads.
        var analysisOverlayCalculator = new IngredientOverlayAnalysisCalculator(overlay, parentOverlayMergedAnalysis, threadSafeCalculatorData, overlay.PerBaseForAnalysisUnit);

        var analysisBase = BestmixAnalysisBase.GetByName(analysisBaseName);
        analysisOverlayCalculator.SetAnalysisValue(analysisBase, nutrientId, value, true);
    }

    public AnalysisCalculatorData GetThreadSafeCalculatorData()
    {
        // Creates a new AnalysisCalculatorData from the same nutrients, units, unit converters and
        // application settings held by _calculatorData, which must be loaded first.
        return new AnalysisCalculatorData(_calculatorData.NutrientsById, _calculatorData.UnitsById, _calculatorData.UnitConverterNutrient, _calculatorData.ApplicationSettings, _calculatorData.UnitConverter);
    }

    public async Task<EquationResultWrapper> ExecuteEquation(IIngredientOverlay overlay,
        AnalysisValueCollection parentOverlayMergedAnalysis, int equationId, Ingredient ingredientForEquation = null,
        bool simulation = false)
    {
        // The equation is loaded through the domain object cache, then the call goes to the
        // overload that takes an Equation object, with includeResults left false.
        var equation = await _sharedBusinessServices.DomainObjectCache.Cache<Equation>(equationId);

        return await ExecuteEquation(overlay, parentOverlayMergedAnalysis, equation, ingredientForEquation, simulation);
    }

    public async Task<EquationResultWrapper> ExecuteEquation(IIngredientOverlay overlay,
        AnalysisValueCollection parentOverlayMergedAnalysis, Equation equation, Ingredient ingredientForEquation = null,
        bool simulation = false, bool includeResults = false)
    {
        // A new ExecuteIngredientOverlayEquationHelper is created per call; the overlay, parent
        // analysis and options are passed to it unchanged, and its result is returned as it is.
        var helper = new ExecuteIngredientOverlayEquationHelper(_sharedBusinessServices);
        var result =
            await helper.Execute(overlay, parentOverlayMergedAnalysis, equation, simulation, includeResults: includeResults,
                ingredientForEquation: ingredientForEquation);

        return result;
    }
}

#pragma warning restore aot, da
