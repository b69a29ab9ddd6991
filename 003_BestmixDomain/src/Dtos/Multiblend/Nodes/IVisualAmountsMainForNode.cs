/*
 * Exposes a node's optional main absolute visual amount, which is read-only.
 */
namespace Bestmix.Domain.Dtos.Multiblend.Nodes;

public interface IVisualAmountsMainForNode
{
    double? VisualAmountAbsoluteMain { get; }
}
