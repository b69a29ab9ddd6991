/*
 * Carries the inputs for calculating forecast list compare report rows: the selected forecast list
 * and formula ids, the forecast-for type by name, and whether empty values are shown.
 */
using System.Collections.ObjectModel;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.Report
{
    public class CalculateForecastListCompareReportRowsArg : CustomFunctionArgument
    {
        public CalculateForecastListCompareReportRowsArg(ReadOnlyCollection<int> selectedForecastListIds, ReadOnlyCollection<int> selectedFormulaIds, string forecastForTypeName, bool showEmptyValues)
        {
            SelectedForecastListIds = selectedForecastListIds;
            SelectedFormulaIds = selectedFormulaIds;
            ForecastForTypeName = forecastForTypeName;
            ShowEmptyValues = showEmptyValues;
        }

        public ReadOnlyCollection<int> SelectedForecastListIds { get; set; }
        public ReadOnlyCollection<int> SelectedFormulaIds { get; set; }
        public string ForecastForTypeName { get; set; }
        public bool ShowEmptyValues { get; set; }

        /// <summary>
        /// Resolved from the name on each read and left out of JSON, so only the name is
        /// serialized.
        /// </summary>
        [JsonIgnore]
        public BestmixForecastForType ForecastForType => BestmixForecastForType.GetByName(ForecastForTypeName);
    }
}
