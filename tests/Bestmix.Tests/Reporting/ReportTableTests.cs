/*
 * Checks the lookup containers for loading-sheet step values, and the builder that lays columns
 * out as report sub-tables. The containers are keyed by material, step and concentrate flag, with
 * a dry-matter step added in the dry-matter container. The builder tests each put a table into a
 * new report, build it from columns, then read back the nested XRTable rows and cells.
 */
using Bestmix.Domain.Dtos.Report;
using Bestmix.Reporting.Helpers;
using DevExpress.XtraReports.UI;
using Norrorel.Framework.Core;
using Norrorel.Framework.NorrorelEnums;
using Xunit;

namespace Bestmix.Tests.Reporting;

public class ReportTableTests
{
    private static readonly NorrorelTypedId Wheat = NorrorelTypedId.Create("Ingredient", 1);
    private static readonly NorrorelTypedId Barley = NorrorelTypedId.Create("Ingredient", 2);

    [Fact]
    public void StepValues_AreFoundByMaterialStepAndConcentrate()
    {
        // Wheat has two rows at step 2 that differ only in the concentrate flag, so both lookups
        // at step 2 must tell them apart by that flag.
        var values = new StepValuesContainer(
        [
            new ReportLoadingSheetRow(Wheat, 1, false) { Value = 10 },
            new ReportLoadingSheetRow(Wheat, 2, false) { Value = 20 },
            new ReportLoadingSheetRow(Wheat, 2, true) { Value = 5 },
            new ReportLoadingSheetRow(Barley, 1, false) { Value = null },
        ]);

        Assert.Equal(20, values[new StepValuesKey(Wheat, 2, false)]);
        Assert.Equal(5, values[new StepValuesKey(Wheat, 2, true)]);
        // A null value reads as 0, and so does a key with no row.
        Assert.Equal(0, values[new StepValuesKey(Barley, 1, false)]);
        Assert.Equal(0, values[new StepValuesKey(Barley, 3, false)]);
    }

    [Fact]
    public void DryMatterStepValues_LastRowWinsPerDryMatterStep()
    {
        // The first two rows share material, step, dry-matter step and flag. The container is
        // expected to keep the later value, 4.
        var values = new DryMatterStepValuesContainer(
        [
            new ReportLoadingSheetRow(Wheat, 1, 1, false) { Value = 3 },
            new ReportLoadingSheetRow(Wheat, 1, 1, false) { Value = 4 },
            new ReportLoadingSheetRow(Wheat, 1, 2, false) { Value = 7 },
        ]);

        Assert.Equal(4, values[new DryMatterStepValuesKey(Wheat, 1, 1, false)]);
        Assert.Equal(7, values[new DryMatterStepValuesKey(Wheat, 1, 2, false)]);
    }

    [Fact]
    public void TableBuilder_PutsHeaderAndOneRowPerValueInASubTable()
    {
        var table = AddTableToReport();
        var builder = new ReportTableBuilder(table, new ReportTableSettings { HeaderRowHeight = 10, DataRowHeight = 10, ShowBorders = true });

        builder.BuildTable(
        [
            new ColumnToPrint { HeaderText = "Code", Width = 100, FormattedValues = ["A", "B"], Alignment = NorrorelAlignment.Left },
            new ColumnToPrint { HeaderText = "Value", Width = 100, FormattedValues = ["1", "2"], Alignment = NorrorelAlignment.Right },
        ]);

        // The outer table is expected to hold one row with one cell, whose only control is the
        // sub-table. That sub-table holds the header row first, then one row per value.
        var subTable = Assert.IsType<XRTable>(Assert.Single(Assert.Single(table.Rows).Cells).Controls.Single());
        Assert.Equal(
        [
            ["Code", "Value"],
            ["A", "1"],
            ["B", "2"],
        ], subTable.Rows.Select(r => r.Cells.Select(c => c.Text).ToArray()).ToArray());
    }

    [Fact]
    public void TableBuilder_SplitsColumnsWiderThanThePageIntoSubTables()
    {
        var table = AddTableToReport();
        // The two 1000-wide columns plus the 10 spacer come to 2010, more than the page width, so
        // each column has to go to its own sub-table.
        var builder = new ReportTableBuilder(table, new ReportTableSettings { HeaderRowHeight = 10, DataRowHeight = 10, ColumnSpacerWidth = 10 });
        // The printable width of a default report is 650 hundredths of an inch, about 1651 tenths of a millimetre.
        builder.BuildTable(
        [
            new ColumnToPrint { HeaderText = "First", Width = 1000, FormattedValues = ["a"], Alignment = NorrorelAlignment.Left },
            new ColumnToPrint { HeaderText = "Second", Width = 1000, FormattedValues = ["b"], Alignment = NorrorelAlignment.Left },
        ]);

        // Two sub-table rows with a spacer row between them.
        Assert.Equal(3, table.Rows.Count);
        // Row 1 is the spacer, so the two sub-tables sit in rows 0 and 2.
        var first = (XRTable)table.Rows[0].Cells[0].Controls.Single();
        var second = (XRTable)table.Rows[2].Cells[0].Controls.Single();
        Assert.Equal("First", first.Rows[0].Cells[0].Text);
        // Row 0 of each sub-table is the header, so row 1 holds the second column's value, "b".
        Assert.Equal("b", second.Rows[1].Cells[0].Text);
    }

    /// <summary>
    /// The table sits in the detail band of a new default report, so the builder has a report page
    /// whose width it can lay the columns out against.
    /// </summary>
    private static XRTable AddTableToReport()
    {
        var report = new XtraReport();
        var band = new DetailBand();
        report.Bands.Add(band);
        var table = new XRTable();
        band.Controls.Add(table);
        return table;
    }
}
