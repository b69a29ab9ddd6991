/*
 * A node of the composition tree, linked to its parent and children, with walks over ancestors,
 * leaves and descendants. AddChild is the only place Parent is set, so parent and child links stay
 * consistent.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;

namespace Bestmix.Business.Helpers.Formulas.ConsolidatedCompositions;

public class CompositionTreeNode
{
    public NorrorelTypedId MaterialTypedId { get; set; }
    public bool MaterialIsABlockedFormula { get; set; }
    public bool IsPartOfConcentrate { get; set; }
    public int SiteId { get; set; }
    public bool IsRootNode => Parent == null;
    public bool IsLeafNode => Children == null;
    public CompositionTreeNode? Parent { get; private set; }
    public List<CompositionTreeNode>? Children { get; private set; }
    public CompositionValue? CompositionValue { get; set; }

    public void AddChild(CompositionTreeNode treeNode)
    {
        // Children stays null until the first child is added, which is what IsLeafNode tests.
        Children ??= [];

        treeNode.Parent = this;
        Children.Add(treeNode);
    }

    public IEnumerable<CompositionTreeNode> Ancestors
    {
        get
        {
            if (Parent != null)
            {
                // Yields the parent first, then climbs lazily to the root.
                yield return Parent;
                foreach (CompositionTreeNode compositionTreeNode in Parent.Ancestors)
                {
                    yield return compositionTreeNode;
                }
            }
        }
    }

    public IEnumerable<CompositionTreeNode> GetLeafNodes()
    {
        // A node without children yields no leaves, not itself, so a lone root gives an empty
        // sequence.
        if (IsLeafNode)
        {
            return [];
        }

        return Children!.SelectMany(child => child.IsLeafNode ? new[] { child } : child.GetLeafNodes());
    }

    public IEnumerable<CompositionTreeNode> GetAllDescendantNodes()
    {
        if (IsLeafNode)
        {
            return [];
        }

        var descendantNodes = Children!.SelectMany(child => child.GetAllDescendantNodes());

        // Direct children come first, followed by each child's subtree in turn.
        return Children!.Concat(descendantNodes);
    }
}
