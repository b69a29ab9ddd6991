/*
 * Builds a report's per-material nutrient analysis from a set of formulas. GetMaterialAnalysis
 * collects the distinct ingredients and recipes the formulas use and merges the formulas' caches
 * into one. It computes all ingredient analyses in a single calculator call. Recipe materials go
 * to GetMaterialAnalysisRecipe, whose tasks are awaited together and write into result values
 * already added to the output. Customer and site collapse to one shared id, or -1 when the
 * formulas disagree, and that choice decides which overlays are merged and whether recipes are
 * recalculated.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.IngredientOverlays;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Business.Calculation;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.FunctionArguments.NutrientSelectionTables;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;
using System.Data;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Reports;

public partial class GetReportFormulaDataHelper : IGetReportEntityDataHelper
{
    public async Task<ReportMaterialAnalysis> GetMaterialAnalysis(IEnumerable<Bestmix.Domain.DomainObjects.Formulas.Formula> formulas, string analysisBaseName, int? nutrientSelectionTableForIngredientId, int? animalTypeId)
    {
        // An empty input returns an empty analysis, which also keeps the First() calls below from
        // throwing.
        if (!formulas.Any())
        {
            return new ReportMaterialAnalysis();
        }

        // A shared customer id is kept, otherwise -1; customers 5,5 give 5 and customers 5,7 give
        // -1. The site id on the next line follows the same rule.
        var customerId = formulas.All(x => x.CustomerId == formulas.First().CustomerId) ? formulas.First().CustomerId : -1;
        var siteId = formulas.All(x => x.SiteId == formulas.First().SiteId) ? formulas.First().SiteId : -1;

        // True when the formulas agree on both customer and site; customers 5,5 with sites 2,3
        // give false.
        var sameCustomerSameSite = formulas.First().CustomerId == customerId && formulas.First().SiteId == siteId;

        // Three sources feed this list: composition lines with a non-zero absolute amount; for
        // formulas without a concentrate recipe id, the lines of their concentrate sub-recipes;
        // and for formulas with one, a recipe typed id built from it. Ids of -1 are dropped and
        // Distinct removes repeats across formulas. The query is lazy, so it is evaluated again on
        // each of the two loops below.
        var materialTypedIds = formulas.SelectMany(x => x.Composition.Where(y => y.AmountAbsolute.HasValue && (y.AmountAbsolute.Value != 0))).Select(x => x.MaterialTypedId)
            .Concat(formulas.Where(x => !x.ConcentrateRecipeId.HasValue).SelectMany(x => x.IncludedSubRecipes.Where(y => y.IsConcentrate)).SelectMany(x => x.Composition.Where(y => y.AmountAbsolute.HasValue && (y.AmountAbsolute.Value != 0))).Select(x => x.MaterialTypedId))
            .Concat(formulas.Where(x => x.ConcentrateRecipeId.HasValue).Select(x => NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, x.ConcentrateRecipeId)))
            .Where(x => x.Id != -1)
            .Distinct();

        var materialAnalysis = new ReportMaterialAnalysis();
        var analysisHelper = await AnalysisHelperFactory.Create(_businessServices);
        var analysisCalculator = new CompositionAnalysisCalculator(_businessServices);
        var formulaHelper = new FormulaHelper(_businessServices);

        var composition = new List<CompositionValueWithCustomerSite>();

        // The animal type is inferred only when a selection table is given without an animal type
        // and every formula has the same animal type; otherwise it stays null.
        if (nutrientSelectionTableForIngredientId != null && animalTypeId == null)
        {
            if (formulas.Select(x => x.AnimalTypeId).Distinct().Count() == 1)
            {
                animalTypeId = formulas.First().AnimalTypeId;
            }
        }

        var nutrientSelectionTableFilterArg = new GetNutrientSelectionArg(nutrientSelectionTableForIngredientId, animalTypeId);
        // A null JSON result becomes an empty list, so later filtering never gets null.
        var filteredNutrientIds = (await _businessServices
            .ExecuteFunction(ApiFunction.NutrientSelectionTableGetNutrientSelection, new NutrientSelectionTable(),
                new FunctionArgument().WithJsonObject(nutrientSelectionTableFilterArg)))
            .Result.Json.FromJson<List<int>>() ?? new List<int>();

        // Each ingredient gets an entry with AmountOnBase 1 under the shared customer and site,
        // which may be -1. The calculator then returns one analysis per ingredient, matched back
        // by id below.
        foreach (var materialTypedId in materialTypedIds.Where(x => x.IsIngredient()))
        {
            var compositionValueWithCustomerSite = new CompositionValueWithCustomerSite
            {
                Id = materialTypedId.Id, MaterialTypeName = BestmixDomainType.Ingredient.Name,
                CustomerId = customerId, SiteId = siteId, CompositionValue = new Bestmix.Domain.Blobs.CompositionValue { AmountOnBase = 1 }
            };
            composition.Add(compositionValueWithCustomerSite);
        }

        var formulaCaches = new FormulaCache
        {
            CustomerOverlayByCustomerId = new Dictionary<int, Dictionary<int, IngredientCustomerOverlay>>(),
            IngredientsById = new Dictionary<int, Ingredient>(),
            SiteOverlayBySiteId = new Dictionary<int, Dictionary<int, IngredientSiteOverlay>>(),
            SiteIdForOverlayValuesByCustomerId = new Dictionary<int, int>()
        };

        // Merging is first-seen-wins: ingredients, customer overlays and site overlays from later
        // formulas fill only keys that are still missing.
        foreach (var formulaCache in formulas.Select(x => x.FormulaRelatedData.FormulaCache))
        {
            // Takes the first non-null site hierarchy helper found.
            formulaCaches.SiteHierarchyHelper ??= formulaCache.SiteHierarchyHelper;

            formulaCaches.IngredientsById.AddRange(formulaCache.IngredientsById.Where(x => !formulaCaches.IngredientsById.Keys.Contains(x.Key)));
            // Customer overlays are merged only when all formulas share one customer.
            if (customerId != -1)
            {
                foreach (var customerIdOverlays in formulaCache.CustomerOverlayByCustomerId)
                {
                    var customerOverlay = formulaCaches.CustomerOverlayByCustomerId.GetValueForKey(customerIdOverlays.Key);
                    if (customerOverlay == null)
                    {
                        // This stores the formula cache's own inner dictionary, so later TryAdd
                        // calls extend that same dictionary object.
                        formulaCaches.CustomerOverlayByCustomerId.Add(customerIdOverlays.Key, customerIdOverlays.Value);
                    }
                    else
                    {
                        customerIdOverlays.Value.ForEach(x => customerOverlay.TryAdd(x.Key, x.Value));
                    }
                }

                formulaCaches.SiteIdForOverlayValuesByCustomerId.AddRange(formulaCache.SiteIdForOverlayValuesByCustomerId.Where(x => !formulaCaches.SiteIdForOverlayValuesByCustomerId.Keys.Contains(x.Key)));
            }

            // Site overlays are merged for a shared site, or for a shared customer that has a site
            // mapped for overlay values.
            if (siteId != -1 || (customerId != -1 && formulaCaches.SiteIdForOverlayValuesByCustomerId.Any()))
            {
                foreach (var siteOverlays in formulaCache.SiteOverlayBySiteId)
                {
                    var siteOverlay = formulaCaches.SiteOverlayBySiteId.GetValueForKey(siteOverlays.Key);
                    if (siteOverlay == null)
                    {
                        formulaCaches.SiteOverlayBySiteId.Add(siteOverlays.Key, siteOverlays.Value);
                    }
                    else
                    {
                        siteOverlays.Value.ForEach(x => siteOverlay.TryAdd(x.Key, x.Value));
                    }
                }
            }
        }

        // One batch call covers every ingredient collected above, using the merged cache.
        var formulaIngredientsAnalysis = await analysisCalculator.GetIngredientAnalysis(composition, formulaCaches, null, true, true, true, 1d, null, null, null, new EntityIngredientOverlaysCollection(), true, false, true, true, true);

        var tasks = new List<Task>();
        // Every material gets a value in the output in list order. Recipe values receive their
        // Analysis only when their task finishes, which is why the tasks are awaited before
        // returning.
        foreach (var materialTypedId in materialTypedIds)
        {
            var materialAnalysisValue = new ReportMaterialAnalysisValue
            {
                Id = materialTypedId.Id,
                MaterialTypeName = materialTypedId.DomainTypeName
            };

            if (materialTypedId.DomainTypeName == BestmixDomainType.Ingredient.Name)
            {
                // The lookup uses the same customer and site ids as the request entries; when
                // nothing matches, analysis is null.
                var analysis = formulaIngredientsAnalysis.FirstOrDefault(x =>
                        x.IngredientId == materialTypedId.Id && x.CustomerId == customerId && x.SiteId == siteId)
                    ?.Analysis;
                analysisHelper.FillMissingNutrients(analysis);
                materialAnalysisValue.Analysis = GetReportIngredientAnalysis(filteredNutrientIds, analysisBaseName, analysis);
            }
            else
            {
                tasks.Add(GetMaterialAnalysisRecipe(formulas, analysisBaseName, sameCustomerSameSite, analysisHelper, formulaHelper, filteredNutrientIds, formulaCaches, materialTypedId, materialAnalysisValue));
            }

            materialAnalysis.Add(materialAnalysisValue);
        }

        await Task.WhenAll(tasks);

        // Overlay descriptions are set only when all formulas share one customer.
        if (customerId != -1)
        {
            var ingredientOverlaysHelper = new OverlaysHelper(_businessServices);
            await ingredientOverlaysHelper.SetIngredientOverlayDescriptionsForCustomer(customerId, materialAnalysis);
        }


        return materialAnalysis;
    }

    /// <summary>
    /// Uses the first formula that holds the recipe as a sub-formula or as its concentrate recipe.
    /// If GetSubFormula finds nothing, it takes that formula's first concentrate sub-recipe. It
    /// writes the filtered analysis into the value passed in.
    /// </summary>
    private async Task GetMaterialAnalysisRecipe(IEnumerable<Bestmix.Domain.DomainObjects.Formulas.Formula> formulas,
        string analysisBaseName, bool sameCustomerSameSite, AnalysisHelper analysisHelper, FormulaHelper formulaHelper,
        List<int> filteredNutrientIds, FormulaCache formulaCaches, NorrorelTypedId materialTypedId, ReportMaterialAnalysisValue materialAnalysisValue)
    {
        var formulaContainingTheSubrecipe = formulas.First(x => x.GetSubFormula(materialTypedId) != null || x.ConcentrateRecipeId == materialTypedId.Id);
        var subRecipe = formulaContainingTheSubrecipe.GetSubFormula(materialTypedId) ??
                        formulaContainingTheSubrecipe.IncludedSubRecipes.Where(x => x.IsConcentrate).First();

        analysisHelper.FillMissingNutrients(subRecipe.Analysis);

        // When the formulas differ in customer or site, the sub-recipe is recalculated against the
        // merged cache. Its own ingredients cache is cleared first, the helper is created before
        // the calculation, and Restore is called after it.
        if (!sameCustomerSameSite)
        {
            subRecipe.IngredientsCache = null;

            var includedFormulaHelper = new IncludedFormulaHelper(formulaContainingTheSubrecipe, subRecipe);

            await formulaHelper.CalculateAnalysis(subRecipe, formulaCaches, FormulaHelper.CalculateAnalysisMode.Needed);

            includedFormulaHelper.Restore();
        }

        // The analysis is reduced to the selected nutrients and the requested analysis base.
        materialAnalysisValue.Analysis = GetReportIngredientAnalysis(filteredNutrientIds, analysisBaseName, subRecipe.Analysis);
    }

}
