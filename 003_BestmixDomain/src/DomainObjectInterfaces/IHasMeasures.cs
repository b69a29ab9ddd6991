/*
 * Contract for exposing a read-only collection of measure values.
 */
using Bestmix.Domain.Blobs;

#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasMeasures
    {
        MeasuresCollection MeasureValues { get; }
    }
}
