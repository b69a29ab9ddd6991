/*
 * Builds the HTML for a GHS ingredient-statements component and counts the header and data cells
 * it writes.
 */
using System.Text.RegularExpressions;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Reporting.Labeling.Builders.Html;
using Xunit;

namespace Bestmix.Tests.Reporting;

[Collection("NorrorelCatalogues")]
public class LabelHtmlBuilderGhsTests : IClassFixture<ReportingCatalogueFixture>
{
    [Fact]
    public void IngredientTable_HasAHeaderCellForEachDataCell()
    {
        // One ingredient, without signal words, in a layout of two ingredient blocks per row.
        var settings = new LayoutSettingsGhs { GhsLayoutComponentTypeName = "LabelStatementsIngredient", ShowHeader = true, NumberOfColumns = 2 };
        settings.CasNumberColumnOrder.Show = true;
        // The signal word column is shown even though the ingredient has no signal words, so it
        // must still produce a cell.
        settings.SignalWordColumnOrder.Show = true;
        settings.SignalWordColumnOrder.Sequence = 1;
        // The header map also has a "%" entry, for a column that is not shown.
        var data = new LayoutComponentGhsData
        {
            PrintSettings = new LabelPrintSettings(1),
            HeaderRows = new() { ["CasNumberColumnOrder"] = ["CAS"], ["SignalWordColumnOrder"] = ["Signal word"], ["PercentColumnOrder"] = ["%"] },
            GhsRows = [new() { CasNumber = "50-00-0", SignalWordsDict = [] }],
        };

        var html = new LabelHtmlBuilderGhs(data, settings).BuildLabelString();

        // Two header cells and two data cells, CAS and signal word, are expected. The "%" header
        // and the second ingredient block that the two-column layout has room for add no header
        // cell.
        Assert.Equal(2, Regex.Matches(html, "<th ").Count);
        Assert.Equal(2, Regex.Matches(html, "<td ").Count);
    }
}
