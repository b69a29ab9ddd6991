/*
 * Turns a table-typed parameter value into chart series: one parameter column is the x-axis and
 * every other column can give up to three series (measured value, reference value, and their
 * difference), each switched on by that column's colour setting. MapToChartSeries checks the input
 * and indexes the measured and reference rows by row index. GetChartSeriesForParameter then builds
 * each series by passing a per-row y-value function to GetChartPoints. GetChartPoints pairs that
 * y-value with the x cell taken from the measured rows.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Charting;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Reporting.Reports.Charting;

public static class ChartSeriesMapper
{
    public static List<ChartSerieDto> MapToChartSeries(ParameterValue parameterValue, IEnumerable<ParameterChartColorSetting> colorSettings, int languageId)
    {
        // Defaults showReference to true, so reference and difference series are included whenever
        // their colour settings ask for them.
        return MapToChartSeries(parameterValue, colorSettings, languageId, true);
    }

    public static List<ChartSerieDto> MapToChartSeries(ParameterValue parameterValue, IEnumerable<ParameterChartColorSetting> colorSettings, int languageId, bool showReference)
    {
        // Any non-table parameter yields an empty list rather than an error, so callers can pass
        // every parameter without filtering.
        if (parameterValue.DataType != NorrorelDataType.Table) return new List<ChartSerieDto>();

        var tableValue = parameterValue.VisualValue as TableParameterValue;
        var tableRows = tableValue?.TableParameterRowCollection ?? new TableParameterRowCollection();

        var tableReference = parameterValue?.ReferenceVisualValue as TableParameterValue;
        var tableReferenceRows = tableReference?.TableParameterRowCollection ?? new TableParameterRowCollection();

        var tableIds = parameterValue.Parameter?.TableData?.ParameterIds;
        // A chart needs an index column plus at least one value column, so fewer than two column
        // ids gives no series.
        if (tableIds == null || tableIds.Count < 2) return new List<ChartSerieDto>();

        // First throws if no column is flagged as the index. The two-column check above does not
        // guarantee that one is.
        var xAxisParameter = tableIds.First(x => x.IsIndex).Parameter;
        var yAxisParameters = tableIds.Where(x => !x.IsIndex).Select(x => x.Parameter);

        // Only rows that hold values become x positions, and each index is kept once.
        var rowIndexesToPrint = (from x in tableRows where x.HasValues select x.Index).Distinct().ToList();
        if (!rowIndexesToPrint.Any()) return new List<ChartSerieDto>();

        // ToDictionary throws on a repeated row index among rows with values. The Distinct above
        // does not protect these lookups.
        var visualValuesByIndex = tableRows.Where(x => x.HasValues).ToDictionary(x => x.Index);
        var referenceValuesByIndex = tableReferenceRows.Where(x => x.HasValues).ToDictionary(x => x.Index);
       
        // A duplicate ParameterId in the colour settings throws here. A y column with no entry is
        // skipped later.
        var colorSettingsByParameterId = colorSettings.ToDictionary(x => x.ParameterId);

        // Series come out grouped per y column in table order, and within a column in the order
        // value, reference, difference.
        var series = yAxisParameters.SelectMany(yAxisParameter => GetChartSeriesForParameter(rowIndexesToPrint, xAxisParameter, yAxisParameter, visualValuesByIndex, referenceValuesByIndex, colorSettingsByParameterId, languageId, showReference)).ToList();

        return series;
    }

    /// <summary>
    /// An iterator that produces nothing until enumerated. The ToList in the caller runs it once
    /// for each y column.
    /// </summary>
    private static IEnumerable<ChartSerieDto> GetChartSeriesForParameter(
        List<int> rowIndexesToPrint,
        ListParameter xAxisParameter,
        ListParameter yAxisParameter,
        Dictionary<int, TableParameterRow> visualValuesByIndex,
        Dictionary<int, TableParameterRow> referenceValuesByIndex,
        Dictionary<int, ParameterChartColorSetting> colorSettings,
        int languageId,
        bool showReference)
    {
        var yAxisParameterNumberDescription = yAxisParameter.Description.GetText(languageId).DescriptionOrNoDescription();
        // The legend label adds the unit and the line label does not; for example, description
        // "Protein" with unit "%" gives legend "Protein - %" and line label "Protein".
        var yAxisParameterLabel = yAxisParameter.Unit == null ? yAxisParameterNumberDescription : yAxisParameterNumberDescription + " - " + yAxisParameter.Unit.Description.GetText(languageId).DescriptionOrNoDescription();
        var yAxisParameterLineLabel = yAxisParameterNumberDescription;
        var yAxisParameterLegendLabel = yAxisParameterLabel;

        // A y column without a colour setting produces no series at all, even when it has data.
        if (!colorSettings.TryGetValue(yAxisParameter.Id, out var colorSetting)) yield break;


        if (colorSetting.PrintValue)
        {
            // Looks up this column's cell in the measured row. A missing row or cell gives null,
            // and GetChartPoints then drops the point.
            Func<int, double?> getYValue = rowIndex =>
            {
                var visualValuesByIndexValueForKey = visualValuesByIndex.GetValueForKey(rowIndex);
                var visualValue = visualValuesByIndexValueForKey?.ParameterValues.FirstOrDefault(x => x.ParameterId == yAxisParameter.Id);

                return GetYAxisValue(visualValue);
            };

            var valuePoints = GetChartPoints(rowIndexesToPrint, xAxisParameter, getYValue, visualValuesByIndex, languageId);
            if (valuePoints.Any())
            {
                yield return new ChartSerieDto
                {
                    Color = colorSetting.ValueColor,
                    LegendLabel = yAxisParameterLegendLabel,
                    LineLabel = yAxisParameterLineLabel,
                    ChartPoints = valuePoints,
                    NumberOfDecimals = yAxisParameter.NumberOfDecimals,
                    NumberOfDecimalsOnReport = yAxisParameter.NumberOfDecimalsOnReport,
                    ChartTypeName = colorSetting.ValueChartTypeName,
                    ShowValuesOnGraph = colorSetting.ShowValueOnGraph
                };
            }
        }

        if (showReference && colorSetting.PrintReference)
        {
            // Same lookup against the reference rows, keyed by the same row index as the measured
            // rows.
            Func<int, double?> getYValue = rowIndex =>
            {
                var referenceValuesByIndexValueForKey = referenceValuesByIndex.GetValueForKey(rowIndex);
                var referenceValue = referenceValuesByIndexValueForKey?.ParameterValues.FirstOrDefault(x => x.ParameterId == yAxisParameter.Id);

                return GetYAxisValue(referenceValue);
            };

            // The measured rows are passed on purpose: x values and the set of rows always come
            // from the measured table. A reference value therefore plots only where the measured
            // row at that index has an x cell.
            var referencePoints = GetChartPoints(rowIndexesToPrint, xAxisParameter, getYValue, visualValuesByIndex, languageId);
            if (referencePoints.Any())
            {
                yield return new ChartSerieDto
                {
                    Color = colorSetting.ReferenceColor,
                    LegendLabel = (string)BestmixToken.Field_RefAndDescription.WithParams(yAxisParameterLegendLabel),
                    LineLabel = (string)BestmixToken.Field_RefAndDescription.WithParams(yAxisParameterLineLabel),
                    ChartPoints = referencePoints,
                    NumberOfDecimals = yAxisParameter.NumberOfDecimals,
                    NumberOfDecimalsOnReport = yAxisParameter.NumberOfDecimalsOnReport,
                    ChartTypeName = colorSetting.ReferenceChartTypeName,
                    ShowValuesOnGraph = colorSetting.ShowReferenceValueOnGraph
                };
            }
        }



        if (showReference && colorSetting.PrintDifference)
        {
            // Nullable subtraction gives null when either side is missing, so only rows with both
            // values get a difference point; for example, 12.5 measured and 10.0 reference plot as
            // 2.5.
            Func<int, double?> getYValue = rowIndex =>
            {

                var visualValuesByIndexValueForKey = visualValuesByIndex.GetValueForKey(rowIndex);
                var visualValue = visualValuesByIndexValueForKey?.ParameterValues.FirstOrDefault(x => x.ParameterId == yAxisParameter.Id);
                var visualYAxisValue = GetYAxisValue(visualValue);

                var referenceValuesByIndexValueForKey = referenceValuesByIndex.GetValueForKey(rowIndex);
                var referenceValue = referenceValuesByIndexValueForKey?.ParameterValues.FirstOrDefault(x => x.ParameterId == yAxisParameter.Id);
                var referenceYAxisValue = GetYAxisValue(referenceValue);

                return visualYAxisValue - referenceYAxisValue;
            };

            var differencePoints = GetChartPoints(rowIndexesToPrint, xAxisParameter, getYValue, visualValuesByIndex, languageId);
            // A series whose every point was dropped is not returned, so empty lines never reach
            // the chart.
            if (differencePoints.Any())
            {
                yield return new ChartSerieDto
                {
                    Color = colorSetting.DifferenceColor,
                    LegendLabel = (string)BestmixToken.Field_Diff.WithParams(yAxisParameterLegendLabel),
                    LineLabel = (string)BestmixToken.Field_Diff.WithParams(yAxisParameterLineLabel),
                    ChartPoints = differencePoints,
                    NumberOfDecimals = yAxisParameter.NumberOfDecimals,
                    NumberOfDecimalsOnReport = yAxisParameter.NumberOfDecimalsOnReport,
                    ChartTypeName = colorSetting.DifferenceChartTypeName,
                    ShowValuesOnGraph = colorSetting.ShowDifferenceValueOnGraph
                };
            }
        }
    }

    private static List<ChartPoint> GetChartPoints(List<int> rowIndexesToPrint, ListParameter xAxisParameter, Func<int, double?> getYValue, Dictionary<int, TableParameterRow> visualValuesByIndex, int languageId)
    {
        // Points are sorted by ascending row index, not by x value, so the row order sets the line
        // order.
        var chartPoints = rowIndexesToPrint.OrderBy(rowIndex => rowIndex)
            .Select(rowIndex =>
            {
                if (visualValuesByIndex.TryGetValue(rowIndex, out var row))
                {
                    var xAxisVisualValue = row.ParameterValues.FirstOrDefault(x => x.ParameterId == xAxisParameter.Id);
                    var xAxisValue = GetXAxisValue(xAxisVisualValue, languageId);
                    var yAxisValue = getYValue(rowIndex);
                    // A point is kept only when both x and y exist. Otherwise null is returned and
                    // filtered out just below.
                    if (xAxisValue != null && yAxisValue != null)
                        return new ChartPoint
                        {
                            X = xAxisValue,
                            Y = yAxisValue.Value
                        };
                }

                return null;
            }).Where(chartPoint => chartPoint != null).ToList();

        return chartPoints;
    }

    /// <summary>
    /// Returns object because the x-axis can hold a number, a list entry or text.
    /// </summary>
    private static object? GetXAxisValue(TableParameterCellValue? cellVisualValue, int languageId)
    {
        if (cellVisualValue == null) return null;

        var raw = cellVisualValue.Value;

        // Unwrap ParameterListValue -> inner Value (ListObject/Token/etc.)
        if (raw is ParameterListValue plv)
            raw = plv.Value;

        // If it's multilanguage, produce a display string
        if (raw is IMultiLanguageTextRead ml)
            raw = ml.GetText(languageId);

        // Any other type is returned unchanged, so numeric or plain x cells keep their original
        // type.
        return raw;
    }

    /// <summary>
    /// Shares the list-value unwrapping with GetXAxisValue but returns only numbers.
    /// </summary>
    private static double? GetYAxisValue(TableParameterCellValue? cellVisualValue)
    {
        if (cellVisualValue == null) return null;

        var raw = cellVisualValue.Value;

        // Unwrap ParameterListValue -> inner Value (ListObject/Token/etc.)
        if (raw is ParameterListValue plv)
            raw = plv.Value;

        // The as double? conversion succeeds only for a boxed double; a boxed int or decimal such
        // as 5 gives null, so that row is left out of the series.
        return raw as double?; // null if not a number
    }
}
