/*
 * Pie-chart report control whose settings are designer properties serialized with the report. The
 * settings cover the data table and value column, a binding expression for composition values, a
 * caption text id, legend position and fonts. Composition evaluates the binding expression against
 * the report's data source on each access. ValueObjects is filled from outside by expression
 * binding. Library texts come from the API through GetTexts and are cached after the first
 * non-null result. SetLegendPosition turns the stored position name into chart legend alignments.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.WpfControls.Controls.Reporting.Helpers;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Reporting;
using DevExpress.Drawing;
using DevExpress.Utils.Serializing;
using DevExpress.XtraCharts;
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.UserDesigner;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.ListObjects;
using Bestmix.Reporting.Reports.ReportProperty;
using Bestmix.Reporting.Reports.Table;

namespace Bestmix.Frontend.Views.ReportControls;

[ToolboxItem(true)]
[DisplayName("Pie graph")]
[XRToolboxSubcategory(toolboxCategory: -1, subcategory: 38)]
public class ReportChartPieControl : XRChart
{
    /// <summary>
    /// Backing field that lets the DataTable setter refresh the column converter.
    /// </summary>
    private string _dataTable;
    /// <summary>
    /// Null until GetTexts first returns a list; a null result leaves it empty and the API is
    /// called again.
    /// </summary>
    private IList<ListLibrary> _texts;

    [XtraSerializableProperty]
    [Browsable(true), Bindable(false), Category("Graph Design"), DisplayName("Caption text id")]
    public int LibaryId { get; set; } = -1;

    [XtraSerializableProperty]
    [Browsable(true), Bindable(false), Category("Graph Design"), DisplayName("Show legend")]
    public bool ShowLegend { get; set; } = true;

    /// <summary>
    /// Set by the report's expression binding before printing (ReportControlRegistrar registers
    /// it for BeforePrint).
    /// </summary>
    [Bindable(true)]
    [Browsable(false)]
    public IEnumerable<object> ValueObjects { get; set; }

    private bool chartCreated = false;

    public ReportChartPieControl()
    {
    }

    [XtraSerializableProperty]
    [Browsable(true), Bindable(false), Category("Graph Data"),
     DisplayName("Report binding expression")]
    public string ReportBindingExpression { get; set; }

    /// <summary>
    /// Typed as a string so DataTablesConverter can offer the table names in the property grid.
    /// </summary>
    [XtraSerializableProperty]
    [Browsable(true), Bindable(false), Category("Graph Data"), DisplayName("Data table"),
     TypeConverter(typeof(DataTablesConverter))]
    public virtual string DataTable
    {
        get => _dataTable;
        set
        {
            _dataTable = value;
            // Runs on every assignment, including null, so the converter always reflects the table
            // currently set.
            DataColumnsConverter.Refresh(_dataTable);
        }
    }

    [XtraSerializableProperty]
    [Browsable(true), Bindable(false), Category("Graph Data"),
     DisplayName("Value field name"), TypeConverter(typeof(ValueDataColumnsConverter))]
    public virtual string Value { get; set; }

    [XtraSerializableProperty]
    [Browsable(true), Bindable(false), Category("Graph Design"), DisplayName("Caption font")]
    public DXFont PieFont { get; set; }

    /// <summary>
    /// Compared by name against BestmixChartLegendPosition entries in SetLegendPosition. Any other
    /// value, including null, gives bottom-left placement.
    /// </summary>
    [XtraSerializableProperty]
    [Browsable(true), Bindable(false), Category("Graph Design"), DisplayName("Legend position")]
    public string LegendPositionName
    { get; set; }


    [XtraSerializableProperty]
    [Browsable(true), Bindable(false), Category("Graph Design"),
     DisplayName("Legend description"), TypeConverter(typeof(ValueDataColumnsConverter))]
    public virtual string LegendDescription { get; set; }

    [XtraSerializableProperty]
    [Browsable(true), Bindable(false), Category("Graph Design"), DisplayName("Legend font")]
    public DXFont LegendFont { get; set; }

    /// <summary>
    /// Null when there is no report, no data source or an empty expression. It is also null when
    /// the result is not IEnumerable&lt;ReportFormulaCompositionValue&gt;, because of the as-cast.
    /// </summary>
    public IEnumerable<ReportFormulaCompositionValue> Composition =>
        Report?.DataSource != null &&
        ReportBindingExpression.IsNotNullOrEmpty()
            ? ReportControlHelper.GetReportData(Report.DataSource as NorrorelReportDataSource, ReportBindingExpression) as
            IEnumerable<ReportFormulaCompositionValue>
            : null;

    public int LanguageId => ReportControlHelper.GetReportLanguageId(Report);

    /// <summary>
    /// Blocks the calling thread on the async API request through AsyncHelpers.RunSync, then stores
    /// the list in _texts for later calls.
    /// </summary>
    public IList<ListLibrary> GetTexts() => _texts ??= AsyncHelpers.RunSync(async () =>
        await ApiClient.GetListObjects<ListLibrary>(null, false));

    /// <summary>
    /// Resolved from the current application on each access rather than held by the control.
    /// </summary>
    private INorrorelApiClient ApiClient => NorrorelApplication.CurrentApplication.ApiClient;

    /// <summary>
    /// Each named position picks an outside horizontal alignment, which places the legend beside
    /// the pie, plus a top or bottom edge. For example, "TopLeft" gives LeftOutside and Top; an
    /// unmatched name gives LeftOutside and Bottom.
    /// </summary>
    private void SetLegendPosition()
    {
        if (LegendPositionName == BestmixChartLegendPosition.TopRight.Name)
        {
            Legend.AlignmentHorizontal = LegendAlignmentHorizontal.RightOutside;
            Legend.AlignmentVertical = LegendAlignmentVertical.Top;
        }
        else if (LegendPositionName == BestmixChartLegendPosition.TopLeft.Name)
        {
            Legend.AlignmentHorizontal = LegendAlignmentHorizontal.LeftOutside;
            Legend.AlignmentVertical = LegendAlignmentVertical.Top;
        }
        else if (LegendPositionName == BestmixChartLegendPosition.BottomRight.Name)
        {
            Legend.AlignmentHorizontal = LegendAlignmentHorizontal.RightOutside;
            Legend.AlignmentVertical = LegendAlignmentVertical.Bottom;
        }
        else
        {
            Legend.AlignmentHorizontal = LegendAlignmentHorizontal.LeftOutside;
            Legend.AlignmentVertical = LegendAlignmentVertical.Bottom;
        }
    }
}
