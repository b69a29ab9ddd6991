using Bestmix.Domain.Blobs.Labels;
using Xunit;

namespace Bestmix.Tests.Domain;

/// <summary>
/// A label's XML export builds its nodes in Sequence order; SetSequences numbers the tree depth
/// first, siblings by their position, whatever order the nodes are stored in.
/// </summary>
public class ExportXmlStructureTests
{
    [Fact]
    public void SiblingsAreNumberedByPositionNotByStorageOrder()
    {
        var root = new ExportXmlItemNode(1, "Root");
        var second = new ExportXmlItemNode(2, "Second") { ParentId = 1, SiblingPosition = 1 };
        var first = new ExportXmlItemNode(3, "First") { ParentId = 1, SiblingPosition = 0 };
        var firstChild = new ExportXmlItemNode(4, "FirstChild") { ParentId = 3 };
        var structure = new ExportXMLStructureCollection([root, second, first, firstChild]);

        structure.SetSequences();

        Assert.Equal(new[] { 0, 1, 2, 3 }, new[] { root.Sequence, first.Sequence, firstChild.Sequence, second.Sequence });
    }
}
