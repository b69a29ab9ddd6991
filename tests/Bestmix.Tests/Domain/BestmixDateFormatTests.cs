/*
 * Checks that DateFormat2 renders 5 March 2024 as day-month-year with dashes, with the invariant
 * culture set for the call and the caller's culture restored in finally.
 */
using System;
using System.Globalization;
using Bestmix.Domain.NorrorelEnums;
using Xunit;

namespace Bestmix.Tests.Domain;

[Collection("NorrorelCatalogues")]
public class BestmixDateFormatTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public void FormatDate_SecondFormatUsesDashesOnly()
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        try
        {
            Assert.Equal("05-03-2024", BestmixDateFormat.FormatDate(new DateTime(2024, 3, 5), BestmixDateFormat.DateFormat2));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }
}
