/*
 * Immutable pair of source and target node ids; a source id of int.MinValue marks a target-only
 * pair.
 */
namespace Bestmix.Business.Helpers.Multiblend;
public struct SourceAndTargetNodeIds
{
    public SourceAndTargetNodeIds(int sourceNodeId, int targetNodeId)
    {
        SourceNodeId = sourceNodeId;
        TargetNodeId = targetNodeId;
    }

    public int SourceNodeId { get; }

    public int TargetNodeId { get; }

    public bool IsTargetOnly => SourceNodeId == int.MinValue;
}
