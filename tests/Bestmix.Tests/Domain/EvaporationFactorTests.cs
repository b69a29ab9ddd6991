/*
 * Pins the evaporation helper's conversions between a fractional loss and a multiplier, the
 * two-argument factor from a target and a dry matter, and the report helper's factors between
 * batch amounts and percentages. The expected values fit factor = 1 / (1 - loss). The batch and
 * percentage factors are each other's reciprocal for the same batch weight, and the entityToBatch
 * flag leaves one of them at 1.
 */
using System;
using Bestmix.Domain.Helpers;
using Xunit;

namespace Bestmix.Tests.Domain;

// Evaporation turns the amounts put into a formula into the amounts that come out of it; the
// optimisation and the reports multiply by these factors, so each rule is pinned down here.
public class EvaporationFactorTests
{
    [Theory]
    [InlineData(0.2, 1.25)]
    [InlineData(0.0, 1.0)]
    [InlineData(0.5, 2.0)]
    public void EvaporationFactor_TurnsAFractionalLossIntoAMultiplier(double evaporation, double expected)
    {
        // The last argument compares to 10 decimal places; with a loss of 0.2, 1 / 0.8 = 1.25.
        Assert.Equal(expected, EvaporationFactorHelper.EvaporationFactor(evaporation), 10);
    }

    [Fact]
    public void EvaporationFactor_NoEvaporationGivesOne()
    {
        // The cast picks the nullable overload; a missing value means no loss, so the factor is 1.
        Assert.Equal(1.0, EvaporationFactorHelper.EvaporationFactor((double?)null));
    }

    [Theory]
    [InlineData(0.2)]
    [InlineData(0.35)]
    [InlineData(0.0)]
    public void Evaporation_IsTheInverseOfTheFactor(double evaporation)
    {
        var factor = EvaporationFactorHelper.EvaporationFactor(evaporation);

        Assert.Equal(evaporation, EvaporationFactorHelper.Evaporation(factor), 10);
    }

    [Fact]
    public void EvaporationFactor_TotalLossDividesByZero()
    {
        // Error path the callers must guard: a loss of 100 % has no finite factor.
        Assert.True(double.IsPositiveInfinity(EvaporationFactorHelper.EvaporationFactor(1.0)));
    }

    [Fact]
    public void EvaporationTillFactor_IsTheTargetOverTheDryMatter()
    {
        // 60 / 50 = 1.2; no target gives 0, and 0 / 0 gives NaN rather than throwing.
        Assert.Equal(1.2, EvaporationFactorHelper.EvaporationFactor(60, 50), 10);
        Assert.Equal(0.0, EvaporationFactorHelper.EvaporationFactor((double?)null, 50));
        Assert.True(double.IsNaN(EvaporationFactorHelper.EvaporationFactor(0, 0)));
    }

    [Theory]
    [InlineData(200.0, 0.5)]
    [InlineData(50.0, 2.0)]
    public void PercentageFactor_ConvertsBatchAmountsToPercentages(double batchWeight, double expected)
    {
        // With entityToBatch true the percentage factor is 100 over the batch weight, so 200 gives
        // 0.5 and 50 gives 2; with false it stays 1.
        Assert.Equal(expected, DomainReportHelper.GetPercentageFactor(batchWeight, entityToBatch: true), 10);
        Assert.Equal(1.0, DomainReportHelper.GetPercentageFactor(batchWeight, entityToBatch: false));
    }

    [Theory]
    [InlineData(200.0, 2.0)]
    [InlineData(50.0, 0.5)]
    public void BatchFactor_ConvertsPercentagesToBatchAmounts(double batchWeight, double expected)
    {
        Assert.Equal(expected, DomainReportHelper.GetBatchFactor(batchWeight, entityToBatch: false), 10);
        Assert.Equal(1.0, DomainReportHelper.GetBatchFactor(batchWeight, entityToBatch: true));
    }

    [Theory]
    [InlineData(200.0)]
    [InlineData(1000.0)]
    public void PercentageAndBatchFactors_CancelOut(double batchWeight)
    {
        var toPercent = DomainReportHelper.GetPercentageFactor(batchWeight, entityToBatch: true);
        var toBatch = DomainReportHelper.GetBatchFactor(batchWeight, entityToBatch: false);

        Assert.Equal(1.0, toPercent * toBatch, 10);
    }
}
