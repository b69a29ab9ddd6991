using Bestmix.Domain.NorrorelEnums;
using System;

namespace Bestmix.Frontend.ViewModels.Helpers
{
    public static class ChartConverter
    {
        /// <summary>
        /// Mapping is by member name, so each value's Name must match a NorrorelChartType member
        /// exactly; Enum.Parse throws ArgumentException otherwise.
        /// </summary>
        public static Norrorel.Framework.Reporting.Charting.NorrorelChartType ToNorrorelChartType(this BestmixChartType chartType)
        {
            return (Norrorel.Framework.Reporting.Charting.NorrorelChartType)Enum.Parse(
                typeof(Norrorel.Framework.Reporting.Charting.NorrorelChartType), chartType.Name);
        }

        /// <summary>
        /// Same name-based mapping as above, for chart models.
        /// </summary>
        public static Norrorel.Framework.Reporting.Charting.NorrorelChartModel ToNorrorelChartModel(this BestmixChartModel chartModel)
        {
            return (Norrorel.Framework.Reporting.Charting.NorrorelChartModel)Enum.Parse(
                typeof(Norrorel.Framework.Reporting.Charting.NorrorelChartModel), chartModel.Name);
        }
    }
}
