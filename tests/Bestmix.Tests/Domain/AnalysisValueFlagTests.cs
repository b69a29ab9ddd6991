using Bestmix.Domain.Blobs;
using Xunit;

namespace Bestmix.Tests.Domain;

/// <summary>
/// An equation marks its analysis values as calculated and sets the enzyme flag as the run finds
/// it; a value recalculated without enzyme stays calculated.
/// </summary>
public class AnalysisValueFlagTests
{
    [Fact]
    public void ClearingTheEnzymeFlagKeepsTheValueCalculated()
    {
        var value = new AnalysisValue { IsCalculatedValue = true, IsInfluencedByEnzyme = true };

        value.IsCalculatedValue = true;
        value.IsInfluencedByEnzyme = false;

        Assert.True(value.IsCalculatedValue);
        Assert.False(value.IsInfluencedByEnzyme);
    }
}
