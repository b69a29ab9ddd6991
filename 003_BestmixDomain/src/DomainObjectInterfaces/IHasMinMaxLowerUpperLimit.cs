/*
 * Extends IHasMinMax with settable lower and upper limits, a root minimum and maximum, and a
 * read-only nullable limit type id.
 */
#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasMinMaxLowerUpperLimit : IHasMinMax
    {
        double? LowerLimit { get; set; }

        double? UpperLimit { get; set; }

        int? LimitTypeId { get; }
        
        double? RootMinimum { get; set; }

        double? RootMaximum { get; set; }
    }
}
