/*
 * Checks that the Use flag of an external material constraint keeps the value last set, even after
 * a minimum is given.
 */
using Bestmix.Domain.Blobs;
using Xunit;

namespace Bestmix.Tests.Domain;

public class ExternalMaterialConstraintTests
{
    [Fact]
    public void SettingUse_IsKept()
    {
        var constraint = new ExternalMaterialConstraint();

        constraint.Use = true;
        Assert.True(constraint.Use);

        constraint.Minimum = 2.0;
        constraint.Use = false;
        Assert.False(constraint.Use);
    }
}
