using Norrorel.Framework.DynamicQueries;
using Xunit;

namespace Bestmix.Tests.NorrorelFramework;

public class FilterTestRow
{
    public string Code { get; set; }
    public int? FolderId { get; set; }
    public double Price { get; set; }
}

public class NorrorelFilterTests
{
    [Fact]
    public void ToString_QuotesStringsAndEscapesQuotes()
    {
        var filter = new NorrorelFilter<FilterTestRow>(x => x.Code, NorrorelFilterOperator.Equals, "O'Neil");
        filter.AddFilterField(NorrorelBooleanOperator.And, x => x.Price, NorrorelFilterOperator.GreaterThan, 2.5);

        Assert.Equal("[Code] = 'O''Neil' And [Price] > 2.5", filter.ToString());
    }

    [Fact]
    public void AddFilterOrFields_ListWithNull_BecomesInListOrIsNull_InParentheses()
    {
        var filter = new NorrorelFilter<FilterTestRow>();
        filter.AddFilterOrFields(x => x.FolderId, new int?[] { 3, null, 7 });

        Assert.Equal("( [FolderId] In (3,7) Or [FolderId] Is Null )", filter.ToString());
    }

    [Fact]
    public void AddFilterOrFields_EmptyList_MatchesNothingOrEverything()
    {
        var none = new NorrorelFilter<FilterTestRow>();
        none.AddFilterOrFields(x => x.FolderId, Array.Empty<int>(), showNoneIfEmptyFilter: true);
        var all = new NorrorelFilter<FilterTestRow>();
        all.AddFilterOrFields(x => x.FolderId, Array.Empty<int>());

        Assert.Equal("[FolderId] = -2147483647", none.ToString());
        Assert.Equal("[FolderId] <> -2147483647", all.ToString());
    }
}
