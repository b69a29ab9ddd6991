using Bestmix.Domain.Dtos.Parametrics;
using Xunit;

namespace Bestmix.Tests.Domain;

public class FromTillStepTests
{
    // A zero step gives no step count; the optimizer then steps through the sensitivity range.
    [Fact]
    public void CalculateStepValues_ZeroStepGivesNoValues()
    {
        Assert.Empty(new FromTillStep(0, 10, 0).CalculateStepValues());
    }
}
