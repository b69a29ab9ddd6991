/*
 * Works out per-site availability of ingredient materials for a multiblend recipe, replays stored
 * alternative solver solutions, and picks a solver for a formula. DetermineMaterialAvailabilities
 * fills a dimension → site → material map. It starts from formula data, applies an optional
 * overlay, then falls back to stock and contract stock. Through SetGlobalAvailability it also
 * merges each result into the site -1 map and the global-dimension maps. GetAlternativeSolutions
 * works on a clone of _recipeMultiblend and loads solver solutions one index at a time until
 * loading fails, then puts the original instance back. GetSolver returns the solver together with
 * the options string that matches the kind it settled on.
 */
using System.Collections.Concurrent;
using Norrorel.Framework;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.Solver;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Optimization.Solvers;
using Bestmix.Reporting.Helpers;
using FormulaProjectMaterialConstraint = Bestmix.Domain.Blobs.FormulaProjectMaterialConstraint;
using FormulaProjectMaterialMarketConstraint = Bestmix.Domain.Blobs.FormulaProjectMaterialMarketConstraint;

namespace Bestmix.Business.Helpers.Multiblend
{
    public partial class MultiblendOptimizer
    {
        /// <summary>
        /// Results are written into the caller's maps and nothing is returned, so repeated calls
        /// for the same dimension add to the same inner dictionaries; notAvailableMaterials is only
        /// read, for its NoMarketPrice flag.
        /// </summary>
        private void DetermineMaterialAvailabilities<T>(
            int dimensionId,
            int? mappedDimensionId,
            Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, NotAvailableMaterial> notAvailableMaterials,
            Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial,
                StockData>? stockDataByMaterialTypedIdAndSiteIdAndDimensionId,
            Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial,
                StockData>? contractStockDataByMaterialTypedIdAndSiteIdAndDimensionId,
            Dictionary<int, Dictionary<int, Dictionary<NorrorelTypedId, BestmixMaterialAvailability>>>
                availabilityByMaterialTypedIdBySiteIdByDimensionId,
            Dictionary<int, Dictionary<NorrorelTypedId, BestmixMaterialAvailability>>?
                availabilityGlobalDimensionByMaterialTypedIdBySiteId,
            IEnumerable<T> materialConstraints,
            bool calculateGlobalSite = true,
            bool marketOnly = false,
            bool withOverrules = true) where T : BlobValue, IHasMaterialTypedId, IHasSite, IHasDimension
        {
            // Multi-dimension recipes always get a site -1 map when calculateGlobalSite is set,
            // and they are the only ones that fill the global-dimension maps.
            var isMultiDimension = _recipeMultiblend.IsMultiDimension;

            var formulaRelatedDataHelper =
                new FormulaDataProductionPropertiesHelper(_sharedState.GlobalFormulaRelatedData);

            // The per-dimension map is created on first use, so later calls for the same
            // dimensionId add into the existing site maps.
            var availabilityBySiteId = availabilityByMaterialTypedIdBySiteIdByDimensionId.GetOrAddValueForKey(
                dimensionId,
                () => new Dictionary<int, Dictionary<NorrorelTypedId, BestmixMaterialAvailability>>());

            // Only ingredient constraints are grouped, so other material types never get an
            // availability entry.
            var groupingsBySiteId = materialConstraints
                .Where(x => x.MaterialTypedId.IsIngredient())
                .GroupBy(x => x.SiteId)
                .ToList();

            // Here Any looks at every constraint, not only ingredients; a recipe with one
            // dimension gets a site -1 map only when some constraint already uses site -1.
            var globalSiteAvailability = calculateGlobalSite &&
                                         (isMultiDimension || materialConstraints.Any(x => x.SiteId == -1))
                ? availabilityBySiteId.GetOrAddValueForKey(-1,
                    () => new Dictionary<NorrorelTypedId, BestmixMaterialAvailability>())
                : null;

            // The entry under key -1 of the global-dimension structure collects availability
            // across all sites and dimensions, alongside the per-site entries added below.
            var globalDimensionAvailability =
                isMultiDimension && availabilityGlobalDimensionByMaterialTypedIdBySiteId != null
                    ? availabilityGlobalDimensionByMaterialTypedIdBySiteId.GetOrAddValueForKey(-1,
                        () => new Dictionary<NorrorelTypedId, BestmixMaterialAvailability>())
                    : null;

            foreach (var groupingSiteId in groupingsBySiteId)
            {
                var siteId = groupingSiteId.Key;

                var availabilityByMaterialTypedId = availabilityBySiteId.GetOrAddValueForKey(siteId,
                    () => new Dictionary<NorrorelTypedId, BestmixMaterialAvailability>());

                // This is non-null exactly when globalDimensionAvailability is non-null, because
                // both conditions are checked; the null-forgiving use further down relies on that.
                var availabilityByMaterialTypedIdForDimension =
                    globalDimensionAvailability != null && availabilityGlobalDimensionByMaterialTypedIdBySiteId != null
                        ? availabilityGlobalDimensionByMaterialTypedIdBySiteId.GetOrAddValueForKey(siteId,
                            () => new Dictionary<NorrorelTypedId, BestmixMaterialAvailability>())
                        : null;

                foreach (var materialConstraint in groupingSiteId)
                {
                    // The base availability comes from the shared formula data for the material's
                    // type name, id and site.
                    var isAvailable =
                        formulaRelatedDataHelper.IsAvailable(materialConstraint.MaterialTypeName, materialConstraint.Id,
                            materialConstraint.SiteId);

                    // An overlay matched on material, site and mappedDimensionId replaces the base
                    // value outright, whether it marks the material available or not.
                    if (withOverrules && _recipeMultiblend.MaterialAvailabilityOverlays.IsNotNullOrEmpty())
                    {
                        var materialAvailabilityOverlay = _recipeMultiblend.MaterialAvailabilityOverlays.GetByDomainKey(
                            new FormulaProjectMaterialAvailabilityOverlay(
                                materialConstraint.MaterialTypedId,
                                siteId,
                                mappedDimensionId).DomainKey);

                        if (materialAvailabilityOverlay != null)
                        {
                            isAvailable = materialAvailabilityOverlay.IsAvailable;
                        }
                    }

                    var materialConstraintAvailability = isAvailable
                        ? BestmixMaterialAvailability.Available
                        : BestmixMaterialAvailability.NotAvailable;

                    if (materialConstraint.MaterialTypedId.IsIngredient())
                    {
                        // The same key of material, mapped dimension and site is used for the
                        // not-available lookup and for both stock lookups.
                        var usedMaterial = new MultiblendOptimizerDimensionGlobalUsedMaterial(
                            materialConstraint.MaterialTypedId,
                            mappedDimensionId,
                            materialConstraint.SiteId);

                        var mappedNotAvailableMaterialByUsedMaterial =
                            notAvailableMaterials.GetValueForKey(usedMaterial);

                        // Stock can rescue a material that is unavailable or has no market price.
                        // For example, an unavailable material with stock data whose HasStock is
                        // true becomes Available. With no stock but a contract stock entry that
                        // has stock, it also becomes Available. With marketOnly set, both lookups
                        // are null and it stays NotAvailable.
                        if (materialConstraintAvailability == BestmixMaterialAvailability.NotAvailable ||
                            mappedNotAvailableMaterialByUsedMaterial?.NoMarketPrice is true)
                        {
                            var stockData = marketOnly
                                ? null
                                : stockDataByMaterialTypedIdAndSiteIdAndDimensionId?.GetValueForKey(usedMaterial);

                            if (stockData == null || stockData.HasStock == false)
                            {
                                materialConstraintAvailability = BestmixMaterialAvailability.NotAvailable;
                            }
                            else
                            {
                                materialConstraintAvailability = BestmixMaterialAvailability.Available;
                            }

                            // Contract stock is consulted only after regular stock failed, so
                            // regular stock takes precedence.
                            if (materialConstraintAvailability == BestmixMaterialAvailability.NotAvailable)
                            {
                                var contractStockData = marketOnly
                                    ? null
                                    : contractStockDataByMaterialTypedIdAndSiteIdAndDimensionId?.GetValueForKey(
                                        usedMaterial);

                                if (contractStockData == null || contractStockData.HasStock == false)
                                {
                                    materialConstraintAvailability = BestmixMaterialAvailability.NotAvailable;
                                }
                                else
                                {
                                    materialConstraintAvailability = BestmixMaterialAvailability.Available;
                                }
                            }
                        }
                        else
                        {
                            materialConstraintAvailability = BestmixMaterialAvailability.Available;
                        }
                    }

                    // TryAdd keeps the first value when a material appears twice for the same site
                    // in this dimension; later duplicates are ignored here but still feed the
                    // global merges below.
                    availabilityByMaterialTypedId.TryAdd(materialConstraint.MaterialTypedId,
                        materialConstraintAvailability);

                    // Every site's result, including site -1's own constraints, is merged into the
                    // site -1 map, so differing values across sites show up as PartiallyAvailable.
                    if (globalSiteAvailability != null)
                    {
                        SetGlobalAvailability(globalSiteAvailability, materialConstraint, materialConstraintAvailability);
                    }

                    // Each value goes into both the per-site map of the global-dimension structure
                    // and its -1 entry, so the merge spans dimensions per site and overall.
                    if (globalDimensionAvailability != null)
                    {
                        SetGlobalAvailability(availabilityByMaterialTypedIdForDimension!, materialConstraint,
                            materialConstraintAvailability);

                        SetGlobalAvailability(globalDimensionAvailability, materialConstraint,
                            materialConstraintAvailability);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the first value stored for a material, and turns it into PartiallyAvailable once a
        /// different value arrives. Available then NotAvailable gives PartiallyAvailable; Available
        /// then Available stays Available. PartiallyAvailable never changes again.
        /// </summary>
        private static void SetGlobalAvailability<T>(
            Dictionary<NorrorelTypedId, BestmixMaterialAvailability> availabilityByMaterialTypedId,
            T materialConstraint,
            BestmixMaterialAvailability availability) where T : BlobValue, IHasMaterialTypedId, IHasSite, IHasDimension
        {
            if (!availabilityByMaterialTypedId.TryGetValue(materialConstraint.MaterialTypedId,
                    out var materialConstraintAvailability))
            {
                availabilityByMaterialTypedId.Add(materialConstraint.MaterialTypedId,
                    availability);
            }
            else
            {
                if (materialConstraintAvailability != BestmixMaterialAvailability.PartiallyAvailable &&
                    materialConstraintAvailability != availability)
                {
                    availabilityByMaterialTypedId[materialConstraint.MaterialTypedId] =
                        BestmixMaterialAvailability.PartiallyAvailable;
                }
            }
        }

        /// <summary>
        /// Passing null makes the loop load solutions from index 0 upward until loading fails.
        /// </summary>
        public async Task<RecipeMultiblendAlternativeSolutionsResult> GetAlternativeSolutions()
        {
            return await GetAlternativeSolutions(null);
        }

        /// <summary>
        /// When loading the requested index fails the result list is empty, and FirstOrDefault then
        /// returns null.
        /// </summary>
        public async Task<RecipeMultiblendAlternativeSolutionResult> GetAlternativeSolution(int solutionNumber)
        {
            return (await GetAlternativeSolutions(solutionNumber)).RecipeMultiblendAlternativeSolutionResults
                .FirstOrDefault();
        }

        private async Task<RecipeMultiblendAlternativeSolutionsResult> GetAlternativeSolutions(int? solutionNumber)
        {
            var alternativeSolutionsResult = new RecipeMultiblendAlternativeSolutionsResult();

            // The original instance is kept so it can be put back at the end of the method.
            var originalRecipeMultiblend = _recipeMultiblend;

            // The loop works on a deep clone, so changes made while replaying solutions stay off
            // the instance callers hold.
            _recipeMultiblend = NorrorelCloner.Clone(_recipeMultiblend);

            // This is evaluated once, and it decides for every solution whether the result is
            // built from MaterialConstraints or from MaterialMarketConstraints.
            var applyConsumption = ApplyConsumption();

            var priceConverter = await UnitConverterFactory.BuildUnitPriceConverter(_businessServices);
            var unitConverter = await UnitConverterFactory.BuildUnitConverter(_businessServices);

            var costsHelper = new CostsHelper(_businessServices, priceConverter);

            var optimizer = new Optimizer(
                _businessServices, unitConverter, priceConverter, _sharedState.ExternalConstraintsById,
                _sharedState.NutrientsById, _optimizationType,
                useLocalLowerUpperLimits: _recipeMultiblend.UseLocalLowerUpperLimits);

            var dimensionHelper = new RecipeMultiblendDimensionHelper(_recipeMultiblend);

            // With solutionNumber 3 this gives 2; the loop checks 2 < 3, loads index 3, and stops
            // after one pass because 3 < 3 fails. With null it gives -1, and the first load is
            // index 0.
            var zeroBasedSolutionNumber = solutionNumber.GetValueOrDefault() - 1;

            // A non-zero return from LoadSolution ends the loop, so the result holds only
            // solutions that loaded.
            while ((!solutionNumber.HasValue || zeroBasedSolutionNumber < solutionNumber.Value) &&
                   _sharedState.SolverSolution.LoadSolution(++zeroBasedSolutionNumber) == 0)
            {
                // The action hands back the solution just loaded by LoadSolution, so each pass
                // reports on that stored alternative and does not force a restart.
                var optimizationResult = await RestartOrAlternativeSolution(
                    priceConverter, costsHelper,
                    dimensionHelper,
                    optimizer,
                    calculateSensitivity: false,
                    calculateLocalSensitivity: false,
                    updateRecipes: true,
                    forceRestart: false,
                    action: (_, _) => _sharedState.SolverSolution
                );

                // A missing MultiblendPrice is recorded as 0, and the index stored is the one that
                // was just loaded.
                var recipeResult = applyConsumption
                    ? RecipeMultiblendAlternativeSolutionResult
                        .CreateResult(zeroBasedSolutionNumber,
                            optimizationResult.MultiblendPrice ?? 0,
                            _sharedState.CurrentDimensionId,
                            _recipeMultiblend.MaterialConstraints)
                    : RecipeMultiblendAlternativeSolutionResult
                        .CreateResult(zeroBasedSolutionNumber,
                            optimizationResult.MultiblendPrice ?? 0,
                            _sharedState.CurrentDimensionId,
                            _recipeMultiblend.MaterialMarketConstraints);

                alternativeSolutionsResult.RecipeMultiblendAlternativeSolutionResults.Add(recipeResult);
            }

            // Putting the original back means the clone and everything changed on it is dropped.
            _recipeMultiblend = originalRecipeMultiblend;

            return alternativeSolutionsResult;
        }

        /// <summary>
        /// Returns the solver together with the options string that belongs to the kind it ends up
        /// using.
        /// </summary>
        private (ISolver, string?) GetSolver(FormulaData formula, SolverKind solverKind,
            RecipeMultiblendDimensionData dimensionData)
        {
            var options = _businessServices.ApplicationSettings.SingleblendLinearOptimizationSolverOptions;

            // A linear kind is swapped for the configured nonlinear kind when the formula and
            // dimension data need nonlinear solving. The options switch only in that case, so a
            // kind that was nonlinear from the start keeps the linear options read above.
            if (!SolverHelper.IsNonLinearSolver(solverKind) &&
                SolverHelper.IsNonLinear(_businessServices, formula, dimensionData))
            {
                solverKind = SolverHelper.GetNonLinearSolverKind(_businessServices.ApplicationSettings);
                options = _businessServices.ApplicationSettings.SingleblendNonLinearOptimizationSolverOptions;
            }

            var solver = SolverHelper.GetSolver(solverKind);

            return (solver, options);
        }
    }
}
