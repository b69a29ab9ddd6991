/*
 * Adds a typed extra-information value to the density pair from IHasDensity.
 */
using Bestmix.Domain.Dtos.ExtraInformationValues;

namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasDensityOnTop : IHasDensity
{
    ExtraInformationTypedValue VisualDensityOnTop { get; set; }
}
