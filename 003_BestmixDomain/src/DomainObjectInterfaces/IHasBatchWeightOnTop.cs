/*
 * Extends batch weight with a visual batch weight on top, held as an extra information typed
 * value.
 */
using Bestmix.Domain.Dtos.ExtraInformationValues;

namespace Bestmix.Domain.DomainObjectInterfaces;

/// <summary>
/// For mortar settings
/// </summary>
public interface IHasBatchWeightOnTop : IHasBatchWeight
{
    ExtraInformationTypedValue VisualBatchWeightOnTop { get; set; }
}
