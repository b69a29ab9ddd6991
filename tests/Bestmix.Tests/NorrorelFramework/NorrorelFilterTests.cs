/*
 * Builds filters over FilterTestRow from property expressions and checks two things: the text that
 * ToString writes, and the rows that Apply keeps in memory. The cases cover quoting, nullable
 * lists, empty lists and culture-dependent number formatting.
 */
using System.Globalization;
using Norrorel.Framework.DynamicQueries;
using Xunit;

namespace Bestmix.Tests.NorrorelFramework;

/// <summary>
/// Row type whose properties cover a string, a nullable int, a double and a date, so each kind of
/// value formatting can be tested.
/// </summary>
public class FilterTestRow
{
    public string Code { get; set; }
    public int? FolderId { get; set; }
    public double Price { get; set; }
    public DateTime Date { get; set; }
}

public class NorrorelFilterTests
{
    [Fact]
    public void ToString_QuotesStringsAndEscapesQuotes()
    {
        var filter = new NorrorelFilter<FilterTestRow>(x => x.Code, NorrorelFilterOperator.Equals, "O'Neil");
        filter.AddFilterField(NorrorelBooleanOperator.And, x => x.Price, NorrorelFilterOperator.GreaterThan, 2.5);

        // The single quote inside the string is doubled within the quotes, while the double is
        // written bare, and the two clauses are joined by the And operator's name.
        Assert.Equal("[Code] = 'O''Neil' And [Price] > 2.5", filter.ToString());
    }

    [Fact]
    public void AddFilterOrFields_ListWithNull_BecomesInListOrIsNull_InParentheses()
    {
        var filter = new NorrorelFilter<FilterTestRow>();
        filter.AddFilterOrFields(x => x.FolderId, new int?[] { 3, null, 7 });

        // From the list 3, null, 7 the non-null values go into an In list. The null becomes a
        // separate Is Null clause joined by Or, and the whole group is wrapped in parentheses.
        Assert.Equal("( [FolderId] In (3,7) Or [FolderId] Is Null )", filter.ToString());
    }

    [Fact]
    public void AddFilterOrFields_EmptyList_MatchesNothingOrEverything()
    {
        var none = new NorrorelFilter<FilterTestRow>();
        none.AddFilterOrFields(x => x.FolderId, Array.Empty<int>(), showNoneIfEmptyFilter: true);
        var all = new NorrorelFilter<FilterTestRow>();
        all.AddFilterOrFields(x => x.FolderId, Array.Empty<int>());

        // An empty list is written as a comparison with the same constant in both cases. It uses =
        // when showNoneIfEmptyFilter is set and <> when it is not.
        Assert.Equal("[FolderId] = -2147483647", none.ToString());
        Assert.Equal("[FolderId] <> -2147483647", all.ToString());
    }

    [Fact]
    public void Apply_DateValue_KeepsTheRowsOfThatDate()
    {
        var rows = new List<FilterTestRow> { new() { Code = "a", Date = new DateTime(2026, 1, 1) }, new() { Code = "b", Date = new DateTime(2026, 2, 1) } };
        var filter = new NorrorelFilter<FilterTestRow>(x => x.Date, NorrorelFilterOperator.Equals, new DateTime(2026, 1, 1));

        // Only the row dated 1 January has the same value as the filter, so the filter keeps only
        // "a".
        Assert.Equal(new[] { "a" }, filter.Apply(rows).Select(x => x.Code));
    }

    [Fact]
    public void ToString_DoubleValueUnderCommaDecimalCulture_KeepsTheDecimalPoint()
    {
        // CurrentCulture is changed for the thread running the test, so the former culture is
        // saved and set back in finally. Otherwise later tests on the same thread would format
        // under nl-NL.
        var culture = CultureInfo.CurrentCulture;
        try
        {
            // nl-NL uses a comma as its decimal separator. The expected "1.5" therefore shows the
            // filter text is written without the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("nl-NL");
            var filter = new NorrorelFilter<FilterTestRow>(x => x.Price, NorrorelFilterOperator.GreaterThan, 1.5);

            Assert.Equal("[Price] > 1.5", filter.ToString());
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }
}
