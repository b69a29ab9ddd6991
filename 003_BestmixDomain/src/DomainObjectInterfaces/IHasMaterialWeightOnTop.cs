/*
 * Adds a typed extra-information value to the weight pair from IHasMaterialWeight.
 */
using Bestmix.Domain.Dtos.ExtraInformationValues;

#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasMaterialWeightOnTop : IHasMaterialWeight
    {
        ExtraInformationTypedValue VisualMaterialWeightOnTop { get; set; }
    }
}
