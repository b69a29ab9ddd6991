/*
 * Builds the HTML for a claim layout component laid out in columns, with a separate column per
 * language. It checks the width written for the table.
 */
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Reporting.Labeling.Builders.Html;
using Xunit;

namespace Bestmix.Tests.Reporting;

[Collection("NorrorelCatalogues")]
public class LabelHtmlBuilderClaimTests : IClassFixture<ReportingCatalogueFixture>
{
    [Fact]
    public void ClaimColumns_InSeparateLanguageColumns_MakeATableAsWideAsAllTheirCells()
    {
        // SeparateLanguageColumns gives each print language its own description and value columns.
        var settings = new LayoutSettingsClaim { Format = LayoutComponentFormat.Columns.Name, SeparateLanguageColumns = true, NumberOfColumns = 1 };
        settings.DescriptionColumnOrder.Show = true;
        settings.DescriptionColumnOrder.Width = 40;
        settings.ValueColumnOrder.Show = true;
        settings.ValueColumnOrder.Width = 20;
        // The value column gets a sequence of 1, and both columns are shown.
        settings.ValueColumnOrder.Sequence = 1;
        var data = new LayoutComponentClaimData
        {
            PrintSettings = new LabelPrintSettings(1, [2]),
            Claims = [new() { Code = "C", Descriptions = ["Low fat", "Peu gras"], PrintValue = true, Values = ["yes", "oui"] }],
        };

        var html = new LabelHtmlBuilderClaim(data, settings).BuildLabelString();

        // A description of 40 and a value of 20 in each of two languages: 120.
        Assert.Contains("width:120'", html);
    }
}
