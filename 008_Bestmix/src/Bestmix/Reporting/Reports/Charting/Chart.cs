/*
 * Plain data holders for charts: each series carries its colour, legend and line labels, a list of
 * points with an untyped X and a numeric Y, decimal settings, a chart type name and a flag for
 * showing values.
 */
using System.Collections.Generic;
using System.Linq.Dynamic.Core;
using DevExpress.XtraCharts;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Reporting.Reports.Charting;

public class ChartPoint
{
    public object X { get; set; }
    public double Y { get; set; }

}

public class ChartSerieDto
{
    public NorrorelColor Color { get; set; }
    public string LegendLabel { get; set; }
    public string LineLabel { get; set; }
    public List<ChartPoint> ChartPoints { get; set; }
    public int NumberOfDecimals { get; set; }
    public int? NumberOfDecimalsOnReport{ get; set; }

    public string ChartTypeName { get; set; }
    public bool ShowValuesOnGraph { get; set; }

}
