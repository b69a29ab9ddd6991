/*
 * Adds solver constraints that limit how much of a material is consumed: by market and consumption
 * limits, and by stock. CreateConsumptionIncludeConstraints filters the given constraints by
 * dimension and site. It matches them to non-main-level formula ingredients, groups those by a
 * material/site/ingredient key and passes each group's limits to CreateConsumptionConstraints. It
 * returns false when a matched group involves evaporation-till data. SetSiteMarketConstraints
 * delegates to SetSiteConstraints with the Market data type. SetSiteStockConstraints bounds
 * existing global consumption variables by stock limits, either directly or through relax
 * constraints, then prunes stock constraints that matched no variable.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Extensions;
using Bestmix.Business.Solver;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Exceptions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Optimization.Solvers;

namespace Bestmix.Business.Helpers.Multiblend;

public partial class MultiblendOptimizer
{
    /// <summary>
    /// Returns true when there is nothing to constrain or every group was turned into constraints.
    /// Returns false, after setting an error token on result when one is given, as soon as a group
    /// has evaporation-till data. Groups handled before that point have already added their
    /// constraints to the model.
    /// </summary>
    private bool CreateConsumptionIncludeConstraints<U, T>(SolverModel model, SolverSubModel subModel,
        int? mappedDimensionId, IEnumerable<U> materialConsumptionConstraints,
        IEnumerable<T> materialMarketConstraints, List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsumptionMaterialDatas,
        List<MultiblendFormulaIngredientData> formulaIngredientDatas, Func<int, bool> siteFilter,
        Func<int, int> site, Func<ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double>> getFixedAmountsMaterials,
        bool subOptimal, Optimizer optimizer, double maxCost, List<SolverVariable> relaxVariables, Dictionary<SolverVariable, SolverConstraint> globalConstraintsAsConstraint, RecipeMultiblendOptimizationResult result)
        where U : IHasUseMinMaxLowerUpperLimit, IHasMaterialTypedId, IHasSite, IHasDimension
        where T : IHasUseMinMaxLowerUpperLimit, IHasMaterialTypedId, IHasSite, IHasDimension
    {
        if (materialConsumptionConstraints != null || materialMarketConstraints != null)
        {
            // Main-level ingredients are never constrained here, and if no other ingredients
            // remain the method does nothing and returns true.
            var formulaIngredientDatasWithoutMainLevelIngredient = formulaIngredientDatas.Where(x => !x.MainLevelIngredient).ToList();

            if (formulaIngredientDatasWithoutMainLevelIngredient.Any())
            {
                // Keeps only constraints for the mapped dimension whose site passes siteFilter,
                // then drops ingredient-typed ids. The rest are keyed by material and site.
                // ToDictionary throws if two remaining constraints produce equal keys.
                var materialMarketConstraintsDic = materialMarketConstraints == null
                    ? new Dictionary<MultiblendOptimizerGlobalUsedMaterial, T>()
                    : GetMaterialConstraints(mappedDimensionId,
                        materialMarketConstraints.Where(x => siteFilter(x.SiteId)))
                    .Where(x => !x.MaterialTypedId.IsIngredient())
                    .ToDictionary(x => new MultiblendOptimizerGlobalUsedMaterial(x.MaterialTypedId,
                        x.SiteId, null));
                // Built the same way as the market dictionary, so the two share one key shape and
                // can be looked up with the same key.
                var materialConsumptionConstraintsDic = materialConsumptionConstraints == null
                    ? new Dictionary<MultiblendOptimizerGlobalUsedMaterial, U>()
                    : GetMaterialConstraints(mappedDimensionId,
                        materialConsumptionConstraints.Where(x => siteFilter(x.SiteId)))
                    .Where(x => !x.MaterialTypedId.IsIngredient())
                    .ToDictionary(x =>
                    {
                        return new MultiblendOptimizerGlobalUsedMaterial(x.MaterialTypedId,
                            x.SiteId, null);
                    });


                if (materialMarketConstraintsDic.Any() || materialConsumptionConstraintsDic.Any())
                {
                    var dimesionPrefix = DimensionPrefix(mappedDimensionId);
                    var formulaIngredientDatasForMaterial = formulaIngredientDatasWithoutMainLevelIngredient;
                    // When the filter rejects site -1, ingredient rows are also restricted to
                    // those whose main formula site passes the filter. When it accepts -1, every
                    // non-main-level row is kept.
                    if (!siteFilter(-1))
                    {
                        formulaIngredientDatasForMaterial =
                            formulaIngredientDatasForMaterial.Where(x => siteFilter(x.MainFormulaSiteId)).ToList();
                    }


                    // Each ingredient row gets a key of first-level formula, mapped main formula
                    // site and ingredient. Both constraint dictionaries are looked up with it, and
                    // rows with neither constraint are dropped. The rest are grouped so each key
                    // yields one set of constraints.
                    var notRestrictedIngredientDatasForMaterialGroupedByMaterial = formulaIngredientDatasForMaterial
                        .Select(x => new
                        {
                            MultiblendOptimizerGlobalUsedMaterial = new MultiblendOptimizerGlobalUsedMaterial(
                                x.FirstLevelFormulaTypedId, site(x.MainFormulaSiteId), x.IngredientTypedId),
                            FormulaIngredientData = x
                        })
                        .Select(x => new
                        {
                            x.MultiblendOptimizerGlobalUsedMaterial,
                            x.FormulaIngredientData,
                            MaterialMarketConstraint = materialMarketConstraintsDic.GetValueForKey(x
                                .MultiblendOptimizerGlobalUsedMaterial),
                            MaterialConsumptionConstraint =
                                materialConsumptionConstraintsDic.GetValueForKey(x
                                    .MultiblendOptimizerGlobalUsedMaterial)
                        })
                        .Where(x => x.MaterialMarketConstraint != null || x.MaterialConsumptionConstraint != null)
                        .GroupBy(x => x.MultiblendOptimizerGlobalUsedMaterial);

                    // Fetched once, outside the loop, and then read per group by the group key.
                    var fixedAmountsMaterials = getFixedAmountsMaterials();
                    foreach (var grp in notRestrictedIngredientDatasForMaterialGroupedByMaterial)
                    {
                        // A single row with evaporation-till data in any group aborts the whole
                        // method.
                        if (grp.Any(x => x.FormulaIngredientData.HasEvaporationTill))
                        {
                            if (result != null)
                            {
                                result.GlobalResult = new TokenWithParameters(BestmixToken.ErrMsg_GlobalMaterialConstraintNotAllowedByEvaporationTill);
                            }

                            return false;

                        }

                        // Every row in a group shares the key, so the first row's lookups stand
                        // for the group.
                        var firstElement = grp.First();
                        var materialMarketConstraint = firstElement.MaterialMarketConstraint;
                        var materialConsumptionConstraint = firstElement.MaterialConsumptionConstraint;

                        var fixedAmount = fixedAmountsMaterials.GetValueForKey(grp.Key);

                        // The group's rows are summed through ForecastWithEvaporation. Market
                        // minimum and maximum, then consumption minimum and maximum, come from
                        // ActualMinimum/ActualMaximum of the matched constraints. Either
                        // constraint may be null here, since only one of the two was required to
                        // match.
                        CreateConsumptionConstraints(model, subModel, mappedDimensionId,
                            globalConsumptionMaterialDatas, grp.Select(x => x.FormulaIngredientData),
                            x => x.ForecastWithEvaporation,
                            grp.Key.MaterialTypedId, site(grp.Key.SiteId), null, true, dimesionPrefix,
                            0, fixedAmount, 0,
                            _hasMinMaxLowerUpperLimit.ActualMinimum(materialMarketConstraint),
                            _hasMinMaxLowerUpperLimit.ActualMaximum(materialMarketConstraint),
                            0
                            , null, null
                            , 0, null, null,
                            null,
                            null, false,
                            _hasMinMaxLowerUpperLimit.ActualMinimum(materialConsumptionConstraint),
                            _hasMinMaxLowerUpperLimit.ActualMaximum(materialConsumptionConstraint),
                            null,
                            null, subOptimal, optimizer, maxCost, relaxVariables, globalConstraintsAsConstraint);
                    }
                }
            }
        }
        return true;
    }



    /// <summary>
    /// Thin wrapper: market constraints go through the shared SetSiteConstraints path, marked with
    /// the Market consumption data type and the market flag set to true.
    /// </summary>
    private void SetSiteMarketConstraints(ISolver solver, SolverSubModel subModel, int? mappedDimensionId,
        Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, NotAvailableMaterial> notAvailableMaterials,
        FormulaProjectMaterialMarketConstraintCollection materialMarketConstraints,
        List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsumptionMaterialDatas,
        bool subOptimal, Optimizer optimizer, double maxCost, List<SolverVariable> relaxVariables, Dictionary<SolverVariable, SolverConstraint> globalConstraintsAsConstraint)
    {

        SetSiteConstraints(solver, subModel, mappedDimensionId, notAvailableMaterials, true,
              materialMarketConstraints, MultiblendOptimizerGlobalConsumptionMaterialDataType.Market, subOptimal,
                  optimizer, maxCost, relaxVariables, globalConstraintsAsConstraint, globalConsumptionMaterialDatas);

    }



    /// <summary>
    /// Only consumption data of the requested type that already has a solver variable is bounded.
    /// Constraints for other dimensions are ignored.
    /// </summary>
    private void SetSiteStockConstraints(SolverModel model,
        SolverSubModel subModel, int? mappedDimensionId,
        MultiblendOptimizerGlobalConsumptionMaterialDataType multiblendOptimizerGlobalConsumptionMaterialDataType,
        BestmixStockSubType bestmixStockSubType,
        FormulaProjectMaterialStockConstraintCollection materialStockConstraints, List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsumptionMaterialDatas,
        Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, StockData> stockDataByMaterialTypedIdAndSiteIdAndDimensionId,
        bool subOptimal, Optimizer optimizer, double maxCost, List<SolverVariable> relaxVariables,
        Dictionary<SolverVariable, SolverConstraint> globalConstraintsAsConstraint)
    {

        if (materialStockConstraints != null)
        {
            // Keyed by DomainKey for lookup from a probe constraint below. Duplicate keys in one
            // dimension make ToDictionary throw.
            var materialStockConstraintsDic = materialStockConstraints.Where(x => x.DimensionId == mappedDimensionId)
                .ToDictionary(x => x.DomainKey);
            // These two sets record which site constraints and which materials were reached, so
            // unmatched constraints can be removed at the end.
            var activeStockConstraints = new HashSet<FormulaProjectMaterialStockConstraint>();
            var stockMaterialTypedIds = new HashSet<NorrorelTypedId>();
            foreach (var multiblendOptimizerGlobalConsumptionMaterialData in globalConsumptionMaterialDatas.Where(x =>
                x.MultiblendOptimizerGlobalConsumptionMaterialDataType ==
                multiblendOptimizerGlobalConsumptionMaterialDataType && x.SolverVariable != null))
            {
                double? minimum = null;
                double? maximum = null;

                var materialDimensionKey = new MultiblendOptimizerDimensionGlobalUsedMaterial(
                    multiblendOptimizerGlobalConsumptionMaterialData.MaterialTypedId, mappedDimensionId,
                    multiblendOptimizerGlobalConsumptionMaterialData.SiteId, null);


                // The indexer throws if no stock data exists for this material, dimension and
                // site. Callers must supply an entry for every matching consumption variable.
                var stockData = stockDataByMaterialTypedIdAndSiteIdAndDimensionId[materialDimensionKey];



                // Built only to obtain the DomainKey for this ingredient, site, stock subtype and
                // dimension. It is immediately replaced by the stored constraint, or by whatever
                // GetValueForKey returns when the key is absent.
                var materialStockConstraint =
                    new FormulaProjectMaterialStockConstraint(
                        multiblendOptimizerGlobalConsumptionMaterialData.IngredientTypedId.DomainTypeName,
                        multiblendOptimizerGlobalConsumptionMaterialData.IngredientTypedId.Id,
                        multiblendOptimizerGlobalConsumptionMaterialData.SiteId, bestmixStockSubType, mappedDimensionId);
                materialStockConstraint = materialStockConstraintsDic.GetValueForKey(materialStockConstraint.DomainKey);
                if (materialStockConstraint != null)
                {
                    activeStockConstraints.Add(materialStockConstraint);
                }

                minimum =
                    _hasMinMaxLowerUpperLimit.ActualMinimum(materialStockConstraint);
                // The stock value is passed to ActualMaximum when stock data is in use; otherwise
                // 0 is passed.
                maximum =
                    _hasMinMaxLowerUpperLimit.ActualMaximum(materialStockConstraint
                        , stockData.Use ? stockData.StockValue : 0);

                // In the optimal case the constraint limits become hard variable bounds.
                if (!subOptimal)
                {
                    model.Solver.SetVariableBound(multiblendOptimizerGlobalConsumptionMaterialData.SolverVariable,
                        minimum, maximum);
                }
                else
                {
                    // In the sub-optimal case only the stock cap is hard. A relax constraint is
                    // added when there is a minimum or a maximum below the stock value. Example:
                    // stock 100 with maximum 80 gives a bound of 100 plus a relax constraint for
                    // 80. Maximum 120 with no minimum adds none.
                    model.Solver.SetVariableBound(multiblendOptimizerGlobalConsumptionMaterialData.SolverVariable,
                        null, stockData.Use ? stockData.StockValue : 0);
                    if (minimum.HasValue ||
                        (maximum.HasValue && maximum < stockData.StockValue))
                    {
                        CreateRelaxConstraint(multiblendOptimizerGlobalConsumptionMaterialData.SolverVariable,
                            minimum, maximum, subModel, optimizer, maxCost, relaxVariables, globalConstraintsAsConstraint);
                    }
                }

                // Recorded even when no constraint matched, so site -1 constraints for this
                // material count as reached.
                stockMaterialTypedIds.Add(multiblendOptimizerGlobalConsumptionMaterialData.MaterialTypedId);
            }

            // Only constraints with Use set are candidates for removal. A site-specific one is
            // removed if no variable matched it. A site -1 one is removed if its material never
            // appeared among the bounded variables.
            var materialSiteStockConstraintsToRemove = materialStockConstraintsDic.Values
                .Where(x => x.Use && ((x.SiteId != -1 && !activeStockConstraints.Contains(x)) ||
                                      (x.SiteId == -1 && !stockMaterialTypedIds.Contains(x.MaterialTypedId))));
            materialStockConstraints.RemoveRange(materialSiteStockConstraintsToRemove);
        }
    }
}
