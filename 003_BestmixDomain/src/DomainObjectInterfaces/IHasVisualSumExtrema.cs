/*
 * A settable, nullable Visual sum of minima and Visual sum of maxima.
 */
namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasVisualSumExtrema
    {
        double? VisualSumMinima { get; set; }
        double? VisualSumMaxima { get; set; }
    }
}
