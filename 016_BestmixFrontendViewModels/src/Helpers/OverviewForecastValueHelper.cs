/*
 * Fills the static ListRecipe.ForecastValues map from formula id to forecast value. Values are
 * converted from the base unit into the working data set's unit system and consumption weight
 * unit. ApplyForecastValues loads the overview forecast list when one is set and readable, and
 * empties the map when none is set. UpdateForecastValues rebuilds the map from a list the caller
 * already has, but only when it is the overview list.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using System.Collections.Generic;

namespace Bestmix.Frontend.ViewModels.Helpers;

public static class OverviewForecastValueHelper
{
    public static async Task ApplyForecastValues(WorkingDataSet Wds, ViewModelBase viewModel, ListDimension dimension)
    {
        if (Wds.OverviewForecastListId is not null)
        {
            var readPermission = viewModel.ApiClient.ListObjectCache
                .Get<ListForecastList>(Wds.OverviewForecastListId.Value)
                .HasReadPermission;
            // Without read permission, the map keeps whatever it held before.
            if (readPermission)
            {
                var forecastList = await viewModel.ApiClient.Get<ForecastList>(Wds.OverviewForecastListId.Value);

                var units = viewModel.ApiClient.ListObjectCache.Get<ListUnit>();
                var unitConverter = new UnitConverterConsumption(
                    Wds.UnitSystem,
                    Wds.ConsumptionWeightUnitId,
                    units
                );
                // Pre-sized to the number of forecast values.
                var forecastValues = new Dictionary<int, double?>(forecastList.ForecastValues.Count);

                foreach (var forecastValue in forecastList.ForecastValues)
                {
                    // The converted value is also written back into the loaded list's own value
                    // objects.
                    forecastValue.Value = unitConverter.ConvertValueFromBaseToUnitSystem(forecastValue.Value);
                    // If formula ids repeat, the last value wins.
                    forecastValues[forecastValue.FormulaId] = forecastValue.Value;
                }
                ListRecipe.ForecastValues = forecastValues;
            }
        }
        else
        {
            // No overview list set means no forecast values are shown.
            ListRecipe.ForecastValues = [];
        }
    }

    public static void UpdateForecastValues(WorkingDataSet Wds, ViewModelBase viewModel, ForecastList forecastList)
    {
        // Other lists are ignored. A null overview id never matches.
        if (forecastList.Id == Wds.OverviewForecastListId)
        {
            var units = viewModel.ApiClient.ListObjectCache.Get<ListUnit>();
            var unitConverter = new UnitConverterConsumption(
                Wds.UnitSystem,
                Wds.ConsumptionWeightUnitId,
                units
            );
            var forecastValues = new Dictionary<int, double?>();

            foreach (var forecastValue in forecastList.ForecastValues)
            {
                // Unlike ApplyForecastValues, this leaves the caller's forecast values
                // unconverted.
                var convertedValue = unitConverter.ConvertValueFromBaseToUnitSystem(forecastValue.Value);
                forecastValues[forecastValue.FormulaId] = convertedValue;
            }
            ListRecipe.ForecastValues = forecastValues;
        }
    }
}
