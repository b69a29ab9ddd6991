/*
 * Selects, for one dimension of a multiblend recipe, the ids of the main formulas that take part
 * in optimization, post-processing or the prices report. Each selector maps the given dimension id
 * through RecipeMultiblendDimensionHelper, reads that dimension's project formulas and filters
 * them. The first two selectors look up each formula's forecast in the list given to the
 * constructor and test it against the minimum from GetMinimumForecast via ValidateMinimumForecast.
 * Results are returned as sets, so duplicate ids collapse.
 */
using System.Collections.Generic;
using System.Linq;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Helpers.Multiblend;

public class MultiblendForecastHelper
{
    private readonly RecipeMultiblend _entity;

    /// <summary>
    /// Forecast source for the instance selectors. It may be null, and then every formula takes the
    /// fallback value used in the selectors.
    /// </summary>
    private readonly ForecastList _forecastList;

    public MultiblendForecastHelper(RecipeMultiblend entity, ForecastList forecastList)
    {
        this._entity = entity;
        this._forecastList = forecastList;
    }

    /// <summary>
    /// Returns the stored minimum only when the action is Ignore, or when optimizationOnly is set
    /// and the action is Production. Every other action gives 0, as does a null MinimumForecast.
    /// </summary>
    public static double GetMinimumForecast(RecipeMultiblend entity, bool optimizationOnly = false)
    {
        if (entity.MinimumForecastActionName != BestmixMinimumForecastActionType.Ignore.Name)
        {
            if (!optimizationOnly || entity.MinimumForecastActionName != BestmixMinimumForecastActionType.Production.Name)
            {
                return 0;
            }
        }

        return entity.MinimumForecast ?? 0;
    }

    public static bool ValidateMinimumForecast(double forecast, double minimumForecast)
    {
        // Zero or negative forecasts always fail. The tolerance lets a forecast of 4.999995 pass
        // against a minimum of 5, since the difference is -0.000005.
        return forecast > 0 && forecast - minimumForecast > -0.00001;
    }

    public HashSet<int> GetMainRecipeIdsThatParticipate(int currentDimensionId, bool onLoad = false, bool optimizationOnly = false)
    {
        double minimumForecast = GetMinimumForecast(this._entity, optimizationOnly);
        var dimensionHelper = new RecipeMultiblendDimensionHelper(this._entity);
        int? mappedDimensionId = dimensionHelper.GetMappedDimensionId(currentDimensionId);
        
        // With onLoad set, neither IsValidMainFormula nor Use is checked, so only the forecast
        // test filters.
        return dimensionHelper.GetProjectFormulas(mappedDimensionId)
            .Where(x =>
            {
                return onLoad || x.IsValidMainFormula;
            })
            .Select(x =>
            {
                // A formula with no forecast entry gets 1 when the project is batch and the entity
                // has no forecast list of its own. Otherwise it gets 0, which always fails the
                // check below.
                return (x, this._forecastList?.ForecastValues.Find(x.FormulaTypeName, x.EntityId)?.Value ?? (_entity.IsBatchProject && this._entity.ForecastList == null ? 1 : 0));
            })
            .Where(x =>
            {
                return (onLoad || x.x.Use) && ValidateMinimumForecast(x.Item2, minimumForecast);
            })
            .Select(x =>
            {
                return x.x.Id;
            })
            .ToHashSet();
    }

    public HashSet<int> GetMainRecipeIdsForPostProcessing(int currentDimensionId)
    {
        // optimizationOnly stays false here, so a Production action always yields a minimum of 0.
        double minimumForecast = GetMinimumForecast(this._entity);
        var dimensionHelper = new RecipeMultiblendDimensionHelper(this._entity);
        int? mappedDimensionId = dimensionHelper.GetMappedDimensionId(currentDimensionId);

        return dimensionHelper.GetProjectFormulas(mappedDimensionId)
            .Where(x =>
            {
                return x.IsValidMainFormula;
            })
            .Select(x =>
            {
                return (x, this._forecastList?.ForecastValues.Find(x.FormulaTypeName, x.EntityId)?.Value ?? (_entity.IsBatchProject && this._entity.ForecastList == null ? 1 : 0));
            })
            .Where(x =>
            {
                // Singleblend formulas are kept whatever their forecast, as long as Use is set.
                return x.x.Use && (ValidateMinimumForecast(x.Item2, minimumForecast) || x.x.OptimizationTypeName == BestmixMultiblendOptimizationType.Singleblend.Name);
            })
            .Select(x =>
            {
                return x.x.Id;
            })
            .ToHashSet();
    }

    public HashSet<int> GetMainRecipeIdsForPricesReport(int currentDimensionId, bool notOptimized = false)
    {
        _ = GetMinimumForecast(this._entity);
        var recipeMultiblendDimensionHelper = new RecipeMultiblendDimensionHelper(this._entity);
        int? mappedDimensionId = recipeMultiblendDimensionHelper.GetMappedDimensionId(currentDimensionId);

        return recipeMultiblendDimensionHelper.GetProjectFormulas(mappedDimensionId)
            .Where(x =>
            {
                if (!x.IsValidMainFormula)
                {
                    return false;
                }

                // A formula passes if it is Optimal or Suboptimal, if it is Loaded while
                // notOptimized is set, or if it has the Production optimization type. Any other
                // formula is kept only if its composition is Manual. No forecast is consulted.
                if (x.OptimizationStatusName != BestmixFormulaOptimizationStatus.Optimal.Name
                    && x.OptimizationStatusName != BestmixFormulaOptimizationStatus.Suboptimal.Name
                    && !(notOptimized && x.OptimizationStatusName == BestmixFormulaOptimizationStatus.Loaded.Name)
                    && x.OptimizationTypeName != BestmixMultiblendOptimizationType.Production.Name)
                {
                    return x.CompositionStateName == BestmixFormulaCompositionState.Manual.Name;
                }

                return true;
            })
            .Select(x =>
            {
                return x.Id;
            })
            .ToHashSet();
    }
}
