/*
 * Checks that a DisplaySequence set through IHasDisplaySequence, with UseWorkingCopySequence on,
 * reads back as both DisplaySequence and ProjectSequence.
 */
using Bestmix.Domain.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Xunit;

namespace Bestmix.Tests.Domain;

public class FormulaProjectFormulaTests
{
    [Fact]
    public void SettingDisplaySequenceThroughTheInterface_IsKept()
    {
        var entry = new FormulaProjectFormula { UseWorkingCopySequence = true };

        ((IHasDisplaySequence)entry).DisplaySequence = 3;

        Assert.Equal(3, entry.DisplaySequence);
        Assert.Equal(3, entry.ProjectSequence);
    }
}
