/*
 * Adds a typed extra-information value to the net batch weight contract from IHasNetBatchWeight.
 */
using Bestmix.Domain.Dtos.ExtraInformationValues;

#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasNetBatchWeightOnTop : IHasNetBatchWeight
    {
        ExtraInformationTypedValue VisualNetBatchWeightOnTop { get; set; }
    }
}
