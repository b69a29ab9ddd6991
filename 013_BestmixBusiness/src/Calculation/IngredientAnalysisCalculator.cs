/*
 * Builds per-ingredient analysis values for a formula composition, working separately for each
 * customer and site pair among the ingredient rows. For each pair, ingredients from the formula
 * cache are copied the first time they change, and three kinds of overlay are then layered on
 * them. Site overlays along the site hierarchy come first, then customer overlays, then the entity
 * ingredient overlays, so a later overlay overwrites a nutrient an earlier one set. Composition
 * values are marked with the customer and site whose overlays took effect. An optional concurrent
 * dictionary passed in by the caller lets later calls reuse results per customer and site. A
 * separate post-process step runs nutrient expressions and display or product value calculations
 * on the results.
 */
using System.Collections.Concurrent;
using Norrorel.Framework.Extensions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Business.Calculation;

public class IngredientAnalysisCalculator
{
    private readonly IBestmixSharedBusinessServices _businessServices;
    /// <summary>
    /// When no dry-matter nutrient id is configured, overlays never change an ingredient's
    /// DryMatterValue.
    /// </summary>
    private readonly int? _dryMatterNutrientId;

    public IngredientAnalysisCalculator(IBestmixSharedBusinessServices businessServices)
    {
        _businessServices = businessServices;
        _dryMatterNutrientId = _businessServices.ApplicationSettings.SystemNutrientDryMatterId;
    }

    /// <summary>
    /// Returns one entry per distinct (ingredient id, lot id) in each customer/site group, plus any
    /// reused cached entries. When the dictionary argument is given, cached entries for a matching
    /// lot are reused and new results are stored back into it.
    /// </summary>
    public List<IngredientAnalysisValues> CalculateAnalysis(List<CompositionValueWithCustomerSite> composition, FormulaCache formulaCache,
        EntityIngredientOverlaysCollection ingredientOverlays,
        ConcurrentDictionary<CustomerWithSiteKey, ConcurrentDictionary<int, IngredientAnalysisValues>>?
            ingredientAnalysisValuesByIngredientIdByCustomerAndSite = null)
    {
        // Clears the markers first so markers from an earlier run cannot survive; they are set
        // again only where an overlay takes effect.
        composition.Where(x => x.CompositionValue != null).ForEach(x =>
        {
            x.CompositionValue!.IngredientAnalysisCustomerId = null;
            x.CompositionValue!.IngredientAnalysisSiteId = null;
        });
        // Only ingredient rows are worked on; other composition rows are left untouched apart from
        // the marker reset above.
        var groups = composition.Where(x => x.IsIngredient).GroupBy(x => new {x.CustomerId, x.SiteId}).ToList();
        var ingredientsByIdOriginal = formulaCache.IngredientsById;
        var hierarchyHelper = formulaCache.SiteHierarchyHelper;
        var customerOverlaysByCustomer = formulaCache.CustomerOverlayByCustomerId;
        var siteOverlaysBySite = formulaCache.SiteOverlayBySiteId;
        var siteIdForOverlayValuesByCustomer = formulaCache.SiteIdForOverlayValuesByCustomerId;
        
        var multipleCustomerCalculation = ingredientAnalysisValuesByIngredientIdByCustomerAndSite != null;

        var result = new List<IngredientAnalysisValues>();
        
        foreach (var group in groups)
        {
            // Working copies for this group only, keyed by (id, lot), so one customer's or site's
            // overlays never reach the formula cache's originals or another group.
            var ingredientsById = new Dictionary<(int Id, int? LotId), Ingredient>();
            var customerId = group.Key.CustomerId;
            var siteId = group.Key.SiteId;
            
            var customerSiteKey = new CustomerWithSiteKey(customerId, siteId);
            
            var groupingList = group.ToList();
            // Several rows with the same ingredient and lot yield one result entry.
            var groupingList2 = groupingList
                .Select(x => (x.Id, x.LotId))
                .Distinct().ToList();
            
            List<(int id, int? lotId)> unprocessedIngredientIds = null;
            
            if (multipleCustomerCalculation &&
                ingredientAnalysisValuesByIngredientIdByCustomerAndSite
                    .TryGetValue(customerSiteKey, out var ingredientAnalysisValuesByIngredientId) && ingredientAnalysisValuesByIngredientId != null)
            {
                // The cache holds one entry per ingredient id, so it is reused only for the lot it
                // was worked out for; other lots of that ingredient are worked out again.
                var partition = groupingList2.Partition(x => ingredientAnalysisValuesByIngredientId.TryGetValue(x.Id, out var cached) && cached.LotId == x.LotId);
                var processedIngredientIds = partition.Item1;
                unprocessedIngredientIds = partition.Item2;
                

                // The indexer cannot miss here, because the partition kept only ids found in the
                // cache.
                var analysisValues = processedIngredientIds
                    .Select(x => ingredientAnalysisValuesByIngredientId[x.Id]);

                result.AddRange(analysisValues);
            }
            else
            {
                unprocessedIngredientIds = groupingList2;
            }
            
            // Makes a copy of the original the first time an (id, lot) pair is asked for, and
            // returns that same copy afterwards, so overlays applied in turn build up on one
            // object. Returns null when the id is not in the formula cache.
            Ingredient GetIngredient(int id, int? lotId)
            {
                if (!ingredientsById.TryGetValue((id, lotId), out var ingredient))
                {
                    if (ingredientsByIdOriginal.TryGetValue(id, out ingredient))
                    {
                        ingredient = CopyIngredient(ingredient);
                        ingredientsById.Add((id, lotId), ingredient);
                    }
                }
                return ingredient;
            }

            // Rows whose customer overlay has analysis values while the customer has no specific
            // overlay site (0); site overlays are skipped for these rows.
            var dontApplySiteOverlays = new HashSet<CompositionValueWithCustomerSite>();

            var siteIdChanged = false;

            // A customer id of -1 skips this site-redirect pass and the customer overlay pass
            // below.
            if (customerId != -1 && customerOverlaysByCustomer.TryGetValue(customerId, out var customerOverlaysByIngredients))
            {
                var specificSiteId = siteIdForOverlayValuesByCustomer.GetValueForKey(customerId);

                foreach (var ingredientWithCustomerOverlay in groupingList.ToList())
                {
                    /*
                     *  RULE:
                         Site overrules one if ingredient has grower overlay but no analysis value
                     */
                    var ingredientId = ingredientWithCustomerOverlay.Id;
                    if (customerOverlaysByIngredients.TryGetValue(ingredientId, out var overlayValues))
                    {
                        var overlayAnalysisValues = overlayValues.Analysis;
                        if (overlayAnalysisValues.Any())
                        {
                            // With a specific site, the row is moved to that site so site overlays
                            // come from its hierarchy instead. For example, with group site 5 and
                            // specific site 8, such a row gets SiteId 8; it is handled under site
                            // 8 and then set back to 5.
                            if (specificSiteId != 0)
                            {
                                if (ingredientWithCustomerOverlay.SiteId != specificSiteId)
                                {
                                    siteIdChanged = true;
                                    ingredientWithCustomerOverlay.SiteId = specificSiteId;
                                }
                            }
                            else
                            {
                                dontApplySiteOverlays.Add(ingredientWithCustomerOverlay);
                            }
                        }
                    }
                }
            }

            if (siteIdChanged)
            {
                // Each site id present after the redirect walks its own hierarchy, while the
                // group's own site id is passed as the one to restore on each row.
                foreach (var currentSiteCompositionValues in groupingList.GroupBy(x => x.SiteId))
                {
                    ApplySiteOverlays(siteId, currentSiteCompositionValues.Key, currentSiteCompositionValues);
                }
            }
            else
            {
                ApplySiteOverlays(siteId, siteId, groupingList);
            }

            // Runs after the site overlays, so a customer value replaces a site value for the same
            // nutrient.
            if (customerId != -1 && customerOverlaysByCustomer.TryGetValue(customerId, out var overlaysByIngredients))
            {
                // Remembers, per (id, lot), the customer id whose overlay applied (or null), so
                // repeated rows do not apply it twice and all get the same marker.
                var overlayMasterIdsForApplying = new Dictionary<(int id, int? lotId), int?>();

                foreach (var ingredientWithCustomerOverlay in groupingList.ToList())
                {
                    var ingredientId = ingredientWithCustomerOverlay.Id;
                    if (!overlayMasterIdsForApplying.TryGetValue((ingredientId, ingredientWithCustomerOverlay.LotId),
                            out var customerIdForApplying))
                    {
                        if (overlaysByIngredients.TryGetValue(ingredientId, out var overlayValues))
                        {
                            var overlayAnalysisValues = overlayValues.Analysis;
                            if (overlayAnalysisValues.Any())
                            {
                                var ingredient = GetIngredient(ingredientId, ingredientWithCustomerOverlay.LotId);

                                // The marker stays null when the ingredient is not in the formula
                                // cache, because ApplyOverlay returns false for a null ingredient.
                                if (ApplyOverlay(ingredient, overlayAnalysisValues))
                                {

                                    customerIdForApplying = customerId;
                                }
                            }
                        }

                        overlayMasterIdsForApplying.Add((ingredientId, ingredientWithCustomerOverlay.LotId), customerIdForApplying);
                    }
                    
                    if (ingredientWithCustomerOverlay.CompositionValue != null)
                    {
                        ingredientWithCustomerOverlay.CompositionValue.IngredientAnalysisCustomerId = customerIdForApplying;
                    }
                }
            }

            // Entity overlays are applied to every group, last of all, so their values win over
            // site and customer overlays; they set no markers on composition values.
            foreach (var ingredientOverlay in ingredientOverlays)
            {
                var ingredient = GetIngredient(ingredientOverlay.IngredientId, ingredientOverlay.LotId);
                ApplyOverlay(ingredient, ingredientOverlay.Analysis);
            }

            result.AddRange(unprocessedIngredientIds.Select(x =>
            {
                var ingredient = ingredientsById.GetValueForKey((x.id, x.lotId));
                // No working copy means no overlay touched this (id, lot), so the cached original
                // is used and the entry is flagged as original.
                var isOriginal = ingredient == null;
                if (isOriginal)
                {
                    ingredient = ingredientsByIdOriginal[x.id];
                }

                return new IngredientAnalysisValues(x.id, x.lotId, customerId,
                    siteId, ingredient.AnalysisBaseName,
                    new AnalysisValueCollection(ingredient.Analysis),
                    ingredient.DryMatterValue, ingredient.Evaporate, isOriginal);
            }));

            // Only ends this iteration; the local function below sits inside the loop so it shares
            // this group's skip set and working copies.
            continue;
            /*         
             *  RULE: The site that is applied to the ingredients in first step are defined in the customer overlay                         
             */
            void ApplySiteOverlays(int originalSiteId, int siteId, IEnumerable<CompositionValueWithCustomerSite> groupingList)
            {
                // A site id of -1 applies no site overlays, and the rows' SiteId is then left as
                // it is.
                if (siteId != -1)
                {
                    var siteIds = hierarchyHelper.GetParentsWithoutBase(siteId);
                    // Overlays are applied in the reversed order of the helper's list, and each
                    // later site overwrites nutrients set by an earlier one. For example, after
                    // reversal [A, B], with both sites setting nutrient N for ingredient 7, B's
                    // value remains and B becomes the marker.
                    siteIds.Reverse();

                    // Per (id, lot) memo of the last site whose overlay applied, so repeated rows
                    // share one outcome and one marker.
                    var siteIdsForApplying = new Dictionary<(int id, int? lotId), int?>();

                    foreach (var ingredientWithCustomerOverlay in groupingList.Where(x => !dontApplySiteOverlays.Contains(x)))
                    {
                        var ingredientId = ingredientWithCustomerOverlay.Id;
                        
                        if (!siteIdsForApplying.TryGetValue((ingredientId, ingredientWithCustomerOverlay.LotId),
                                out var siteIdForApplying))
                        {
                            Ingredient? ingredient = null;
                            foreach (var innerSiteId in siteIds)
                            {
                                if (siteOverlaysBySite.TryGetValue(innerSiteId, out var overlaysByIngredients)
                                    && overlaysByIngredients.TryGetValue(ingredientId, out var overlayValues))
                                {
                                    var overlayAnalysisValues = overlayValues.Analysis;
                                    if (overlayAnalysisValues.Any())
                                    {
                                        // A copy is made only when an overlay with values exists,
                                        // so ingredients that site overlays leave untouched stay
                                        // original.
                                        ingredient ??= GetIngredient(ingredientId, ingredientWithCustomerOverlay.LotId);

                                        if (ApplyOverlay(ingredient, overlayAnalysisValues))
                                        {
                                            siteIdForApplying = innerSiteId;
                                        }
                                    }
                                }
                            }

                            siteIdsForApplying.Add((ingredientId, ingredientWithCustomerOverlay.LotId), siteIdForApplying);
                        }

                        if (ingredientWithCustomerOverlay.CompositionValue != null) 
                        {
                            ingredientWithCustomerOverlay.CompositionValue.IngredientAnalysisSiteId = siteIdForApplying;
                        }
                        // Puts back the group's own site id after any redirect made for the
                        // customer overlay.
                        ingredientWithCustomerOverlay.SiteId = originalSiteId;
                    }
                }
            }
        }

        // Runs after all groups, storing each new result under its customer/site key.
        if (multipleCustomerCalculation)
        {
            foreach (var grouping in result.GroupBy(x => new CustomerWithSiteKey(x.CustomerId, x.SiteId)))
            {
                var customerWithSiteKey = grouping.Key;
                
                var ingredientAnalysisValuesByIngredientId = ingredientAnalysisValuesByIngredientIdByCustomerAndSite.GetOrAdd(
                    customerWithSiteKey, _ => new ConcurrentDictionary<int, IngredientAnalysisValues>());
                
                // Existing entries are kept, so for an ingredient with several lots only the first
                // one stored stays cached; other lots are worked out again on later calls.
                foreach (var ingredientAnalysisValue in grouping.Where(x => !ingredientAnalysisValuesByIngredientId.ContainsKey(x.IngredientId)))
                {
                    ingredientAnalysisValuesByIngredientId[ingredientAnalysisValue.IngredientId] = ingredientAnalysisValue;
                }
            }
        }
        
        return result;
    }
    
    /// <summary>
    /// Makes a separate analysis collection with new values holding only NutrientId and
    /// PersistedValue, so overlay writes on the copy leave the cached original as it was.
    /// </summary>
    private static Ingredient CopyIngredient(Ingredient ingredient)
    {
        var newIngredient = new Ingredient
        {
            Id = ingredient.Id,
            CustomerId = ingredient.CustomerId,
            Analysis = new AnalysisValueCollection(),
            AnalysisBaseName = ingredient.AnalysisBaseName,
            DryMatterValue = ingredient.DryMatterValue,
            Evaporate = ingredient.Evaporate,
        };
        newIngredient.Analysis.AddRange(ingredient.Analysis.Select(x => new AnalysisValue
                                           {
                                               NutrientId = x.NutrientId,
                                               PersistedValue = x.PersistedValue
                                           }));
        return newIngredient;
    }

    /// <summary>
    /// Runs without the reuse dictionary and uses an empty overlay collection when none is given.
    /// The results are then post-processed with fixed expressions and with conversion from
    /// persisted values on.
    /// </summary>
    public async Task<List<IngredientAnalysisValues>> CalculateAnalysisWithPostProcess(List<CompositionValueWithCustomerSite> composition, 
                                                                                        FormulaCache formulaCache, 
                                                                                        bool calculateRatios = false, 
                                                                                        bool calculateAnalysisDisplayValues = false, 
                                                                                        double? analysisBaseValue = null, 
                                                                                        int? referenceNutrientId = null, 
                                                                                        double? referenceNutrientBase = null, 
                                                                                        double? density = null, 
                                                                                        EntityIngredientOverlaysCollection? entityIngredientOverlaysCollection = null)
    {
        var ingredients = CalculateAnalysis(composition, formulaCache, entityIngredientOverlaysCollection ?? new EntityIngredientOverlaysCollection());
        
        var analysisCalculatorData = await AnalysisCalculatorFactory.BuildAnalysisCalculatorData(_businessServices);
        CalculateAnalysisPostProcess(analysisCalculatorData, ingredients, true, calculateRatios, true, calculateAnalysisDisplayValues, analysisBaseValue, referenceNutrientId, referenceNutrientBase, density);
        return ingredients;
    }

    /// <summary>
    /// First writes the base, reference and density settings onto every entry. Then, per entry, any
    /// fixed nutrient expressions are computed before display or product values, so values that
    /// depend on them can use them. If both calculateFixedExpressions and calculateValues are
    /// false, only those settings are written.
    /// </summary>
    public void CalculateAnalysisPostProcess(AnalysisCalculatorData analysisCalculatorData, List<IngredientAnalysisValues> ingredientAnalysisValuesList, bool calculateFixedExpressions, bool calculateRatios,
                                             bool convertFromPersistedValues, bool calculateAnalysisDisplayValues, double? analysisBaseValue, int? referenceNutrientId, double? referenceNutrientBase, double? density,
                                             bool calculateValues = true, bool calculateAnalysisOnDryMatterValues = true)
    {
        var nutrientExpressionsCalculator = calculateFixedExpressions ? new NutrientExpressionsCalculator(analysisCalculatorData.NutrientsById) : null;
        foreach (var value in ingredientAnalysisValuesList)
        {
            value.AnalysisBaseValue = analysisBaseValue;
            value.ReferenceNutrientId = referenceNutrientId;
            value.ReferenceNutrientBase = referenceNutrientBase;
            value.Density = density;

            if (nutrientExpressionsCalculator != null || calculateValues)
            {
                var analysisCalculator = new AnalysisCalculator(value, analysisCalculatorData, value.PerBaseForAnalysisUnit);
                nutrientExpressionsCalculator?.CalculateFixedExpressions(analysisCalculator, calculateRatios);

                if (calculateValues)
                {
                    // Without conversion from persisted values, only display values are computed,
                    // and only when requested.
                    if (!convertFromPersistedValues)
                    {
                        if (calculateAnalysisDisplayValues)
                        {
                            analysisCalculator.CalculateDisplayValues();
                        }
                    }
                    else
                    {
                        if (calculateAnalysisDisplayValues)
                        {
                            analysisCalculator.CalculateAnalysisDisplayValues();
                        }
                        else
                        {
                            // With conversion and no display values requested, product values are
                            // computed, followed by dry-matter values unless turned off.
                            analysisCalculator.CalculateAnalysisOnProductValues();
                            if (calculateAnalysisOnDryMatterValues)
                            {
                                analysisCalculator.CalculateAnalysisOnDryMatterValues();
                            }
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Overwrites or adds the persisted value for each overlay nutrient. Returns true whenever the
    /// ingredient is not null and the overlay has values, whether or not any value actually
    /// changed.
    /// </summary>
    private bool ApplyOverlay(Ingredient ingredient, AnalysisValueCollection overlays)
    {
        var found = false;
        if (ingredient != null && overlays.Any())
        {
            double? dryMatterOfOverlay = null;
            foreach (var overlay in overlays)
            {
                if (ingredient.Analysis.TryGetByNutrientId(overlay.NutrientId, out var ingredientAnalysisValue))
                {
                    ingredientAnalysisValue.PersistedValue = overlay.PersistedValue;
                }
                else
                {
                    ingredient.Analysis.Add(new AnalysisValue
                    {
                        NutrientId = overlay.NutrientId,
                        PersistedValue = overlay.PersistedValue
                    });
                }
                
                // The -1 fallback keeps the comparison valid when no dry-matter nutrient is
                // configured; the HasValue check below still blocks any update in that case.
                if (overlay.NutrientId == (_dryMatterNutrientId ?? -1))
                {
                    dryMatterOfOverlay = overlay.PersistedValue;
                }
            }
            // For example, with dry-matter id 12 and overlay {12: 88.5, 30: 4.1}, both values are
            // stored and DryMatterValue becomes 88.5.
            if (_dryMatterNutrientId.HasValue && dryMatterOfOverlay != null)
            {
                ingredient.DryMatterValue = dryMatterOfOverlay;
            }
            found = true;
        }
        return found;
    }
}
