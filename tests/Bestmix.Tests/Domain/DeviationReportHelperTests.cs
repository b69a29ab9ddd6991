using Bestmix.Frontend.ViewModels.Helpers;
using Xunit;

namespace Bestmix.Tests.Domain;

// The deviation report shows how far a nutrient or ingredient amount lies outside its limits, once
// in the unit of the value and once as a percentage of the limit that is crossed.
public class DeviationReportHelperTests
{
    [Fact]
    public void BelowTheLowerLimit_IsNegative()
    {
        Assert.Equal(-2, DeviationReportHelper.CalculateDeviation(8, 10, 20, percentual: false)!.Value, 10);
        Assert.Equal(-20, DeviationReportHelper.CalculateDeviation(8, 10, 20, percentual: true)!.Value, 10);
    }

    [Fact]
    public void AboveTheUpperLimit_IsPositive()
    {
        Assert.Equal(5, DeviationReportHelper.CalculateDeviation(25, 10, 20, percentual: false)!.Value, 10);
        Assert.Equal(25, DeviationReportHelper.CalculateDeviation(25, 10, 20, percentual: true)!.Value, 10);
    }

    [Theory]
    [InlineData(10.0)]
    [InlineData(15.0)]
    [InlineData(20.0)]
    public void WithinTheLimits_HasNoDeviation(double value)
    {
        Assert.Null(DeviationReportHelper.CalculateDeviation(value, 10, 20, percentual: false));
        Assert.Null(DeviationReportHelper.CalculateDeviation(value, 10, 20, percentual: true));
    }

    [Fact]
    public void MissingLimits_AreNotChecked()
    {
        Assert.Null(DeviationReportHelper.CalculateDeviation(1000, null, null));
        Assert.Equal(-4, DeviationReportHelper.CalculateDeviation(6, 10, null)!.Value, 10);
        Assert.Equal(3, DeviationReportHelper.CalculateDeviation(23, null, 20)!.Value, 10);
    }

    [Fact]
    public void MissingValue_CountsAsZero()
    {
        Assert.Equal(-10, DeviationReportHelper.CalculateDeviation(null, 10, 20)!.Value, 10);
        Assert.Equal(-100, DeviationReportHelper.CalculateDeviation(null, 10, 20, percentual: true)!.Value, 10);
    }

    [Fact]
    public void WithoutTheFlag_TheDeviationIsAbsolute()
    {
        // The report rows pass the flag explicitly for their percentual columns.
        Assert.Equal(DeviationReportHelper.CalculateDeviation(8, 10, 20, percentual: false), DeviationReportHelper.CalculateDeviation(8, 10, 20));
    }
}
