/*
 * Computes the summary figures for a multiblend project's info-on-top bar and turns them into
 * display entries. The figures are forecast totals, total and average multiblend, singleblend and
 * production prices, their site/dimension-filtered variants, and price changes against earlier
 * values. CalculateInfoOnTopResults walks each relevant dimension, letting CalculateValues and
 * then CalculateValuesForCompareWithProduction add that dimension's rows into one shared
 * InfoOnTopResultsExt accumulator. Averages and differences are derived only after all dimensions
 * are summed. The earlier total and average prices arrive in MultiblendCalculateInfoOnTopData and
 * leave, possibly updated, in the returned result. BuildInfoOnTopTypedValues then maps such a
 * result onto an ordered ExtraInformationTypedValue list, gated by features and settings.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.ExtraInformationValues;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Multiblend
{
    public sealed class MultiblendExtraInfoOnTopHelper
    {
        /// <summary>
        /// The multiblend project whose dimension selections, flags and descriptions drive every
        /// calculation and display entry; assigned once in the constructor and never replaced.
        /// </summary>
        private readonly RecipeMultiblend _entity;
        /// <summary>
        /// Supplies the context (permissions, working data set, application settings) and the list
        /// object cache used when the add-blend phase is dirty.
        /// </summary>
        private readonly ISharedBusinessServices _businessServices;

        /// <summary>
        /// Re-reads the permission set through the context on every access; the helper keeps no
        /// permission state of its own.
        /// </summary>
        private IPermissionSet Permissions => _businessServices.Context.Permissions;

        /// <summary>
        /// Stores both references without checks; a null argument only surfaces when a calculation
        /// or builder first dereferences it.
        /// </summary>
        public MultiblendExtraInfoOnTopHelper(RecipeMultiblend entity, ISharedBusinessServices businessServices)
        {
            _entity = entity;
            _businessServices = businessServices;
        }

        /// <summary>
        /// Collects the dimension ids to process, derives the optimization status and whether a
        /// solution exists, then lets each dimension with a forecast list add its totals into one
        /// accumulator. Once every dimension is summed, it derives averages, price differences and
        /// production comparisons, but only when a solution is available. The returned result
        /// carries the top values plus the four last-price values, which DetermineValueDifference
        /// may have updated, so the next call can compare against them.
        /// </summary>
        public async Task<RecipeMultiblendCalculateInfoOnTopResult> CalculateInfoOnTopResults(RecipeMultiblendSharedState sharedState, MultiblendCalculateInfoOnTopData calculateData, int currentDimensionId, int currentSiteId)
        {
            // Multi-dimension projects sum over every selected dimension; otherwise only the
            // shared state's current dimension counts, not the currentDimensionId argument, which
            // later acts purely as a filter.
            List<int> dimensionIds = [];

            if (_entity.IsMultiDimension)
            {
                dimensionIds.AddRange(_entity.DimensionSelections.Select(x => x.EntityId));
            }
            else
            {
                dimensionIds.Add(sharedState.CurrentDimensionId);
            }

            // Maps each processed dimension to the dimension whose project formulas apply, so
            // forecasts of one dimension are matched against the formulas of its mapped dimension.
            RecipeMultiblendDimensionHelper dimensionHelper = new RecipeMultiblendDimensionHelper(_entity);
            // Provides the currency, price weight unit and consumption weight unit that are
            // attached to the results at the end.
            WorkingDataSet workingDataSet = new WorkingDataSet(_businessServices.Context);

            // Local copies are needed because DetermineValueDifference takes them by ref and may
            // overwrite them; the possibly updated copies are what the result hands back.
            double? lastTotalPrice = calculateData.LastTotalPrice;
            double? lastTotalPriceSingleblend = calculateData.LastTotalPriceSingleblend;
            double? lastAveragePrice = calculateData.LastAveragePrice;
            double? lastAveragePriceSingleblend = calculateData.LastAveragePriceSingleblend;
            bool compareWithProduction = calculateData.CompareWithProduction;

            InfoOnTopResultsExt results = new InfoOnTopResultsExt();
            // Must run before the loop, since solutionAvailable decides whether prices are summed
            // at all and whether the production comparison is attempted.
            results.InfoOnTopResults.OptimizationStatus = DetermineOptimizationStatus(sharedState, out bool solutionAvailable);

            // Forecast values failing MultiblendForecastHelper.ValidateMinimumForecast against
            // this minimum are left out of every total, both here and in the production
            // comparison.
            double minimumForecast = MultiblendForecastHelper.GetMinimumForecast(_entity, false);

            HashSet<int> siteIds = sharedState.Dimensions.GetSiteIds(_entity, sharedState.CurrentDimensionId, false, solutionAvailable);
            // True when no site is selected (-1) or the selected site occurs in the shared state's
            // site ids; when false, every filtered total comes out null instead of a number.
            bool processTopInfo = currentSiteId == -1 || siteIds.Contains(currentSiteId);

            foreach (int dimensionId in dimensionIds)
            {
                // Dimension data is awaited one dimension at a time, so the accumulator is only
                // ever touched by one CalculateValues call at a time.
                RecipeMultiblendDimensionData dimensionData = await sharedState.Dimensions.GetDimensionData(dimensionId);
                // A dimension without a forecast list adds nothing, not even zeros, and never sets
                // the forecast list description.
                if (dimensionData.ForecastList == null) continue;

                int? mappedDimensionId = dimensionHelper.GetMappedDimensionId(dimensionId);
                // Materialized because both calculation methods enumerate the project formulas
                // again.
                List<FormulaProjectFormula> projectFormulas = dimensionHelper.GetProjectFormulas(mappedDimensionId).ToList();

                // Has to run before the production comparison, which reads the CurrentTotalPrice
                // that this call leaves for the same dimension.
                CalculateValues(sharedState, results, currentSiteId, currentDimensionId, dimensionId, dimensionData, projectFormulas, minimumForecast, solutionAvailable, processTopInfo);

                // The production comparison needs the UseProducts feature, the caller's compare
                // flag and a solution; otherwise the production totals stay null.
                if (Permissions.HasFeature(BestmixFeature.UseProducts, false) && compareWithProduction && solutionAvailable)
                {
                    CalculateValuesForCompareWithProduction(sharedState, results, currentSiteId, currentDimensionId, dimensionId, mappedDimensionId, dimensionData, projectFormulas, minimumForecast, processTopInfo);
                }
            }

            // Without a solution, the averages, differences and price unit stay unset and the
            // last-price values pass through unchanged.
            if (solutionAvailable)
            {
                // Averages use visual prices over visual forecasts. For example, dimensions with
                // visual forecasts 100 and 300 and visual price totals 250 and 650 give 900 / 400
                // = 2.25. A null or zero forecast yields null rather than a division.
                results.InfoOnTopResults.AveragePrice = results.InfoOnTopResults.TotalVisualForecast > 0 ? results.TotalVisualPrice / results.InfoOnTopResults.TotalVisualForecast : null;
                results.InfoOnTopResults.AveragePriceFilter = results.InfoOnTopResults.TotalVisualForecastFilter > 0 ? results.TotalVisualPriceFilter / results.InfoOnTopResults.TotalVisualForecastFilter : null;
                // With TotalPrice 1200 and lastTotalPrice 1000 the difference shows 200.
                // lastTotalPrice becomes 1200 only when it was empty or UpdateOptimizeResults is
                // set, so the baseline can stay fixed across several calls.
                results.InfoOnTopResults.TotalPriceDifference = DetermineValueDifference(results.InfoOnTopResults.TotalPrice, ref lastTotalPrice, calculateData.UpdateOptimizeResults, calculateData.NumberOfDecimals);
                results.InfoOnTopResults.AveragePriceDifference = DetermineValueDifference(results.InfoOnTopResults.AveragePrice, ref lastAveragePrice, calculateData.UpdateOptimizeResults, calculateData.NumberOfDecimals);

                if (_entity.ExecuteSingleBlendOptimization)
                {
                    // Singleblend averages are divided by the same visual forecast totals as the
                    // multiblend averages, so both are per unit of the same forecast.
                    results.InfoOnTopResults.AveragePriceSingleblend = results.InfoOnTopResults.TotalVisualForecast > 0 ? results.TotalVisualPriceSingleblend / results.InfoOnTopResults.TotalVisualForecast : null;
                    results.InfoOnTopResults.AveragePriceSingleblendFilter = results.InfoOnTopResults.TotalVisualForecastFilter > 0 ? results.TotalVisualPriceSingleblendFilter / results.InfoOnTopResults.TotalVisualForecastFilter : null;
                    results.InfoOnTopResults.TotalPriceSingleblendDifference = DetermineValueDifference(results.InfoOnTopResults.TotalPriceSingleblend, ref lastTotalPriceSingleblend, calculateData.UpdateOptimizeResults, calculateData.NumberOfDecimals);
                    results.InfoOnTopResults.AveragePriceSingleblendDifference = DetermineValueDifference(results.InfoOnTopResults.AveragePriceSingleblend, ref lastAveragePriceSingleblend, calculateData.UpdateOptimizeResults, calculateData.NumberOfDecimals);
                }
                else
                {
                    // Without singleblend optimization, the singleblend baselines are cleared, so
                    // a later run that enables it starts with no difference and takes its first
                    // totals as the new baseline.
                    lastTotalPriceSingleblend = null;
                    lastAveragePriceSingleblend = null;
                }

                // The compare flag is checked again here, while the product totals it gates were
                // only filled when the feature, the flag and a solution all held in the loop.
                if (Permissions.HasFeature(BestmixFeature.UseProducts, false) && compareWithProduction)
                {
                    // Production averages test != 0, not > 0; a null production forecast still
                    // yields null, because lifted division of null gives null.
                    results.InfoOnTopResults.AveragePriceProduction = results.TotalVisualForecastProduction != 0 ? results.TotalVisualPriceProduction / results.TotalVisualForecastProduction : null;
                    // Nullable subtraction, so the production difference is null whenever either
                    // average is null.
                    results.InfoOnTopResults.AveragePriceDiffProduction = results.InfoOnTopResults.AveragePrice - results.InfoOnTopResults.AveragePriceProduction;
                    results.InfoOnTopResults.AveragePriceProductionFilter = results.TotalVisualForecastProductionFilter != 0 ? results.TotalVisualPriceProductionFilter / results.TotalVisualForecastProductionFilter : null;
                    results.InfoOnTopResults.AveragePriceDiffProductionFilter = results.InfoOnTopResults.AveragePriceFilter - results.InfoOnTopResults.AveragePriceProductionFilter;
                }

                results.InfoOnTopResults.PriceUnitId = workingDataSet.CurrencyId;
                // Builds a label of the form "<currency> / <price weight unit>" from the working
                // data set's descriptions.
                results.InfoOnTopResults.AveragePriceUnitDesc = $"{workingDataSet?.Currency?.DescriptionOrNoDescription} / {workingDataSet?.PriceWeightUnit?.DescriptionOrNoDescription}";
            }

            // Set even without a solution, so forecast totals always carry their consumption unit.
            results.InfoOnTopResults.TotalForecastUnitId = workingDataSet.ConsumptionWeightUnitId;
            // Hands back the top values together with the baselines, which the caller needs to
            // supply again for the next comparison.
            return new RecipeMultiblendCalculateInfoOnTopResult(results.InfoOnTopResults, lastTotalPrice, lastTotalPriceSingleblend, lastAveragePrice, lastAveragePriceSingleblend);
        }

        /// <summary>
        /// Builds the optimize rows of one dimension by joining used project formulas with
        /// forecasts above the minimum and then with formula data. It adds the unfiltered sums to
        /// the running totals and the site/dimension-filtered sums to the filter totals.
        /// showPriceInfo receives solutionAvailable and showFilterInfo receives processTopInfo from
        /// the caller.
        /// </summary>
        private void CalculateValues(RecipeMultiblendSharedState sharedState, InfoOnTopResultsExt results, int currentSiteId, int currentDimensionId, int dimensionId, RecipeMultiblendDimensionData dimensionData, List<FormulaProjectFormula> projectFormulas, double minimumForecast, bool showPriceInfo, bool showFilterInfo)
        {
            List<OptimizeResults> dimensionResult = [];

            // Only formulas marked Use take part; the HashSet drops entries that its element
            // type's equality treats as equal before joining.
            var projectFormulaLookup = projectFormulas.Where(x => x.Use).ToHashSet();
            // The null fallback leaves an empty sequence; the caller has already skipped
            // dimensions without a forecast list, so normally the real list is used.
            var forecastLookup = (dimensionData.ForecastList ?? new ForecastList()).ForecastValues.Where(x => MultiblendForecastHelper.ValidateMinimumForecast(x.Value.GetValueOrDefault(), minimumForecast));

            // While the add-blend optimize phase is clean, rows get site and prices from the
            // dimension's main formulas. Once it is dirty, they get only the site from cached list
            // recipes and all prices stay zero.
            if (!sharedState.ChangeManagement.ProjectPhase.IsDirty(FormulaProjectPhase.OptimizeAddBlend))
            {
                // Blocks on the task result because this method is synchronous.
                List<FormulaData> mainFormulas = sharedState.Dimensions.GetMainFormulas(_entity, dimensionId).Result;

                // Both joins are inner joins. A project formula with no qualifying forecast, or no
                // main formula whose RecipeId equals its Id, yields no row, and several matches
                // yield several rows.
                dimensionResult.AddRange(projectFormulaLookup.Join(forecastLookup,
                        x => x.FormulaTypedId,
                        y => y.FormulaTypedId,
                        (x, y) => new { FormulaProjectFormula = x, ForecastValue = y })
                            .Join(mainFormulas,
                                r => r.FormulaProjectFormula.Id,
                                z => z.RecipeId,
                                (r, z) => new OptimizeResults(r.ForecastValue, z.SiteId, dimensionId, z)));
            }
            else
            {
                IEnumerable<ListRecipe> listRecipes = _businessServices.ListObjectCache.Get<ListRecipe>();

                // Rows built here pass no FormulaData, so every price in them is zero and price
                // totals for this dimension add nothing.
                dimensionResult.AddRange(projectFormulaLookup.Join(forecastLookup,
                     x => x.FormulaTypedId,
                     y => y.FormulaTypedId,
                     (x, y) => new { FormulaProjectFormula = x, ForecastValue = y })
                         .Join(listRecipes,
                             r => r.FormulaProjectFormula.FormulaTypedId,
                             z => z.GetTypedId(),
                             (r, z) => new OptimizeResults(r.ForecastValue, z.SiteId, dimensionId)));
            }

            // The view reuses the same rows; only the filtered totals read it, while the plain
            // totals always sum every row of the dimension.
            IEnumerable<OptimizeResults> view = dimensionResult;
            if (currentSiteId != -1)
            {
                view = view.Where(x => x.SiteId == currentSiteId);
            }

            // Every row carries this call's dimensionId, so the dimension filter keeps either all
            // rows or none. With current dimension 7, processing dimension 9 adds 0 to the
            // filtered totals.
            if (currentDimensionId != -1)
            {
                view = view.Where(x => x.DimensionId == currentDimensionId);
            }

            // Materialized once because the view is summed up to six times below.
            view = view.ToList();

            // Write to top bar
            if (dimensionId == currentDimensionId)
            {
                // Only the current dimension's forecast list name is written; when
                // currentDimensionId is -1, no dimension matches and the name stays unset.
                results.InfoOnTopResults.ForecastList = dimensionData.ForecastList.DescriptionOrNoDescription;
            }

            // Sum over doubles gives 0 for a dimension without rows, so the running total never
            // becomes null once a dimension has been processed.
            results.CurrentTotalVisualForecast = dimensionResult.Sum(x => x.VisualForecastValue);
            results.InfoOnTopResults.TotalVisualForecast = (results.InfoOnTopResults.TotalVisualForecast ?? 0) + results.CurrentTotalVisualForecast;
            // A false showFilterInfo makes this null. Because the flag is the same on every call,
            // the next dimension starts again from 0 and ends null as well.
            results.InfoOnTopResults.TotalVisualForecastFilter = ApplyFilterInfo(showFilterInfo, (results.InfoOnTopResults.TotalVisualForecastFilter ?? 0) + view.Sum(x => x.VisualForecastValue));

            if (showPriceInfo)
            {
                // Price totals use raw forecast values, while the visual totals below use visual
                // values and visual prices; the two pairs are never mixed.
                results.CurrentTotalPrice = dimensionResult.Sum(x => x.ForecastValue * x.MultiblendPrice);
                results.InfoOnTopResults.TotalPrice = (results.InfoOnTopResults.TotalPrice ?? 0) + results.CurrentTotalPrice;
                results.InfoOnTopResults.TotalPriceFilter = ApplyFilterInfo(showFilterInfo, (results.InfoOnTopResults.TotalPriceFilter ?? 0) + view.Sum(x => x.ForecastValue * x.MultiblendPrice));

                // Visual price totals feed the averages computed after all dimensions are summed,
                // which is why they are kept alongside the displayed totals.
                double currentVisualTotalPrice = dimensionResult.Sum(x => x.VisualForecastValue * x.VisualMultiblendPrice);
                results.TotalVisualPrice = (results.TotalVisualPrice ?? 0) + currentVisualTotalPrice;
                results.TotalVisualPriceFilter = ApplyFilterInfo(showFilterInfo, (results.TotalVisualPriceFilter ?? 0) + view.Sum(x => x.VisualForecastValue * x.VisualMultiblendPrice));

                // Per-dimension average. For example, a visual price total of 650 over a visual
                // forecast of 300 gives about 2.17; a zero forecast gives null.
                results.CurrentAveragePrice = results.CurrentTotalVisualForecast > 0 ? currentVisualTotalPrice / results.CurrentTotalVisualForecast : null;

                // Singleblend totals are only accumulated when the project runs singleblend
                // optimization; otherwise they stay null.
                if (_entity.ExecuteSingleBlendOptimization)
                {
                    results.CurrentTotalPriceSingleblend = dimensionResult.Sum(x => x.ForecastValue * x.SingleblendPrice);
                    results.InfoOnTopResults.TotalPriceSingleblend = (results.InfoOnTopResults.TotalPriceSingleblend ?? 0) + results.CurrentTotalPriceSingleblend;
                    results.InfoOnTopResults.TotalPriceSingleblendFilter = ApplyFilterInfo(showFilterInfo, (results.InfoOnTopResults.TotalPriceSingleblendFilter ?? 0) + view.Sum(x => x.ForecastValue * x.SingleblendPrice));

                    double currentVisualTotalPriceSingleblend = dimensionResult.Sum(x => x.VisualForecastValue * x.VisualSingleblendPrice);
                    results.TotalVisualPriceSingleblend = (results.TotalVisualPriceSingleblend ?? 0) + currentVisualTotalPriceSingleblend;
                    results.TotalVisualPriceSingleblendFilter = ApplyFilterInfo(showFilterInfo, (results.TotalVisualPriceSingleblendFilter ?? 0) + view.Sum(x => x.VisualForecastValue * x.VisualSingleblendPrice));

                    results.CurrentAveragePriceSingleblend = results.CurrentTotalVisualForecast > 0 ? currentVisualTotalPriceSingleblend / results.CurrentTotalVisualForecast : null;
                }
            }
        }

        /// <summary>
        /// Sums what production would cost for this dimension's used, qualifying recipes by way of
        /// their linked active products. It adds those totals and the optimized-minus-production
        /// difference to the accumulator. Filtered production totals are updated only for the
        /// current dimension, or for every dimension when none is selected.
        /// </summary>
        private void CalculateValuesForCompareWithProduction(RecipeMultiblendSharedState sharedState, InfoOnTopResultsExt results, int currentSiteId, int currentDimensionId, int dimensionId, int? mappedDimensionId, RecipeMultiblendDimensionData dimensionData, List<FormulaProjectFormula> projectFormulas, double minimumForecast, bool showFilterInfo)
        {
            // The set stops one product from being counted twice, as far as FormulaData equality
            // detects duplicates.
            HashSet<FormulaData> linkedActiveProducts = [];

            // Unlike CalculateValues, which matches on FormulaTypedId, this selects by the mapped
            // dimension and finds forecasts by the recipe domain type name and recipe Id.
            projectFormulas.Where(recipe => recipe.Use && recipe.DimensionId == mappedDimensionId)
                        .ForEach(recipe =>
                        {
                            ForecastValue fc = dimensionData.ForecastList.ForecastValues.Find(BestmixDomainType.Recipe.Name, recipe.Id);

                            if (fc != null && MultiblendForecastHelper.ValidateMinimumForecast(fc.Value.GetValueOrDefault(), minimumForecast))
                            {
                                // Recipes without a linked active product add nothing to
                                // production totals, so compared totals may cover fewer recipes
                                // than the optimized ones.
                                if (sharedState.Dimensions.TryGetLinkedActiveProductWithoutSyncData(recipe.Id, dimensionId, out FormulaData formulaData))
                                {
                                    linkedActiveProducts.Add(formulaData);
                                }
                            }
                        });

            (double? currentTotalPriceProduction, double? currentTotalVisualPriceProduction, double? currentTotalForecastProduction, double? currentTotalVisualForecastProduction) = CalculateTotalPriceAndForecastProduction(linkedActiveProducts, dimensionData);

            results.CurrentTotalPriceProduction = currentTotalPriceProduction;
            // A dimension with no counted product adds 0 here while its
            // CurrentTotalPriceProduction stays null.
            results.InfoOnTopResults.TotalPriceProduction = (results.InfoOnTopResults.TotalPriceProduction ?? 0) + (results.CurrentTotalPriceProduction ?? 0);
            // Uses the CurrentTotalPrice that CalculateValues just set for this dimension. For
            // example, an optimized 500 and a production 450 add 50 to the running difference.
            results.InfoOnTopResults.TotalPriceDiffProduction = (results.InfoOnTopResults.TotalPriceDiffProduction ?? 0) + (results.CurrentTotalPrice ?? 0) - (results.CurrentTotalPriceProduction ?? 0);
            results.TotalVisualPriceProduction = (results.TotalVisualPriceProduction ?? 0) + (currentTotalVisualPriceProduction ?? 0);
            results.TotalVisualForecastProduction = (results.TotalVisualForecastProduction ?? 0) + (currentTotalVisualForecastProduction ?? 0);

            // Filtered production totals only grow for the selected dimension, or for every
            // dimension when currentDimensionId is -1.
            if (dimensionId == currentDimensionId || currentDimensionId == -1)
            {
                // Narrows the products to the selected site; the dimension condition above has
                // already limited this block to the right dimension.
                IEnumerable<FormulaData> view = linkedActiveProducts;

                if (currentSiteId != -1)
                {
                    view = view.Where(x => x.SiteId == currentSiteId);
                }

                (double? viewTotalPriceProduction, double? viewTotalVisualPriceProduction, double? viewTotalForecastProduction, double? viewTotalVisualForecastProduction) = CalculateTotalPriceAndForecastProduction(view, dimensionData);

                // Per-dimension production average from visual totals; it stays null when no
                // product was counted or the visual forecast is zero.
                results.CurrentAveragePriceProduction = currentTotalVisualForecastProduction != 0 && currentTotalVisualPriceProduction != null ? currentTotalVisualPriceProduction / currentTotalVisualForecastProduction : null;

                // Filtered production totals add the view totals of this dimension, and
                // ApplyFilterInfo turns them into null when the selected site is not among the
                // project's sites.
                results.InfoOnTopResults.TotalPriceProductionFilter = ApplyFilterInfo(showFilterInfo, (results.InfoOnTopResults.TotalPriceProductionFilter ?? 0) + viewTotalPriceProduction);
                results.TotalVisualPriceProductionFilter = ApplyFilterInfo(showFilterInfo, (results.TotalVisualPriceProductionFilter ?? 0) + viewTotalVisualPriceProduction);
                results.TotalVisualForecastProductionFilter = ApplyFilterInfo(showFilterInfo, (results.TotalVisualForecastProductionFilter ?? 0) + viewTotalVisualForecastProduction);

                // Both filtered totals already run over all dimensions, so their difference is
                // taken, not added to the previous difference.
                results.InfoOnTopResults.TotalPriceDiffProductionFilter = ApplyFilterInfo(showFilterInfo,
                    results.InfoOnTopResults.TotalPriceFilter -
                    results.InfoOnTopResults.TotalPriceProductionFilter);
            }
        }

        /// <summary>
        /// Returns the price, visual price, forecast and visual forecast totals of the given
        /// products, in that order. Each product's forecast is found by recipe Id in the
        /// dimension's forecast list.
        /// </summary>
        private (double?, double?, double?, double?) CalculateTotalPriceAndForecastProduction(IEnumerable<FormulaData> linkedActiveProducts, RecipeMultiblendDimensionData dimensionData)
        {
            // Totals start as null and only become numbers once a product is counted, so a set
            // with nothing counted yields four nulls instead of zeros.
            double? totalPriceProduction = null;
            double? totalVisualPriceProduction = null;
            double? totalForecastProduction = null;
            double? totalVisualForecastProduction = null;

            foreach (var product in linkedActiveProducts)
            {
                ForecastValue fc = dimensionData.ForecastList.ForecastValues.Find(BestmixDomainType.Recipe.Name, product.RecipeId);
                // A product counts only when its forecast exists and has both a raw and a visual
                // value.
                if (fc != null && fc.Value.HasValue && fc.VisualValue.HasValue)
                {
                    // A missing product price adds 0 while the forecast is still counted. For
                    // example, forecasts 10 and 5 with prices 2 and none give a price of 20 over a
                    // forecast of 15.
                    totalPriceProduction = (totalPriceProduction ?? 0) + ((fc.Value.Value * product.MultiblendPrice) ?? 0);
                    totalVisualPriceProduction = (totalVisualPriceProduction ?? 0) + ((fc.VisualValue.Value * product.VisualMultiblendPrice) ?? 0);
                    totalForecastProduction = (totalForecastProduction ?? 0) + fc.Value.Value;
                    totalVisualForecastProduction = (totalVisualForecastProduction ?? 0) + fc.VisualValue.Value;
                }
            }

            return (totalPriceProduction, totalVisualPriceProduction, totalForecastProduction, totalVisualForecastProduction);
        }

        /// <summary>
        /// Maps the shared project status and the solver status to a translated label and reports
        /// through solutionAvailable whether result figures may be shown.
        /// </summary>
        private static string DetermineOptimizationStatus(RecipeMultiblendSharedState sharedState, out bool solutionAvailable)
        {
            // Stays false for an infeasible project and for a loaded status without loaded
            // results.
            solutionAvailable = false;

            if (sharedState.ProjectOptimizationStatus == BestmixFormulaOptimizationStatus.Infeasible)
            {
                return BestmixFormulaOptimizationStatus.Infeasible.TranslateToken.TokenTranslatedValue;
            }

            // A solution exists when the project was optimized in this session, or when it was
            // loaded together with its results.
            if (sharedState.ProjectOptimizationStatus != BestmixFormulaOptimizationStatus.Loaded || sharedState.UsesLoadedResults)
            {
                solutionAvailable = true;

                // A pending rebuild or restart takes precedence over the project status label,
                // even though a solution is still counted as available.
                switch (sharedState.ChangeManagement.SolverStatus.CurrentValue())
                {
                    case MultiblendSolverStatus.Rebuild:
                        return BestmixToken.Rebuild.TokenTranslatedValue;

                    case MultiblendSolverStatus.Restart:
                        return BestmixToken.Restart.TokenTranslatedValue;

                    default:
                        // Optimal and suboptimal are labelled as such; any other status falls
                        // through to the loaded label while solutionAvailable stays true.
                        if (sharedState.ProjectOptimizationStatus == BestmixFormulaOptimizationStatus.Optimal)
                        {
                            return BestmixFormulaOptimizationStatus.Optimal.TranslateToken.TokenTranslatedValue;
                        }
                        else if (sharedState.ProjectOptimizationStatus == BestmixFormulaOptimizationStatus.Suboptimal)
                        {
                            return BestmixFormulaOptimizationStatus.Suboptimal.TranslateToken.TokenTranslatedValue;
                        }
                        break;
                }
            }

            // Reached for a loaded project without loaded results, and for any status the switch
            // did not label.
            return BestmixFormulaOptimizationStatus.Loaded.TranslateToken.TokenTranslatedValue;
        }

        /// <summary>
        /// Formats currentPrice minus lastPrice for display and moves the baseline forward on the
        /// first value or when updates are requested. A null, zero or negative current price gives
        /// a null result and leaves the baseline untouched.
        /// </summary>
        private static string DetermineValueDifference(double? currentPrice, ref double? lastPrice, bool updateOptimizeResults, int numberOfDecimals)
        {
            string result = null;

            // A lifted comparison: a null current price is treated like a non-positive one and
            // skips both the difference and the baseline update.
            if (currentPrice > 0)
            {
                // With no baseline, the nullable subtraction yields null; the baseline is set
                // right after, so the next call has something to compare against.
                result = ValueComparisonHelper.FormatDifference(currentPrice - lastPrice, numberOfDecimals);

                // Without updateOptimizeResults, the first recorded price stays as the baseline,
                // so later differences all measure against it.
                if (!lastPrice.HasValue || updateOptimizeResults)
                {
                    lastPrice = currentPrice;
                }
            }

            return result;
        }

        /// <summary>
        /// Collapses a filtered total to null when filter information must not be shown; used on
        /// every filtered total so all of them disappear together.
        /// </summary>
        private static double? ApplyFilterInfo(bool showFilterInfo, double? value)
        {
            return showFilterInfo ? value : null;
        }

        /// <summary>
        /// Builds the ordered list of display entries from a calculated result: dimension, price
        /// list, forecast list, status, forecast and price totals with their differences,
        /// production factor, then batch weight and production comparison when they apply. The
        /// dimension and pricelist arguments are only read for multi-dimension projects.
        /// </summary>
        public List<ExtraInformationTypedValue> BuildInfoOnTopTypedValues(RecipeMultiblendCalculateInfoOnTopResult result, ListDimension dimension, ListIngredientPricelist ingredientPricelist)
        {
            WorkingDataSet workingDataSet = new WorkingDataSet(_businessServices.Context);
            ApplicationSettings applicationSettings = new ApplicationSettings(_businessServices.Context);

            // Evaluated once up front and combined with the UseProducts feature for the production
            // entries at the end.
            bool checkCompareWithProduction = RecipeMultiblendDataHelper.CheckCompareWithProduction(_businessServices.Context.Permissions, _entity);

            // Entries are added in display order; difference entries compute their value by
            // nullable subtraction, so any missing side gives null.
            List<ExtraInformationTypedValue> values = [];

            // Dimension
            if (Permissions.HasFeature(BestmixFeature.Dimension, false) && applicationSettings.UseDimensions)
            {
                // The dimension entry needs the Dimension feature, the UseDimensions setting and
                // either the silver or gold multiblend feature.
                if (Permissions.HasFeature(BestmixFeature.MultiblendSilver, false) || Permissions.HasFeature(BestmixFeature.MultiblendGold, false))
                {
                    // A single-dimension project shows its own dimension, falling back to the
                    // working data set's dimension; a multi-dimension project shows the given
                    // dimension or the global filter label when none is given.
                    values.Add(new ExtraInformationTypedValue
                    {
                        InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.Dimension,
                        ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.Dimension.TranslateToken.Name,
                        DataTypeName = NorrorelDataType.Text.Name,
                        VisualValue = !_entity.IsMultiDimension ? (_entity?.Dimension ?? workingDataSet.Dimension)?.DescriptionOrNoDescription : dimension?.DescriptionOrNoDescription ?? BestmixToken.UILabel_ProjectDimensionFilterGlobal.TokenTranslatedValue.ToString()
                    });
                }
            }

            // PriceList
            values.AddRange(
            [
                new ExtraInformationTypedValue
                {
                    // The price list comes from the argument for multi-dimension projects and from
                    // the entity otherwise. The forecast list entry is blanked for a batch project
                    // without a forecast list, and the production factor is shown with a percent
                    // sign.
                    InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.PriceList,
                    ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.PriceList.TranslateToken.Name,
                    DataTypeName = NorrorelDataType.Text.Name,
                    VisualValue = _entity.IsMultiDimension ? ingredientPricelist == null ? null : ingredientPricelist.DescriptionOrNoDescription : _entity?.IngredientPricelist?.DescriptionOrNoDescription
                },

                // Forecast list
                new ExtraInformationTypedValue
                {
                    InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.ForecastList,
                    ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.ForecastList.TranslateToken.Name,
                    DataTypeName = NorrorelDataType.Text.Name,
                    VisualValue = _entity.IsBatchProject == true && _entity.ForecastListId == null ? string.Empty : result.TopValues.ForecastList
                },

                // Optimisation status
                new ExtraInformationTypedValue
                {
                    InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.OptimizationStatus,
                    ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.OptimizationStatus.TranslateToken.Name,
                    DataTypeName = NorrorelDataType.Text.Name,
                    VisualValue = result.TopValues.OptimizationStatus
                },

                new ExtraInformationTypedValue
                {
                    InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.TotalForecast,
                    ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.TotalForecast.TranslateToken.Name,
                    NumberOfDecimals = 2,
                    DataTypeName = NorrorelDataType.Numeric.Name,
                    VisualValue = result.TopValues.TotalVisualForecast,
                    UnitId = result.TopValues.TotalForecastUnitId
                },

                new ExtraInformationTypedValue
                {
                    InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.TotalForecastFilter,
                    ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.TotalForecastFilter.TranslateToken.Name,
                    NumberOfDecimals = 2,
                    DataTypeName = NorrorelDataType.Numeric.Name,
                    VisualValue = result.TopValues.TotalVisualForecastFilter,
                    UnitId = result.TopValues.TotalForecastUnitId
                },

                new ExtraInformationTypedValue
                {
                    InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.TotalPrice,
                    ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.TotalPrice.TranslateToken.Name,
                    NumberOfDecimals = 2,
                    DataTypeName = NorrorelDataType.Numeric.Name,
                    VisualValue = result.TopValues.TotalPrice,
                    ValueDifference = result.TopValues.TotalPriceDifference,
                    UnitId = result.TopValues.PriceUnitId
                },

                new ExtraInformationTypedValue
                {
                    InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.TotalPriceSingleblend,
                    ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.TotalPriceSingleblend.TranslateToken.Name,
                    NumberOfDecimals = 2,
                    DataTypeName = NorrorelDataType.Numeric.Name,
                    VisualValue = result.TopValues.TotalPriceSingleblend,
                    ValueDifference = result.TopValues.TotalPriceSingleblendDifference,
                    UnitId = result.TopValues.PriceUnitId
                },

                new ExtraInformationTypedValue
                {
                    InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.TotalPriceDifferenceSingleblend,
                    ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.TotalPriceDifferenceSingleblend.TranslateToken.Name,
                    NumberOfDecimals = 2,
                    DataTypeName = NorrorelDataType.Numeric.Name,
                    VisualValue = result.TopValues.TotalPrice - result.TopValues.TotalPriceSingleblend,
                    UnitId = result.TopValues.PriceUnitId
                },

                new ExtraInformationTypedValue
                {
                    InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.TotalPriceFilter,
                    ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.TotalPriceFilter.TranslateToken.Name,
                    NumberOfDecimals = 2,
                    DataTypeName = NorrorelDataType.Numeric.Name,
                    VisualValue = result.TopValues.TotalPriceFilter,
                    UnitId = result.TopValues.PriceUnitId
                },

                new ExtraInformationTypedValue
                {
                    InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.TotalPriceSingleblendFilter,
                    ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.TotalPriceSingleblendFilter.TranslateToken.Name,
                    NumberOfDecimals = 2,
                    DataTypeName = NorrorelDataType.Numeric.Name,
                    VisualValue = result.TopValues.TotalPriceSingleblendFilter,
                    UnitId = result.TopValues.PriceUnitId
                },

                new ExtraInformationTypedValue
                {
                    InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.TotalPriceDifferenceSingleblendFilter,
                    ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.TotalPriceDifferenceSingleblendFilter.TranslateToken.Name,
                    NumberOfDecimals = 2,
                    DataTypeName = NorrorelDataType.Numeric.Name,
                    VisualValue = result.TopValues.TotalPriceFilter - result.TopValues.TotalPriceSingleblendFilter,
                    UnitId = result.TopValues.PriceUnitId
                },

                new ExtraInformationTypedValue
                {
                    InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.AveragePrice,
                    ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.AveragePrice.TranslateToken.Name,
                    NumberOfDecimals = 2,
                    DataTypeName = NorrorelDataType.Numeric.Name,
                    VisualValue = result.TopValues.AveragePrice,
                    ValueDifference = result.TopValues.AveragePriceDifference,
                    UnitId = result.TopValues.PriceUnitId
                },

                new ExtraInformationTypedValue
                {
                    InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.AveragePriceSingleblend,
                    ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.AveragePriceSingleblend.TranslateToken.Name,
                    NumberOfDecimals = 2,
                    DataTypeName = NorrorelDataType.Numeric.Name,
                    VisualValue = result.TopValues.AveragePriceSingleblend,
                    ValueDifference = result.TopValues.AveragePriceSingleblendDifference,
                    UnitId = result.TopValues.PriceUnitId
                },

                new ExtraInformationTypedValue
                {
                    InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.AveragePriceDifferenceSingleblend,
                    ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.AveragePriceDifferenceSingleblend.TranslateToken.Name,
                    NumberOfDecimals = 2,
                    DataTypeName = NorrorelDataType.Numeric.Name,
                    VisualValue = result.TopValues.AveragePrice - result.TopValues.AveragePriceSingleblend,
                    UnitId = result.TopValues.PriceUnitId
                },

                new ExtraInformationTypedValue
                {
                    InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.AveragePriceFilter,
                    ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.AveragePriceFilter.TranslateToken.Name,
                    NumberOfDecimals = 2,
                    DataTypeName = NorrorelDataType.Numeric.Name,
                    VisualValue = result.TopValues.AveragePriceFilter,
                    UnitId = result.TopValues.PriceUnitId
                },

                new ExtraInformationTypedValue
                {
                    InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.AveragePriceSingleblendFilter,
                    ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.AveragePriceSingleblendFilter.TranslateToken.Name,
                    NumberOfDecimals = 2,
                    DataTypeName = NorrorelDataType.Numeric.Name,
                    VisualValue = result.TopValues.AveragePriceSingleblendFilter,
                    UnitId = result.TopValues.PriceUnitId
                },

                new ExtraInformationTypedValue
                {
                    InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.AveragePriceDifferenceSingleblendFilter,
                    ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.AveragePriceDifferenceSingleblendFilter.TranslateToken.Name,
                    NumberOfDecimals = 2,
                    DataTypeName = NorrorelDataType.Numeric.Name,
                    VisualValue = result.TopValues.AveragePriceFilter - result.TopValues.AveragePriceSingleblendFilter,
                    UnitId = result.TopValues.PriceUnitId
                },

                new ExtraInformationTypedValue
                {
                    InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.ProductionFactor,
                    ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.ProductionFactor.TranslateToken.Name,
                    NumberOfDecimals = 2,
                    DataTypeName = NorrorelDataType.Numeric.Name,
                    VisualValue = _entity?.VisualProductionFactor,
                    UnitDescriptionOvl = "%"
                }
            ]);

            // BatchWeight
            if (_entity?.BatchWeightSourceName == BestmixBatchWeightSource.Multiblend.Name)
            {
                // Batch weight is listed only when the project takes its batch weight from the
                // multiblend, and uses the composition unit of the working unit system.
                values.Add(new ExtraInformationTypedValue
                {
                    InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.BatchWeight,
                    ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.BatchWeight.TranslateToken.Name,
                    NumberOfDecimals = 2,
                    DataTypeName = NorrorelDataType.Numeric.Name,
                    VisualValue = _entity?.VisualBatchWeight,
                    UnitId = workingDataSet.UnitSystem.CompositionUnitId
                });
            }

            // Products
            if (Permissions.HasFeature(BestmixFeature.UseProducts, false) & checkCompareWithProduction)
            {
                // Production entries appear only when products are in use and comparison with
                // production applies to this project; their values are null when the calculation
                // did not fill them.
                values.AddRange(
                [
                    new ExtraInformationTypedValue
                    {
                        // The unfiltered production difference is recomputed from the two totals,
                        // while the filtered one comes from the accumulated
                        // TotalPriceDiffProductionFilter.
                        InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.TotalPriceProduction,
                        ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.TotalPriceProduction.TranslateToken.Name,
                        NumberOfDecimals = 2,
                        DataTypeName = NorrorelDataType.Numeric.Name,
                        VisualValue = result.TopValues.TotalPriceProduction,
                        UnitId = result.TopValues.PriceUnitId
                    },

                    new ExtraInformationTypedValue
                    {
                        InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.TotalPriceDifferenceProduction,
                        ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.TotalPriceDifferenceProduction.TranslateToken.Name,
                        NumberOfDecimals = 2,
                        DataTypeName = NorrorelDataType.Numeric.Name,
                        VisualValue = result.TopValues.TotalPrice - result.TopValues.TotalPriceProduction,
                        UnitId = result.TopValues.PriceUnitId
                    },

                    new ExtraInformationTypedValue
                    {
                        InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.TotalPriceProductionFilter,
                        ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.TotalPriceProductionFilter.TranslateToken.Name,
                        NumberOfDecimals = 2,
                        DataTypeName = NorrorelDataType.Numeric.Name,
                        VisualValue = result.TopValues.TotalPriceProductionFilter,
                        UnitId = result.TopValues.PriceUnitId
                    },

                    new ExtraInformationTypedValue
                    {
                        InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.TotalPriceDifferenceProductionFilter,
                        ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.TotalPriceDifferenceProductionFilter.TranslateToken.Name,
                        NumberOfDecimals = 2,
                        DataTypeName = NorrorelDataType.Numeric.Name,
                        VisualValue = result.TopValues.TotalPriceDiffProductionFilter,
                        UnitId = result.TopValues.PriceUnitId
                    },

                    new ExtraInformationTypedValue
                    {
                        InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.AveragePriceProduction,
                        ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.AveragePriceProduction.TranslateToken.Name,
                        NumberOfDecimals = 2,
                        DataTypeName = NorrorelDataType.Numeric.Name,
                        VisualValue = result.TopValues.AveragePriceProduction,
                        UnitId = result.TopValues.PriceUnitId
                    },

                    new ExtraInformationTypedValue
                    {
                        InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.AveragePriceDifferenceProduction,
                        ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.AveragePriceDifferenceProduction.TranslateToken.Name,
                        NumberOfDecimals = 2,
                        DataTypeName = NorrorelDataType.Numeric.Name,
                        VisualValue = result.TopValues.AveragePriceDiffProduction,
                        UnitId = result.TopValues.PriceUnitId
                    },

                    new ExtraInformationTypedValue
                    {
                        InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.AveragePriceProductionFilter,
                        ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.AveragePriceProductionFilter.TranslateToken.Name,
                        NumberOfDecimals = 2,
                        DataTypeName = NorrorelDataType.Numeric.Name,
                        VisualValue = result.TopValues.AveragePriceProductionFilter,
                        UnitId = result.TopValues.PriceUnitId
                    },

                    new ExtraInformationTypedValue
                    {
                        InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.AveragePriceDifferenceProductionFilter,
                        ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.AveragePriceDifferenceProductionFilter.TranslateToken.Name,
                        NumberOfDecimals = 2,
                        DataTypeName = NorrorelDataType.Numeric.Name,
                        VisualValue = result.TopValues.AveragePriceDiffProductionFilter,
                        UnitId = result.TopValues.PriceUnitId
                    }
                ]);
            }

            // The list's order is the order in which the entries were added above.
            return values;
        }

        /// <summary>
        /// Accumulator shared by one CalculateInfoOnTopResults call. Total properties grow across
        /// dimensions, and Current properties are overwritten for each dimension. Visual price and
        /// production totals stay here because they only feed averages and are not displayed
        /// themselves.
        /// </summary>
        private class InfoOnTopResultsExt
        {
            /// <summary>
            /// The displayed values; created in the constructor so the accumulation code can write
            /// to it without null checks.
            /// </summary>
            public RecipeMultiblendCalculateInfoOnTopResult.InfoOnTopResults InfoOnTopResults { get; set; }

            public InfoOnTopResultsExt()
            {
                InfoOnTopResults = new RecipeMultiblendCalculateInfoOnTopResult.InfoOnTopResults();
            }

            /// <summary>
            /// Written by CalculateValues for each dimension and then read to derive that
            /// dimension's averages.
            /// </summary>
            public double? CurrentTotalVisualForecast { get; set; }

            /// <summary>
            /// Left by CalculateValues for the production comparison of the same dimension to
            /// subtract from.
            /// </summary>
            public double? CurrentTotalPrice { get; internal set; }

            public double? CurrentTotalPriceSingleblend { get; set; }

            public double? CurrentTotalPriceProduction { get; set; }

            public double? CurrentAveragePrice { get; set; }

            public double? CurrentAveragePriceSingleblend { get; set; }

            public double? CurrentAveragePriceProduction { get; set; }

            /// <summary>
            /// Numerators for the overall averages; their matching denominator is
            /// TotalVisualForecast.
            /// </summary>
            public double? TotalVisualPrice { get; set; }

            public double? TotalVisualPriceSingleblend { get; set; }

            public double? TotalVisualPriceFilter { get; set; }

            public double? TotalVisualPriceSingleblendFilter { get; set; }

            /// <summary>
            /// Numerator and denominator for the production average, kept apart from the displayed
            /// production totals.
            /// </summary>
            public double? TotalVisualPriceProduction { get; set; }

            public double? TotalVisualForecastProduction { get; set; }

            public double? TotalVisualPriceProductionFilter { get; set; }

            public double? TotalVisualForecastProductionFilter { get; set; }
        }

        /// <summary>
        /// One joined row of forecast and formula data; raw and visual values are kept separately
        /// so both total flavours can be summed from the same row.
        /// </summary>
        private class OptimizeResults
        {
            public readonly int SiteId;
            public readonly int DimensionId;
            public readonly double ForecastValue;
            public readonly double VisualForecastValue;
            public readonly double SingleblendPrice;
            public readonly double VisualSingleblendPrice;
            public readonly double MultiblendPrice;
            public readonly double VisualMultiblendPrice;

            /// <summary>
            /// Missing forecast values become 0. Without FormulaData all four prices keep their
            /// default of 0, which is what the dirty add-blend path relies on.
            /// </summary>
            public OptimizeResults(ForecastValue forecastValue, int siteId, int dimensionId, FormulaData formulaData = null)
            {
                ForecastValue = forecastValue.Value.GetValueOrDefault();
                VisualForecastValue = forecastValue.VisualValue.GetValueOrDefault();
                SiteId = siteId;
                DimensionId = dimensionId;

                if (formulaData != null)
                {
                    SingleblendPrice = formulaData.SingleblendPrice.GetValueOrDefault();
                    VisualSingleblendPrice = formulaData.VisualSingleblendPrice.GetValueOrDefault();
                    MultiblendPrice = formulaData.MultiblendPrice.GetValueOrDefault();
                    VisualMultiblendPrice = formulaData.VisualMultiblendPrice.GetValueOrDefault();
                }
            }
        }
    }
}
