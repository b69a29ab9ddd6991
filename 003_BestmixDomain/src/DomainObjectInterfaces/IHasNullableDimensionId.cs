/*
 * Contract for a settable nullable dimension id.
 */
#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasNullableDimensionId
    {
        int? DimensionId { get; set; }
    }
}
