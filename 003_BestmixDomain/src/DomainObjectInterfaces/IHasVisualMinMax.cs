/*
 * A settable, nullable Visual minimum and maximum; the contract does not require the minimum to be
 * below the maximum.
 */
namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasVisualMinMax
    {
        double? VisualMinimum { get; set; }

        double? VisualMaximum { get; set; }
    }
}
