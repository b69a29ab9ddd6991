/*
 * Checks that the label HTML table builder writes each header width and the empty row height, in
 * pixels, into the style attribute of its th or td tag, with the span as colspan and the bottom
 * border inside the style.
 */
using System.Text.RegularExpressions;
using Bestmix.Reporting.Labeling.Builders.Html;
using Norrorel.Framework.NorrorelEnums;
using Xunit;

namespace Bestmix.Tests.Reporting;

[Collection("NorrorelCatalogues")]
public class LabelHtmlTableBuilderTests : IClassFixture<ReportingCatalogueFixture>
{
    [Fact]
    public void HeadersAndEmptyRows_SetTheirSizeInTheStyleAttribute()
    {
        var lb = new LabelHtmlTableBuilder();
        lb.AddTableHeader("A", 40, NorrorelAlignment.Left);
        lb.AddTableHeader("B", 50, span: 2);
        lb.AddTableHeaderWithBottomBorder("C", 60);
        lb.AddEmptyRow(20);

        // Takes the attributes of each th or td tag in output order, one tag per builder call
        // above.
        var styles = Regex.Matches(lb.ToString(), "<t[hd] ([^>]*)>").Select(x => x.Groups[1].Value).ToList();

        Assert.Equal(4, styles.Count);
        Assert.Matches("^style='width:40px' ", styles[0]);
        Assert.Matches("^style='width:50px' .* colspan='2'$", styles[1]);
        Assert.Matches(" style='width:60px;border-bottom: 1px solid black;'$", styles[2]);
        Assert.Equal("style='height:20px'", styles[3]);
    }
}
