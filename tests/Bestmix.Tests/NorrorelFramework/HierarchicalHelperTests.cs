/*
 * Checks that HierarchicalHelper.FillAndOrderHierarchy adds missing parents and orders siblings by
 * SiblingPosition, using folders that implement IHierarchical.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Helpers;
using Xunit;

namespace Bestmix.Tests.NorrorelFramework;

public class HierarchicalHelperTests
{
    private class Folder(int id, int? parentId, int siblingPosition) : IHierarchical
    {
        public int HierarchicalId { get; } = id;
        public int? ParentId { get; set; } = parentId;
        public int SiblingPosition { get; set; } = siblingPosition;
    }

    [Fact]
    public void FillAndOrderHierarchy_SiblingsComeOutInSiblingPositionOrder()
    {
        var folders = new[]
        {
            new Folder(1, null, 2), new Folder(2, null, 1),
            new Folder(3, 2, 2), new Folder(4, 2, 1),
        };

        // Only ids 1, 3 and 4 are given. Folder 2 is added as the parent of 3 and 4, comes first
        // at position 1 and is followed by its children 4 then 3, and root 1 comes last.
        var ordered = HierarchicalHelper.FillAndOrderHierarchy(folders, [1, 3, 4]).Select(x => x.HierarchicalId);

        Assert.Equal([2, 4, 3, 1], ordered);
    }
}
