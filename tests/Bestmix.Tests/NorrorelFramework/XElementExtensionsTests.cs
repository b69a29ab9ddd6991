using System.Xml.Linq;
using Norrorel.Framework.Extensions;
using Xunit;

namespace Bestmix.Tests.NorrorelFramework;

public class XElementExtensionsTests
{
    [Fact]
    public void ToSafeXmlString_MixedContent_CleansTheTextNextToChildElements()
    {
        // A control character in the text next to a child element. It is removed, and the child
        // element is kept.
        var element = new XElement("Label", "Wheat\u0001 flour", new XElement("Code", "W1"));

        Assert.Equal("<Label>Wheat flour<Code>W1</Code></Label>", element.ToSafeXmlString());
    }
}
