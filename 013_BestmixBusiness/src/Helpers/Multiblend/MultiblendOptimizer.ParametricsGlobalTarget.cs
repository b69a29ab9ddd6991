/*
 * Maps a parametric global target name to a write on the matching global material constraint, and
 * also holds small static helpers for transfer constraints and transfer price caches, plus the
 * entry point that picks between re-solving an existing solver model and running a full multiblend
 * optimization. Each parametric write runs in two awaited steps: first the shared function on the
 * recipe multiblend, with the shared optimizer state passed through, then the matching local
 * setter on one of the recipe's constraint collections. The helpers are static and use no instance
 * state, while the solver methods read and update the shared state.
 */
using Norrorel.Framework.Backend.Helpers;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.Solver;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.Trackers.Multiblend;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Optimization.Solvers;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Multiblend
{
    public partial class MultiblendOptimizer
    {
        /// <summary>
        /// Minimum and maximum targets of the same kind take one path, with the caller's fieldName
        /// and value carried unchanged into both the shared function argument and the local setter.
        /// A null value is passed through as is, so any clearing behaviour depends on the called
        /// setters.
        /// </summary>
        private async Task SetParametricsGlobalTargetValue(
                string parametricsTargetName,
                Norrorel.Framework.Core.NorrorelTypedId materialTypedId,
                int siteId,
                int currentDimensionId,
                string fieldName,
                double? value)
        {
            // The match is an exact, case-sensitive string comparison, so a null or unknown target
            // name falls to the default branch and throws NotImplementedException.
            switch (parametricsTargetName)
            {
                case "GlobalMarketMaterialMinimum":
                case "GlobalMarketMaterialMaximum":
                    {
                        // The shared function runs first and is awaited before the local setter,
                        // so the local collection is only updated after the shared function has
                        // completed.
                        var arg = new RecipeMultiblendSetGlobalMaterialMarketConstraintValueArg(materialTypedId, false, siteId, dimensionId: currentDimensionId, fieldName: fieldName, newValue: value) { PassThroughObject = _sharedState };
                        await _businessServices.ExecuteSharedFunction<RecipeMultiblend>(SharedFunction.RecipeMultiblendSetGlobalMaterialMarketConstraintValue, _recipeMultiblend, arg);
                        await this.SetGlobalMaterialMarketConstraint(
                            _recipeMultiblend.MaterialMarketConstraints,
                            materialTypedId,
                            siteId,
                            currentDimensionId,
                            fieldName,
                            value);
                    }
                    break;

                // Same two-step order as the market case, with the stock constraint argument and
                // the recipe's MaterialStockConstraints collection.
                case "GlobalStockMaterialMinimum":
                case "GlobalStockMaterialMaximum":
                    {
                        var arg = new RecipeMultiblendSetGlobalMaterialStockConstraintValueArg(materialTypedId, false, siteId, dimensionId: currentDimensionId, fieldName: fieldName, newValue: value) { PassThroughObject = _sharedState };
                        await _businessServices.ExecuteSharedFunction<RecipeMultiblend>(SharedFunction.RecipeMultiblendSetGlobalMaterialStockConstraintValue, _recipeMultiblend, arg);
                        await this.SetGlobalMaterialStockConstraint(
                            _recipeMultiblend.MaterialStockConstraints,
                            materialTypedId,
                            siteId,
                            currentDimensionId,
                            fieldName,
                            value);
                    }
                    break;

                // The contract stock setter receives the same MaterialStockConstraints collection
                // that the stock case uses.
                case "GlobalContractStockMaterialMinimum":
                case "GlobalContractStockMaterialMaximum":
                    {
                        var arg = new RecipeMultiblendSetGlobalMaterialContractStockConstraintValueArg(materialTypedId, false, siteId, dimensionId: currentDimensionId, fieldName: fieldName, newValue: value) { PassThroughObject = _sharedState };
                        await _businessServices.ExecuteSharedFunction<RecipeMultiblend>(SharedFunction.RecipeMultiblendSetGlobalMaterialContractStockConstraintValue, _recipeMultiblend, arg);
                        await this.SetGlobalMaterialContractStockConstraint(
                            _recipeMultiblend.MaterialStockConstraints,
                            materialTypedId,
                            siteId,
                            currentDimensionId,
                            fieldName,
                            value);
                    }
                    break;

                // Consumption targets are written to the recipe's MaterialConstraints collection.
                case "GlobalConsumptionMaterialMinimum":
                case "GlobalConsumptionMaterialMaximum":
                    {
                        var arg = new RecipeMultiblendSetGlobalMaterialConsumptionConstraintValueArg(materialTypedId, false, siteId, dimensionId: currentDimensionId, fieldName: fieldName, newValue: value) { PassThroughObject = _sharedState };
                        await _businessServices.ExecuteSharedFunction<RecipeMultiblend>(SharedFunction.RecipeMultiblendSetGlobalMaterialConsumptionConstraintValue, _recipeMultiblend, arg);
                        await this.SetGlobalMaterialConsumptionConstraint(
                            _recipeMultiblend.MaterialConstraints,
                            materialTypedId,
                            siteId,
                            currentDimensionId,
                            fieldName,
                            value);
                    }
                    break;

                // Consolidated targets use ConsolidatedMaterialConstraints and the consolidated
                // setter.
                case "GlobalConsolidatedMaterialMinimum":
                case "GlobalConsolidatedMaterialMaximum":
                    {
                        var arg = new RecipeMultiblendSetGlobalMaterialConsolidatedConstraintValueArg(materialTypedId, false, siteId, dimensionId: currentDimensionId, fieldName: fieldName, newValue: value) { PassThroughObject = _sharedState };
                        await _businessServices.ExecuteSharedFunction<RecipeMultiblend>(SharedFunction.RecipeMultiblendSetGlobalMaterialConsolidatedConstraintValue, _recipeMultiblend, arg);
                        await this.SetGlobalConsolidatedMaterialConstraint(
                            _recipeMultiblend.ConsolidatedMaterialConstraints,
                            materialTypedId,
                            siteId,
                            currentDimensionId,
                            fieldName,
                            value);
                    }
                    break;

                // Any other name, including a target kind with no case here, fails loudly instead
                // of being silently ignored.
                default:
                    throw new NotImplementedException($"{parametricsTargetName} is not yet implemented");
            }
        }

        /// <summary>
        /// Only FromDimensionId is compared, so material, site and destination dimension play no
        /// part in this filter.
        /// </summary>
        private static bool IsTransferFromMappedDimension<T>(
            T constraint,
            int mappedDimensionId) where T : BlobValue, IHasMaterialTypedId, IHasSite, IHasTransfer, new()
        {
            return constraint.FromDimensionId == mappedDimensionId;
        }

        /// <summary>
        /// Performs a two-level lookup: site id, taken from the group key, first, then transfer
        /// price list id. For example, site 3 and price list 7 give the cache stored under [3][7].
        /// When the site level yields null, the second lookup is skipped and the paired cache is
        /// null, so callers must handle a null cache.
        /// </summary>
        private static (IGrouping<int, FormulaProjectMaterialConstraint> Group, ConcurrentDictionary<Norrorel.Framework.Core.NorrorelTypedId, PriceData> PricesCache) WithTransferPricesCache(
            IGrouping<int, FormulaProjectMaterialConstraint> siteGroup,
            ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<Norrorel.Framework.Core.NorrorelTypedId, PriceData>>> transferPricesCacheBySiteAndPriceListId,
            int transferPricelistId)
        {
            var pricesCacheByPriceListId = DictionaryExtensions.GetValueForKey(transferPricesCacheBySiteAndPriceListId, siteGroup.Key);
            var pricesCache = pricesCacheByPriceListId == null
                ? null
                : DictionaryExtensions.GetValueForKey(pricesCacheByPriceListId, transferPricelistId);

            return (siteGroup, pricesCache);
        }

        /// <summary>
        /// The price cache half of the input tuple is ignored, and MinValue is always 0.0, pairing
        /// each constraint's material and site with the given mapped dimension.
        /// </summary>
        private static (Norrorel.Framework.Core.NorrorelTypedId MaterialTypedId, int SiteId, int MappedDimensionId, double? MinValue) ToMappedDimensionMaterial(
            (FormulaProjectMaterialConstraint Constraint, ConcurrentDictionary<Norrorel.Framework.Core.NorrorelTypedId, PriceData> PricesCache) x,
            int mappedDimensionId)
        {
            return (x.Constraint.MaterialTypedId, x.Constraint.SiteId, mappedDimensionId, 0.0);
        }

        /// <summary>
        /// The cast to Collection&lt;T&gt; reaches the Remove overload that matches by equality and
        /// removes only the first matching element. The bool it returns is discarded, so a missing
        /// constraint passes without notice. The cast throws InvalidCastException if the collection
        /// is not a Collection&lt;T&gt; at runtime.
        /// </summary>
        private static void RemoveMaterialTransferConstraint<T>(
            BlobValueCollection<T> materialTransferConstraints,
            T constraint) where T : BlobValue, IHasMaterialTypedId, IHasSite, IHasTransfer, new()
        {
            ((Collection<T>)materialTransferConstraints).Remove(constraint);
        }

        /// <summary>
        /// The key is built from material, mapped dimension and site, with the fourth constructor
        /// argument always null, and the price is carried over unchanged, including null.
        /// </summary>
        private static KeyValuePair<MultiblendOptimizerDimensionGlobalUsedMaterial, double?> ToGlobalUsedMaterialPrice(
            (Norrorel.Framework.Core.NorrorelTypedId MaterialTypedId, int SiteId, double? Price) x,
            int mappedDimensionId)
        {
            return KeyValuePair.Create(
                new MultiblendOptimizerDimensionGlobalUsedMaterial(x.MaterialTypedId, mappedDimensionId, x.SiteId, null),
                x.Price);
        }

        /// <summary>
        /// The null-conditional access makes the price null when the cache lookup for the material
        /// yields null, instead of throwing.
        /// </summary>
        private static (Norrorel.Framework.Core.NorrorelTypedId MaterialTypedId, int SiteId, double? Price) GetMaterialPriceOnProduct(
            ConcurrentDictionary<Norrorel.Framework.Core.NorrorelTypedId, PriceData> pricesCache,
            Bestmix.Domain.Blobs.FormulaProjectMaterialConstraint x)
        {
            return (x.MaterialTypedId, x.SiteId, DictionaryExtensions.GetValueForKey(pricesCache, x.MaterialTypedId)?.VisualPriceOnProduct);
        }

        /// <summary>
        /// The null-conditional access sends null solver options when the argument is null. The
        /// fixed true flag and the stopwatch are forwarded to Solve unchanged.
        /// </summary>
        private SolverSolution SolveWithOptimizeArg(
            SolverModel model,
            StopWatchTimer sw,
            RecipeMultiblendOptimizeArg recipeMultiblendOptimizeArg)
        {
            return this.Solve(model, recipeMultiblendOptimizeArg?.OptimizationSolverOptions, true, sw);
        }

        /// <summary>
        /// Re-solving the existing model is preferred when a model is already held in shared state,
        /// and a full optimization runs otherwise. The two paths treat the sensitivity flag
        /// differently: the restart path turns null into false, while the full path passes the
        /// nullable value through. Both paths update recipes.
        /// </summary>
        private async Task<RecipeMultiblendOptimizationResult> RestartOrOptimizeMultiblend(
            RecipeMultiblendOptimizeArg recipeMultiblendOptimizeArg,
            UnitConverterPrice priceConverter,
            CostsHelper costsHelper,
            RecipeMultiblendDimensionHelper dimensionHelper,
            Optimizer optimizer,
            bool? calculateSensitivity = null)
        {
            RecipeMultiblendOptimizationResult? result = null;

            // IsDirty(SkipReoptimization) returning false is the condition for restarting, and a
            // missing solver model forces the full optimization path regardless of that flag.
            if (_sharedState.SolverModel != null &&
                _sharedState.ChangeManagement.SolverStatus.IsDirty(MultiblendSolverStatus.SkipReoptimization) == false)
                result = await this.RestartOrAlternativeSolution(
                    priceConverter: priceConverter,
                    costsHelper: costsHelper,
                    dimensionHelper: dimensionHelper,
                    optimizer: optimizer,
                    calculateSensitivity: calculateSensitivity ?? false,
                    calculateLocalSensitivity: false,
                    updateRecipes: true,
                    forceRestart: true,
                    action: (model, sw) => this.SolveWithOptimizeArg(model, sw, recipeMultiblendOptimizeArg));
            else
                result = await this.OptimizeMultiblend(
                    solverKindSingleblend: recipeMultiblendOptimizeArg.SolverKindSingleblend,
                    solverKindMultiblend: recipeMultiblendOptimizeArg.SolverKindMultiblend,
                    inParallel: recipeMultiblendOptimizeArg.InParallel,
                    subOptimal: false,
                    ignoreBinAllocation: false,
                    ignorePriorityRule: false,
                    optimizationSolverOptions: recipeMultiblendOptimizeArg.OptimizationSolverOptions,
                    removeRedundantFixedQuadraticConstraints: recipeMultiblendOptimizeArg.RemoveRedundantFixedQuadraticConstraints,
                    freeSolverAfterOptimization: false,
                    updateRecipes: true,
                    calculateSensitivity: calculateSensitivity);

            // Both branches assign result, so the value returned is whichever path ran.
            return result;
        }
    }
}
