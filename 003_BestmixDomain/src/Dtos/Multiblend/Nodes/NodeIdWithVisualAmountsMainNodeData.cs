/*
 * Pairs a node id with that node's visual main amounts. Because that data is a struct, this holds
 * a copy taken at construction.
 */
namespace Bestmix.Domain.Dtos.Multiblend.Nodes;

public class NodeIdWithVisualAmountsMainNodeData
{
    public NodeIdWithVisualAmountsMainNodeData(int nodeId, VisualAmountsMainNodeData visualAmountsMainNodeData)
    {
        NodeId = nodeId;
        VisualAmountsMainNodeData = visualAmountsMainNodeData;
    }
    
    public int NodeId { get; }

    public VisualAmountsMainNodeData VisualAmountsMainNodeData { get; }
}
