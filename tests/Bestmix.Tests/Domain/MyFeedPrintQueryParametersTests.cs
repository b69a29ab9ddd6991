using System.Globalization;
using Bestmix.Domain.Dtos.MyFeedPrint;
using Xunit;

namespace Bestmix.Tests.Domain;

// The footprint service reads its numbers with a decimal point, whatever culture the client runs in.
public class MyFeedPrintQueryParametersTests
{
    [Fact]
    public void ToString_UsesADecimalPointUnderADecimalCommaCulture()
    {
        var previous = CultureInfo.CurrentCulture;
        try
        {
            CultureInfo.CurrentCulture = new CultureInfo("nl-NL");
            var parameters = new MyFeedPrintQueryParameters { BestmixCode = "W01", DryMatter = 88.5, TruckDistance = 12.75 };

            var query = parameters.ToString();

            Assert.Equal("bestmix_code=W01&dry_matter=88.5&truck_distance=12.75", query);
        }
        finally
        {
            CultureInfo.CurrentCulture = previous;
        }
    }
}
