/*
 * Checks that a parametrics control placed in a report without a data source has no table rows
 * once the document has been created.
 */
using Bestmix.Frontend.Views.ReportControls;
using DevExpress.XtraReports.UI;
using Xunit;

namespace Bestmix.Tests.Reporting;

public class ReportParametricsTests
{
    [Fact]
    public void ParametricsTable_WithoutADataSource_PrintsNoRows()
    {
        var report = new XtraReport();
        var band = new DetailBand();
        report.Bands.Add(band);
        var table = new ReportParametricsControl();
        band.Controls.Add(table);

        report.CreateDocument();

        Assert.Empty(table.Rows);
    }
}
