/*
 * A single settable, nullable Visual product consumption value.
 */
namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IVisualProductConsumption
    {
        double? VisualProductConsumption { get; set; }
    }
}
