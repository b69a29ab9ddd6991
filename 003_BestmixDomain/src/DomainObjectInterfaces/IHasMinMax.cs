/*
 * Contract for a settable nullable minimum and maximum pair.
 */
#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasMinMax
    {
        double? Minimum { get; set; }

        double? Maximum { get; set; }
    }
}
