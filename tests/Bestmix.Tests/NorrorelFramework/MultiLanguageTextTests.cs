/*
 * Checks that a MultiLanguageText with null text orders before one with text, whichever side the
 * comparison is made from.
 */
using Norrorel.Framework.Blobs;
using Xunit;

namespace Bestmix.Tests.NorrorelFramework;

public class MultiLanguageTextTests
{
    [Fact]
    public void CompareTo_NullTextSortsBeforeText_InBothDirections()
    {
        // The cast picks the string constructor overload for the null argument.
        var empty = new MultiLanguageText((string)null);
        var text = new MultiLanguageText("Box");

        Assert.True(empty.CompareTo(text) < 0);
        Assert.True(text.CompareTo(empty) > 0);
    }
}
