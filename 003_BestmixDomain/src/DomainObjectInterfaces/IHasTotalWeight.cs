/*
 * Total weight and its Visual counterpart, both nullable and each settable on its own.
 */
namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasTotalWeight
    {
        double? TotalWeight { get; set; }

        double? VisualTotalWeight { get; set; }
    }
}
